/*
 * Lists every kind of test as a TestType member. Each member is tagged with a short Description
 * code, and most also carry a TestDescription that gives a display name, a TestCategory, a
 * TestPlatform, a platform label and, for some members, one more number. TestCategory and
 * TestPlatform hold the values those attributes take; each puts unknown at -1, so its first real
 * member is 0. Members up to ttW190364 mostly get their values by counting on from the member
 * before, while every later member is numbered explicitly. Attributes are metadata, so a changed
 * string or category still compiles and shows up only in what reflection reads from them.
 */
using System.ComponentModel;
using AdminStudio.Utilities;

namespace AdminStudio.Utilities
{
    /// <summary>
    /// Values are fixed by counting from the last explicit value. ttVDA = 23 leaves 22 unused, and
    /// ttW170332 = 64 and ttW170364 = 68 leave 63 and 67 unused. Inserting a member inside a
    /// counted run shifts every later member up to the next explicit value; for example, a member
    /// added before ttIE8 would move ttIE8 from 6 to 7 and ttAppV5 from 21 to 22.
    /// </summary>
    public enum TestType
    {
        /// <summary>
        /// ttUnknown is -1 and has no attributes, so ttACE counts on to 0 and default(TestType) is
        /// ttACE, not ttUnknown.
        /// </summary>
        ttUnknown = -1,

        /// <summary>
        /// ttACE is 0, and the members after it count up one by one: ttICE is 1, ttWTS is 2 and
        /// ttW732 is 3.
        /// </summary>
        [Description("ACE")]
        [TestDescription("Windows Installer Best Practices", TestCategory.BestPractice,
            TestPlatform.Desktop, "Windows")]
        ttACE,          // ACE_XP, was Validation ICE Tests (VICE_Windows Installer100)

        /// <summary>
        /// Has the same category, BestPractice, and platform, Desktop, as ttACE, so only the name,
        /// the Description and the display name tell the two apart.
        /// </summary>
        [Description("ICE")]
        [TestDescription("Windows Installer Internal Consistency Evaluators", TestCategory.BestPractice,
            TestPlatform.Desktop, "Windows")]
        ttICE,      // Windows Installer Server 2003 (VICE_Windows InstallerServer2003100)

        /// <summary>
        /// One of two RemoteApp members, together with ttMAS further down; ttWTS uses the Desktop
        /// platform and ttMAS uses Server.
        /// </summary>
        [Description("WTS")]
        [TestDescription("Windows Installer Terminal Service Best Practices", TestCategory.RemoteApp,
            TestPlatform.Desktop, "Windows")]
        ttWTS,        // Validation TSE Tests

        /// <summary>
        /// The first member with the fifth TestDescription argument. Only the Windows desktop and
        /// server members of AppCompat pass it, and no two of them use the same value.
        /// </summary>
        [Description("W732")]
        [TestDescription("Windows 7 32-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 7", 11)]
        ttW732,       // Compatibility Windows 7 32-bit Tests (was ttI386WINXPOSTests, VICEXP_Windows 7 100)

        /// <summary>
        /// Shares the platform label "Windows 7" with ttW732 and differs in display name,
        /// Description and fifth argument (51 here, 11 there).
        /// </summary>
        [Description("W764")]
        [TestDescription("Windows 7 64-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 7", 51)]
        ttW764,       // Compatibility Windows 7 64-bit Tests (was ttAMD64WINXPOSTests, VICEXP64_Windows 7 100)

        /// <summary>
        /// ttWR2 is 5 and uses the Server platform; the server compatibility members ttWR2, ttW2K12
        /// and ttW2K16 pass 1, 2 and 3 as the fifth argument.
        /// </summary>
        [Description("WR2")]
        [TestDescription("Windows Server 2008 R2", TestCategory.AppCompat,
            TestPlatform.Server, "Windows Server 2008 R2", 1)]
        ttWR2,        // Windows Server 2008 Rel 2 (VICE_W2K8X64100)

        /// <summary>
        /// The first of five Browser members: ttIE8, ttIE9, ttIE10, ttIE11 and ttEdge. All of them
        /// use Desktop with the label "Windows".
        /// </summary>
        [Description("IE8")]
        [TestDescription("Internet Explorer 8", TestCategory.Browser,
            TestPlatform.Desktop, "Windows")]
        ttIE8,        // Browser Based Tests

        [Description("IE9")]
        [TestDescription("Internet Explorer 9", TestCategory.Browser,
            TestPlatform.Desktop, "Windows")]
        ttIE9,        // Browser Based Tests

        /// <summary>
        /// ttW832 is 8 and ttW864 is 9, with fifth arguments 12 and 52.
        /// </summary>
        [Description("W832")]
        [TestDescription("Windows 8.1 32-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 8.1", 12)]
        ttW832,       // Compatibility Windows 8.1 32-bit Tests (VICEXP_Windows 8.1w100)

        [Description("W864")]
        [TestDescription("Windows 8.1 64-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 8.1", 52)]
        ttW864,       // Compatibility Windows 8.1 64-bit Tests (VICEXP64_Windows 8.1w100)

        /// <summary>
        /// ttACE_CONFLICTS is 10 and is one of four Conflict members, with ttACE_AppV_Conflict,
        /// ttACE_Custom_Conflict and ttACE_AppV_Custom_Conflict; the two AppV members use Virtual,
        /// and the other two use Desktop.
        /// </summary>
        [Description("ACE_CONFLICTS")]
        [TestDescription("Windows Installer Conflicts", TestCategory.Conflict,
            TestPlatform.Desktop, "Windows")]
        ttACE_CONFLICTS,  // Windows Installer Conflict Tests (VICE_WI_Conflicts100)

        /// <summary>
        /// ttAppV is 11 and is the first of seven VirtReady members: ttAppV, ttThinApp, ttXenApp,
        /// ttServerAppV, ttAppV5, ttVDA and ttThinApp5. All seven use the Virtual platform.
        /// </summary>
        [Description("AppV")]
        [TestDescription("AppV Readiness", TestCategory.VirtReady,
            TestPlatform.Virtual, "Windows")]
        ttAppV,       // AppV Readiness

        [Description("ThinApp")]
        [TestDescription("ThinApp Readiness", TestCategory.VirtReady,
            TestPlatform.Virtual, "Windows")]
        ttThinApp,    // ThinApp Readiness

        [Description("XenApp")]
        [TestDescription("XenApp Readiness", TestCategory.VirtReady,
            TestPlatform.Virtual, "Windows")]
        ttXenApp,     // XenApp Readiness

        /// <summary>
        /// Despite "Server" in its name, this member's platform is Virtual; the platform comes from
        /// the attribute, not from the name.
        /// </summary>
        [Description("ServerAppV")]
        [TestDescription("Server AppV Readiness", TestCategory.VirtReady,
            TestPlatform.Virtual, "Windows")]
        ttServerAppV, // Server AppV Readiness

        [Description("ACE_CUSTOM")]
        [TestDescription("Windows Installer Custom Best Practices", TestCategory.BestPractice,
            TestPlatform.Desktop, "Windows")]
        ttACE_Custom,         // Custom best practice test

        /// <summary>
        /// ttIE10 is 16 and sits between best-practice members, so the members of a category do not
        /// hold adjacent values, and grouping by category has to go through the attribute.
        /// </summary>
        [Description("IE10")]
        [TestDescription("Internet Explorer 10", TestCategory.Browser,
            TestPlatform.Desktop, "Windows")]
        ttIE10,           // Browser Based Tests

        /// <summary>
        /// ttACE_AppV_Quality is 17 and, like ttACE, belongs to BestPractice, but it uses the
        /// Virtual platform instead of Desktop.
        /// </summary>
        [Description("ACE_AppV_Quality")]
        [TestDescription("Microsoft App-V Best Practices", TestCategory.BestPractice,
            TestPlatform.Virtual, "Windows")]
        ttACE_AppV_Quality,       // AppV vertical quality tests 

        [Description("ACE_AppV_Conflict")]
        [TestDescription("Microsoft App-V Conflicts", TestCategory.Conflict,
            TestPlatform.Virtual, "Windows")]
        ttACE_AppV_Conflict,      // AppV more quality tests that are more like conflict tests

        [Description("W2K12")]
        [TestDescription("Windows Server 2012", TestCategory.AppCompat,
            TestPlatform.Server, "Windows Server 2012 R2", 2)]
        ttW2K12,      // Windows Server 2012

        [Description("ACE_Custom_Conflict")]
        [TestDescription("Windows Installer Custom Conflicts", TestCategory.Conflict,
            TestPlatform.Desktop, "Windows")]
        ttACE_Custom_Conflict,    // Custom conflict test

        /// <summary>
        /// ttAppV5 is 21, and the next member is set explicitly to 23, so casting 22 to TestType
        /// gives a value with no name.
        /// </summary>
        [Description("AppV5")]
        [TestDescription("AppV 5.x Readiness", TestCategory.VirtReady,
            TestPlatform.Virtual, "Windows")]
        ttAppV5,

        /// <summary>
        /// The counting restarts here: ttIOS632 is 24, and so on up to
        /// ttMSIXConversionCompatibility at 62.
        /// </summary>
        [Description("VDA")]
        [TestDescription("Virtual Desktop Assessment", TestCategory.VirtReady,
            TestPlatform.Virtual, "Windows")]
        ttVDA = 23,

        /// <summary>
        /// The mobile AppCompat members, for iOS, Android and Windows Phone, never pass the fifth
        /// argument.
        /// </summary>
        [Description("iOS632")]
        [TestDescription("Apple iOS 6", TestCategory.AppCompat,
            TestPlatform.Mobile, "iOS 6")]
        ttIOS632,

        /// <summary>
        /// ttIOS732 (25) and ttIOS764 (26) share the label "iOS 7" and differ only in display name
        /// and Description.
        /// </summary>
        [Description("iOS732")]
        [TestDescription("Apple iOS 7 32-bit", TestCategory.AppCompat,
            TestPlatform.Mobile, "iOS 7")]
        ttIOS732,

        [Description("iOS764")]
        [TestDescription("Apple iOS 7 64-bit", TestCategory.AppCompat,
            TestPlatform.Mobile, "iOS 7")]
        ttIOS764,

        [Description("iOS832")]
        [TestDescription("Apple iOS 8 32-bit", TestCategory.AppCompat,
            TestPlatform.Mobile, "iOS 8")]
        ttIOS832,

        [Description("iOS864")]
        [TestDescription("Apple iOS 8 64-bit", TestCategory.AppCompat,
            TestPlatform.Mobile, "iOS 8")]
        ttIOS864,

        /// <summary>
        /// The Android 4.x members run from 29 (4.1) to 32 (4.4), each with its own label.
        /// </summary>
        [Description("Android_4.1_JellyBean")]
        [TestDescription("Android 4.1 Jelly Bean", TestCategory.AppCompat,
            TestPlatform.Mobile, "Android 4.1")]
        ttAndroid4Dot1JellyBean,

        [Description("Android_4.2_JellyBean")]
        [TestDescription("Android 4.2 Jelly Bean", TestCategory.AppCompat,
            TestPlatform.Mobile, "Android 4.2")]
        ttAndroid4Dot2JellyBean,

        [Description("Android_4.3_JellyBean")]
        [TestDescription("Android 4.3 Jelly Bean", TestCategory.AppCompat,
            TestPlatform.Mobile, "Android 4.3")]
        ttAndroid4Dot3JellyBean,

        [Description("Android_4.4_KitKat")]
        [TestDescription("Android 4.4 KitKat", TestCategory.AppCompat,
            TestPlatform.Mobile, "Android 4.4")]
        ttAndroid4Dot4KitKat,

        /// <summary>
        /// ttMAC_iOS_Quality is 33 and uses the Mobile platform with the label "iOS", despite the
        /// MAC in its name.
        /// </summary>
        [Description("MAC_iOS_Quality")]
        [TestDescription("Apple Best Practices", TestCategory.BestPractice,
            TestPlatform.Mobile, "iOS")]
        ttMAC_iOS_Quality,          // Apple (ITMS, IPA, IPSW) best practices for mobility

        [Description("IE11")]
        [TestDescription("Internet Explorer 11", TestCategory.Browser,
            TestPlatform.Desktop, "Windows")]
        ttIE11,           // Browser Based Tests

        [Description("Android_Quality")]
        [TestDescription("Android Best Practices", TestCategory.BestPractice,
            TestPlatform.Mobile, "Android")]
        ttAndroid_Quality,          // Android best practices for mobility

        /// <summary>
        /// ttApple_Risk_Assessment is 36 and is one of five RiskAssessment members: the Apple,
        /// Android and Windows Mobile members use Mobile, while ttMacOSRiskAssessment and
        /// ttWinRiskAssessment use Desktop.
        /// </summary>
        [Description("Apple_Risk_Assessment")]
        [TestDescription("Apple Mobile Risk Assessment", TestCategory.RiskAssessment,
            TestPlatform.Mobile, "iOS")]
        ttApple_Risk_Assessment,    // Apple risk

        [Description("Android_Risk_Assessment")]
        [TestDescription("Android Mobile Risk Assessment", TestCategory.RiskAssessment,
            TestPlatform.Mobile, "Android")]
        ttAndroid_Risk_Assessment,  // Android risk


        [Description("ThinApp 5")]
        [TestDescription("ThinApp 5 Virtualization Readiness", TestCategory.VirtReady,
            TestPlatform.Virtual, "Windows")]
        ttThinApp5,    // ThinApp Readiness

        /// <summary>
        /// ttWebDeploy is 39 and is the only BestPractice member on the Server platform.
        /// </summary>
        [Description("Web Deployment")]
        [TestDescription("Web Deployment", TestCategory.BestPractice,
            TestPlatform.Server, "Windows")]
        ttWebDeploy,    // Web Deployment

        /// <summary>
        /// ttW180932 is 40 and ttW180964 is 41, with fifth arguments 17 and 57. The other Windows
        /// 10 members come later, from 64 on, so these values do not follow the release order.
        /// </summary>
        [Description("W180932")]
        [TestDescription("Windows 10 1809 (and 2019 LTSC) 32-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 10 1809 (and 2019 LTSC)", 17)]
        ttW180932,      // W10 32-bit

        [Description("W180964")]
        [TestDescription("Windows 10 1809 (and 2019 LTSC) 64-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 10 1809 (and 2019 LTSC)", 57)]
        ttW180964,      // W10 64-bit

        [Description("Android_5.0_Lollipop")]
        [TestDescription("Android 5.0 Lollipop", TestCategory.AppCompat,
            TestPlatform.Mobile, "Android 5.0")]
        ttAndroid5Dot0Lollipop,

        /// <summary>
        /// ttMAS is 43 and is the RemoteApp member on the Server platform.
        /// </summary>
        [Description("MAS")]
        [TestDescription("Microsoft Azure", TestCategory.RemoteApp,
            TestPlatform.Server, "Windows")]
        ttMAS,

        /// <summary>
        /// ttWinApp_Risk_Assessment is 44, followed by ttWinPhone8 at 45 and ttWinPhone10 at 46,
        /// all on Mobile.
        /// </summary>
        [Description("Windows_Mobile_Risk_Assessment")]
        [TestDescription("Windows Mobile Risk Assessment", TestCategory.RiskAssessment,
            TestPlatform.Mobile, "Windows Phone")]
        ttWinApp_Risk_Assessment,   // winphone

        [Description("WinPhone8")]
        [TestDescription("Windows Phone 8", TestCategory.AppCompat,
            TestPlatform.Mobile, "Windows Phone 8")]
        ttWinPhone8,

        [Description("WinPhone10")]
        [TestDescription("Windows Phone 10", TestCategory.AppCompat,
            TestPlatform.Mobile, "Windows Phone 10")]
        ttWinPhone10,

        /// <summary>
        /// ttEdge is 47 and is the last Browser member; ttIE11 sits at 34.
        /// </summary>
        [Description("Edge")]
        [TestDescription("Microsoft Edge", TestCategory.Browser,
            TestPlatform.Desktop, "Windows")]
        ttEdge,     // Browser Based Tests

        [Description("ACE_AppV_Custom")]
        [TestDescription("Microsoft App-V Custom Best Practices", TestCategory.BestPractice,
            TestPlatform.Virtual, "Windows")]
        ttACE_AppV_Custom,

        [Description("ACE_AppV_Custom_Conflict")]
        [TestDescription("Microsoft App-V Custom Conflicts", TestCategory.Conflict,
            TestPlatform.Virtual, "Windows")]
        ttACE_AppV_Custom_Conflict,

        /// <summary>
        /// ttMacOSX10Dot11ElCapitan is 50. Every Mac member with a TestDescription uses the Desktop
        /// platform, because TestPlatform has no separate Mac value.
        /// </summary>
        [Description("MAC10.11")]
        [TestDescription("Mac OS X 10.11 El Capitan", TestCategory.AppCompat,
            TestPlatform.Desktop, "Mac OS X 10.11")]
        ttMacOSX10Dot11ElCapitan,

        [Description("MAC")]
        [TestDescription("Mac best practices", TestCategory.BestPractice,
            TestPlatform.Desktop, "Mac OS")]
        ttMacBestPractices, // MAC_Quality
        
        [Description("MAC10.12")]
        [TestDescription("macOS 10.12 Sierra", TestCategory.AppCompat,
            TestPlatform.Desktop, "macOS 10.12")]
        ttMacOS10Dot12Sierra,

         /// <summary>
         /// The iOS 9 and iOS 10 members take 53 to 56, each 32-bit member directly before its
         /// 64-bit member.
         /// </summary>
         [Description("iOS932")]
        [TestDescription("Apple iOS 9 32-bit", TestCategory.AppCompat,
            TestPlatform.Mobile, "iOS 9")]
        ttIOS932,

        [Description("iOS964")]
        [TestDescription("Apple iOS 9 64-bit", TestCategory.AppCompat,
            TestPlatform.Mobile, "iOS 9")]
        ttIOS964,

        [Description("iOS1032")]
        [TestDescription("Apple iOS 10 32-bit", TestCategory.AppCompat,
            TestPlatform.Mobile, "iOS 10")]
        ttIOS1032,

        [Description("iOS1064")]
        [TestDescription("Apple iOS 10 64-bit", TestCategory.AppCompat,
            TestPlatform.Mobile, "iOS 10")]
        ttIOS1064,

        /// <summary>
        /// ttAndroid6Dot0Marshmallow is 57 and ttAndroid7Dot0Nougat is 58.
        /// </summary>
        [Description("Android_6.0_Marshmallow")]
        [TestDescription("Android 6.0 Marshmallow", TestCategory.AppCompat,
            TestPlatform.Mobile, "Android 6.0")]
        ttAndroid6Dot0Marshmallow,

        [Description("Android_7.0_Nougat")]
        [TestDescription("Android 7.0 Nougat", TestCategory.AppCompat,
            TestPlatform.Mobile, "Android 7.0")]
        ttAndroid7Dot0Nougat,
        
        /// <summary>
        /// ttMacOSRiskAssessment is 59 and uses Desktop with the label "Mac OS".
        /// </summary>
        [Description ("MACOSRA")]
        [TestDescription("Mac OS Risk Assessment", TestCategory.RiskAssessment,
            TestPlatform.Desktop, "Mac OS")]
        ttMacOSRiskAssessment,
        
        /// <summary>
        /// ttW2K16 is 60 and passes 3 as its fifth argument, after 1 for ttWR2 and 2 for ttW2K12.
        /// </summary>
        [Description("W2K16")]
        [TestDescription("Windows Server 2016", TestCategory.AppCompat,
            TestPlatform.Server, "Windows Server 2016", 3)]
        ttW2K16,      
        
        /// <summary>
        /// ttWinRiskAssessment is 61.
        /// </summary>
        [Description("WINOSRA")]
        [TestDescription("Windows Risk Assessment", TestCategory.RiskAssessment,
            TestPlatform.Desktop, "Windows")]
        ttWinRiskAssessment,

        /// <summary>
        /// ttMSIXConversionCompatibility is 62 and the only member of its category. It is also the
        /// only member with a TestDescription but no Description, so reading a Description from it
        /// finds none.
        /// </summary>
        [TestDescription("MSIX Conversion Compatibility", TestCategory.MSIXConversionCompatibility,
            TestPlatform.Desktop, "Windows")]
        ttMSIXConversionCompatibility,

        /// <summary>
        /// Set explicitly to 64, which leaves 63 unused; ttW170932 and ttW180332 then count on to
        /// 65 and 66.
        /// </summary>
        [Description("W170332")]
        [TestDescription("Windows 10 1703 32-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 10 1703", 14)]
        ttW170332 = 64,      // W10 32-bit 

        [Description("W170932")]
        [TestDescription("Windows 10 1709 32-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 10 1709", 15)]
        ttW170932,      // W10 32-bit 

        [Description("W180332")]
        [TestDescription("Windows 10 1803 32-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 10 1803", 16)]
        ttW180332,      // W10 32-bit 

        /// <summary>
        /// Set explicitly to 68, which leaves 67 unused. For 1703, 1709 and 1803, each 64-bit value
        /// is 4 above its 32-bit one (64/68, 65/69, 66/70).
        /// </summary>
        [Description("W170364")]
        [TestDescription("Windows 10 1703 64-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 10 1703", 54)]
        ttW170364 = 68,      // W10 64-bit

        [Description("W170964")]
        [TestDescription("Windows 10 1709 64-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 10 1709", 55)]
        ttW170964,      // W10 64-bit

        [Description("W180364")]
        [TestDescription("Windows 10 1803 64-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 10 1803", 56)]
        ttW180364,      // W10 64-bit

        /// <summary>
        /// ttW190332 is 71 and ttW190364 is 72, adjacent, unlike the three pairs above.
        /// </summary>
        [Description("W190332")]
        [TestDescription("Windows 10 1903 32-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 10 1903", 18)]
        ttW190332,      // W10 32-bit

        [Description("W190364")]
        [TestDescription("Windows 10 1903 64-bit", TestCategory.AppCompat,
            TestPlatform.Desktop, "Windows 10 1903", 58)]
        ttW190364,      // W10 64-bit

        /// <summary>
        /// Test types the data layer's test code names that the members above don't cover. They
        /// carry no TestDescription, so they belong to no test category (ASTestCategoryOf gives
        /// -1) and the category lists of TestTypeHelper leave them out. Values are explicit from
        /// 73 on, after ttW190364 (72).
        /// </summary>
        [Description("W7SP1")]
        ttW7SP1 = 73, // Windows 7 SP1 upgrade
        /// <summary>
        /// Every member from here on has an explicit value, so moving one of these lines changes no
        /// number.
        /// </summary>
        [Description("W8")]
        ttW8 = 74, // Windows 8 upgrade
        [Description("W10")]
        ttW10 = 75, // Windows 10 upgrade
        [Description("VISTA")]
        ttVista = 76, // Windows Vista upgrade
        [Description("W2K8")]
        ttW2K8 = 77, // Windows Server 2008 upgrade
        [Description("DUA")]
        ttDesktopUpgradeAssessment = 78, // desktop upgrade assessment
        [Description("OSCOMPAT")]
        ttOSCompatibility = 79, // package operating system compatibility
        /// <summary>
        /// ttChrome, ttFirefox, ttSafari and ttOpera take 80 to 83. They carry no TestDescription,
        /// so they sit outside the Browser category that ttIE8 to ttEdge belong to.
        /// </summary>
        [Description("Chrome")]
        ttChrome = 80, // Chrome compatibility
        [Description("Firefox")]
        ttFirefox = 81, // Firefox compatibility
        [Description("Safari")]
        ttSafari = 82, // Safari compatibility
        [Description("Opera")]
        ttOpera = 83, // Opera compatibility
        /// <summary>
        /// ttOpenRegistry is 84 and ttOpenRegistryUser is 85.
        /// </summary>
        [Description("OpenRegistry")]
        ttOpenRegistry = 84, // open registry, global
        [Description("OpenRegistryUser")]
        ttOpenRegistryUser = 85, // open registry, user
        [Description("OEFE")]
        ttOEFE = 86, // open file extensions with the user shell API
        [Description("OpenOSReferences")]
        ttOpenOSReferences = 87, // open operating system references
        [Description("ExternalTools")]
        ttExternalTools = 88, // external tools
        [Description("OpenDriverLoaderFolderBased")]
        ttOpenDriverLoaderFolderBased = 89, // open driver loader, folder based
        [Description("OpenDriverLoaderPublicApi")]
        ttOpenDriverLoaderPublicApi = 90, // open driver loader, public API
        /// <summary>
        /// The Active Directory members spread over 91 to 100 and are mixed with ttIssueSummary at
        /// 93 and ttVirtualizationActive at 95.
        /// </summary>
        [Description("W2K12ADDeploy")]
        ttW2K12ADDeployability = 91, // Windows Server 2012 Active Directory deployability
        [Description("W10ADDeploy")]
        ttW10ADDeployability = 92, // Windows 10 Active Directory deployability
        [Description("IssueSummary")]
        ttIssueSummary = 93, // issue summary
        [Description("ADDeploy")]
        ttADDeployability = 94, // Active Directory deployability
        [Description("VirtActive")]
        ttVirtualizationActive = 95, // active virtualization
        [Description("W2K12AD")]
        ttW2K12ActiveDirectory = 96, // Windows Server 2012 Active Directory
        [Description("W2K16AD")]
        ttW2K16ActiveDirectory = 97, // Windows Server 2016 Active Directory
        [Description("MSIValidation")]
        ttMSIValidation = 98, // Windows Installer validation
        [Description("ADVisibility")]
        ttADVisibility = 99, // Active Directory visibility
        [Description("ADUpgradeDetection")]
        ttADUpgradeDetection = 100, // Active Directory upgrade detection
        [Description("OSD")]
        ttOSD = 101, // OSD file checks
        [Description("PatchValidation")]
        ttPatchValidation = 102, // patch validation
        [Description("AdvertisementValidation")]
        ttAdvertisementValidation = 103, // advertisement validation
        [Description("QA")]
        ttQualityAssuranceChecks = 104, // quality assurance checks
        [Description("MSIHealth")]
        ttMSIPackageHealthCheck = 105, // Windows Installer package health check
        /// <summary>
        /// The four Mac OS X members take 106 to 109; unlike ttMacOSX10Dot11ElCapitan, they have no
        /// TestDescription.
        /// </summary>
        [Description("MACOSX_Properties")]
        ttMacOSXProperties = 106, // Mac OS X properties
        [Description("MACOSX_Sparseness")]
        ttMacOSXSparseness = 107, // Mac OS X sparseness
        [Description("MACOSX_Sandbox")]
        ttMacOSXSandbox = 108, // Mac OS X sandbox
        [Description("MACOSX_RemoteTarget")]
        ttMacOSXRemoteTarget = 109, // Mac OS X remote target
        [Description("Mobile_Quality")]
        ttMobileBestPractices = 110, // mobile best practices
        [Description("Mobile_Risk_Assessment")]
        ttMobileRiskAssessment = 111, // mobile risk assessment
        /// <summary>
        /// ttIOS11 is 112 and ttIOS12 is 113. Unlike the earlier iOS members, they carry only a
        /// Description and no AppCompat category.
        /// </summary>
        [Description("iOS11")]
        ttIOS11 = 112, // iOS 11 operating system compatibility
        [Description("iOS12")]
        ttIOS12 = 113, // iOS 12 operating system compatibility
        /// <summary>
        /// The conflict-like members from ttUpgrade (114) to ttSuiteConflict (117) have no
        /// TestDescription either, so they sit outside the Conflict category.
        /// </summary>
        [Description("Upgrade")]
        ttUpgrade = 114, // upgrade conflicts
        [Description("AdvancedUpgrade")]
        ttAdvancedUpgrade = 115, // advanced upgrade conflicts
        [Description("Fusion")]
        ttFusion = 116, // fusion (side-by-side) conflicts
        [Description("SuiteConflict")]
        ttSuiteConflict = 117, // suite conflicts
        [Description("AppDepDriverSig")]
        ttApplicationDepDriverSignature = 118, // application dependency driver signature
        [Description("PkgDepDriverSig")]
        ttPackageDepDriverSignature = 119, // package dependency driver signature
        /// <summary>
        /// ttMobileAndroid is 120, the highest value in the enum, so the next free value is 121. No
        /// two members share a Description text.
        /// </summary>
        [Description("MobileAndroid")]
        ttMobileAndroid = 120, // Android mobile checks


        /// <summary>
        /// Because the value is explicit, the member's place at the end does not matter; -2 sits
        /// below ttUnknown, and the member carries no attributes.
        /// </summary>
        UserDefined = -2 // results of every type, whatever test produced them
    }

    /// <summary>
    /// The values TestDescription takes for its category; unknown at -1 makes AppCompat 0 and
    /// MSIXConversionCompatibility 7.
    /// </summary>
    public enum TestCategory
    {
        /// <summary>
        /// default(TestCategory) is AppCompat, not unknown, because unknown is -1.
        /// </summary>
        unknown = -1,
        AppCompat,
        Browser,
        Conflict,
        BestPractice,
        RemoteApp,
        VirtReady,
        RiskAssessment,
        MSIXConversionCompatibility
    }

    /// <summary>
    /// The values TestDescription takes for its platform: Desktop is 0, Server 1, Mobile 2 and
    /// Virtual 3.
    /// </summary>
    public enum TestPlatform
    {
        /// <summary>
        /// default(TestPlatform) is Desktop, not unknown, because unknown is -1.
        /// </summary>
        unknown = -1,
        Desktop,
        Server,
        Mobile,
        Virtual
    }
}
