/*
 * Persistent application record bound to one ASCMGroups row, with its deployment types, property
 * values, categories, templates and icon. Property values are scoped by class name.
 * CreateProperties adds a value row for each definition in five classes and lets each row fill its
 * default. UpdateProperties merges incoming data into the existing rows through GetNewValue, with
 * FindPackageFieldValue reading fields by reflection. Child packages and deployment types are
 * found by joining ASCMGroupPackages on the group's RowID, which OnLoaded also caches in GroupID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using System.Reflection;
using System.Drawing;
using System.IO;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
	/// <summary>
	/// DeferredDeletion(false) makes XPO delete rows physically instead of marking them as deleted.
	/// </summary>
	[DisconnectedObject]
	[DeferredDeletion(false)]
	public class ASCMApplication : XPObject
	{
		#region Properties and helpers
		/// <summary>
		/// Copy of Group_.RowID taken in OnLoaded. It stays as it was if Group_ is reassigned
		/// later, and stays 0 on objects that were never loaded.
		/// </summary>
		private int _groupID;

		/// <summary>
		/// Takes the first value row whose definition matches both class and name and parses its
		/// text into T. Enum.TryParse accepts a member name or a number, so "Required" or "2" both
		/// parse, while unparsable text yields null.
		/// </summary>
		public T? GetPropertyValue<T>(string propertyClass, string propertyName) where T : struct, IConvertible
		{
			ASCMPropertyValue propData = Properties.FirstOrDefault(prop => prop.Property.Class == propertyClass && prop.Property.Name == propertyName);

			T safetype;
			return !Enum.TryParse(propData.Value, out safetype) ? (T?)null : (T?)safetype;
		}

		/// <summary>
		/// The stored value is cast with as, so a value of another type gives null rather than an
		/// exception.
		/// </summary>
		public T GetPropertyObject<T>(string propertyClass, string propertyName) where T : class
		{
			return Properties.FirstOrDefault(prop => prop.Property.Class == propertyClass && prop.Property.Name == propertyName).Value as T;
		}

		/// <summary>
		/// Matches on name alone, so when two classes share a property name the first row found is
		/// used.
		/// </summary>
		public T GetPropertyObject<T>(string propertyName) where T : class
		{
			return Properties.FirstOrDefault(prop => prop.Property.Name == propertyName).Value as T;
		}

		/// <summary>
		/// XPQuery is deferred, so the database is queried when the result is enumerated, not when
		/// the property is read.
		/// </summary>
		public IEnumerable<ASCMGroupPackages> GroupPackages
		{
			get
			{
				if (Session == null)
				{ return null; }

				return from gp in new XPQuery<ASCMGroupPackages>(Session) where gp.MemberGroupCode == Group_.RowID select gp;
			}
		}

		/// <summary>
		/// Packages whose membership row names this application's group as parent, matched by
		/// joining the package RowID to PkgRowID_.
		/// </summary>
		public IEnumerable<ASCMPackage> ChildPackages
		{
			get
			{
				if (Session == null)
				{ return null; }

				return from p in new XPQuery<ASCMPackage>(Session)
					   join gp in new XPQuery<ASCMGroupPackages>(Session)
					   on p.RowID equals gp.PkgRowID_
					   where gp.ParentGroupCode == Group_.RowID
					   select p;
			}
		}

		/// <summary>
		/// Same join as ChildPackages, but through each deployment type's package, ordered by
		/// ascending Priority.
		/// </summary>
		public IEnumerable<ASCMDeploymentType> ChildDeploymentTypes
		{
			get
			{
				if (Session == null)
				{ return null; }

				return from dt in new XPQuery<ASCMDeploymentType>(Session)
					   join gp in new XPQuery<ASCMGroupPackages>(Session)
					   on dt.Package.RowID equals gp.PkgRowID_
					   where gp.ParentGroupCode == Group_.RowID
					   orderby dt.Priority
					   select dt;
			}
		}

		#endregion

		#region Add and update methods

		/// <summary>
		/// Create properties of the application
		/// the properties are scoped by class name
		/// </summary>
		public void CreateProperties(ASCMPackage package, Dictionary<string, string> defaultValues)
		{
			// Every property definition in any of the five class scopes gets a new value row owned
			// by this application. PopulateDefaultValue then fills it from the package and the
			// defaults dictionary.
			using (XPCollection<ASCMProperty> collection = new XPCollection<ASCMProperty>(Session, new BinaryOperator("Class", "ASCMApplication")
					   | new BinaryOperator("Class", "ASCMCatalog")
					   | new BinaryOperator("Class", "ASApplication")
					   | new BinaryOperator("Class", "ASAppPortal")
					   | new BinaryOperator("Class", "ASCMApplicationDistribution")))
			{
				foreach (ASCMProperty prop in collection)
				{
					ASCMPropertyValue propValue = new ASCMPropertyValue(Session);
					propValue.Property = prop;
					propValue.Application = this;
					propValue.PopulateDefaultValue(this, package, defaultValues);
				}
			}
		}

		/// <summary>
		/// Reads from one of two sources. For an ASCMPackage it reads the public property with
		/// exactly that name by reflection. For any other object it looks the name up as a key in
		/// that object's ImportProperties dictionary. A missing property, dictionary or value gives
		/// null.
		/// </summary>
		private static string FindPackageFieldValue(object package, string name)
		{
			// Compare by proerpty name
			if (package is ASCMPackage)
			{
				var packageType = package.GetType();
				// The name match is case-sensitive, and the first matching property is used.
				PropertyInfo propInfo = packageType.GetProperties().Where(p => p.Name.Equals(name)).FirstOrDefault();
				if (propInfo != null)
				{
					object fieldValue = propInfo.GetValue(package, null);
					return fieldValue == null ? null : fieldValue.ToString();
				}
			}
			else
			{
				var packageType = package.GetType();
				PropertyInfo propInfo = packageType.GetProperties().Where(p => p.Name.Equals("ImportProperties")).FirstOrDefault();
				if (propInfo != null)
				{
					// Indexing through the non-generic IDictionary returns null for a missing key
					// instead of throwing, which the null check below relies on.
					IDictionary propValues = (Dictionary<string, string>)propInfo.GetValue(package);
					if (propValues != null)
					{
						object value = propValues[name];
						if (value == null)
						{ return null; }

						return value.ToString();
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Revisits only three of the five scopes that CreateProperties uses. For each definition
		/// it finds this application's existing row, works out the package's own value as a
		/// fallback, and lets GetNewValue decide what is kept.
		/// </summary>
		public void UpdateProperties(ASCMPackage package, object data)
		{
			using (XPCollection<ASCMProperty> collection = new XPCollection<ASCMProperty>(Session, new BinaryOperator("Class", "ASCMApplication")
						| new BinaryOperator("Class", "ASCMCatalog")
						| new BinaryOperator("Class", "ASCMApplicationDistribution")))
			{
				foreach (ASCMProperty prop in collection)
				{
					// A definition with no row for this application gives null here, which
					// GetNewValue then ignores.
					ASCMPropertyValue propValue = prop.PropertyValues.FirstOrDefault(x => x.Application.Oid == this.Oid);
					string originalValue = null;
					switch (prop.Name)
					{
						// Description and SoftwareVersion come from package fields with different
						// names. Every other property is read by its DisplayName through
						// reflection.
						case "Description":
							originalValue = package.Comments;
							break;
						case "SoftwareVersion":
							originalValue = package.ProductVersion;
							break;
						// Distribution point groups are copied straight from the incoming data,
						// even when null, and bypass the merge.
						case "DistributionPointGroups":
							if (propValue != null)
							{ propValue.FormattedValue = FindPackageFieldValue(data, prop.Name); }
							continue;
						default:
							originalValue = FindPackageFieldValue(package, prop.DisplayName);
							break;
					}

					// The incoming value is looked up by the property's Name, while the package
					// fallback above used its DisplayName.
					GetNewValue(FindPackageFieldValue(data, prop.Name), originalValue, propValue);
				}
			}
		}

		/// <summary>
		/// A non-empty incoming value always wins. Otherwise an empty row falls back to the
		/// package's value, and a filled row keeps its local edit. For example, stored "" with
		/// incoming null and original "1.0" gives "1.0", while stored "2.0" with incoming "" stays
		/// "2.0".
		/// </summary>
		public static void GetNewValue(string pkgValue, string originalValue, ASCMPropertyValue propValue)
		{
			// Find out if the property has been modified
			if (propValue == null)
			{ return; }

			if (string.IsNullOrEmpty(propValue.FormattedValue))
			{
				if (!string.IsNullOrEmpty(pkgValue))
				{
					// Create a new record for new value
					propValue.FormattedValue = pkgValue;
				}
				else
				{
					// no new value, and no local value, set it to orignal value
					// this also handles the Group Import / Application update case:
					// since there's no originalValue, hence no propValue created under package.Properties,
					// hence when package.Properties is updated to database propValue isn't there if it hasn't been edited
					propValue.FormattedValue = originalValue;
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(pkgValue))
				{
					// There's already a local value, update it with new value
					propValue.FormattedValue = pkgValue;
				}
			}
		}

		/// <summary>
		/// Runs only when no icon is stored. For each deployment type it loads the icons from the
		/// package file and stores the extracted icon's bytes in Icon, and its file name without
		/// extension in iconProperty. A later successful extraction replaces an earlier one.
		/// Exceptions are logged, not rethrown.
		/// </summary>
		public void AddApplicationIcon(ASCMPropertyValue iconProperty)
		{
			// Extract 
			if (Icon == null)
			{
				try
				{
					AdminStudioSharedLib.ASUtility ASUtilObj = new AdminStudioSharedLib.ASUtilityClass();

					foreach (ASCMDeploymentType deploymentType in DeploymentTypes)
					{
						string sPath = deploymentType.Package.GetPackagePath();
						// An empty package path ends the whole search, not just the current
						// deployment type.
						if (String.IsNullOrEmpty(sPath))
						{ return; }

						if (ASUtilObj.LoadIcons(sPath, -1))
						{
							string destFile = null;
							if (ASUtilObj.GetIconFile(0, ref destFile))
							{
								using (Icon appIcon = new Icon(destFile))
								{
									using (MemoryStream m = new MemoryStream())
									{
										appIcon.Save(m);
										Icon = m.GetBuffer();
										iconProperty.FormattedValue = Path.GetFileNameWithoutExtension(destFile);
									}
								}
							}

							// Icons are released only when the load succeeded.
							ASUtilObj.ReleaseIcons();
						}
					}
				}
				catch (Exception ex)
				{
					AdminStudio.Logger.Logging.logger.Error("Failed to load or add application icon", ex);
				}
			}
		}

		/// <summary>
		/// Lightweight projections that copy only Oid, Priority, Name and Type from each deployment
		/// type.
		/// </summary>
		public IEnumerable<ASCMDeploymentTypeForUI> DeploymentTypesForUI
		{
			get
			{
				return DeploymentTypes.Select(dt => new ASCMDeploymentTypeForUI { Oid = dt.Oid, Priority = dt.Priority, Name = dt.Name, Type = dt.Type });
			}
		}

		public override string ToString()
		{
			return Name;
		}

		#endregion

		public string CategoryNames
		{
			get
			{
				try
				{
					// Each linked category's numeric ID is turned into a string for the IN query,
					// and the names found are joined with commas. Any exception gives an empty
					// string.
					return string.Join(",", ASCategories.GetCategoriesByID(Session, Categories.Select(category => category.CategoryID.ToString()).ToArray()));
				}
				catch
				{ return string.Empty; }
			}
		}

		public string[] Keywords
		{
			get
			{
				// First throws if no Keywords row exists. An empty stored value gives null;
				// otherwise the comma-split parts are returned untrimmed.
				string keywords = Properties.First(prop => prop.PropertyName == "Keywords").Value;
				if (!string.IsNullOrEmpty(keywords))
				{ return keywords.Split(','); }

				return null;
			}
		}

		public string GetApplicationIDByConnectionName(string connectionName)
		{
			// Finds the deployment record for this group and the named connection's plugin. When
			// none exists the method returns an empty string.
			ASCMApplicationDeployment deployment = ASCMApplicationDeployment.GetApplicationDeploymentByConnection(Session, Group_.RowID, connectionName);
			if (deployment == null)
			{ return string.Empty; }

			return deployment.ApplicationID;
		}

		public string GetScopeIDByConnectionName(string connectionName)
		{
			ASCMApplicationDeployment deployment = ASCMApplicationDeployment.GetApplicationDeploymentByConnection(Session, Group_.RowID, connectionName);
			if (deployment == null)
			{ return string.Empty; }

			return deployment.ScopeID;
		}

		public int GroupID
		{
			get { return _groupID; }
		}

		public ASCMApplication(Session session) : base(session) { }
		public ASCMApplication() : base(Session.DefaultSession) { }

		/// <summary>
		/// Caches the group's RowID once XPO has loaded the object, so loaded rows are expected to
		/// have Group_ set.
		/// </summary>
		protected override void OnLoaded()
		{
			_groupID = Group_.RowID;
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		/// <summary>
		/// Many-to-one side of the group association, paired by name with a collection on
		/// ASCMGroups.
		/// </summary>
		[Association("ASCMApplicationReferencescstblGroups")]
		public ASCMGroups Group_
		{
			get { return _Group_; }
			set { SetPropertyValue<ASCMGroups>("Group_", ref _Group_, value); }
		}
		private ASCMGroups _Group_;
		public int Version
		{
			get { return _Version; }
			set { SetPropertyValue<int>("Version", ref _Version, value); }
		}
		private int _Version;
		[Size(255)]
		public string Name
		{
			get { return _Name; }
			set { SetPropertyValue<string>("Name", ref _Name, value); }
		}
		private string _Name;
		[Size(255)]
		public string ScopeID
		{
			get { return _ScopeID; }
			set { SetPropertyValue<string>("ScopeID", ref _ScopeID, value); }
		}
		private string _ScopeID;
		[Size(255)]
		public string ApplicationID
		{
			get { return _ApplicationID; }
			set { SetPropertyValue<string>("ApplicationID", ref _ApplicationID, value); }
		}
		private string _ApplicationID;
		/// <summary>
		/// Size(-1) maps the icon bytes to an unlimited-length column.
		/// </summary>
		[Size(-1)]
		public byte[] Icon
		{
			get { return _Icon; }
			set { SetPropertyValue<byte[]>("Icon", ref _Icon, value); }
		}
		private byte[] _Icon;

		[Association("ASCMDeploymentTypeReferencesASCMApplication")]
		public XPCollection<ASCMDeploymentType> DeploymentTypes { get { return GetCollection<ASCMDeploymentType>("DeploymentTypes"); } }
		[Association("ASCMExtendedAttributeValueReferencesASCMApplication")]
		public XPCollection<ASCMExtendedAttributeValue> ExtendedAttributeValues { get { return GetCollection<ASCMExtendedAttributeValue>("ExtendedAttributeValues"); } }
		[Association("ASCMPropertyValueReferencesASCMApplication")]
		public XPCollection<ASCMPropertyValue> Properties { get { return GetCollection<ASCMPropertyValue>("Properties"); } }
		/// <summary>
		/// Aggregated means XPO deletes the category links together with the application.
		/// </summary>
		[Association("ASApplicationCategoriesReferencesASCMApplication"), Aggregated]
		public XPCollection<ASApplicationCategories> Categories { get { return GetCollection<ASApplicationCategories>("Categories"); } }
		[Association("ASApplicationTemplatesReferencesASCMApplication"), Aggregated]
		public XPCollection<ASApplicationTemplates> Templates { get { return GetCollection<ASApplicationTemplates>("Templates"); } }

	}
}
