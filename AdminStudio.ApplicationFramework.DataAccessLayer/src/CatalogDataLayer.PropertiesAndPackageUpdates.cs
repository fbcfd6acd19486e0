/*
 * Handles catalog reads and writes for auto-import requests, subscribed watch directories,
 * per-plugin distribution properties, Java summary roll-ups, plugin upgrade requests and merging a
 * newly imported package into an existing one. Each public method puts its work in a delegate
 * passed to Execute or ExecuteInTransaction, which supply a UnitOfWork; results leave the delegate
 * through captured locals rather than the delegate's return value. Distribution property get and
 * set first resolve the plugin for a connection and reject empty or unsupported ids, then reach
 * the property rows through XPClassGenerator classes whose table names end in the plugin GUID in
 * upper case without dashes. objLock serializes auto-import status updates and upgrade request
 * creation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ESB.Integration;
using AdminStudio.Logger;
using AdminStudio.SCCM.Model;
using AdminStudio.TestCenter;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using PluginInfo;

/// <summary>
/// Class to represent the methods used for fetching/updating the information for SCCM packages in Catalog.
/// </summary>
namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer, IASDataLayer
    {
        /// <summary>
        /// Update the status to the AutoImport request.
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <param name="afInstanceID">Source AFInstanceID</param>
        /// <param name="status">completed/terminated status</param>
        /// <param name="subscribedDirectoryId">Subscribed directory Id</param>
        /// <returns>Results</returns>
        public bool UpdateAutoImportRequest(string fileName, string afInstanceID, AutoImportStatus status, int subscribedDirectoryId)
        {
            // The lock serializes status updates so two watcher callbacks cannot both find and
            // update the same Processing request.
            lock (objLock)
            {

                ASAutoImportRequest autoImportRequest = null;

                // The result is the transaction's result, and the delegate returns true whether or
                // not a matching request was found.
                return ExecuteInTransaction(delegate (UnitOfWork session)
                {
                    // Matches only requests not yet linked to a package (PkgRowId_ = 0) and still
                    // in the Processing state, so a request that was already completed or
                    // terminated is never updated again.
                    CriteriaOperator criteria = CriteriaOperator.Parse("PkgRowId_=? AND FileName =? AND ImportStatus=? AND AFInstanceID=? AND SubscribedDirectoryId=?", 0, fileName, AdminStudio.Utilities.Provider.GeneralUtilities.GetEnumDescription(AutoImportStatus.Processing), afInstanceID, subscribedDirectoryId);
                    autoImportRequest = session.FindObject<ASAutoImportRequest>(criteria);

                    // The package is matched on file name alone, not on directory or instance; if
                    // several packages share a file name, FindObject yields just one of them.
                    ASCMPackage package = session.FindObject<ASCMPackage>(new BinaryOperator("FileName", fileName));

                    if (autoImportRequest != null)
                    {
                        // When no package row has this file name yet, the existing PkgRowId_ (0,
                        // given the criteria above) is kept, so the status still changes but the
                        // request stays unlinked.
                        autoImportRequest.PkgRowId_ = package != null ? package.RowID : autoImportRequest.PkgRowId_;
                        autoImportRequest.DateModified = DateTime.Now;
                        // Status is stored as the enum's description text, the same form the query
                        // above compares against for Processing.
                        autoImportRequest.ImportStatus = AdminStudio.Utilities.Provider.GeneralUtilities.GetEnumDescription(status);
                    }

                    return true;
                });
            }
        }

        /// <summary>
        /// This method will get the AutoImport subscribed directories.
        /// </summary>
        /// <returns>List of subscribed directories and directory status</returns>
        public Dictionary<int, bool> GetAutoImportDirectories()
        {
            // Keyed by directory RowID, with the directory's Status flag as value; empty when no
            // directories are subscribed.
            Dictionary<int, bool> list = new Dictionary<int, bool>();

            // The Execute result is ignored; the dictionary is filled as a side effect of the
            // delegate.
            Execute(delegate (UnitOfWork session)
            {
                foreach (ASCMSubscribedDirectory subscribedDirectory in new XPCollection<ASCMSubscribedDirectory>(session))
                {
                    list.Add(subscribedDirectory.RowID, subscribedDirectory.Status);
                }

                return true;
            });

            return list;
        }

        /// <summary>
        /// For auto import reconciliation, returns the subscribed directory info from the subscribed directory id.
        /// </summary>
        /// <param name="id">Subscribed directory Id</param>
        /// <returns></returns>
        public SubscribedDirectory GetSubscribedDirectoryById(int id)
        {
            // Returned as-is when no row has this id, so callers get an object with default field
            // values instead of null.
            SubscribedDirectory directory = new SubscribedDirectory();

            Execute(delegate (UnitOfWork session)
            {
                // Fields are copied into a plain object so the caller never holds a persistent
                // object tied to this unit of work.
                ASCMSubscribedDirectory subscribedDirectory = session.FindObject<ASCMSubscribedDirectory>(new BinaryOperator("RowID", id));
                if (subscribedDirectory != null)
                {
                    directory.RowID = subscribedDirectory.RowID;
                    directory.Directory = subscribedDirectory.Directory;
                    directory.GroupRowID_ = subscribedDirectory.GroupRowID_;
                    directory.GroupPath = subscribedDirectory.GroupPath;
                    directory.WatcherExtensions = subscribedDirectory.WatcherExtensions;
                    directory.Status = subscribedDirectory.Status;
                }
                return true;
            });

            return directory;
        }

        /// <summary>
        /// Wraps the session overload in its own unit of work and flushes so the new group rows are
        /// written before returning; groupType defaults to TreeNodeType.Group.
        /// </summary>
        public ASCMGroups CreateGroupPath(string groupPath, int groupType = (int)TreeNodeType.Group)
        {
            ASCMGroups group = null;

            Execute(delegate (UnitOfWork session)
            {
                group = CreateGroupPath(session, groupPath, groupType);
                session.FlushChanges();
                return true;
            });

            return group;
        }

		/// <summary>
		/// The test state is recomputed in the database by the stored procedure, with the package
		/// id as its only parameter.
		/// </summary>
		public void UpdatePackageTestState(int packageId)
		{
			Execute(delegate (UnitOfWork session)
			{
				session.ExecuteSproc("sp_UpdatePackageTestState", new OperandValue(packageId));
				return true;
			});
		}

		/// <summary>
		/// Returns the property's stored value, the display text for enum-valued properties, or a
		/// status constant (STR_PROPERTYNOTFOUND, STR_PACKAGENOTFOUND, or the plugin id messages),
		/// so callers must compare against those constants.
		/// </summary>
		public string GetDistributionProperty(string connectionName, int packageId, string propertyName)
		{
			string strPropertyValue = STR_PROPERTYNOTFOUND;
			Tuple<Guid, int> pluginId = GetPluginIDForConnection(connectionName);
			// On failure the reason message itself becomes the method's return value.
			if (!TryValidatePluginId(pluginId.Item1, out strPropertyValue))
			{
				Logging.logger.Debug(strPropertyValue);
				return strPropertyValue;
			}
			Execute(delegate (UnitOfWork session)
			{
				// Example: plugin id 0f8fad5b-d9cb-469f-a165-70867728950e becomes
				// 0F8FAD5BD9CB469FA16570867728950E, the suffix used in the generated table and
				// member names.
				string pluginIdstr = (pluginId.Item1.ToString().ToUpper()).Replace("-", string.Empty);
				// The deployment type row is found by its Package column equal to the package id.
				ASCMDeploymentType distributionObject = session.FindObject<ASCMDeploymentType>(new BinaryOperator("Package", packageId));

				if (distributionObject == null)
				{
					strPropertyValue = STR_PACKAGENOTFOUND;
					return true;
				}

				BasePersistentClass persistentProperty = GetPropertyInstance(pluginId.Item1, propertyName, distributionObject);

				if (persistentProperty != null)
				{
					strPropertyValue = persistentProperty.GetMemberValue(STR_VALUE).ToString();

					string enumValue;
					// With isCalledForGet true the stored Value is looked up and its DisplayText
					// returned; non-enum properties keep the raw value.
					if (TryGetPropertyEnumValue(pluginIdstr, propertyName, strPropertyValue, true, distributionObject, out enumValue))
					{
						// For an enum property whose stored value has no matching entry, enumValue
						// is null and so becomes the result.
						strPropertyValue = enumValue;
					}
				}
				else
				{
					strPropertyValue = STR_PROPERTYNOTFOUND;
				}
				return true;
			});
			return strPropertyValue;
		}

		/// <summary>
		/// Returns true only when the property exists for this package's deployment type and the
		/// value passes validation; enum display texts are turned into stored values before saving.
		/// </summary>
		public bool SetDistributionProperty(string connectionName, int packageId, string propertyName, string propertyValue)
		{
			bool success = false;
			Tuple<Guid, int> pluginId = GetPluginIDForConnection(connectionName);
			string errorMessage;
			if (!TryValidatePluginId(pluginId.Item1, out errorMessage))
			{
				Logging.logger.Debug(errorMessage);
				return false;
			}
			// The transaction's own result is ignored; the outcome is carried out through success.
			ExecuteInTransaction(delegate (UnitOfWork session)
			{
				string pluginIdstr = (pluginId.Item1.ToString().ToUpper()).Replace("-", string.Empty);
				ASCMDeploymentType distributionObject = session.FindObject<ASCMDeploymentType>(new BinaryOperator("Package", packageId));
				if (distributionObject == null)
				{
					success = false;
					Logging.logger.Debug(STR_PACKAGENOTFOUND);
					return false;
				}
				BasePersistentClass persistentProperty = GetPropertyInstance(pluginId.Item1, propertyName, distributionObject);
				if (persistentProperty != null)
				{
					// ValidatePropertyValues may rewrite propertyValue through ref, e.g. an enum
					// display text becomes its stored value and "TRUE" becomes "True".
					if (ValidatePropertyValues(pluginIdstr, propertyName, ref propertyValue, distributionObject))
					{
						persistentProperty.SetMemberValue(STR_VALUE, propertyValue);
						persistentProperty.Save();
						success = true;
					}
					else
					{
						Logging.logger.Debug("Property value is invalid!");
						success = false;
					}
				}
				// Reached with success false both when the property row is missing and when the
				// value was rejected, so the not-found message is logged in both cases.
				if (!success)
				{
					Logging.logger.Debug(STR_PROPERTYNOTFOUND);
				}
				// The delegate returns true even when nothing was saved.
				return true;
			});
			return success;
		}

		#region Private Helper Methods
		/// <summary>
		/// Checks in order: an empty id yields STR_DISTRIBUTIONNOTFOUND, then the id held in
		/// STR_SCCM_PLUGINID yields STR_DISTRIBUTIONUNSUPPORTED; message is empty on success.
		/// </summary>
		private bool TryValidatePluginId(Guid pluginId, out string message)
		{
			message = string.Empty;
			if (pluginId.Equals(Guid.Empty))
			{
				message = STR_DISTRIBUTIONNOTFOUND;
				return false;
			}

			// Guid.ToString gives the lower-case dashed form, so the case-insensitive compare
			// accepts the constant in either case.
			if (pluginId.ToString().Equals(STR_SCCM_PLUGINID, StringComparison.OrdinalIgnoreCase))
			{
				message = STR_DISTRIBUTIONUNSUPPORTED;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Builds the plugin's dynamic property classes, reads the package's
		/// PropertyValueCollection_ member, and returns the first value row whose linked Property
		/// row has a matching name, compared case-insensitively; null when none matches.
		/// </summary>
		private BasePersistentClass GetPropertyInstance(Guid pluginId, string propertyName, ASCMDeploymentType deploymentType)
		{
			string pluginIdstr = (pluginId.ToString().ToUpper()).Replace("-", string.Empty);
			// A new generator per call, bound to the deployment type's session so generated
			// classes and queries share that session.
			XPClassGenerator classGenerator = new XPClassGenerator(deploymentType.Session);
			FillPropertyTables(pluginIdstr, classGenerator);

			if (classGenerator.distributionSpecificTables.Count <= 0)
			{
				return null;
			}

			// Classes are generated from the plugin's table info only when the property table has
			// no class yet, so repeated calls reuse the existing definitions.
			if (classGenerator.GetXPClassInfoForTable(classGenerator.distributionSpecificTables["PropertyTable"]) == null)
			{
				DistributionSystemTableInfo tableInfo = new DistributionSystemTableInfo(pluginId);
				classGenerator.GenerateXpClassesFromTable(tableInfo);
			}

			XPClassInfo classInfo = classGenerator.GetXPClassInfoForTable(deploymentType.Package);
			XPClassInfo propertyClassInfo = classGenerator.GetXPClassInfoForTable(classGenerator.distributionSpecificTables["PropertyValueTable"]);

			XPBaseObject package = deploymentType.Package;

			// Example: with the suffix above the member read is
			// PropertyValueCollection_0F8FAD5BD9CB469FA16570867728950E on the package object.
			XPCollection collection = classInfo.GetMember(String.Format("PropertyValueCollection_{0}", pluginIdstr)).GetValue(package) as XPCollection;

			foreach (BasePersistentClass obj in collection)
			{
				// Each value row references its Property row; the name is read from that row's
				// STR_NAME member.
				string name = (propertyClassInfo.GetMember("Property").GetValue(obj) as BasePersistentClass).GetMemberValue(STR_NAME).ToString();
				if (name.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
				{
					return obj;
				};
			}

			return null;
		}

		/// <summary>
		/// Maps the four logical table keys to plugin-specific names, e.g. PropertyTable to
		/// Property_0F8F...; does nothing when any entry already exists, so repeat calls are
		/// harmless.
		/// </summary>
		private void FillPropertyTables(string pluginId, XPClassGenerator xpClassGenerator)
		{
			if (xpClassGenerator.distributionSpecificTables.Keys.Count == 0)
			{
				xpClassGenerator.distributionSpecificTables.Add("PropertyTable", "Property_" + pluginId);
				xpClassGenerator.distributionSpecificTables.Add("PropertyValueTable", "PropertyValue_" + pluginId);
				xpClassGenerator.distributionSpecificTables.Add("PropertyValueEnumTable", "PropertyValueEnum_" + pluginId);
				xpClassGenerator.distributionSpecificTables.Add("PropertyTabTable", "PropertyTab_" + pluginId);
			}
		}

		/// <summary>
		/// Translates between an enum's stored value and its display text: get mode maps Value to
		/// DisplayText, set mode maps DisplayText to Value. Returns false when the property is not
		/// an enum; returns true with value null when it is an enum but nothing matches.
		/// </summary>
		private bool TryGetPropertyEnumValue(string pluginId, string propertyName, string propertyValue, bool isCalledForGet, ASCMDeploymentType deploymentType, out string value)
		{
			XPClassGenerator classGenerator = new XPClassGenerator(deploymentType.Session);
			string persistentClassName = "PropertyValueEnum_" + pluginId;
			XPClassInfo propertyValueEnumClassInfo = classGenerator.GetXPClassInfoForTable(persistentClassName);
			value = null;
			// A class with no own members means no enum table is defined for this plugin, so every
			// property is treated as non-enum.
			if (propertyValueEnumClassInfo.OwnMembers.Count > 0)
			{
				using (XPCollection propertyEnums = new XPCollection(deploymentType.Session, propertyValueEnumClassInfo))
				{
					const string colName = "Enum";
					// The Enum column holds the name of the property each entry belongs to; no
					// rows means this property is not an enum.
					propertyEnums.Filter = new BinaryOperator(colName, propertyName);
					if (propertyEnums.Count <= 0)
					{
						return false;
					}
					// Narrows the same collection by the column matching the direction, e.g. in
					// set mode display text "Yes" with Value "1" yields "1".
					propertyEnums.Filter = new BinaryOperator(colName, propertyName) & new BinaryOperator(isCalledForGet ? STR_VALUE : "DisplayText", propertyValue);
					if (propertyEnums.Count > 0)//means either display text or enum value is entered
					{
						// When several entries match, the first is used.
						XPBaseObject obj = propertyEnums[0] as XPBaseObject;
						value = obj.GetMemberValue(isCalledForGet ? "DisplayText" : STR_VALUE).ToString();
					}
					else
					{
						value = null;
					}
					return true;
				}
			}
			//else not enum.
			return false;
		}
		/// <summary>
		/// Normalizes a value before saving. Enum properties pass only when the text matches a
		/// display text and are replaced by the stored value; otherwise the Property_ row's Type
		/// decides: "boolean" must parse and is rewritten in bool's form, "int" must parse, any
		/// other type is accepted unchanged.
		/// </summary>
		private bool ValidatePropertyValues(string pluginId, string propertyName, ref string propertyValue, ASCMDeploymentType deploymentType)
		{
			string value;
			if (TryGetPropertyEnumValue(pluginId, propertyName, propertyValue, false, deploymentType, out value))
			{
				propertyValue = value;
				// Null here means an enum property given an unknown display text, which is
				// rejected.
				return (propertyValue != null);
			}
			XPClassGenerator classGenerator = new XPClassGenerator(deploymentType.Session);
			string persistentClassName = "Property_" + pluginId;
			XPClassInfo propertyClassInfo = classGenerator.GetXPClassInfoForTable(persistentClassName);
			// Starts true so unknown types and a plugin without a property class pass validation.
			bool recValid = true;

			if (propertyClassInfo.OwnMembers.Count > 0)
			{
				using (XPCollection properties = new XPCollection(deploymentType.Session, propertyClassInfo))
				{
					properties.Filter = new BinaryOperator(STR_NAME, propertyName);
					if (properties.Count < 0)
					{
						return recValid;
					}
					// Uses the first property row with this name.
					BasePersistentClass obj = properties[0] as BasePersistentClass;
					if (obj != null)
					{
						// Lower-cased so "Boolean" and "BOOLEAN" hit the same case.
						string type = obj.GetMemberValue("Type").ToString().ToLower();

						switch (type)
						{
							case "boolean":
								bool boolValue;
								recValid = bool.TryParse(propertyValue, out boolValue);
								// Example: "TRUE" parses to true and is stored as "True"; on a
								// failed parse it becomes "False" but recValid is false, so the
								// caller does not save it.
								propertyValue = boolValue.ToString();
								break;
							case "int":
								int intValue;
								// The int text is validated but not rewritten; "12a" is rejected.
								recValid = int.TryParse(propertyValue, out intValue);
                                break;
						}
					}
				}
			}
			return recValid;
		}
		#endregion Private Helper Methods

		/// <summary>
		/// Consolidates all of the Java Summary data for child packages into the Java Summary data of the parent package.
		/// </summary>
		/// <param name="parentPackageId">Parent Package Id</param>
		/// <returns>true if consolidation successful; false if not.</returns>
		public bool ConsolidateJavaResults(int parentPackageId)
		{
			// The child list is fetched in its own call before this method's unit of work opens.
			List<SuitePackage> childPackages = GetChildPackages(parentPackageId);

			if (childPackages.Count < 0)
			{
				return false;
			}
			else
			{
				// The result is the delegate's: true after the flush, false when any exception is
				// caught and logged.
				return Execute(delegate (UnitOfWork session)
				{
					try
					{
						// The parent summary is matched on PkgRowID_ using the int id, while child
						// summaries below are matched using the package object.
						ASCMPackageJavaSummary parentPackageSummary = session.FindObject<ASCMPackageJavaSummary>(new BinaryOperator("PkgRowID_", parentPackageId));
						ASCMPackage parentASCMPackage = GetASCMPackageById(parentPackageId, session);
						foreach (SuitePackage childPackage in childPackages)
						{
							ASCMPackage childASCMPackage = GetASCMPackageById(childPackage.PackageId, session);

							ASCMPackageJavaSummary childPackageSummary = session.FindObject<ASCMPackageJavaSummary>(new BinaryOperator("PkgRowID_", childASCMPackage));
							if (childPackageSummary != null)
							{
								// The flags combine as a logical OR: the parent becomes true if
								// any child is true and is never reset to false.
								parentPackageSummary.InstallsJava = childPackageSummary.InstallsJava ? childPackageSummary.InstallsJava : parentPackageSummary.InstallsJava;
								// Version lists are joined with ';' here and reduced with the
								// Distinct(';') string helper once all children are merged.
								parentPackageSummary.InstallerVersions = parentPackageSummary.InstallerVersions + ";" + childPackageSummary.InstallerVersions;
								parentPackageSummary.RequiresJava = childPackageSummary.RequiresJava ? childPackageSummary.RequiresJava : parentPackageSummary.RequiresJava;
								parentPackageSummary.VersionsRequired = parentPackageSummary.VersionsRequired + ";" + childPackageSummary.VersionsRequired;
								// Counts are summed, so the parent ends with its own counts plus
								// every child's.
								parentPackageSummary.JNLPCount = parentPackageSummary.JNLPCount + childPackageSummary.JNLPCount;
								parentPackageSummary.JARCount = parentPackageSummary.JARCount + childPackageSummary.JARCount;
								parentPackageSummary.ClassCount = parentPackageSummary.ClassCount + childPackageSummary.ClassCount;
								parentPackageSummary.HTMCount = parentPackageSummary.HTMCount + childPackageSummary.HTMCount;
								parentPackageSummary.AppletTagCount = parentPackageSummary.AppletTagCount + childPackageSummary.AppletTagCount;
								parentPackageSummary.EmbedTagCount = parentPackageSummary.EmbedTagCount + childPackageSummary.EmbedTagCount;
								parentPackageSummary.ObjectTagCount = parentPackageSummary.ObjectTagCount + childPackageSummary.ObjectTagCount;
							}
						}

						parentPackageSummary.InstallerVersions = parentPackageSummary.InstallerVersions.Distinct(';');
						parentPackageSummary.VersionsRequired = parentPackageSummary.VersionsRequired.Distinct(';');
						// Re-links the summary to the parent package object loaded in this same
						// session before the flush.
						parentPackageSummary.PkgRowID_ = parentASCMPackage;
						session.FlushChanges();

						return true;
					}
					catch (Exception ex)
					{
						Logging.logger.Error(ex.Message);
						return false;
					}
				});
			}
		}

		/// <summary>
		/// Gets the ASCMPackage object by specified package identifier.
		/// </summary>
		/// <param name="packageId">Package Id.</param>
		/// <param name="session">Unitofwork session.</param>
		/// <returns>ASCMPackage object for the corresponding packageid</returns>
		private ASCMPackage GetASCMPackageById(int packageId, Session session)
		{
			// Returns null when no package has this RowID.
			return session.FindObject<ASCMPackage>(new BinaryOperator("RowID", packageId));
		}

		/// <summary>
		/// Creates the plugin upgrade request.
		/// </summary>
		/// <param name="pluginId">Plugin Id.</param>
		/// <param name="pluginVersion">Plugin Version.</param>
		/// <returns>Returns true if the operation was successful.</returns>
		public bool CreatePluginUpgradeRequest(Guid pluginId, string pluginVersion)
		{
			// The lock keeps two callers from both seeing no open request and both creating one.
			lock (objLock)
			{
				try
				{
					return (ExecuteInTransaction(delegate (UnitOfWork session)
					{
						XPCollection<ASPluginUpgradeRequest> pluginUpgradeRequests =
							new XPCollection<ASPluginUpgradeRequest>
							(
								session,
								new InOperator("UpgradeStatus", new object[] { "Created", "Inprocess" })
							);

						// A new request is created only when no request is Created or Inprocess;
						// otherwise nothing is added and the method still returns true.
						if (pluginUpgradeRequests.Count <= 0)
						{
							new ASPluginUpgradeRequest(session)
							{
								// Null when no supported package type has this plugin id.
								PluginRowId = session.FindObject<ASCMSupportedPackageTypes>(new BinaryOperator("PluginID", pluginId)),
								PluginVersion = pluginVersion,
								DateUpgraded = DateTime.UtcNow
							};
						}

						return true;
					}));
				}
				catch (Exception ex)
				{
					// Exceptions from the transaction are logged and turned into a false result.
					Logging.logger.ErrorFormat(ex.Message);
					return false;
				}
			}
		}

		/// <summary>
		/// Updates the plugin upgrade request.
		/// </summary>
		/// <param name="packageId">Package Id.</param>
		/// <param name="status">Import Status.</param>
		/// <returns>Returns true if the operation was successful.</returns>
		public bool UpdatePluginUpgradeRequest(int packageId, AutoImportStatus status)
		{
			return (Execute(delegate (UnitOfWork session)
			{
				ASPluginUpgradeRequest pluginUpgradeRequest = null;

				// -1 is the sentinel for "no package": the oldest Created request by DateUpgraded
				// is used instead.
				if (packageId != -1)
				{
					pluginUpgradeRequest = session.FindObject<ASPluginUpgradeRequest>
										(new BinaryOperator("PkgRowId_.RowID", packageId)
										& new BinaryOperator("UpgradeStatus", "Created"));
				}
				else
				{
					//Get the top plugin upgrade request if the package isn't available.
					pluginUpgradeRequest = new XPCollection<ASPluginUpgradeRequest>
											(session,
											new BinaryOperator("UpgradeStatus", "Created"),
											new SortProperty("DateUpgraded", SortingDirection.Ascending))
											.ToList<ASPluginUpgradeRequest>().FirstOrDefault();
				}

				// Nothing is changed when no Created request matches; the result is still true.
				if (pluginUpgradeRequest != null)
				{
					pluginUpgradeRequest.UpgradeStatus = GeneralUtilities.GetEnumDescription(status);

					// Set the description for import failure.
					if (status == AutoImportStatus.Fatal)
					{
						pluginUpgradeRequest.UpgradeStatusDescription = "Package migration has completely failed. " +
							"Check the Activity Log for details.";
					}
					else
					{
						pluginUpgradeRequest.UpgradeStatusDescription = "";
					}
				}

				return true;
			}));
		}

		/// <summary>
		/// Needs a non-empty Guid under ConnectionPluginId in Properties and handles only
		/// Catalog_Packages; returns the same instance whatever the outcome, carrying whatever
		/// UpdatePackage changed in it.
		/// </summary>
		public IImportData UpdatePackageToCatalog(IImportData importdata)
		{
			ExecuteInTransaction(delegate (UnitOfWork uow)
			{
				Guid pluginId;

				if (!importdata.Properties.TryGetValue("ConnectionPluginId", out pluginId))
				{
					pluginId = Guid.Empty;
				}

				if (pluginId == Guid.Empty)
				{
					// A missing or empty plugin id makes the delegate return false without
					// touching the catalog.
					return false;
				}

				switch (importdata.ImportType)
				{
					case CatalogData_ImportType.Catalog_Packages:
						return UpdatePackage(pluginId, importdata, uow);
					default:
						return false;
				}
			});

			return importdata;
		}

		/// <summary>
		/// Copies data from newly imported package to updating package before Merge
		/// </summary>
		/// <param name="sourcePackageId">Newly imported package RowId</param>
		/// <param name="targetPackageId">Target package RowId</param>
		public bool CopyAppModalDataToPackage(int sourcePackageId, int targetPackageId, string targetPath, Action<string> reportMessage)
		{
			// Merges a newly imported package into an existing one as its child: rebases file
			// paths onto targetPath, moves test results and related rows to the target, copies
			// model data, drops the source's group link, then recomputes the target's test state.
			// Any exception is reported through the callback, logged, and returns false.
			try
			{
				ExecuteInTransaction(delegate (UnitOfWork session)
				{
					ASCMPackage sourcePackage = GetASCMPackageById(sourcePackageId, session);
					ASCMPackage targetPackage = GetASCMPackageById(targetPackageId, session);
					// Example: targetPath D:\Pkgs\App and FileName C:\Temp\setup.msi give
					// D:\Pkgs\App\setup.msi.
					sourcePackage.FileName = Path.Combine(targetPath, Path.GetFileName(sourcePackage.FileName));
					foreach (ASCMTransformFile transform in sourcePackage.ASCMTransformFiles)
					{
						// Both transform fields are set to the same rebased path.
						transform.OriginalTransformLocation = transform.TransformFile = Path.Combine(targetPath, Path.GetFileName(transform.TransformFile));
					}
					// The suite row records the source as a child whose parent is the target.
					ASCMSuitePackages suitePackage = new ASCMSuitePackages(session)
					{
						FileName = sourcePackage.FileName,
						PackageName = sourcePackage.ProductName,
						ParentPkgRowID_ = targetPackage,
						PkgRowID_ = sourcePackageId,
						ProductCode = sourcePackage.ProductCode,
						ProductVersion = sourcePackage.ProductVersion
					};

					//Move Test Results from Child Package to Parent Package
					XPCollection<ASTestResult> testResults = new XPCollection<ASTestResult>(session,
																										new BinaryOperator("PkgRowID_.RowID", sourcePackageId));
					// Reassignment in the session; written when the session flushes.
					testResults.ToList().ForEach(x => x.PkgRowID_ = targetPackage);

					// {0} is the target id and {1} the source id; both are ints, so the formatted
					// SQL has no quoted text. Each UPDATE moves one table's rows from source to
					// target.
					const string ChildPkgSQL = "UPDATE cstblPackageVirtBlockers SET PkgRowID_ = {0} WHERE PkgRowID_ = {1}; UPDATE ASTestRunStats set PkgRowID_ = {0} WHERE PkgRowID_ = {1}; UPDATE cstblConflictResults set PkgRowID_ = {0} WHERE PkgRowID_ = {1}; UPDATE ASTestSupression set PkgRowID_ = {0} WHERE PkgRowID_ = {1}; UPDATE cstblConflictACE set PkgRowID_ = {0} WHERE PkgRowID_ = {1} ; UPDATE cstblConflictConfiguration set PkgRowID_ = {0} WHERE PkgRowID_ = {1};UPDATE cstblConflictPackages set PkgRowID_ = {0} WHERE PkgRowID_ = {1};UPDATE cstblConflictResultsDestPkgs set PkgRowID_ = {0} WHERE PkgRowID_ = {1}; UPDATE cstblConflictTransformList set PkgRowID_ = {0} WHERE PkgRowID_ = {1};UPDATE cstblPackageProperties set PkgRowID_= {0} WHERE PkgRowID_ = {1};";

					//Move target Package parent and others to child package
					string setChildPkgSQL = string.Format(ChildPkgSQL, targetPackageId, sourcePackageId);
					////Execute update for all tables
					session.ExecuteNonQuery(setChildPkgSQL);
					////Move Application Model data to Target package
					CopyAppModalDataToPackage(sourcePackage, targetPackage);
					// Runs after the SQL moves and the model copy, in that order, within the same
					// transaction.
					SyncPackageDataToTargetPackage(sourcePackage, targetPackage);

					// Removes the source's group link row; this expects such a row to exist.
					session.FindObject<ASCMGroupPackages>(new BinaryOperator("PkgRowID_", sourcePackageId)).Delete();
					session.FlushChanges();
					return true;
				});

				// Runs after the transaction in its own unit of work, so the stored procedure
				// works on the merged rows.
				UpdatePackageTestState(targetPackageId);
                reportMessage("Updated AppModel data for the package.");
			}
			catch (Exception ex)
			{
                reportMessage(string.Format("Error while updating the package details {0}", ex.Message));
				Logging.logger.Error(ex);
				return false;
			}
			return true;
		}

        /// <summary>
        /// Update the uninstall command line to the connection table with the specified Target package ID
        /// </summary>
        /// <param name="targetPackageId"></param>
        /// <param name="filename"></param>
        /// <param name="reportMessage"></param>
		public void UpdateUninstallCommandLineToPackage(int targetPackageId, string filename, Action<string> reportMessage)
		{
			try
			{
                // Update the uninstall command in the database
				ExecuteInTransaction(delegate (UnitOfWork session)
				{
					ASCMPackage targetPackage;
					// The package is not looked up by RowID directly: it must be tied to a Created
					// upgrade request and must not be a child package.
					if (!TryGetValidPackageToUpdate(targetPackageId, out targetPackage))
					{
						return false;
					}

					// The modified date and the uninstall string are written by their helpers, each in
					// its own unit of work; the package is read into this session after them, so
					// saving it keeps both.
					UpdatePackageDateToModified(targetPackage.RowID);
					UpdateConnectionUninstallString(targetPackage, filename);
					targetPackage = GetASCMPackageById(targetPackage.RowID, session);
                    
					session.Save(targetPackage);
					return true;
				});
                // Confirmation to the user that the command was updated successfully
                reportMessage("Updated uninstall commandLine for the package.");
			}
			catch (Exception ex)
			{
                // Report to the user if the update was unsuccessful
                reportMessage(string.Format("Error while updating the uninstall command line to wrapped package {0}", ex.Message));
				Logging.logger.Error(ex);
			}
		}

        /// <summary>
        /// Gets the package of the pending plugin upgrade request and checks that it is not a child package.
        /// </summary>
        /// <param name="packageId">Package Id, or -1 to use the top pending request</param>
        /// <param name="package">The package found</param>
        public bool TryGetValidPackageToUpdate(int packageId, out ASCMPackage package)
		{
			bool isValdPackage = false;
			ASCMPackage sourcePackage = null;
			ExecuteInTransaction((UnitOfWork uow) =>
			{
				ASPluginUpgradeRequest upgradeRequest = packageId == -1 ?
					  new XPCollection<ASPluginUpgradeRequest>(uow, new BinaryOperator("UpgradeStatus", "Created"),
					  new SortProperty("DateUpgraded",
					  SortingDirection.Descending)).ToList()
					  .FirstOrDefault() :
					  uow.FindObject<ASPluginUpgradeRequest>
					  (new BinaryOperator("PkgRowId_.RowID", packageId) & new BinaryOperator("UpgradeStatus", "Created"));
				if (upgradeRequest != null)
				{
					// The package is matched by comparing RowID with the request's PkgRowId_
					// value.
					sourcePackage = uow.FindObject<ASCMPackage>(new BinaryOperator("RowID", upgradeRequest.PkgRowId_));
				}
				isValdPackage = (sourcePackage != null) && !sourcePackage.IsChildPackage();
				return true;
			});
			package = sourcePackage;
			return isValdPackage;

		}

		/// <summary>
		/// This method will load the transform and custom data for each package and return it as IImportData object.
		/// </summary>
		/// <param name="packageId">packageId</param>
		/// <param name="tableList">tableList</param>
		/// <param name="importData">importData</param>
		/// <returns>IImportData object</returns>
		public IImportData LoadIImportCustomData(int packageId, IEnumerable<string> tableList, IImportData importData)
		{
			// The collection uses the class generated for ASCMPackage by the config-type
			// generator; ImportDataFromTables gets the id, not this collection, and fills
			// importData in place.
			Execute(delegate (UnitOfWork uow)
			{
				XPCollection collection =
					new XPCollection(uow, GetXPClassGeneratorForConfigType(uow).GetXPClassInfoForTable("ASCMPackage"),
						new BinaryOperator("RowID", packageId));

				if (collection != null)
				{
					ImportDataFromTables(packageId, tableList, importData);
				}

				return true;
			});

			// The same instance passed in is returned.
			return importData;
		}
    }
}
