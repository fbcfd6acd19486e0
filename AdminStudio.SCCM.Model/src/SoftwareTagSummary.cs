/*
 * Wraps one ASCMSoftwareTags object to show a subset of its fields under display categories and
 * labels. Every property reads and writes straight through to the wrapped tag. Edits therefore
 * change the persistent object in its session, but nothing here commits them. GetTagSummaries
 * yields one wrapper per tag matching a criteria. The second constructor wraps the first match of
 * a criteria.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;

namespace AdminStudio.SCCM.Model
{
    public class SoftwareTagSummary
    {
        /// <summary>
        /// Browsable(false) keeps the wrapped object itself out of the property grid; only the
        /// constructors assign it.
        /// </summary>
        [Browsable(false)]
        public ASCMSoftwareTags SoftwareTag { get; private set; }

        /// <summary>
        /// An iterator: the query runs when enumeration starts, each new enumeration queries again,
        /// and the session must stay usable until enumeration ends.
        /// </summary>
        public static IEnumerable<SoftwareTagSummary> GetTagSummaries(Session session, CriteriaOperator filter)
        {
            // The using block disposes the collection when enumeration finishes or the enumerator
            // is disposed early.
            using (var tags = new XPCollection<ASCMSoftwareTags>(session, filter))
            {
                foreach (var tag in tags)
                {
                    yield return new SoftwareTagSummary(tag);
                }
            }
        }

        public SoftwareTagSummary(ASCMSoftwareTags tag)
        {
            SoftwareTag = tag;
        }

        /// <summary>
        /// FindObject returns null when nothing matches, and every property below would then throw
        /// NullReferenceException; with several matches only one is wrapped.
        /// </summary>
        public SoftwareTagSummary(Session session, CriteriaOperator filter)
        {
            SoftwareTag = session.FindObject<ASCMSoftwareTags>(filter);
        }

        #region Software Tag Properties

        /// <summary>
        /// DisplayName here is the System.ComponentModel attribute, through the alias above, so
        /// these labels are the ones a property grid shows for the summary.
        /// </summary>
        [Category("Tag Information"), Browsable(true), DisplayName("Product Name")]
        public string ProductTitle
        {
            get { return SoftwareTag.ProductTitle; }
            // The setter goes through the tag's SetPropertyValue, so the change is tracked but
            // stays unsaved until the tag's session commits.
            set { SoftwareTag.ProductTitle = value; }
        }
        [Category("Tag Information"), Browsable(true), DisplayName("Product Version")]
        public string ProductVersion
        {
            get { return SoftwareTag.ProductVersion; }
            set { SoftwareTag.ProductVersion = value; }
        }
        [Category("Tag Information"), Browsable(true), DisplayName("Unique ID")]
        public string SwUniqueId
        {
            get { return SoftwareTag.SwUniqueId; }
            set { SoftwareTag.SwUniqueId = value; }
        }
        [Category("Tag Information"), Browsable(true), DisplayName("Tag Creator Name")]
        public string TagCreatorName
        {
            get { return SoftwareTag.TagCreatorName; }
            set { SoftwareTag.TagCreatorName = value; }
        }
        [Category("Tag Information"), Browsable(true), DisplayName("Tag Creator RegID")]
        public string TagCreatorRegId
        {
            get { return SoftwareTag.TagCreatorRegId; }
            set { SoftwareTag.TagCreatorRegId = value; }
        }
        [Category("Tag Information"), Browsable(true), DisplayName("Software Creator Name")]
        public string SwCreatorName
        {
            get { return SoftwareTag.SwCreatorName; }
            set { SoftwareTag.SwCreatorName = value; }
        }
        [Category("Tag Information"), Browsable(true), DisplayName("Software Creator RegID")]
        public string SwCreatorRegId
        {
            get { return SoftwareTag.SwCreatorRegId; }
            set { SoftwareTag.SwCreatorRegId = value; }
        }
        [Category("Tag Information"), Browsable(true), DisplayName("Software Licensor Name")]
        public string SwLicensorName
        {
            get { return SoftwareTag.SwLicensorName; }
            set { SoftwareTag.SwLicensorName = value; }
        }
        [Category("Tag Information"), Browsable(true), DisplayName("Software Licensor RegID")]
        public string SwLicensorRegId
        {
            get { return SoftwareTag.SwLicensorRegId; }
            set { SoftwareTag.SwLicensorRegId = value; }
        }
        /// <summary>
        /// FileName, SwRegId, the ARP fields, Hash and DirtyRecord are not exposed through this
        /// wrapper; they stay reachable only through SoftwareTag.
        /// </summary>
        [Category("Tag Information"), Browsable(true), DisplayName("Require Software Entitlement")]
        public bool SwEntitlementRequired
        {
            get { return SoftwareTag.SwEntitlementRequired; }
            set { SoftwareTag.SwEntitlementRequired = value; }
        }
        #endregion //Software Tag Properties
    }
}
