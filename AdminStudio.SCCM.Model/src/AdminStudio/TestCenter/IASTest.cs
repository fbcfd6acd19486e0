/*
 * Describes one test as a set of read-write properties plus a SaveTest call, and defines the enums
 * that go with tests: an enabled/disabled switch declared twice under different names, and
 * eRuleSet, which names compatibility rule sets by explicit integer values. Several properties
 * that carry status or flags are typed int rather than as these enums, so nothing in the interface
 * ties them to a particular enum's members. Every eRuleSet number is given explicitly, which lets
 * declaration order differ from numeric order and leaves gaps between groups.
 */
using AdminStudio.Utilities;
using AdminStudio.Utilities.TestCenter;

namespace AdminStudio.TestCenter
{
    public interface IASTest
    {
        TestType TestType { get;set; }

        string TestIdInternal { get;set; }

        string TestIdExternal { get;set; }

        string TestName { get;set; }

        string TestBriefDescription { get;set; }

        string TestDescription { get;set; }

        string TestFailureMessage { get;set; }

        string TestSource { get;set; }

        /// <summary>
        /// A plain int, so nothing here limits the value to the members of an enum; any int can be
        /// set and callers must cast when they want an enum value.
        /// </summary>
        int TestStatus { get;set; }

        string TestHelpURL { get;set; }

        int TestETR { get;set; }

        ASTestCategory ParentCategory { get;set; }

        FixType AvailableFixes { get;set; }

        FixType DefaultFix { get;set; }

        void SaveTest();

        /// <summary>
        /// Also an int rather than eBestPractice, so an assigned eBestPractice needs an explicit
        /// cast and any other integer is accepted as well.
        /// </summary>
        int IsBestPracticeACE { get;set; }

        int Oid { get; set; }

        int ComplianceLevelId { get; set; }
    }

    /// <summary>
    /// Has the same member names and values as eTestStatus, but the two are distinct types, so
    /// turning a value of one into the other needs an explicit cast.
    /// </summary>
    public enum eBestPractice
    {
        tsDisabled  = 0,
        tsEnabled   = 1,
    }

    /// <summary>
    /// Each Description text is a display label read through System.ComponentModel reflection,
    /// while Enum.ToString gives the member name such as rsWindowsEdge. Any code that converts
    /// integers to this enum depends on these exact numbers, so changing one changes which rule set
    /// an existing integer means.
    /// </summary>
    public enum eRuleSet
    {
        /// <summary>
        /// Being 0, rsUnknown is what default(eRuleSet) and an unassigned field hold.
        /// </summary>
        [System.ComponentModel.Description("Unknown")]     
        rsUnknown                               = 0,
        [System.ComponentModel.Description("Windows 7 32-bit Compatibility")]
        rsWindows7_32BitCompatibility           = 1,
        [System.ComponentModel.Description("Windows 7 64-bit Compatibility")]
        rsWindows7_64BitCompatibility           = 2,
        [System.ComponentModel.Description("Windows Server 2008 R2 Compatibility")]
        rsWindowsServer2008R2Compatibility      = 3,
        [System.ComponentModel.Description("Windows Internet Explorer 8 Compatibility")]     
        rsWindowsInternetExplorer8Compatibility = 4,
        [System.ComponentModel.Description("Windows Internet Explorer 9 Compatibility")]
        rsWindowsInternetExplorer9Compatibility = 5,
        [System.ComponentModel.Description("Windows 8 Consumer Preview 32-bit Compatibility")]
        rsWindows8ConsumerPreview32Compatibility = 6,
        [System.ComponentModel.Description("Windows 8 Consumer Preview 64-bit Compatibility")]
        rsWindows8ConsumerPreview64Compatibility = 7,
        [System.ComponentModel.Description("Windows Internet Explorer 10 Consumer Preview")]
        rsWindowsInternetExplorer10ConsumerPreview = 8,
        [System.ComponentModel.Description("Windows Server 2012 Release Candidate")]
        rsWindowsServer2012ReleaseCandidate = 9,
        [System.ComponentModel.Description("Windows 8 R1 32-bit Compatibility")]
        rsWindows8R1_32BitCompatibility = 10,
        [System.ComponentModel.Description("Windows 8 R1 64-bit Compatibility")]
        rsWindows8R1_64BitCompatibility = 11,

        [System.ComponentModel.Description("Windows Server 2012 R2")]
        rsWindowsServer2012R2 = 12,
        [System.ComponentModel.Description("Windows Internet Explorer 11")]
        rsWindowsInternetExplorer11 = 13,

        /// <summary>
        /// The mobile groups run contiguously from 14 up to 22, and Android resumes at 25 because
        /// 23 and 24 go to the Windows 10 1809 members declared further down.
        /// </summary>
        [System.ComponentModel.Description("Apple iOS 6 for iPhone, iPad, iPod")]        
        rsApple_iOS6            = 14,
        [System.ComponentModel.Description("Apple iOS 7 32-bit for iPhone, iPad, iPod")]
        rsApple_iOS7_32Bit      = 15,
        [System.ComponentModel.Description("Apple iOS 7 64-bit for iPhone, iPad, iPod")]
        rsApple_iOS7_64Bit      = 16,
        [System.ComponentModel.Description("Apple iOS 8 32-bit for iPhone, iPad, iPod")]
        rsApple_iOS8_32Bit      = 17,
        [System.ComponentModel.Description("Apple iOS 8 64-bit for iPhone, iPad, iPod")]
        rsApple_iOS8_64Bit      = 18,

        [System.ComponentModel.Description("Google Android 4.1 Jellybean")] 
        rsAndroid_Jellybean     = 19,
        [System.ComponentModel.Description("Google Android 4.2 Jellybean")] 
        rsAndroid_Jellybean_MR1 = 20,
        [System.ComponentModel.Description("Google Android 4.3 Jellybean")] 
        rsAndroid_Jellybean_MR2 = 21,
        [System.ComponentModel.Description("Google Android 4.4 KitKat")] 
        rsAndroid_Kitkat        = 22,
        [System.ComponentModel.Description("Google Android 5.0 Lollipop")] 
        rsAndroid_Lollipop		= 25,
        [System.ComponentModel.Description("Google Android 6.0 Marshmallow")] 
        rsAndroid_Marshmallow	= 26,
        [System.ComponentModel.Description("Google Android 7.0 Nougat")] 
        rsAndroid_Nougat		= 27,

        /// <summary>
        /// Values 28 through 31 belong to no member, so Enum.IsDefined returns false for them and a
        /// cast from them gives an unnamed value.
        /// </summary>
        [System.ComponentModel.Description("Windows Phone 8")]  
        rsWindows_Phone8        = 32,
        [System.ComponentModel.Description("Windows Phone 10")]  
        rsWindows_Phone10       = 33,

        /// <summary>
        /// Edge at 34, the iOS 9 and 10 members at 35 to 38 and Windows Server 2016 at 39 close the
        /// low range.
        /// </summary>
        [System.ComponentModel.Description("Windows Microsoft Edge")]
        rsWindowsEdge	= 34,


        [System.ComponentModel.Description("Apple iOS 9 32-bit for iPhone, iPad, iPod")]
        rsApple_iOS9_32Bit		= 35,
        [System.ComponentModel.Description("Apple iOS 9 64-bit for iPhone, iPad, iPod")]
        rsApple_iOS9_64Bit		= 36,
        [System.ComponentModel.Description("Apple iOS 10 32-bit for iPhone, iPad, iPod")]
        rsApple_iOS10_32Bit     = 37,
        [System.ComponentModel.Description("Apple iOS 10 64-bit for iPhone, iPad, iPod")]
        rsApple_iOS10_64Bit     = 38,

        [System.ComponentModel.Description("Windows Server 2016")]
        rsWindowsServer2016     = 39,

        // Windows 10 OS Rulesets
        [System.ComponentModel.Description("Windows 10 1809 32-bit Compatibility")]
        rsWindows101809_32BitCompatibility   = 23,
        /// <summary>
        /// The 32-bit entry above takes 23 and this one 24, between KitKat (22) and Lollipop (25);
        /// since Enum.GetValues sorts by value, these two come out there rather than after Windows
        /// Server 2016, where they are declared.
        /// </summary>
        [System.ComponentModel.Description("Windows 10 1809 64-bit Compatibility")]
        rsWindows101809_64BitCompatibility   = 24,

        /// <summary>
        /// This block uses 203 to 210 in pairs, the 32-bit entry on the odd number and the 64-bit
        /// one on the next even number, for example 1903 at 209 and 210; values 200 to 202 are
        /// unused, and 1809 sits outside this range at 23 and 24, so a test such as value &gt;= 203
        /// would miss it.
        /// </summary>
        [System.ComponentModel.Description("Windows 10 1703 32-bit Compatibility")]
        rsWindows101703_32BitCompatibility   = 203,
        [System.ComponentModel.Description("Windows 10 1703 64-bit Compatibility")]
        rsWindows101703_64BitCompatibility   = 204,
        [System.ComponentModel.Description("Windows 10 1709 32-bit Compatibility")]
        rsWindows101709_32BitCompatibility   = 205,
        [System.ComponentModel.Description("Windows 10 1709 64-bit Compatibility")]
        rsWindows101709_64BitCompatibility   = 206,
        [System.ComponentModel.Description("Windows 10 1803 32-bit Compatibility")]
        rsWindows101803_32BitCompatibility   = 207,
        [System.ComponentModel.Description("Windows 10 1803 64-bit Compatibility")]
        rsWindows101803_64BitCompatibility   = 208,
        [System.ComponentModel.Description("Windows 10 1903 32-bit Compatibility")]
        rsWindows101903_32BitCompatibility   = 209,
        [System.ComponentModel.Description("Windows 10 1903 64-bit Compatibility")]
        rsWindows101903_64BitCompatibility   = 210,

        /// <summary>
        /// Rule sets the test package maps to test types that the members above don't cover; they take
        /// their own range from 300 upward.
        /// </summary>
        [System.ComponentModel.Description("Windows 7 SP1 Compatibility")]
        rsWindows7SP1 = 300,
        /// <summary>
        /// Values from 300 to 318 are contiguous, so a new member in this group would take 319
        /// unless it reuses a gap.
        /// </summary>
        [System.ComponentModel.Description("Windows 10 Compatibility")]
        rsWindows10 = 301,
        [System.ComponentModel.Description("Windows Vista Compatibility")]
        rsWindowsVista = 302,
        [System.ComponentModel.Description("Windows Server 2008 Compatibility")]
        rsWindowsServer2008 = 303,
        [System.ComponentModel.Description("Desktop Upgrade Assessment")]
        rsDesktopUpgradeAssessment = 304,
        [System.ComponentModel.Description("Package Operating System Compatibility")]
        rsPackageOSCompatibility = 305,
        [System.ComponentModel.Description("Google Chrome Compatibility")]
        rsChrome = 306,
        [System.ComponentModel.Description("Mozilla Firefox Compatibility")]
        rsFirefox = 307,
        [System.ComponentModel.Description("Apple Safari Compatibility")]
        rsSafari = 308,
        [System.ComponentModel.Description("Opera Compatibility")]
        rsOpera = 309,
        [System.ComponentModel.Description("Open Registry (Global)")]
        rsOpenRegistryGlobal = 310,
        [System.ComponentModel.Description("Open Registry (User)")]
        rsOpenRegistryUser = 311,
        [System.ComponentModel.Description("Open File Extensions with User Shell API")]
        rsOpenFileExtensionsWUserShellApi = 312,
        [System.ComponentModel.Description("Open Operating System References")]
        rsOpenOSReferences = 313,
        [System.ComponentModel.Description("External Tools")]
        rsExternalTools = 314,
        [System.ComponentModel.Description("Open Driver Loader (Folder Based API)")]
        rsOpenDriverLoaderFolderBasedApi = 315,
        [System.ComponentModel.Description("Open Driver Loader (Public API)")]
        rsOpenDriverLoaderPublicApi = 316,
        [System.ComponentModel.Description("Windows Server 2012 Deployability")]
        rsWindowsServer2012Deployability = 317,
        [System.ComponentModel.Description("Windows 10 Deployability")]
        rsWindows10Deployability = 318
    }

    /// <summary>
    /// Declared on one line with the same two members as eBestPractice; 0 is tsDisabled, so
    /// default(eTestStatus) means disabled.
    /// </summary>
    public enum eTestStatus { tsDisabled = 0, tsEnabled = 1 }
}
