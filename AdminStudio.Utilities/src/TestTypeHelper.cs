using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AdminStudio.Logger;

namespace AdminStudio.Utilities
{
    /// <summary>
    /// Helper class for test types
    /// </summary>
    public static class TestTypeHelper
    {
        #region members

        // Test Collections per type
        private static readonly HashSet<TestType> appCompatTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> bestPracticeTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> browserTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> conflictTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> msixConversionCompatTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> aceTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> remoteAppTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> virtTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> riskAssessmentTests = new HashSet<TestType>();

        // OS Platform Test Collections
        private static readonly HashSet<TestType> windowsTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> iOSTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> androidTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> macTests = new HashSet<TestType>();

        // Platform Test Collections
        private static readonly HashSet<TestType> desktopTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> serverTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> mobileTests = new HashSet<TestType>();
        private static readonly HashSet<TestType> virtualTests = new HashSet<TestType>();

        // Unlicensed Tests Collection - tests where the pack is not licensed
        private static readonly HashSet<TestType> unlicensedTests = new HashSet<TestType>();

        private enum TestOS
        {
            unknown = -1,
            Windows = 0,
            Android = 1,
            iOS = 2,
            Mac = 3
        }
        #endregion

        /// <summary>
        /// Runs once before first use and fills every collection from the TestType enum, so each
        /// lookup below only reflects values present in the enum at that point.
        /// </summary>
        static TestTypeHelper()
        {
            // Based on the test type add it to the appropriate Test Collection
            foreach (TestType testType in Enum.GetValues(typeof(TestType)))
            {
                if (testType == TestType.ttUnknown)
                    continue;

                // Stays true unless a platform or category case below clears it; desktop, server,
                // best practice, risk assessment and remote app never change it.
                bool isLicensed = true;

                // A test whose OS description matches no known prefix is logged and skipped
                // entirely, so it lands in no collection and counts as licensed.
                switch (GetTargetOperatingSystem(testType))
                {
                    case TestOS.Windows:
                        windowsTests.Add(testType);
                        break;
                    case TestOS.Android:
                        androidTests.Add(testType);
                        break;
                    case TestOS.iOS:
                        iOSTests.Add(testType);
                        break;
                    case TestOS.Mac:
                        macTests.Add(testType);
                        break;
                    default:
                        Logging.logger.Error("Invalid operating system description!");
                        continue;
                }

                // A test with an unknown platform is skipped after it was already added to an OS
                // collection, so OS collections can hold tests missing from every other
                // collection.
                switch (testType.GetTestPlatform())
                {
                    case TestPlatform.Mobile:
                        mobileTests.Add(testType);
                        // The category switch runs after this one and may overwrite isLicensed, so
                        // a mobile AppCompat test is judged only by the AppCompat license, not the
                        // mobile pack.
                        isLicensed = AdminStudioLicense.HasMobilePack();
                        break;
                    case TestPlatform.Virtual:
                        virtualTests.Add(testType);
                        isLicensed = AdminStudioLicense.HasVirtualizationPack();
                        break;
                    case TestPlatform.Desktop:
                        desktopTests.Add(testType);
                        break;
                    case TestPlatform.Server:
                        serverTests.Add(testType);
                        break;
                    default:
                        Logging.logger.Error("Invalid test platform specified!");
                        continue;
                }

                // Only bucket distinct categories. Some tests need to be bucketed in multiple categories.
                switch (testType.GetTestCategory())
                {
                    case TestCategory.AppCompat:
                        appCompatTests.Add(testType);
                        isLicensed = AdminStudioLicense.HasAppCompatTesting();
                        break;
                    case TestCategory.MSIXConversionCompatibility:
                        msixConversionCompatTests.Add(testType);
                        isLicensed = AdminStudioLicense.HasAppCompatTesting();
                        break;
                    case TestCategory.Browser:
                        browserTests.Add(testType);
                        isLicensed = AdminStudioLicense.HasWebCompatibilityTesting();
                        break;
                    case TestCategory.BestPractice:
                        bestPracticeTests.Add(testType);
                        break;
                    case TestCategory.RiskAssessment:
                        riskAssessmentTests.Add(testType);
                        break;
                    case TestCategory.Conflict:
                        conflictTests.Add(testType);
                        isLicensed = AdminStudioLicense.HasConflictSolverPack();
                        break;
                    case TestCategory.RemoteApp:
                        remoteAppTests.Add(testType);
                        break;
                    case TestCategory.VirtReady:
                        virtTests.Add(testType);
                        isLicensed = AdminStudioLicense.HasVirtualizationPack();
                        break;
                    default:
                        Logging.logger.Error("Invalid test category specified!");
                        continue;
                }

                // Only the last assignment counts: the category license wins over the platform
                // license whenever the category sets one.
                if (!isLicensed)
                    unlicensedTests.Add(testType);
            }

            // ACE tests are a sub-category of AppCompat tests - sort of - since they
            // are not a member of the AppCompat category but they have to go somewhere.
            aceTests.Add(TestType.ttACE);
            aceTests.Add(TestType.ttACE_Custom);
            aceTests.Add(TestType.ttACE_AppV_Quality);
            aceTests.Add(TestType.ttACE_AppV_Custom);
            aceTests.Add(TestType.ttACE_CONFLICTS);
            aceTests.Add(TestType.ttACE_AppV_Conflict);
            aceTests.Add(TestType.ttACE_Custom_Conflict);
            aceTests.Add(TestType.ttACE_AppV_Custom_Conflict);
        }

        /// <summary>
        /// Matching is a case-insensitive prefix test, so "Windows 10" and "windows server" both
        /// map to Windows; anything else maps to unknown.
        /// </summary>
        private static TestOS GetTargetOperatingSystem(TestType testType)
        {
            string appliesTo = testType.GetTestOSDescriptionAttributeValue();

            if (appliesTo.StartsWith("Windows", StringComparison.OrdinalIgnoreCase))
                return TestOS.Windows;

            if (appliesTo.StartsWith("iOS", StringComparison.OrdinalIgnoreCase))
                return TestOS.iOS;

            if (appliesTo.StartsWith("Android", StringComparison.OrdinalIgnoreCase))
                return TestOS.Android;

            if (appliesTo.StartsWith("Mac OS", StringComparison.OrdinalIgnoreCase) ||
                appliesTo.StartsWith("macOS", StringComparison.OrdinalIgnoreCase))
                return TestOS.Mac;

            return TestOS.unknown;
        }

        /// <summary>
        /// Fetches the list virtualization test types.
        /// </summary>
        /// <returns>List of test types.</returns>
        public static List<TestType> VirtualizationTypes()
        {
            // Returns a copy, so callers may change the list without touching the shared
            // collection.
            return new List<TestType>(virtualTests);
        }

        /// <summary>
        /// Fetches the list of all Mac test types
        /// </summary>
        /// <returns>List of test types.</returns>
        public static List<TestType> MacTestTypes()
        {
            return new List<TestType>(macTests);
        }

        /// <summary>
        /// Fetches the list of all Mac AppCompat test types
        /// </summary>
        /// <returns>List of test types</returns>
        public static List<TestType> MacAppCompatTestTypes()
        {
            return MacTestTypes().FindAll(p => appCompatTests.Contains(p));
        }

        /// <summary>
        /// Fetches the list of all web test types
        /// </summary>
        /// <returns>List of web test types</returns>
        public static List<TestType> WebTestTypes()
        {
            return new List<TestType>(browserTests);
        }

        /// <summary>
        /// Returns the list of all supported Appx test types.
        /// </summary>
        public static List<TestType> AppxTestTypes()
        {
            // Built fresh on each call; the callers that test membership allocate a new list every
            // time.
            return new List<TestType>
            {
                TestType.ttW832,
                TestType.ttW864,
                TestType.ttW170332,
                TestType.ttW170364,
                TestType.ttW170932,
                TestType.ttW170964,
                TestType.ttW180332,
                TestType.ttW180364,
                TestType.ttW180932,
                TestType.ttW180964,
                TestType.ttW190332,
                TestType.ttW190364,
                TestType.ttWinPhone8,
                TestType.ttWinPhone10
            };
        }

        /// <summary>
        /// Returns the list of all supported APPX C# test types.
        /// </summary>
        public static List<TestType> AppxCTestTypes()
        {
            // Same list as GetWin10TestTypes, so changing that list changes this one too.
            return GetWin10TestTypes();
        }

        public static List<TestType> GetWin10TestTypes()
        {
            return new List<TestType>
            {
                TestType.ttW170332,
                TestType.ttW170364,
                TestType.ttW170932,
                TestType.ttW170964,
                TestType.ttW180332,
                TestType.ttW180364,
                TestType.ttW180932,
                TestType.ttW180964,
                TestType.ttW190332,
                TestType.ttW190364
            };
        }

        /// <summary>
        /// Holds the entries of GetWin10TestTypes whose names end in 64; keep the two lists in step
        /// with it.
        /// </summary>
        public static List<TestType> GetWin1064bitTestTypes()
        {
            return new List<TestType>
            {
                TestType.ttW170364,
                TestType.ttW170964,
                TestType.ttW180364,
                TestType.ttW180964,
                TestType.ttW190364
            };
        }

        /// <summary>
        /// Holds the entries of GetWin10TestTypes whose names end in 32; keep the two lists in step
        /// with it.
        /// </summary>
        public static List<TestType> GetWin1032bitTestTypes()
        {
            return new List<TestType>
            {
                TestType.ttW170332,
                TestType.ttW170932,
                TestType.ttW180332,
                TestType.ttW180932,
                TestType.ttW190332
            };
        }

        public static List<TestType> MsiTestTypes()
        {
            // Get the AppCompat desktop and server tests
            HashSet<TestType> compatTests = new HashSet<TestType>(appCompatTests);
            // Keeps AppCompat tests that are desktop or server.
            compatTests.RemoveWhere(p => !desktopTests.Contains(p) && !serverTests.Contains(p));
            // Get the best practice, conflict and remoteapp tests
            HashSet<TestType> desktopOnlyTests = new HashSet<TestType>(conflictTests);
            desktopOnlyTests.UnionWith(bestPracticeTests);
            desktopOnlyTests.UnionWith(remoteAppTests);
            // Best practice, conflict and remote app tests are kept only for desktop, unlike
            // AppCompat which also allows server.
            desktopOnlyTests.RemoveWhere(p => !desktopTests.Contains(p));

            HashSet<TestType> msiTests = new HashSet<TestType>();
            msiTests.UnionWith(compatTests);
            msiTests.UnionWith(desktopOnlyTests);
            // Both halves are then narrowed to Windows tests.
            msiTests.RemoveWhere(p => !windowsTests.Contains(p));

            return new List<TestType>(msiTests);
        }

        public static List<TestType> MsiOSCompatTestTypes()
        {
            return MsiTestTypes().FindAll(p => appCompatTests.Contains(p));
        }

        /// <summary>
        /// Fetches the list of all WebDeploy test types
        /// </summary>
        /// <returns>List of web deploy test types</returns>
        public static List<TestType> WebDeployTestTypes()
        {
            // ttMAS is in the list just for the icon
            return new List<TestType>
            {
                TestType.ttW2K12,
                TestType.ttW2K16,
                TestType.ttWebDeploy,
                TestType.ttMAS
            };
        }

        public static List<TestType> WebDeployOSCompatTestTypes()
        {
            // ttMAS and any other entry not in AppCompat drops out here.
            return WebDeployTestTypes().FindAll(p => appCompatTests.Contains(p));
        }

        public static List<TestType> AppleOSCompatTestTypes()
        {
            return new List<TestType>(iOSTests).FindAll(p => appCompatTests.Contains(p));
        }

        public static List<TestType> AndroidOSCompatTestTypes()
        {
            return new List<TestType>(androidTests).FindAll(p => appCompatTests.Contains(p));
        }

        /// <summary>
        /// Both flags may be set; mobile entries come first, and with neither set the result is
        /// empty.
        /// </summary>
        public static List<TestType> AppxOSCompatTestTypes(bool isMobile, bool isDesktop)
        {
            var testTypes = new List<TestType>();

            if (isMobile)
                testTypes.AddRange(AppxTestTypes().FindAll(p => p.GetTestPlatform() == TestPlatform.Mobile));

            if (isDesktop)
                testTypes.AddRange(AppxTestTypes().FindAll(p => p.GetTestPlatform() == TestPlatform.Desktop));

            return testTypes;
        }

        public static List<TestType> AppxCOSCompatTestTypes()
        {
            var testTypes = new List<TestType>();
            
            testTypes.AddRange(AppxCTestTypes().FindAll(p => appCompatTests.Contains(p)));

            return testTypes;
        }

        public static List<TestType> WindowsDesktopCompatTestTypes()
        {
            // Sorted by display order with the highest value first.
            return new List<TestType>(windowsTests).FindAll(p => appCompatTests.Contains(p) && p.GetTestPlatform().In(TestPlatform.Desktop, TestPlatform.Server)).OrderByDescending(x => x.GetTestDescriptionDisplayOrder()).ToList();
        }

        /// <summary>
        /// Get the virtualization readiness test types, excluding the Server App-V and VDA tests.
        /// </summary>
        public static List<TestType> VirtualCompatTestTypes()
        {
            // Except also removes duplicates, though the source set has none.
            return new List<TestType>(virtTests).Except(new List<TestType> { TestType.ttServerAppV, TestType.ttVDA }).ToList();
        }

        /// <summary>
        /// Fetches the TestType for MSIX conversion compatibility
        /// </summary>
        /// <returns>List of MSIX conversion compatibiliy test types</returns>
        public static List<TestType> MsixConversionCompatTestTypes()
        {
            return new List<TestType>
            {
                TestType.ttMSIXConversionCompatibility
            };
        }

        #region Extension Methods

        /// <summary>
        /// Extension method for TestType to check if it's a browser test type
        /// </summary>
        /// <returns>True if it's a browser test type false otherwise</returns>
        public static bool IsBrowserTest(this TestType testType)
        {
            return browserTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check if it's a best practice test
        /// </summary>
        /// <returns>True if it's a best practice test, otherwise false</returns>
        public static bool IsBestPractice(this TestType testType)
        {
            return bestPracticeTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check if it's a risk assessment test type
        /// </summary>
        /// <returns>True if it's a risk assessment test type, otherwise false</returns>
        public static bool IsRiskAssessment(this TestType testType)
        {
            return riskAssessmentTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check if it's a conflict test type
        /// </summary>
        /// <returns>True if it's a conflict test type otherwise false</returns>
        public static bool IsAceConflictType(this TestType testType)
        {
            return conflictTests.Contains(testType);
        }

        /// <summary>
        /// Is this a MSIX Conversion Compatibility test type?
        /// </summary>
        /// <returns>True if test type is a MSIX Conversion Compatibility test type, otherwise false.</returns>
        public static bool IsMsixConversionCompatType(this TestType testType)
        {
            return msixConversionCompatTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check if it's an ACE test type
        /// </summary>
        /// <returns>True if it's an ACE test type otherwise false</returns>
        public static bool IsAceType(this TestType testType)
        {
            return aceTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check if it's an ICE test type
        /// </summary>
        /// <returns>True if it's an ICE test type otherwise false</returns>
        public static bool IsIceType(this TestType testType)
        {
            return testType == TestType.ttICE;
        }

        /// <summary>
        /// Extension method for TestType to check if it's a virtualization test type
        /// </summary>
        /// <returns>True if its a virtualization test type, otherwise falses</returns>
        public static bool IsVirtualizationType(this TestType testType)
        {
            return virtualTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check if it's a Remote App test type
        /// </summary>
        /// <returns>True if it's a Remote App test type otherwise false</returns>
        public static bool IsRemoteAppType(this TestType testType)
        {
            return remoteAppTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check if it's a data center test type
        /// </summary>
        /// <returns>True if it's a data center test type otherwise false</returns>
        public static bool IsDataCenterType(this TestType testType)
        {
            // Builds the list on each call; ttMAS counts as a data center type here.
            return WebDeployTestTypes().Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check if it's an app compatibility test type
        /// </summary>
        /// <returns>True if it's an app compatibility test type otherwise false</returns>
        public static bool IsAppCompatType(this TestType testType)
        {
            return appCompatTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check if it's a Windows app compatibility test type
        /// </summary>
        /// <returns>True if it's a Windows app compatibility test type otherwise false</returns>
        public static bool IsWindowsAppCompatType(this TestType testType)
        {
            return (appCompatTests.Contains(testType) && windowsTests.Contains(testType));
        }

        /// <summary>
        /// Extension method for TestType to check if it's a mobile app compatibility test type
        /// </summary>
        /// <returns>True if it's a mobile app compatibility test type otherwise false</returns>
        public static bool IsMobileAppCompatType(this TestType testType)
        {
            return (appCompatTests.Contains(testType) && mobileTests.Contains(testType));
        }

        /// <summary>
        /// Extension method for TestType to check if it's an UWP app compatibility test type
        /// </summary>
        /// <returns>True if it's an UWP app compatibility test type otherwise false</returns>
        public static bool IsAppxAppCompatType(this TestType testType)
        {
            return (appCompatTests.Contains(testType) && AppxTestTypes().Contains(testType));
        }

        /// <summary>
        /// Extension method for TestType to check if it's a Mac app compatibility test type
        /// </summary>
        /// <returns>True if it's a Mac app compatibility test type otherwise false</returns>
        public static bool IsMacAppCompatType(this TestType testType)
        {
            return (appCompatTests.Contains(testType) && MacTestTypes().Contains(testType));
        }

        /// <summary>
        /// Extension method for TestType to check if it's a Mobile best practice test type
        /// </summary>
        /// <returns>True if it's a mobile best practice test type otherwise false</returns>
        public static bool IsMobileBestPractice(this TestType testType)
        {
            return (bestPracticeTests.Contains(testType) && mobileTests.Contains(testType));
        }

        /// <summary>
        /// Extension method for TestType to check if it's an Mac best practice test type
        /// </summary>
        /// <returns>True if it's a Mac best practice test type otherwise false</returns>
        public static bool IsMacBestPracticeType(this TestType testType)
        {
            return (bestPracticeTests.Contains(testType) && MacTestTypes().Contains(testType));
        }

        /// <summary>
        /// Extension method for TestType to check wether Mobile Pack licensing is required
        /// </summary>
        /// <returns>True if it's an mobile test type otherwise false</returns>
        public static bool RequiresMobilePack(this TestType testType)
        {
            return mobileTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check wether Virtualization Pack licensing is required
        /// </summary>
        /// <returns>True if it's an virtualization test type otherwise false</returns>
        public static bool RequiresVirtPack(this TestType testType)
        {
            return virtualTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check wether AppCompat Pack licensing is required
        /// </summary>
        /// <returns>True if it's an application test type otherwise false</returns>
        public static bool RequiresAppCompatPack(this TestType testType)
        {
            return appCompatTests.Contains(testType);
        }

        /// <summary>
        /// Extension method for TestType to check wether app test is licensed
        /// </summary>
        /// <returns>True if the test is licensed otherwise false</returns>
        public static bool IsLicensed(this TestType testType)
        {
            // A test never bucketed, such as ttUnknown or one skipped in the static constructor,
            // reports as licensed.
            return !unlicensedTests.Contains(testType);
        }

        #endregion
    }
}
