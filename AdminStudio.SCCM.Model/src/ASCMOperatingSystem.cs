/*
 * Persists an operating system entry and converts between "all" sentinel values and the concrete
 * OS lists behind them. GetDisplayNameByLogicalName turns a comma-separated list of logical names
 * into display names and expands a sentinel to the systems in its category.
 * SetOperatingSystemRequirementValue writes logical names into a requirement's value. It expands
 * the Windows and mobile sentinels there and stores any other value as given.
 */
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System.Collections.Generic;
using System.Linq;

namespace AdminStudio.SCCM.Model
{
    public class ASCMOperatingSystem : XPLiteObject
    {
        /// <summary>
        /// Sentinels meaning every OS of a family; the methods below expand them into concrete
        /// entries.
        /// </summary>
        private const string AllSCCMWindowsOSValue = "Windows/All_Windows_Client_Server";
        private const string AllSCCMMobileOSValue = "Mobile/All_Mobile";
        private const string AllSCCMIphoneOSValue = "iOS/All_iPhone";
        private const string AllSCCMIpadOSValue = "iOS/All_iPad";

        private const string IOS = "iOS";
        private const string Windows = "Windows";
        private const string WindowsAppxC = "WindowsAppxC";

        private int fOID;
        private string fAuthoringScopeId;
        private string fVersion;
        private string fCategoryType;
        private string fLogicalName;
        private string fDisplayName;
        private int fDisplayOrder;

        public static string GetDisplayNameByLogicalName(Session session, string logicalName)
        {
            if (string.IsNullOrEmpty(logicalName))
                return string.Empty;
            // A null or empty input returns an empty string. Otherwise the input is split on
            // commas with no trimming, so " Windows/All_Windows_Client_Server" with a leading
            // space matches no sentinel.
            string[] logicalNames = logicalName.Split(',');
            var operatingSystems = new XPCollection<ASCMOperatingSystem>(session);
            IEnumerable<string> displayNames;
            // The sentinel checks run in this order and the first hit wins. For example,
            // "Mobile/All_Mobile,iOS/All_iPad" returns the display names of every iOS entry, not
            // just the iPad ones.
            if (logicalNames.Contains(AllSCCMWindowsOSValue))
            {
                displayNames = operatingSystems
                    .Where(x => x.CategoryType == Windows)
                    .Select(x => x.DisplayName);
                return string.Join(",", displayNames);
            }
            // The mobile sentinel maps to the iOS category, the same as in
            // SetOperatingSystemRequirementValue.
            if (logicalNames.Contains(AllSCCMMobileOSValue))
            {
                displayNames = operatingSystems
                 .Where(x => x.CategoryType == IOS)
                 .Select(x => x.DisplayName);
                return string.Join(",", displayNames);
            }
            if (logicalNames.Contains(AllSCCMIphoneOSValue))
            {
                displayNames = operatingSystems
                 .Where(x => x.CategoryType == IOS && x.LogicalName.Contains("iPhone"))
                 .Select(x => x.DisplayName);
                return string.Join(",", displayNames);
            }
            if (logicalNames.Contains(AllSCCMIpadOSValue))
            {
                displayNames = operatingSystems
                 .Where(x => x.CategoryType == IOS && x.LogicalName.Contains("iPad"))
                 .Select(x => x.DisplayName);
                return string.Join(",", displayNames);
            }
            // Without a sentinel the names are looked up directly, and WindowsAppxC entries are
            // left out of the displayed names.
            operatingSystems.Filter = new InOperator("LogicalName", logicalNames);
            return string.Join(",", operatingSystems
                .Where(x => x.CategoryType != WindowsAppxC)
                .Select(x => x.DisplayName));
        }

        internal static void SetOperatingSystemRequirementValue(Session session, ASCMRequirement requirement,
            string requirementHelperValue, ASCMDeploymentType deploymentType)
        {
            // The whole value must equal a sentinel to be expanded. A comma-separated list that
            // contains one, and the iPhone and iPad sentinels, is stored verbatim.
            switch (requirementHelperValue)
            {
                case AllSCCMWindowsOSValue:
                    // A null deployment type, or any package type other than eptAppxC, expands to
                    // the Windows category. eptAppxC packages get the WindowsAppxC entries
                    // instead.
                    if (deploymentType == null || deploymentType.PackageType != PackageType.eptAppxC)
                    {
                        var osCollectionWindows = new XPCollection<ASCMOperatingSystem>(session,
                        new BinaryOperator("CategoryType", Windows));
                        requirement.Value = string.Join(",", osCollectionWindows.Select(os => os.LogicalName));
                        return;
                    }
                    else
                    {
                        var osCollectionWindows = new XPCollection<ASCMOperatingSystem>(session,
                        new BinaryOperator("CategoryType", WindowsAppxC));
                        requirement.Value = string.Join(",", osCollectionWindows.Select(os => os.LogicalName));
                        return;
                    }
                case AllSCCMMobileOSValue:
                    var osCollectionIOS = new XPCollection<ASCMOperatingSystem>(session, new BinaryOperator("CategoryType", IOS));
                    requirement.Value = string.Join(",", osCollectionIOS.Select(os => os.LogicalName));
                    return;
            }
            requirement.Value = requirementHelperValue;
        }

        public ASCMOperatingSystem(Session session) : base(session)
        {
        }

        public ASCMOperatingSystem() : base(Session.DefaultSession)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// XPO generates this key when the object is saved.
        /// </summary>
        [Key(true)]
        public int OID
        {
            get { return fOID; }
            // SetPropertyValue assigns the field and raises XPO's change notification, which
            // tracks the change for saving. Each setter below works the same way.
            set { SetPropertyValue<int>(nameof(OID), ref fOID, value); }
        }

        public string AuthoringScopeId
        {
            get { return fAuthoringScopeId; }
            set { SetPropertyValue<string>(nameof(AuthoringScopeId), ref fAuthoringScopeId, value); }
        }

        public string Version
        {
            get { return fVersion; }
            set { SetPropertyValue<string>(nameof(Version), ref fVersion, value); }
        }

        public string CategoryType
        {
            get { return fCategoryType; }
            set { SetPropertyValue<string>(nameof(CategoryType), ref fCategoryType, value); }
        }

        public string LogicalName
        {
            get { return fLogicalName; }
            set { SetPropertyValue<string>(nameof(LogicalName), ref fLogicalName, value); }
        }

        public string DisplayName
        {
            get { return fDisplayName; }
            set { SetPropertyValue<string>(nameof(DisplayName), ref fDisplayName, value); }
        }

        public int DisplayOrder
        {
            get { return fDisplayOrder; }
            set { SetPropertyValue<int>(nameof(DisplayOrder), ref fDisplayOrder, value); }
        }
    }
}
