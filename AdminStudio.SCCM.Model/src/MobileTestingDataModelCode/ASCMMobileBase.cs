/*
 * Base for mobile feature sets that load their features and related tests from stored procedures
 * on first use. PopulateDataFromDB loads Features first and then the tests; that order is needed
 * because the test lookup walks Features. Each loader runs at most once: it returns if its data is
 * already set, and it also does nothing when both the session and the data are null, so a later
 * call with a session can still fill it. Derived classes add their own loaders and reuse
 * GetColumnMappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.Logger;
using AdminStudio.TestCenter;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    [Serializable]
    [NonPersistent]
    public abstract class ASCMMobileBase : ASCMFeatureSet
    {
        #region Public Properties

        private ICollection<ASCMFeature> _features;
        /// <summary>
        /// Set only by PopulateTestLiteMasterFeatureDefinitions, so it stays null until that method
        /// runs with a session.
        /// </summary>
        public List<ASTestLite> MobileTestsLiteAssociatedWithFeature { get; private set; }

        #endregion    // Public Properties
        #region Protected Methods
        protected void PopulateTestLiteMasterFeatureDefinitions(UnitOfWork uow)
        {
            if ((uow == null) && (MobileTestsLiteAssociatedWithFeature == null))
                return;

            if (MobileTestsLiteAssociatedWithFeature != null)
                return;

            MobileTestsLiteAssociatedWithFeature = new List<ASTestLite>();

            // Tests are queried per feature ID and are not de-duplicated, so a test linked to two
            // features adds two ASTestLite entries.
            foreach (var feature in Features)
            {
                var tests = uow.GetObjectsFromSproc<ASMobileTest>(ASMobileTest.GetColumnMappingsEx(),
                       "assp_MobileGetMasterTestByFeatureDefinitionID", new OperandValue(feature.FeatureID)).ToList();
                foreach (ASMobileTest test in tests)
                {
                    // Each test's feature definitions are loaded by the test's Oid; afterwards
                    // only the test's ID and parent category are kept.
                    test.MobileFeatureDefinitions = uow.GetObjectsFromSproc<ASCMFeatureDefinition>("assp_MobileGetMasterFeatureDefinitionsByTestID", new OperandValue(test.Oid)).ToList();
                    MobileTestsLiteAssociatedWithFeature.Add(new ASTestLite(test.Oid, test.ParentCategoryId));
                }
            }
        }
        #endregion
        #region Public Methods

        public virtual void PopulateDataFromDB(UnitOfWork uow)
        {
            PopulateFeaturesFromDB(uow);
            this.PopulateTestLiteMasterFeatureDefinitions(uow);
        }
        
        public ICollection<ASCMFeature> Features
        {
            get
            {
                return _features;
            }
        }

        protected virtual void PopulateFeaturesFromDB(Session uow)
        {
            if ((uow == null) && (_features == null))
                return;

            if (_features != null)
                return;

            _features = uow.GetObjectsFromSproc<ASCMFeature>("assp_MobileGetFeaturesForFeatureSet", new OperandValue(OID));
        }

        public string DisplayText
        {
            get
            {
                return this.GetDisplayText();
            }
        }

        protected virtual string GetDisplayText()
        {
            // Uses Version when Description is null or empty. For example, Vendor "V", Name "N",
            // Version "2" and no description give "V N 2".
            return $"{Vendor} {Name} {(string.IsNullOrEmpty(Description) ? Version : Description)}";
        }
        #endregion    // Public Methods

        #region Supported Features
        /// <summary>
        /// ASCMMobileDevice compares these values case-sensitively with FeatureName to pick out
        /// supported platforms.
        /// </summary>
        public const string SUPPORTED_DEVICE = "Supported Device";
        public const string SUPPORTED_PLATFORM = "Supported Platform";
        #endregion    // Supported Features

        #region Public Static Methods

        /// <summary>
        /// PkgRowID_ is not mapped. ASCMMobileEnterprisePolicy also reuses this layout to load
        /// devices.
        /// </summary>
        public static LoadDataMemberOrderItem[] GetColumnMappings()
        {
            LoadDataMemberOrderItem[] columnMappings =
            {
                new LoadDataMemberOrderItem(0,  "OID"),
                new LoadDataMemberOrderItem(1,  "Vendor"),
                new LoadDataMemberOrderItem(2,  "Name"),
                new LoadDataMemberOrderItem(3,  "Version"),
                new LoadDataMemberOrderItem(4,  "Description")
            };

            return columnMappings;
        }

        #endregion    // Public Static Methods

        #region ASTestLite
        [Serializable]
        public class ASTestLite
        {
            #region Public Properties

            public int TestID { get; set; }
            public int ParentCategoryID { get; set; }

            public ASTestLite(int testID, int parentCategoryID)
            {
                TestID = testID;
                ParentCategoryID = parentCategoryID;
            }

            #endregion    // Public Properties
        }
        #endregion    // ASTestLite
    }
}
