using System.Dynamic;
using System.ComponentModel;
using System.Management;

namespace AdminStudio.Utilities
{
    /// <summary>
    /// Not marked [Flags], and several values share bits: eptMSU is 0x0005, the bits of eptOSC
    /// (0x1) and eptNCP (0x4), so compare whole values rather than masking. An unset field reads 0,
    /// which is eptMSI.
    /// </summary>
    public enum PackageType : int
    {
        [Description("Unknown")]
        eptUnknown = -1,
        [Description("msi")]
        eptMSI = 0x0000,    // MSI Package
        [Description("osc")]
        eptOSC = 0x0001,    // OSCode Package
        [Description("exe")]
        eptEXE = 0x0002,    // EXE Package
        [Description("ncp")]
        eptNCP = 0x0004,    // Network Client Profile
        [Description("msu")]
        eptMSU = 0x0005,    // MSU Package
        /// <summary>
        /// A Description may list several extensions separated by commas, and some ("thinapp 5",
        /// "project centennial appx") are labels rather than extensions.
        /// </summary>
        [Description("sft,osd,appv")]
        eptAppV = 0x0018,   //sft and osd formats
        [Description("profile")]
        eptCitrix = 0x0028, //profile format
        [Description("thinapp")]
        eptThinApp = 0x0048, // dat file format    bit mask is binary 01001000
        [Description("thinapp 5")]
        eptThinApp5 = 0x0408, // dat file format
        [Description("html")]
        eptWebApp = 0x0400, //html
        [Description("appx")]
        eptAppx = 0x0800, //appx
        [Description("ipa")]
        eptIOS = 0x1000, // Apple iOS Application Format
        [Description("ipsw")]
        eptIPSW = 0x2000, //ipsw
        [Description("apk")]
        eptAPK = 0x4000, //apk
        [Description("plist,mobileconfig")]
        eptEnterprisePolicy = 0x8000, //Mobile policy and iOS Policy
        /// <summary>
        /// The dl variants keep a distinct Description and carry the extension they share in
        /// CustomDescription.
        /// </summary>
        [Description("ipadl"), CustomDescription("ipa")]
        eptIOSDL = 0x10000, // iOS_universaldeploy
        [Description("apkdl"), CustomDescription("apk")]
        eptAPKDL = 0x20000,// //UniversalDeploy Android apk 
        [Description("appxdl"), CustomDescription("appx")]
        eptAPPXDL = 0x40000, //All Appx and UAP packages
        [Description("xapdl")]
        eptXAPDL = 0x80000, // Windows Phone
        [Description("zip")]
        eptWebDeploy = 0x100000, //zip web deploy packages 
        [Description("pkg")]
        eptPKG = 0x200000, // Apple Mac Package
        [Description("dmg")]
        eptDMG = 0x400000, //Apple DMG pkg with app
        [Description("appdl")]
        eptAppDL = 0x800000, // AppAnalysisPackage is UniversalDeploy.
        [Description("project centennial appx")]
        eptAppxC = 0x1000000,//Project Centennial packages
        [Description("ps1")]
        eptPS1 = 0x2000000,//PowerShell script
        [Description("msix")]
        eptMSIX = 0x4000000,//MSIX package
        /// <summary>
        /// Kinds the data layer's repository and test code name and the members above don't cover.
        /// The file kinds take the next free bits; the labels that are no file kind (a virtual MSI,
        /// suite views, an appx kept in the cloud) take values below eptUnknown.
        /// </summary>
        [Description("msp")]
        eptMSP = 0x8000000, // Windows Installer patch
        [Description("cab")]
        eptCAB = 0x10000000, // cabinet file
        [Description("swd")]
        eptSWD = 0x20000000, // software distribution package file
        [Description("xap")]
        eptXAP = 0x40000000, // Windows Phone package
        [Description("msi virtual")]
        eptMsiVirtual = -2, // MSI wrapped virtual package
        [Description("package view")]
        eptPackageView = -3, // suite package view
        [Description("msi package view")]
        eptMSIPackageView = -4, // MSI suite package view
        [Description("appx in cloud")]
        eptAPPXInCloud = -5, // appx package kept in the cloud
    }

}
