/*
 * Maps SCCM-related tables to XPO persistent objects for groups, IIS requirement templates and
 * installers, and builds installer-specific data from them. Groups form a hierarchy through
 * ASCMGroupPackages rows that link a parent RowID to a member RowID. The Properties value tells
 * plain groups (0) from application groups (16). Installers share a base class whose
 * CreateDefaultProperties creates or relinks one ASCMPropertyValue per ASCMProperty of a given
 * class for an application. The MSI subclass calls it for two classes and also adds product-code
 * and shortcut-based detection methods. Every query runs in the object's own Session, so related
 * objects must share that session.
 */
using AdminStudio.Logger;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using log4net;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
namespace AdminStudio.SCCM.Model
{
	[DisconnectedObject]
	[Persistent("cstblGroups")]
	public class ASCMGroups : XPLiteObject
	{
		/// <summary>
		/// Marks this group as an application group by storing 16 in Properties, the value
		/// LoadGroups(16) filters on for ChildApplications.
		/// </summary>
		public void SetGroupAsApplication()
		{
			this.Properties = PROPERTY_APPLICATION_VALUE;
		}

		/// <summary>
		/// Stores 0 in Properties, so the group is returned by a parent's ChildGroups rather than
		/// its ChildApplications.
		/// </summary>
		public void SetGroupAsGroup()
		{
			this.Properties = PROPERTY_GROUP_VALUE;
		}

		public static ASCMGroups GetApplicationsGroup(Session session)
		{
			return session.FindObject<ASCMGroups>(new BinaryOperator("Properties", 1));
		}

		/// <summary>
		/// The query is deferred, so it runs against the database each time the result is
		/// enumerated, not when the property is read.
		/// </summary>
		[DoNotDynamicConvertProperty]
		public IEnumerable<ASCMGroups> ChildGroups
		{
			get
			{
				return this.LoadGroups(0);
			}
		}

		[DoNotDynamicConvertProperty]
		public IEnumerable<ASCMGroups> ChildApplications
		{
			get
			{
				return this.LoadGroups(16);
			}
		}

		/// <summary>
		/// Joins applications to the link table through the RowID of each application's Group_,
		/// keeping only links whose parent is this group. When the group has no session it returns
		/// null rather than an empty sequence, so callers must check for null.
		/// </summary>
		public IEnumerable<ASCMApplication> ChildApplicationsAsApplications
		{
			get
			{
				if (base.Session == null)
				{
					return null;
				}
				return from g in new XPQuery<ASCMApplication>(base.Session)
				join gp in new XPQuery<ASCMGroupPackages>(base.Session) on g.Group_.RowID equals gp.MemberGroupCode
				where gp.ParentGroupCode == this.RowID
				select g;
			}
		}

		/// <summary>
		/// Shared by ChildGroups (0) and ChildApplications (16). It joins each candidate group to
		/// the link rows where it is the member and this group is the parent, then keeps only those
		/// whose Properties equals the given value. A group linked twice under the same parent
		/// comes back twice.
		/// </summary>
		private IEnumerable<ASCMGroups> LoadGroups(int property)
		{
			return from g in new XPQuery<ASCMGroups>(base.Session)
			join gp in new XPQuery<ASCMGroupPackages>(base.Session) on g.RowID equals gp.MemberGroupCode
			where g.Properties == property && gp.ParentGroupCode == this.RowID
			select g;
		}

		/// <summary>
		/// Returns the link rows in which this group is the member, so these rows name its parents,
		/// not its children.
		/// </summary>
		[DoNotDynamicConvertProperty]
		public IEnumerable<ASCMGroupPackages> GroupPackages
		{
			get
			{
				return from gp in new XPQuery<ASCMGroupPackages>(base.Session)
				where gp.MemberGroupCode == this.RowID
				select gp;
			}
		}

		public ASCMGroups(Session session) : base(session)
		{
		}

		/// <summary>
		/// Binds to XPO's default session. Objects made this way can't be mixed in queries with
		/// objects from another session or unit of work.
		/// </summary>
		public ASCMGroups() : base(Session.DefaultSession)
		{
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		/// <summary>
		/// With Key(true), XPO generates the integer key when the row is first saved, so RowID is 0
		/// until then. The link-table queries above match on it, so they find nothing for an
		/// unsaved group.
		/// </summary>
		[Key(true)]
		public int RowID
		{
			get
			{
				return this.fRowID;
			}
			set
			{
				base.SetPropertyValue<int>("RowID", ref this.fRowID, value);
			}
		}

		/// <summary>
		/// The value is limited to a 72-character column and indexed for name lookups.
		/// </summary>
		[Size(72)]
		[Indexed(Name = "N_GroupsGroupNameIndex")]
		public string GroupName
		{
			get
			{
				return this.fGroupName;
			}
			set
			{
				base.SetPropertyValue<string>("GroupName", ref this.fGroupName, value);
			}
		}

		[Size(128)]
		public string Description
		{
			get
			{
				return this.fDescription;
			}
			set
			{
				base.SetPropertyValue<string>("Description", ref this.fDescription, value);
			}
		}

		[Size(255)]
		public string Comments
		{
			get
			{
				return this.fComments;
			}
			set
			{
				base.SetPropertyValue<string>("Comments", ref this.fComments, value);
			}
		}

		/// <summary>
		/// Holds the group kind; the two constants below give the values that the setters and
		/// queries in this class use.
		/// </summary>
		public int Properties
		{
			get
			{
				return this.fProperties;
			}
			set
			{
				base.SetPropertyValue<int>("Properties", ref this.fProperties, value);
			}
		}

		public DateTime CreatedDate
		{
			get
			{
				return this.fCreatedDate;
			}
			set
			{
				base.SetPropertyValue<DateTime>("CreatedDate", ref this.fCreatedDate, value);
			}
		}

		public DateTime ModifiedDate
		{
			get
			{
				return this.fModifiedDate;
			}
			set
			{
				base.SetPropertyValue<DateTime>("ModifiedDate", ref this.fModifiedDate, value);
			}
		}

		[Association("ASCMApplicationReferencescstblGroups", typeof(ASCMApplication))]
		public XPCollection<ASCMApplication> Applications
		{
			get
			{
				return base.GetCollection<ASCMApplication>("Applications");
			}
		}

		[Association("ASCMApplicationDeploymentReferencesASCMGroups", typeof(ASCMApplicationDeployment))]
		public XPCollection<ASCMApplicationDeployment> ASCMApplicationDeployments
		{
			get
			{
				return base.GetCollection<ASCMApplicationDeployment>("ASCMApplicationDeployments");
			}
		}

		public const int PROPERTY_APPLICATION_VALUE = 16;

		public const int PROPERTY_GROUP_VALUE = 0;

		private int fRowID;

		private string fGroupName;

		private string fDescription;

		private string fComments;

		private int fProperties;

		private DateTime fCreatedDate;

		private DateTime fModifiedDate;
	}

	/// <summary>
	/// IIS requirement template whose metabase path and property id are copied into the SCCM SDK
	/// condition that CreateTemplate builds.
	/// </summary>
	public class ASCMIISRequirementTemplate : ASCMCustomRequirementTemplate
	{
		/// <summary>
		/// The direct cast throws InvalidCastException for any template that isn't an
		/// ASCMIISRequirementTemplate. The data type comes from the first metadata entry, so the
		/// template must have at least one.
		/// </summary>
		public static CustomRequirementCondition CreateTemplate(ASCMCustomRequirementTemplate template)
		{
			ASCMIISRequirementTemplate iisTemplate = (ASCMIISRequirementTemplate)template;
			IISRequirementTemplate iisRequirementTemplate = new IISRequirementTemplate
			{
				LogicalName = iisTemplate.LogicalName,
				MetabasePath = iisTemplate.MetabasePath,
				PropertyID = iisTemplate.PropertyID,
				DataType = template.CustomRequirementTemplateMetaData[0].DataType
			};
			return iisRequirementTemplate;
		}

		public ASCMIISRequirementTemplate(Session session) : base(session)
		{
		}

		public ASCMIISRequirementTemplate() : base(Session.DefaultSession)
		{
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		public string MetabasePath
		{
			get
			{
				return this.fMetabasePath;
			}
			set
			{
				base.SetPropertyValue<string>("MetabasePath", ref this.fMetabasePath, value);
			}
		}

		public string PropertyID
		{
			get
			{
				return this.fPropertyID;
			}
			set
			{
				base.SetPropertyValue<string>("PropertyID", ref this.fPropertyID, value);
			}
		}

		private string fMetabasePath;

		private string fPropertyID;
	}

	/// <summary>
	/// Base persistent installer that holds the execution context, the logon flag and its
	/// associations. Subclasses override CreateInstallerProperties and GetInstallerProperty; by
	/// default the first does nothing and the second returns an empty string.
	/// </summary>
	public class ASCMInstaller : XPObject
	{
		public virtual void CreateInstallerProperties(ASCMApplication application, ASCMDeploymentType deploymentType, Dictionary<string, string> defaultPropertyValues)
		{
		}

		/// <summary>
		/// For each ASCMProperty of the given class, finds any value stored for this application.
		/// If none exists, it creates one filled with defaults. If one exists and the application
		/// also has a value for the property tied to this package's RowID through any installer
		/// link or Content, the value found first is relinked to this installer. Otherwise a new
		/// value is created. A failure on one property is logged at debug level and the loop moves
		/// on to the next.
		/// </summary>
		protected void CreateDefaultProperties(ASCMApplication application, ASCMDeploymentType deploymentType, string propertyClass, Dictionary<string, string> defaultPropertyValues)
		{
			using (XPCollection<ASCMProperty> propertyCollection = new XPCollection<ASCMProperty>(base.Session, new BinaryOperator("Class", propertyClass), new SortProperty[0]))
			{
				foreach (ASCMProperty property in propertyCollection)
				{
					try
					{
						using (new XPCollection<ASCMPropertyValue>(base.Session))
						{
							ASCMPropertyValue propertyValue = base.Session.FindObject<ASCMPropertyValue>(new BinaryOperator("Property", property.Oid) & new BinaryOperator("Application", application));
							if (propertyValue == null)
							{
								// Reached when the application has no value at all for this
								// property yet.
								propertyValue = this.CreatePropertyValueSet(application, deploymentType, defaultPropertyValues, property, propertyValue);
							}
							else if (base.Session.FindObject<ASCMPropertyValue>(new BinaryOperator("Property", property.Oid) & new BinaryOperator("Application", application) & (new BinaryOperator("MsiInstaller", deploymentType.Package.RowID) | new BinaryOperator("ScriptInstaller", deploymentType.Package.RowID) | new BinaryOperator("IpaInstaller", deploymentType.Package.RowID) | new BinaryOperator("AppxInstaller", deploymentType.Package.RowID) | new BinaryOperator("AppxDeepLinkInstaller", deploymentType.Package.RowID) | new BinaryOperator("Content", deploymentType.Package.RowID) | new BinaryOperator("MsixInstaller", deploymentType.Package.RowID))) != null)
							{
								// Each 'as' cast yields null unless this is that installer type,
								// so exactly one link points here and the other installer links
								// are cleared.
								propertyValue.MsiInstaller = (this as ASCMMsiInstaller);
								propertyValue.ScriptInstaller = (this as ASCMScriptInstaller);
								propertyValue.AppxInstaller = (this as ASCMAppxInstaller);
								propertyValue.AppxDeepLinkInstaller = (this as ASCMAppxDeepLinkInstaller);
								propertyValue.MsixInstaller = (this as ASCMMsixInstaller);
							}
							else
							{
								// The application has a value for this property, but none tied to
								// this package, so this package gets its own value.
								propertyValue = this.CreatePropertyValueSet(application, deploymentType, defaultPropertyValues, property, propertyValue);
							}
							// Saves into the session only; the data reaches the database when the
							// owning unit of work commits.
							propertyValue.Save();
						}
					}
					catch (Exception ex)
					{
						Logging.logger.DebugFormat(string.Format("Unable to create property {0} for package {1}  due to {2}. More exception info: {3}", property.DisplayName, deploymentType.Package.ProductName, ex.Message, ex.StackTrace), new object[0]);
					}
				}
			}
		}

		/// <summary>
		/// Overwrites the passed-in propertyValue and returns the new object, so callers must use
		/// the return value. Defaults are filled from the application, the package and the
		/// dictionary first, and only then are over-long values truncated, so the defaults are
		/// truncated too.
		/// </summary>
		private ASCMPropertyValue CreatePropertyValueSet(ASCMApplication application, ASCMDeploymentType deploymentType, Dictionary<string, string> defaultPropertyValues, ASCMProperty property, ASCMPropertyValue propertyValue)
		{
			propertyValue = new ASCMPropertyValue(base.Session)
			{
				Property = property,
				Application = application,
				MsiInstaller = (this as ASCMMsiInstaller),
				ScriptInstaller = (this as ASCMScriptInstaller),
				AppxInstaller = (this as ASCMAppxInstaller),
				AppxDeepLinkInstaller = (this as ASCMAppxDeepLinkInstaller),
				MsixInstaller = (this as ASCMMsixInstaller)
			};
			propertyValue.PopulateDefaultValue(application, deploymentType.Package, defaultPropertyValues);
			propertyValue.HandleTruncations();
			return propertyValue;
		}

		public virtual string GetInstallerProperty(string propertyName)
		{
			return string.Empty;
		}

		public ASCMInstaller(Session session) : base(session)
		{
		}

		public ASCMInstaller() : base(Session.DefaultSession)
		{
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		public ExecutionContext ExecutionContext
		{
			get
			{
				return this.fExecutionContext;
			}
			set
			{
				base.SetPropertyValue<ExecutionContext>("ExecutionContext", ref this.fExecutionContext, value);
			}
		}

		public bool RequiresLogOn
		{
			get
			{
				return this.fRequiresLogOn;
			}
			set
			{
				base.SetPropertyValue<bool>("RequiresLogOn", ref this.fRequiresLogOn, value);
			}
		}

		[Association("ASCMContentReferencesASCMInstaller", typeof(ASCMContent))]
		public XPCollection<ASCMContent> Contents
		{
			get
			{
				return base.GetCollection<ASCMContent>("Contents");
			}
		}

		[Association("ASCMDeploymentTypeReferencesASCMInstaller", typeof(ASCMDeploymentType))]
		public XPCollection<ASCMDeploymentType> DeploymentTypes
		{
			get
			{
				return base.GetCollection<ASCMDeploymentType>("DeploymentTypes");
			}
		}

		[Association("ASCMReturnCodesReferencesASCMInstaller", typeof(ASCMReturnCodes))]
		public XPCollection<ASCMReturnCodes> ReturnCodes
		{
			get
			{
				return base.GetCollection<ASCMReturnCodes>("ReturnCodes");
			}
		}

		private ExecutionContext fExecutionContext;

		private bool fRequiresLogOn;
	}

	/// <summary>
	/// Deep-link iOS installer. It doesn't override GetInstallerProperty, so it always returns an
	/// empty string even though it owns a Properties collection.
	/// </summary>
	public class ASCMIpaDeepLinkInstaller : ASCMInstaller
	{
		public ASCMIpaDeepLinkInstaller() : base(Session.DefaultSession)
		{
		}

		public ASCMIpaDeepLinkInstaller(Session session) : base(session)
		{
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		public override string ToString()
		{
			return "iOSDeepLink";
		}

		[Association("ASCMPropertyValueReferencesASCMIpaDeepLinkInstaller", typeof(ASCMPropertyValue))]
		public XPCollection<ASCMPropertyValue> Properties
		{
			get
			{
				return base.GetCollection<ASCMPropertyValue>("Properties");
			}
		}
	}

	public class ASCMIpaInstaller : ASCMInstaller
	{
		public override string ToString()
		{
			return InstallerType.Ipa.ToString();
		}

		/// <summary>
		/// Returns the value of the first property value whose PropertyName matches, or an empty
		/// string when none matches, so an empty string can't be told apart from a missing
		/// property.
		/// </summary>
		public override string GetInstallerProperty(string propertyName)
		{
			ASCMPropertyValue propertyValue = Enumerable.FirstOrDefault<ASCMPropertyValue>(this.Properties, (ASCMPropertyValue pv) => pv.PropertyName == propertyName);
			if (propertyValue == null)
			{
				return string.Empty;
			}
			return propertyValue.Value;
		}

		/// <summary>
		/// Adds a minimum OS requirement only when the package data holds a non-empty
		/// MinimumOSVersion entry for this package's RowID.
		/// </summary>
		public static void CreateDefaultRequirement(ASCMDeploymentType deploymentType, UnitOfWork uow)
		{
			string minimumiOSVersion = ASCMPackageData.GetEntityValueByKey(uow, "MinimumOSVersion", deploymentType.Package.RowID);
			if (!string.IsNullOrEmpty(minimumiOSVersion))
			{
				ASCMIpaInstaller.CreateMinOSRequirement(minimumiOSVersion, deploymentType, uow);
			}
		}

		/// <summary>
		/// Builds a "Device" requirement of the form OS version &gt;= minimumOSVersion, linked to
		/// both the deployment type and its package. It is created in the given session, so it is
		/// persisted when that unit of work commits.
		/// </summary>
		private static void CreateMinOSRequirement(string minimumOSVersion, ASCMDeploymentType deploymentType, Session session)
		{
			ASCMRequirement requirement = new ASCMRequirement(session);
			requirement.DeploymentType = deploymentType;
			requirement.Package = deploymentType.Package;
			requirement.Operator = ASExpressionOperator.GreaterEquals;
			requirement.Value = minimumOSVersion;
			requirement.Category = "Device";
			requirement.RequirementDefinition = session.FindObject<ASCMRequirementDefinition>(new BinaryOperator("LogicalName", 11));
		}

		/// <summary>
		/// Splits on ';' and drops empty entries, so empty input gives an empty string. Example:
		/// "iPhoneOS;iPadOS" removes "iPhoneOS" and appends "iPhone or iPod Touch 5.x". One entry
		/// is left, so ",iPad 5.x" is appended, giving "iPhone or iPod Touch 5.x,iPad 5.x".
		/// </summary>
		public static string GetPlatformSupported(string supportedPlatforms)
		{
			List<string> platforms = new List<string>(supportedPlatforms.Split(new string[]
			{
				";"
			}, StringSplitOptions.RemoveEmptyEntries));
			StringBuilder result = new StringBuilder();
			if (platforms != null && platforms.Count != 0)
			{
				int index = platforms.IndexOf("iPhoneOS");
				if (index >= 0)
				{
					platforms.RemoveAt(index);
					result.Append("iPhone or iPod Touch 5.x");
				}
				if (platforms.Count > 0)
				{
					result.Append(",iPad 5.x");
				}
			}
			return result.ToString();
		}

		public ASCMIpaInstaller(Session session) : base(session)
		{
		}

		public ASCMIpaInstaller() : base(Session.DefaultSession)
		{
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		[Association("ASCMPropertyValueReferencesASCMIpaInstaller", typeof(ASCMPropertyValue))]
		public XPCollection<ASCMPropertyValue> Properties
		{
			get
			{
				return base.GetCollection<ASCMPropertyValue>("Properties");
			}
		}
	}

	public class ASCMMsiInstaller : ASCMInstaller
	{
		/// <summary>
		/// Builds a new filtered view on each call that keeps only the values whose property class
		/// is "ASCMMsiInstaller", one of the two classes CreateInstallerProperties fills.
		/// </summary>
		public XPCollection<ASCMPropertyValue> Programs
		{
			get
			{
				return new XPCollection<ASCMPropertyValue>(this.Properties, new BinaryOperator("Property.Class", "ASCMMsiInstaller"));
			}
		}

		/// <summary>
		/// Same as Programs, but keeps the "ASCMMsiUserExperience" class.
		/// </summary>
		public XPCollection<ASCMPropertyValue> UserExperience
		{
			get
			{
				return new XPCollection<ASCMPropertyValue>(this.Properties, new BinaryOperator("Property.Class", "ASCMMsiUserExperience"));
			}
		}

		public override string GetInstallerProperty(string propertyName)
		{
			ASCMPropertyValue propertyValue = Enumerable.FirstOrDefault<ASCMPropertyValue>(this.Properties, (ASCMPropertyValue pv) => pv.PropertyName == propertyName);
			if (propertyValue == null)
			{
				return string.Empty;
			}
			return propertyValue.Value;
		}

		public override string ToString()
		{
			return InstallerType.MSI.ToString();
		}

		/// <summary>
		/// Creates values for both MSI property classes in turn, each through the create-or-relink
		/// logic of CreateDefaultProperties.
		/// </summary>
		public override void CreateInstallerProperties(ASCMApplication application, ASCMDeploymentType deploymentType, Dictionary<string, string> defaultPropertyValues)
		{
			base.CreateInstallerProperties(application, deploymentType, defaultPropertyValues);
			base.CreateDefaultProperties(application, deploymentType, "ASCMMsiInstaller", defaultPropertyValues);
			base.CreateDefaultProperties(application, deploymentType, "ASCMMsiUserExperience", defaultPropertyValues);
		}

		/// <summary>
		/// Adds one Windows Installer clause that only checks the package's ProductCode is
		/// installed. The clause uses the And connector, so it combines with other And clauses.
		/// </summary>
		public void AddProductCodeDetection(ASCMPackage package)
		{
			MsiDetectionMethodHelper helper = new MsiDetectionMethodHelper
			{
				DetectionType = DetectionTypes.WindowsInstaller,
				MsiProperty = MsiProperties.ProductCode,
				MsiProductCode = package.ProductCode,
				CheckExistsOnly = true,
				Connector = ConnectorOperator.And
			};
			ASCMDetectionMethod.CreateDetectionMethod(base.Session, package, this, helper);
		}

		/// <summary>
		/// Finds every .exe file that an MSI shortcut's component installs, together with its
		/// directory path, for this package. It adds one file-existence clause per row, joined with
		/// Or, so finding any one executable satisfies detection.
		/// </summary>
		public void AddShortcutDetection(ASCMDeploymentType deploymentType, bool is64Bit)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("select distinct f.FileName, d.csFullPath ");
			builder.Append("from csmsiShortcut sc ");
			builder.Append("inner join csmsiComponent c on c.Component = sc.Component_ ");
			builder.Append("inner join csmsiFile f on f.Component_ = sc.Component_ ");
			builder.Append("inner join csmsiDirectory d on d.Directory = c.Directory_ ");
			// The same package RowID is applied to all four tables so that rows from other
			// packages in the shared MSI tables can't join in. Only the integer RowID is formatted
			// into the SQL text.
			builder.AppendFormat("where sc.PkgRowID_ = {0} and c.PkgRowID_ = {0} and f.PkgRowID_ = {0} and d.PkgRowID_ = {0} and RIGHT(f.FileName, 4) = '.exe' ", deploymentType.Package.RowID);
			SelectStatementResultRow[] rows = base.Session.ExecuteQuery(builder.ToString()).ResultSet[0].Rows;
			foreach (SelectStatementResultRow row in rows)
			{
				string fileName = row.Values[0]?.ToString();
				string directoryName = row.Values[1]?.ToString();
				if (!string.IsNullOrEmpty(directoryName) && !string.IsNullOrEmpty(fileName))
				{
					// MSI FileName values can hold "short|long" names. Example:
					// "MYAPP~1.EXE|MyApplication.exe" becomes "MyApplication.exe".
					int index = fileName.IndexOf('|');
					if (index != -1)
					{
						fileName = fileName.Substring(index + 1);
					}
					// Takes everything from the first directory separator onward. When that text
					// is a key in pathMapping, it is replaced in directoryName by the mapped
					// environment-variable path.
					int pos = directoryName.IndexOf(Path.DirectorySeparatorChar);
					if (pos != -1)
					{
						string subPath = directoryName.Substring(pos);
						string resolvedSubPath;
						if (ASCMMsiInstaller.pathMapping.TryGetValue(subPath, out resolvedSubPath))
						{
							directoryName = directoryName.Replace(subPath, resolvedSubPath);
						}
					}
					FileDetectionMethodHelper helper = new FileDetectionMethodHelper
					{
						DetectionType = DetectionTypes.FileSystem,
						FileSystemType = FileSystemTypes.File,
						FileSystemPath = directoryName,
						FileSystemName = fileName,
						CheckExistsOnly = true,
						Connector = ConnectorOperator.Or,
						Is64BitFile = !is64Bit
					};
					ASCMDetectionMethod.CreateDetectionMethod(base.Session, deploymentType.Package, this, helper);
				}
			}
		}

		/// <summary>
		/// Runs once, before the first use of ASCMMsiInstaller. It fills the table that maps MSI
		/// folder property names to environment-variable paths, which AddShortcutDetection uses.
		/// </summary>
		static ASCMMsiInstaller()
		{
			ASCMMsiInstaller.pathMapping.Add("AdminToolsFolder", "%APPDATA%\\Microsoft\\Windows\\Start Menu\\Programs\\Administrative Tools");
			ASCMMsiInstaller.pathMapping.Add("AppDataFolder", "%APPDATA%");
			ASCMMsiInstaller.pathMapping.Add("CommonAppDataFolder", "%USERPROFILE%\\AppData\\Roaming");
			ASCMMsiInstaller.pathMapping.Add("CommonFilesFolder", "%ProgramFiles%\\Common Files");
			ASCMMsiInstaller.pathMapping.Add("DesktopFolder", "%USERPROFILE%\\Desktop");
			ASCMMsiInstaller.pathMapping.Add("FavoritesFolder", "%USERPROFILE%\\Favorites");
			ASCMMsiInstaller.pathMapping.Add("FontsFolder", "%windir%\\Fonts");
			ASCMMsiInstaller.pathMapping.Add("LocalAppDataFolder", "%LOCALAPPDATA%");
			ASCMMsiInstaller.pathMapping.Add("MyPicturesFolder", "%USERPROFILE%\\Pictures");
			ASCMMsiInstaller.pathMapping.Add("ProgramFilesFolder", "%ProgramFiles%");
			ASCMMsiInstaller.pathMapping.Add("ProgramFiles64Folder", "%ProgramFiles(x86)%");
			ASCMMsiInstaller.pathMapping.Add("ProgramMenuFolder", "%APPDATA%\\Microsoft\\Windows\\Start Menu\\Programs");
			ASCMMsiInstaller.pathMapping.Add("SendToFolder", "%APPDATA%\\Microsoft\\Windows\\SendTo");
			ASCMMsiInstaller.pathMapping.Add("StartMenuFolder", "%APPDATA%\\Microsoft\\Windows\\Start Menu");
			ASCMMsiInstaller.pathMapping.Add("StartupFolder", "%APPDATA%\\Microsoft\\Windows\\Start Menu\\Programs\\StartUp");
			ASCMMsiInstaller.pathMapping.Add("SystemFolder", "%windir%\\system32");
			ASCMMsiInstaller.pathMapping.Add("TemplateFolder", "%APPDATA%\\Microsoft\\Windows\\Templates");
			ASCMMsiInstaller.pathMapping.Add("WindowsFolder", "%windir%");
		}

		public ASCMMsiInstaller(Session session) : base(session)
		{
		}

		public ASCMMsiInstaller() : base(Session.DefaultSession)
		{
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		public DetectionMethod DetectionMethodType
		{
			get
			{
				return this.fDetectionMethodType;
			}
			set
			{
				base.SetPropertyValue<DetectionMethod>("DetectionMethodType", ref this.fDetectionMethodType, value);
			}
		}

		[Association("ASCMDetectionMethodReferencesASCMMsiInstaller", typeof(ASCMDetectionMethod))]
		public XPCollection<ASCMDetectionMethod> DetectionMethods
		{
			get
			{
				return base.GetCollection<ASCMDetectionMethod>("DetectionMethods");
			}
		}

		[Association("ASCMPropertyValueReferencesASCMMsiInstaller", typeof(ASCMPropertyValue))]
		public XPCollection<ASCMPropertyValue> Properties
		{
			get
			{
				return base.GetCollection<ASCMPropertyValue>("Properties");
			}
		}

		/// <summary>
		/// Filled only by the static constructor and then only read, so calls to TryGetValue see a
		/// complete table.
		/// </summary>
		private static readonly Dictionary<string, string> pathMapping = new Dictionary<string, string>();

		private DetectionMethod fDetectionMethodType;
	}
}
