using System;
using System.Collections.Generic;
using System.IO;

using DevExpress.Xpo;

using AdminStudio.SCCM.Interfaces;
using AdminStudio.Util;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Node in the application/group tree; children are either groups or package summaries, and no
    /// database table backs it.
    /// </summary>
    [NonPersistent]
    public class ASCMGroupSummary : XPObject, IAssessmentItem, IASCMCommonSummary
    {
        #region CTORs

        public ASCMGroupSummary(Session session) : base (session)
        {
            // Every assessment starts as NotRun until results are loaded.
            QualityAssessmentLevel = RiskAssessmentLevel = ConflictAssessmentLevel = 
                BrowserCompatAssessmentLevel = AppCompatAssessmentLevel = VirtualizationAssessmentLevel = RemoteAppAssessmentLevel = MSIXConversionCompatAssessmentLevel =
                    TestStates.NotRun;
        }

        #endregion CTORs

        #region Properties

        public TestStates QualityAssessmentLevel { get; set; }
        
        public TestStates RiskAssessmentLevel { get; set; }
        
        public TestStates ConflictAssessmentLevel { get; set; }
        
        public TestStates AppCompatAssessmentLevel { get; set; }
        
        public TestStates BrowserCompatAssessmentLevel { get; set; }
        
        public TestStates VirtualizationAssessmentLevel { get; set; }

        public TestStates RemoteAppAssessmentLevel { get; set; }

        public TestStates MSIXConversionCompatAssessmentLevel { get; set; }

        /// <summary>
        /// Checks if any child packages have a Web App package type.
        /// </summary>
        public bool WebAppOnly
        {
            get
            {
                // Returns true if any package anywhere below is a Web App, despite the name
                // suggesting all of them.
                foreach (XPBaseObject child in _children)
                {
                    ASCMGroupSummary groupSummary = child as ASCMGroupSummary;
                    if (groupSummary != null)
                    {
                        if (groupSummary.WebAppOnly)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        ASCMPackageSummary packageSummary = child as ASCMPackageSummary;
                        // Package must be set on package children, or this dereference throws.
                        if (packageSummary != null && packageSummary.Package.Flags == PackageType.eptWebApp)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public GroupSummaryType SummaryType { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Depth-first search for a package row id across all nested groups.
        /// </summary>
        public bool IsPackageFound(int pkgId)
        {
            foreach (XPBaseObject objectSummary in _children)
            {
                ASCMPackageSummary packageSummary = objectSummary as ASCMPackageSummary;
                if (packageSummary != null)
                {
                    if (packageSummary.Package.RowID == pkgId)
                    {
                        return true;
                    }
                }
                else
                {
                    ASCMGroupSummary groupSummary = objectSummary as ASCMGroupSummary;
                    if (groupSummary != null)
                    {
                        if (groupSummary.IsPackageFound(pkgId))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when this node, a package, or a child group's name matches as a case-insensitive
        /// substring, searching all descendants.
        /// </summary>
        public bool SearchChildren( string name )
        {
            // Check for match to application name
            // This will recurse all the way up, and then return back down to narrow
            // the search results to all children of the parent group.
            if (AppName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            foreach (XPBaseObject child in _children)
            {
                // Check for match to package name
                ASCMPackageSummary package = child as ASCMPackageSummary;
                if (package != null)
                {
                    if (package.AppName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
                else
                {
                    // Check for match to parent or application names.
                    ASCMGroupSummary group = child as ASCMGroupSummary;
                    if (group != null)
                    {
                        // only check the parent group name on child groups, we don't want
                        // to hide all packages in the parent group just because the parent
                        // group name didn't match, we want to check the application name
                        if (group.GroupName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            group.AppName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            group.SearchChildren(name))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first matching node in depth-first order: this node, a direct package, a
        /// matching child group, or a match inside it; null if none.
        /// </summary>
        public XPBaseObject GetItem( string name )
        {
            // Check for match to application name.
            // This will recurse all the way up, and then return back down to 
            // find the parent group.
            if (AppName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return this;
            }

            foreach (XPBaseObject child in _children)
            {
                // Check for match to package name.
                ASCMPackageSummary package = child as ASCMPackageSummary;
                if (package != null)
                {
                    if (package.AppName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return child;
                    }
                }
                else
                {
                    // Check for match to parent or application names
                    ASCMGroupSummary group = child as ASCMGroupSummary;
                    if (group != null)
                    {
                        // only check the parent group name on child groups, we don't want
                        // to select all packages in the parent group just because the parent
                        // group name matched, we want to check the application name

                        // Check for match to parent group name and application name
                        if (group.GroupName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0 ||
                            group.AppName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return child;
                        }
                        else
                        {
                            // Check for match to package name.
                            XPBaseObject groupOrPackageSummary = group.GetItem(name);
                            if (groupOrPackageSummary != null)
                            {
                                return groupOrPackageSummary;
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion Public Methods

        /// <summary>
        /// Application nodes get the application icon when none is stored; everything else gets the
        /// group icon.
        /// </summary>
        public enum GroupSummaryType { Unknown, Group, Application }

        #region AppsAndPkgTable Column Properties

        /// <summary>
        /// Gets or sets the GroupName.
        /// If this string starts with "application:", then this is an Application.
        /// </summary>
        public string GroupName
        {
            get;
            set;
        }

        #region AppImage related
        /// <summary>
        /// This holds the Info for AppImage in the Database table.
        /// </summary>
        public byte[] AppIcon
        {
            get;
            set;
        }
        private System.Windows.Media.ImageSource _appImage;
        /// <summary>
        /// The Applicaiton Image if icon found, else hard coded Group image.
        /// </summary>
        public System.Windows.Media.ImageSource AppImage
        {
            // The image is built once and cached; changing AppIcon later has no effect after the
            // first read.
            get
            {
                if (_appImage == null)
                {
                    if (AppIcon != null)
                    {
                        using (MemoryStream ms = new MemoryStream(AppIcon))
                        {
                            System.Drawing.Bitmap appImage;
                            try
                            {
                                // SCCM App Icons come in at 100x75, and in one particular app's case, has the quirk of having a line running
                                // diagonally across the icon. So we get better-looking icons by converting to a 32x32 icon instead of bitmap.
                                appImage = new System.Drawing.Icon(ms, new System.Drawing.Size(32, 32)).ToBitmap();
                            }
                            catch (System.Exception)
                            {
                                try
                                {
                                    // some legacy icons don't convert from "icon" to "bitmap" so we have to stretch the odd-shaped images
                                    // otherwise they end up with the standard MS application icon
                                    ms.Position = 0;
                                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(ms);
                                    appImage = new System.Drawing.Bitmap(bitmap, new System.Drawing.Size(32, 32));
                                }
                                catch (System.Exception)
                                {
                                    System.Windows.Media.ImageSourceConverter imageSourceConverter = new System.Windows.Media.ImageSourceConverter();
                                    // When both decodes fail the default icon is returned without
                                    // caching, so decoding is retried on every read.
                                    return imageSourceConverter.ConvertFromString("pack://application:,,,/AdminStudio.Controls;component/images/application.ico") as System.Windows.Media.ImageSource;
                                }
                            }

                            _appImage = ImageUtilities.ConvertBitmapToBitmapImage(appImage);
                        }
                    }
                    else
                    {
                        // No App Image found, go with hard coded one.
                        if (SummaryType == GroupSummaryType.Application)
                        {
                            System.Windows.Media.ImageSourceConverter imageSourceConverter = new System.Windows.Media.ImageSourceConverter();
                            _appImage = imageSourceConverter.ConvertFromString("pack://application:,,,/AdminStudio.Controls;component/images/application.ico") as System.Windows.Media.ImageSource;
                        }
                        else
                        {
                            System.Windows.Media.ImageSourceConverter imageSourceConverter = new System.Windows.Media.ImageSourceConverter();
                            _appImage = imageSourceConverter.ConvertFromString("pack://application:,,,/AdminStudio.Controls;component/images/group.png") as System.Windows.Media.ImageSource;
                        }
                    }
                }

                return _appImage;
            }
        }
        #endregion AppImage related

        /// <summary>
        /// Need this for the small mistery in SummaryType, ASCMPackageSummary doesn't have it's own groupName, 
        /// instead using from its parent and this is a easier way to compare, hopefully might be of some help.
        /// Yes, we need better architecture...
        /// </summary>
        public string AppName
        {
            // Groups have no separate display name, so the group name doubles as the name used in
            // searches and sorting.
            get { return GroupName; }
        }

        /// <summary>
        /// Gets or sets the IsExpanded.
        /// This determines whether this group has been expanded.
        /// </summary>
        public bool IsExpanded
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Index.
        /// This specifies where the packages appear alphabetically.
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Level.
        /// This enables SQL to sort group names including subgroups alphabetically.
        /// </summary>
        public int Level
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the AppID.
        /// </summary>
        public int AppID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the MemberID.
        /// This is used to build Groups and Applications into a hierarchy.
        /// </summary>
        public int MemberID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ParentID.
        /// This is used to build groups and applications into a hierarchy.
        /// </summary>
        public int ParentID
        {
            get;
            set;
        }

        private XPBaseObject _parent;
        /// <summary>
        /// Gets or sets the parent.
        /// This is used to build Groups and Applications into a hierarchy.
        /// </summary>
        public XPBaseObject Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
                
                // Change notification lets bound tree views refresh when a node is re-parented.
                RaisePropertyChangedEvent("Parent");
            }
        }

        /// <summary>
        /// Never null unless a caller assigns null; the searches iterate it without a check.
        /// </summary>
        private List<XPBaseObject> _children = new List<XPBaseObject>();
        /// <summary>
        /// Gets or sets the children.
        /// This is used to build Groups and Applications into a hierarchy.
        /// </summary>
        public List<XPBaseObject> Children
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;

                RaisePropertyChangedEvent("Children");
            }
        }
        #endregion AppsAndPkgTable Column Properties
    }
}
