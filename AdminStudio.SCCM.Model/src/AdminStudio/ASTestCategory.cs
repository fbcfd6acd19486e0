/*
 * Models a test category in a tree. A category can belong to a test set and to a parent category,
 * and it holds its tests and subcategories through XPO associations. The string constants are
 * category names, grouped into static sets by product area. The protected Is* properties test Name
 * against those sets, and IsLicensed uses them to choose which license check decides whether the
 * category is available; names in no set count as licensed. SubCategories returns the child
 * categories sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;

using AdminStudio.Utilities;

namespace AdminStudio
{
	namespace TestCenter
	{
        public class ASTestCategory : XPObject
		{
		    /// <summary>
		    /// Category names are compared to Name exactly and case-sensitively, because the sets
		    /// use the default string comparer. A stored Name that differs in case or spacing falls
		    /// into no group and is treated as licensed.
		    /// </summary>
		    public const string STR_MicrosoftAppVBestPractices = "Microsoft App-V Best Practices";
		    public const string STR_MicrosoftAppVConflictTests = "Microsoft App-V Conflicts";
		    public const string STR_MicrosoftMsiConflicts = "Windows Installer Conflicts";
		    public const string STR_MicrosoftMsiBestPractices = "Windows Installer Best Practices";
		    public const string STR_Apple_iOS_Best_Practices = "Apple Best Practices";
		    public const string STR_INSTALLER_ANALYSIS = "Installer Analysis";
		    public const string STR_APP_RUNTIME_ANALYSIS = "Application Runtime Analysis";
		    public const string STR_Windows7_32Bit = "Windows 7 32-bit";
		    public const string STR_Windows7_64Bit = "Windows 7 64-bit";
		    public const string STR_WindowsServer2008R2 = "Windows Server 2008 R2";
		    public const string STR_Windows8_32Bit = "Windows 8 32-bit";
		    public const string STR_Windows8_64Bit = "Windows 8 64-bit";
		    public const string STR_W1703_32Bit = "Windows 10 1703 32-bit";
		    public const string STR_W1703_64Bit = "Windows 10 1703 64-bit";
		    public const string STR_W1709_32Bit = "Windows 10 1709 32-bit";
		    public const string STR_W1709_64Bit = "Windows 10 1709 64-bit";
		    public const string STR_W1803_32Bit = "Windows 10 1803 32-bit";
		    public const string STR_W1803_64Bit = "Windows 10 1803 64-bit";
		    public const string STR_W1809_32Bit = "Windows 10 1809 (and 2019 LTSC) 32-bit";
		    public const string STR_W1809_64Bit = "Windows 10 1809 (and 2019 LTSC) 64-bit";
		    public const string STR_W1903_32Bit = "Windows 10 1903 32-bit";
		    public const string STR_W1903_64Bit = "Windows 10 1903 64-bit";
		    public const string STR_WindowsServer2012 = "Windows Server 2012";
		    public const string STR_InternetExplorer8 = "Internet Explorer 8";
		    public const string STR_InternetExplorer9 = "Internet Explorer 9";
		    public const string STR_InternetExplorer10 = "Internet Explorer 10";
		    public const string STR_InternetExplorer11 = "Internet Explorer 11";
		    public const string STR_Apple_iOS6 = "Apple iOS 6";
		    public const string STR_Apple_iOS7_32Bit = "Apple iOS 7 32-bit";
		    public const string STR_Apple_iOS7_64Bit = "Apple iOS 7 64-bit";
		    public const string STR_Apple_iOS8_32Bit = "Apple iOS 8 32-bit";
		    public const string STR_Apple_iOS8_64Bit = "Apple iOS 8 64-bit";
		    public const string STR_Apple_iOS9_32Bit = "Apple iOS 9 32-bit";
		    public const string STR_Apple_iOS9_64Bit = "Apple iOS 9 64-bit";
		    public const string STR_Apple_iOS10_32Bit = "Apple iOS 10 32-bit";
		    public const string STR_Apple_iOS10_64Bit = "Apple iOS 10 64-bit";
		    public const string STR_Android_JellyBean_41 = "Google Android 4.1 Jelly Bean";
		    public const string STR_Android_JellyBean_42 = "Google Android 4.2 Jelly Bean";
		    public const string STR_Android_JellyBean_43 = "Google Android 4.3 Jelly Bean";
		    public const string STR_Android_KitKat_44 = "Google Android 4.4 KitKat";
		    public const string STR_Android_Lollipop_50 = "Google Android 5.0 Lollipop";
		    public const string STR_Android_Marshmallow_60 = "Google Android 6.0 Marshmallow";
		    public const string STR_Android_Nougat_70 = "Google Android 7.0 Nougat";
		    public const string STR_WinPhone_8 = "Windows Phone 8";
		    public const string STR_WinPhone_81 = "Windows Phone 8.1";
		    public const string STR_Parent_MRA = "Mobile Risk Assessment";
		    public const string STR_Android_MRA = "Android Mobile Risk Assessment";
		    public const string STR_Apple_MRA = "Apple Mobile Risk Assessment";
		    public const string STR_WinApp_MRA = "Windows app package Risk Assessment";
		    public const string STR_WEBDEPLOY_BESTPRACTICES = "Web Deploy Best Practices";
		    public const string STR_WEBDEPLOY_AZURETESTS = "Azure Application Services Tests";

		    #region Enumerable Static Sets

		    /// <summary>
		    /// These sets are filled once during static initialization and only read after that.
		    /// Some names are in more than one set: for example, the Windows 8, Windows 10 and
		    /// Windows Server 2012 names are in both appCompatTests and winAppTests.
		    /// </summary>
		    private static readonly HashSet<string> appVTests = new HashSet<string>
		    {
		        STR_MicrosoftAppVBestPractices,
		        STR_MicrosoftAppVConflictTests,
		        STR_INSTALLER_ANALYSIS,
		        STR_APP_RUNTIME_ANALYSIS,
		    };

		    private static readonly HashSet<string> webTests = new HashSet<string>
		    {
		        STR_InternetExplorer8,
		        STR_InternetExplorer9,
		        STR_InternetExplorer10,
		        STR_InternetExplorer11,
		    };

		    private static readonly HashSet<string> appCompatTests = new HashSet<string>
		    {
		        STR_Windows7_32Bit,
		        STR_Windows7_64Bit,
		        STR_WindowsServer2008R2,
		        STR_Windows8_32Bit,
		        STR_Windows8_64Bit,
		        STR_WindowsServer2012,
                STR_W1703_32Bit,
                STR_W1703_64Bit,
                STR_W1709_32Bit,
                STR_W1709_64Bit,
                STR_W1803_32Bit,
                STR_W1803_64Bit,
                STR_W1809_32Bit,
                STR_W1809_64Bit,
                STR_W1903_32Bit,
                STR_W1903_64Bit,
            };

		    /// <summary>
		    /// Besides the OS versions, this set holds the Apple best-practices and Apple risk
		    /// assessment names, so those categories also count as mobile.
		    /// </summary>
		    private static readonly HashSet<string> iOSTests = new HashSet<string>
		    {
		        STR_Apple_iOS_Best_Practices,
		        STR_Apple_iOS6,
		        STR_Apple_iOS7_32Bit,
		        STR_Apple_iOS7_64Bit,
		        STR_Apple_iOS8_32Bit,
		        STR_Apple_iOS8_64Bit,           
                STR_Apple_MRA,
		        STR_Apple_iOS9_32Bit,
		        STR_Apple_iOS9_64Bit,
		        STR_Apple_iOS10_32Bit,
		        STR_Apple_iOS10_64Bit,
            };

		    private static readonly HashSet<string> androidTests = new HashSet<string>
		    {
		        STR_Android_JellyBean_41,
		        STR_Android_JellyBean_42,
		        STR_Android_JellyBean_43,
		        STR_Android_KitKat_44,
                STR_Android_MRA,
                STR_Android_Marshmallow_60,
		        STR_Android_Nougat_70,
            };

		    private static readonly HashSet<string> winAppTests = new HashSet<string>
		    {
		        STR_Windows8_32Bit,
		        STR_Windows8_64Bit,
		        STR_W1703_32Bit,
		        STR_W1703_64Bit,
                STR_W1709_32Bit,
                STR_W1709_64Bit,
                STR_W1803_32Bit,
                STR_W1803_64Bit,
                STR_W1809_32Bit,
                STR_W1809_64Bit,
                STR_W1903_32Bit,
                STR_W1903_64Bit,
                STR_WindowsServer2012,
		        STR_WinPhone_8,
		        STR_WinPhone_81,
		        STR_WinApp_MRA,
		    };

            /// <summary>
            /// A set with one entry, so the parent risk assessment category is matched by
            /// IsMobileTest in the same way as the platform sets.
            /// </summary>
            private static readonly HashSet<string> mraParentCategory = new HashSet<string>
		    {
                STR_Parent_MRA,
            };

            private static readonly HashSet<string> webDeployTests = new HashSet<string>
		    {
                STR_WEBDEPLOY_BESTPRACTICES,
                STR_WEBDEPLOY_AZURETESTS,
            };

		    /// <summary>
		    /// HashSet.Contains returns false for a null Name, so a category without a name matches
		    /// no group.
		    /// </summary>
		    protected bool IsAppCompatTest => appCompatTests.Contains(Name);
		    protected bool IsWebTest => webTests.Contains(Name);
		    protected bool IsAppVTest => appVTests.Contains(Name);
		    /// <summary>
		    /// A category counts as mobile when its name is in any of four sets: iOS, Android, the
		    /// parent risk assessment set, or the Windows app set.
		    /// </summary>
		    protected bool IsMobileTest => iOSTests.Contains(Name) || androidTests.Contains(Name) || mraParentCategory.Contains(Name) || winAppTests.Contains(Name);
		    protected bool IsWebDeployTest => webDeployTests.Contains(Name);

		    /// <summary>
		    /// The checks run in a fixed order, and the first group that matches decides. For
		    /// example, "Windows 8 64-bit" is in both appCompatTests and winAppTests, so
		    /// IsAppCompatTest matches first and only HasAppCompatTesting is asked. HasMobilePack
		    /// never affects that name, and reordering these checks changes which license governs
		    /// shared names.
		    /// </summary>
		    public bool IsLicensed
		    {
		        get
		        {
		            if (IsAppCompatTest)
		            {
		                return AdminStudioLicense.HasAppCompatTesting();
		            }

		            if (IsAppVTest)
		            {
		                return AdminStudioLicense.HasVirtualizationPack();
		            }

		            if (IsWebTest)
		            {
		                return AdminStudioLicense.HasWebCompatibilityTesting();
		            }

		            if (IsMobileTest)
		            {
		                return AdminStudioLicense.HasMobilePack();
		            }
		            
                    // Web deploy categories use the same license check as the Internet Explorer
                    // categories.
                    if (IsWebDeployTest)
		            {
		                return AdminStudioLicense.HasWebCompatibilityTesting();
		            }
		            // Names outside every set reach this line, for example "Windows Installer Best
		            // Practices" and "Windows Installer Conflicts", so those categories are always
		            // licensed.
		            return true;
		        }
		    }

            #endregion

            /// <summary>
            /// Sets Sorting on the collection returned by ASTestCategoryCollection rather than on a
            /// copy, so the ascending Name order stays on that collection after this returns. Each
            /// read of this property assigns a new SortingCollection.
            /// </summary>
            public XPCollection<ASTestCategory> SubCategories
			{
				get
				{
					var subCategories = ASTestCategoryCollection;
					subCategories.Sorting = new SortingCollection(new SortProperty("Name", DevExpress.Xpo.DB.SortingDirection.Ascending));
					return subCategories;
				}
			}

			#region Constructor

			public ASTestCategory(Session session)
				: base(session)
			{
			}

			public ASTestCategory()
				: base(Session.DefaultSession)
			{
			}

			public override void AfterConstruction()
			{
				base.AfterConstruction();
			}

			#endregion

			#region Properties

			string fName;
			public string Name
			{
				get { return fName; }
				set { SetPropertyValue<string>("Name", ref fName, value); }
			}

			string fCategoryDescription;
		    public string CategoryDescription
			{
				get { return fCategoryDescription; }
				set { SetPropertyValue<string>("CategoryDescription", ref fCategoryDescription, value); }
			}

			string fCategoryInternalId;
		    public string CategoryInternalId
			{
				get { return fCategoryInternalId; }
				set { SetPropertyValue<string>("CategoryInternalId", ref fCategoryInternalId, value); }
			}

			ASTestSet fParentTestSet;
			/// <summary>
			/// Links the category to an ASTestSet through the named association, which XPO pairs
			/// with a collection on the test set side.
			/// </summary>
			[Association(@"ASTestCategoryReferencesASTestSet")]
			public ASTestSet ParentTestSet
			{
				get { return fParentTestSet; }
				set { SetPropertyValue<ASTestSet>("ParentTestSet", ref fParentTestSet, value); }
			}

			ASTestCategory fParentCategory;
			/// <summary>
			/// Self-association that shares its name with ASTestCategoryCollection, so setting a
			/// child's ParentCategory to this category adds the child to its collection, and so to
			/// SubCategories.
			/// </summary>
			[Association(@"ASTestCategoryReferencesASTestCategory")]
			public ASTestCategory ParentCategory
			{
				get { return fParentCategory; }
				set { SetPropertyValue<ASTestCategory>("ParentCategory", ref fParentCategory, value); }
			}

			int fDisplayOrder;
			/// <summary>
			/// Stored as given; SubCategories orders by Name, not by this value.
			/// </summary>
			public int DisplayOrder
			{
				get { return fDisplayOrder; }
				set { SetPropertyValue<int>("DisplayOrder", ref fDisplayOrder, value); }
			}

			/// <summary>
			/// The other side of ASTest.ParentCategory; it holds each test whose ParentCategory is
			/// this category.
			/// </summary>
			[Association(@"ASTestReferencesASTestCategory", typeof(ASTest))]
		    public XPCollection<ASTest> ASTests
			{
				get
				{
					return GetCollection<ASTest>("ASTests");
				}
			}

			[Association(@"ASTestCategoryReferencesASTestCategory", typeof(ASTestCategory))]
			public XPCollection<ASTestCategory> ASTestCategoryCollection
			{
				get
				{
					return GetCollection<ASTestCategory>("ASTestCategoryCollection");
				}
			}

			#endregion

		}
	}
}
