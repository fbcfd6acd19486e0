/*
 * Keeps the Application Catalog's plugin-table registry, loads application and feature data for
 * publishing, records catalog and package history, and stores the identifiers a distribution
 * system returns after a publish. Every public method passes a delegate to Execute or
 * ExecuteInTransaction, which hands it a UnitOfWork session; results are copied into locals from
 * inside the delegate and returned afterwards. Object lookups use XPO criteria, and raw SQL is
 * built with string.Format, with text values passed through EscapeSqlLiteral. Group, package and
 * deployment history all go through a RecordPackageHistory overload that takes the current
 * session, so history rows join the same unit of work as the change they describe.
 */
namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
    using AdminStudio.ApplicationFramework.Events;
    using PluginInfo;
    using AdminStudio.ApplicationFramework.Shared.Interfaces;
    using AdminStudio.ApplicationFramework.SharedObjects;
    using AdminStudio.Logger;
    using AdminStudio.SCCM.Model;
    using AdminStudio.Utilities;
    using AdminStudio.Utilities.Provider;
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using DevExpress.Xpo.DB.Exceptions;

    /// <summary>
    /// This class handles all database operations specific to Application Catalog.
    /// </summary>
    public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer, IASDataLayer
    {
        #region IASDataLayer Implementation

        /// <summary>
        /// Adds or Remove the Custum Tables in the ASCMSupportedPluginTables table
        /// </summary>
        /// <param name="customTables">Collection of Custom Table Properties</param>
        /// <param name="Oid">Plugin OID</param>
        /// <param name="changeType">Plugin ChangeType</param>
        public bool UpdateRequiredPluginObjects(IEnumerable<string> customTables, int Oid, PluginChangeType changeType)
        {

            // An empty collection skips the database entirely; both the New and Update branches
            // need at least one table name, and Update would otherwise build an empty NOT IN list.
            if (customTables.Count() > 0)
            {
                // Inserts, lookups and deletes share one session so the registry for this plugin
                // is changed as a single unit of work.
                ExecuteInTransaction((UnitOfWork session) =>
                {
                    switch (changeType)
                    {
                        // A new plugin has no rows yet, so each name is inserted without checking
                        // for an existing row.
                        case PluginChangeType.New:
                            foreach (string prop in customTables)
                            {
                                session.ExecuteScalar(string.Format("INSERT INTO [dbo].[ASCMSupportedPluginTables] ([PluginRowID],[TableName]) VALUES ({0},'{1}')", Oid, EscapeSqlLiteral(prop)));
                            }
                            break;
                        // Update syncs the registry to the given list. For example, stored tables
                        // {A, B} with input {B, C} insert C (its count is 0), leave B alone, and
                        // then delete A because it is not in the list.
                        case PluginChangeType.Update:
                            foreach (string prop in customTables)
                            {
                                // Counts existing rows for this plugin and table name so an insert
                                // happens only when the pair is missing, which keeps the pair
                                // unique across repeated updates.
                                var count = (int)session.ExecuteScalar(string.Format("SELECT COUNT(*) from ASCMSupportedPluginTables WHERE PluginRowID='{0}' AND TableName = '{1}'", Oid, EscapeSqlLiteral(prop)));

                                if (count == 0)
                                {
                                    session.ExecuteScalar(string.Format("INSERT INTO [dbo].[ASCMSupportedPluginTables] ([PluginRowID],[TableName]) VALUES ({0},'{1}')", Oid, EscapeSqlLiteral(prop)));
                                }
                            }
                            // Builds the NOT IN list from the same names, each quoted and escaped;
                            // for example, "Pkg" and "O'Neil" become 'Pkg','O''Neil'.
                            var values = string.Join(",", customTables.Select(p => "'" + EscapeSqlLiteral(p) + "'").ToList());
                            // Despite its name this is a SELECT that finds the stored tables no
                            // longer in the list; the rows are read first and then removed one by
                            // one below.
                            var deleteQuery = session.ExecuteQuery(string.Format("Select TableName from ASCMSupportedPluginTables where PluginRowID={0} and TableName not in ({1})", Oid, values));
                            // Each row's single value is a table name, which is escaped again
                            // before it is put into the DELETE statement.
                            foreach (SelectStatementResultRow rows in deleteQuery.ResultSet[0].Rows)
                                session.ExecuteScalar(string.Format("Delete from [dbo].[ASCMSupportedPluginTables] Where PluginRowID={0} and TableName ='{1}'", Oid, EscapeSqlLiteral(rows.Values[0])));

                            break;
                        // Any other change type makes the delegate report failure without touching
                        // the table.
                        default:
                            return false;
                    }
                    return true;
                });
            }
            // Reached for both empty and non-empty input; the value the delegate returns is not
            // passed on to the caller.
            return true;
        }

        /// <summary>
        /// Check Whether Plugin Table Exist or not.
        /// </summary>
        public bool DoesPluginTableExist()
        {
            // Stays 0 unless the query inside the delegate assigns it, so the method reports false
            // in that case.
            int exists = 0;
            ExecuteInTransaction((UnitOfWork session) =>
            {
                // OBJECT_ID with type 'U' checks for a user table, and the IF/ELSE makes the
                // scalar 1 when the table exists and 0 when it does not.
                exists = (int)session.ExecuteScalar("IF OBJECT_ID (N'[dbo].[ASCMSupportedPluginTables]',N'U') IS NOT NULL select 1 else select 0");
                return true;
            });
            return exists == 1;
        }

        /// <summary>
        /// Load the Package Data based on the Package ID
        /// </summary>
        /// <param name="packageID">Package ID</param>
        /// <returns>Returns the List of ASCMPackageData based on Package ID</returns>
        public List<global::AdminStudio.SCCM.Model.ASCMPackageData> LoadCustomData(int packageID)
        {
            // Assigned only inside the delegate; the caller gets null if the delegate never runs.
            List<ASCMPackageData> packageData = null;
            Execute((UnitOfWork session) =>
            {
                // Filters packages on the PkgRowID_ member, and ToList materializes the rows while
                // the session is still open.
                packageData = new XPCollection<ASCMPackageData>(session, new BinaryOperator("PkgRowID_", packageID)).ToList();
                return true;
            });
            return packageData;
        }

        /// <summary>
        /// Load the Application Feature Data based on the Package ID
        /// </summary>
        /// <param name="packageID">Package ID</param>
        /// <returns>Returns the List of Application Feature Data based on the Package ID</returns>
        public List<Dictionary<string, object>> LoadApplicationFeatureData(int packageID)
        {
            // Starts empty, so a package with no feature rows returns an empty list rather than
            // null.
            List<Dictionary<string, object>> resultset = new List<Dictionary<string, object>>();
            ExecuteInTransaction((UnitOfWork session) =>
             {
                 // Loads every feature definition (OID, NAME) once, so each feature row below is
                 // matched against this array without another query.
                 SelectStatementResultRow[] rows = session.ExecuteQuery("SELECT OID, NAME FROM ASCMFeatureDefinition").ResultSet[0].Rows;

                 string query = string.Format("SELECT FeatureDefinitionID, Platform, Device, FeatureListValue FROM ASCMApplicationFeature WHERE PkgRowID_={0}", packageID);
                 // Column order matters here: Values[0] is the definition ID used for the name
                 // lookup, and Values[1] to Values[3] fill Platform, Device and FeatureListValue.
                 SelectStatementResultRow[] appFeatures = session.ExecuteQuery(query).ResultSet[0].Rows;
                 if (appFeatures != null)
                 {
                     foreach (SelectStatementResultRow row in appFeatures)
                     {
                         // Stays empty when no definition matches the row's FeatureDefinitionID.
                         string featureName = string.Empty;

                         foreach (var defRow in rows)
                         {
                             // Linear search by definition OID; Equals on the boxed column values
                             // matches only when both values have the same runtime type and value.
                             if (defRow.Values[0].Equals(row.Values[0]))
                             {
                                 featureName = defRow.Values[1].ToString();
                                 break;
                             }
                         }
                         // Each feature becomes one dictionary keyed by the resolved definition
                         // name plus the three raw column values.
                         var featureInfo = new Dictionary<string, object>
                         {
                             { FEATURE_DEFINITION_NAME, featureName },
                             { "Platform", row.Values[1] },
                             { "Device", row.Values[2] },
                             { "FeatureListValue", row.Values[3] }
                         };
                         resultset.Add(featureInfo);
                     }
                 }
                 return true;
             });

            return resultset;
        }

        /// <summary>
        /// Add the history entry for the group based on the Group ID  
        /// </summary>
        /// <param name="groupRowID">Group Row ID</param>
        /// <param name="applicationID">Application ID</param>
        /// <param name="description">Description</param>
        /// <param name="action">PackageLogAction</param>
        public void RecordGroupHistory(int groupRowID, string applicationID, string description, int action)
        {
            ExecuteInTransaction((UnitOfWork session) =>
            {
                // Looks the group up by primary key; when it is missing the delegate reports
                // failure and no history is written.
                var group = session.GetObjectByKey<ASCMGroups>(groupRowID);

                if (group == null)
                {
                    return false;
                }

                // Keeps only the group's applications whose ApplicationID equals the argument and
                // flattens their child packages, so every matching package gets the same entry.
                var query = group.Applications.Where(app => app.ApplicationID == applicationID).SelectMany(app => app.ChildPackages);
                foreach (var package in query)
                {
                    // Passes the open session so each history entry is added to the same unit of
                    // work; the int action is cast to PackageLogAction without a range check.
                    RecordPackageHistory(session, package, description, (PackageLogAction)action);
                }


                return true;
            });
        }

        /// <summary>
        /// Add the history entry for the Package based on the Package ID  
        /// </summary>
        /// <param name="packageRowId">Package Row ID</param>
        /// <param name="description">Description</param>
        /// <param name="action">PackageLogAction</param>
        public void RecordPackageHistory(int packageRowId, string description, int action)
        {
            ExecuteInTransaction((UnitOfWork session) =>
            {
                SendTransactionMessage("Recording package history");
                // Loads the package by key in this session and hands it to the session-based
                // overload, which writes the entry.
                RecordPackageHistory(session, session.GetObjectByKey<ASCMPackage>(packageRowId), description, (PackageLogAction)action);
                return true;
            });
        }

        /// <summary>
        /// Add the history entry for the Catalog
        /// </summary>
        /// <param name="description">Description</param>
        /// <param name="action">CatalogLogAction</param>
        public void RecordCatalogHistory(string description, CatalogLogAction action)
        {
            ExecuteInTransaction((UnitOfWork session) =>
            {
                // The catalog's history is kept in cssysHistory (SysHistory), one row per action.
                SysHistory history = new SysHistory(session);
                // The entry is stamped with the current user name and local time, and the action
                // enum is stored as its name text.
                history.CurrentUser = UserCredentialData.Username;
                history.TextDetails = description;
                history.ActionDate = DateTime.Now;
                history.Operation = action.ToString();
                // The new SysHistory is created in the session and not saved explicitly here, so
                // storing it is left to the unit of work that ExecuteInTransaction runs.
                return true;
            });
        }

       
        #endregion

        #region Implement ICatalogDataLayer

        /// <summary>
        /// Loads the application data needed for publishing.
        /// </summary>
        /// <param name="transactionID" type="System.Guid">
        ///     <para>
        ///         The ID associated with this transaction
        ///     </para>
        /// </param>
        /// <param name="token">Cancellation token for the publish operation</param>
        /// <param name="deploymentData">Data containing Deployment Details</param>
        /// <param name="additionalTables">Custom Tables of the plugin</param>
        /// <param name="progress">Object holding progress details</param>
        /// <param name="reportMessage">Callback for progress messages</param>
        /// <returns>An instance of PublishActionData</returns>
        public PublishActionData LoadApplicationData(Guid transactionID, CancellationToken token, IDeploymentData deploymentData, IEnumerable<string> additionalTables, IProgressReport progress, Action<string> reportMessage)
        {
            PublishActionData publishData = null;
            Execute((UnitOfWork session) =>
            {
                SendTransactionMessage("Loading application data...");
                // ApplicationID is parsed with int.Parse, so a non-numeric value throws
                // FormatException before anything is loaded.
                AppModelLoader loader = AppModelLoader.LoadApplicationData(session, int.Parse(deploymentData.ApplicationID), additionalTables, deploymentData);
             
                // Only the first deployment type is checked, and First throws when there is none.
                // A non-null FID without "://" is not a shared-folder path, so it is replaced by a
                // freshly imported FID, but only when IsFSBConfigured is true.
                if (loader.DeploymentTypeData.First().ImportProperties["FID"] != null && !loader.DeploymentTypeData.First().ImportProperties["FID"].Contains("://"))//Not Shared Folder and FSB Configured
                {
                    if(IsFSBConfigured())
                      loader.DeploymentTypeData.First().ImportProperties["FID"] = ImportFIDForApplication(int.Parse(deploymentData.ApplicationID), reportMessage);
                }
                
                // The publish data carries the loaded deployment types together with the share,
                // target group, the application's group RowID and the dependent application from
                // the deployment data.
                publishData = new PublishActionData(transactionID, token, progress, loader.DeploymentTypeData, deploymentData.ShareDirectory,
                                                    deploymentData.TargetGroup, loader.Application.Group_.RowID,deploymentData.DependentApplication);

                // Always true once the constructor has returned; the check only reports whether an
                // instance was created.
                return publishData != null;
            });

            return publishData;
        }

        /// <summary>
        /// Get the Dependencies from the Group
        /// </summary>
        /// <param name="groupID">Group RowID</param>
        /// <param name="deploymentData">Deployment Details</param>
        public IEnumerable<DependencyHelper> GetDependencies(int groupID, IDeploymentData deploymentData)
        {
            IEnumerable<DependencyHelper> dependencies = null;

            Execute((UnitOfWork session) =>
            {
                // Dependency loading is left to AppModelLoader, which receives this session
                // together with the group RowID.
                dependencies = AppModelLoader.LoadDependencies(session, groupID, deploymentData);
                return true;
            });

            return dependencies;
        }

        /// <summary>
        /// This gets the Automatic Import option from the Data base based on the Subscribed ID
        /// </summary>
        /// <param name="subscribedId">RowID of the Subscribed Directory</param>
        /// <returns>An Instance of the ASCMSubscribedDirectory Class</returns>
        public ASCMSubscribedDirectory LoadAutoImportOption(int subscribedId)
        {
            ASCMSubscribedDirectory autoImportDirectory = null;

            Execute((UnitOfWork session) =>
            {
                // Looks the directory up by RowID; null is returned when no record matches.
                autoImportDirectory = session.FindObject<ASCMSubscribedDirectory>(new BinaryOperator("RowID", subscribedId));
                return true;
            });

            return autoImportDirectory;
        }

        /// <summary>
        /// Create SCCM data connection.
        /// </summary>
        /// <param name="connection">Catalog connection</param>
        /// <param name="name">Name of the connection</param>
        /// <param name="pluginID">OID of the supported package type</param>
        /// <param name="serverAddress">Address of the distribution server</param>
        /// <param name="siteCode">Site code</param>
        /// <param name="sharePath">Share directory</param>
        /// <param name="distributionSystem">Credentials for the distribution system</param>
        /// <param name="shareSystem">Credentials for the share</param>
        public bool CreateDistributionConnection(IFNConnectionInfo connection,
                                         string name,int pluginID,
                                         string serverAddress,
                                         string siteCode,
                                         string sharePath,
                                         AuthenticationDetail distributionSystem,
                                         AuthenticationDetail shareSystem)
        {
            // The method returns whatever Execute returns for this delegate, which is false when
            // the plugin is unknown or either save fails.
            return Execute(delegate(UnitOfWork session)
            {
                // Index 0 of ShareAuthenticationTypes is used for Windows authentication and index
                // 1 for any other, separately for the distribution server and the share.
                ServerConnectionInfo info = new ServerConnectionInfo(connection.NoProviderConnectionString)
                {
                    Name = name,
                    Server = serverAddress,
                    Object = siteCode,
                    ShareDirectory = sharePath,
                    ServerAuthentication = distributionSystem.UseWindowsAuthentication ?
                        ServerConnectionInfo.ShareAuthenticationTypes[0] : ServerConnectionInfo.ShareAuthenticationTypes[1],
                    ShareServerAuthentication = shareSystem.UseWindowsAuthentication ?
                        ServerConnectionInfo.ShareAuthenticationTypes[0] : ServerConnectionInfo.ShareAuthenticationTypes[1]
                };
                // Explicit credentials are copied only when Windows authentication is off; with
                // Windows authentication the user name and password fields are left unset.
                if (!distributionSystem.UseWindowsAuthentication)
                {
                    info.Username = distributionSystem.UserName;
                    info.Password = distributionSystem.Password;
                }
                if (!shareSystem.UseWindowsAuthentication)
                {
                    info.ShareUsername = shareSystem.UserName;
                    info.SharePassword = shareSystem.Password;
                }
                GeneralUtilities utils = new GeneralUtilities(connection.NoProviderConnectionString);
                // The pluginID is matched on the Oid of the supported package type; the PluginID
                // stored on that record is what gets linked to the connection.
                ASCMSupportedPackageTypes supportedPackageType = session.FindObject<ASCMSupportedPackageTypes>(new BinaryOperator("Oid", pluginID));
                if (supportedPackageType == null)
                {
                    return false;
                }
                // && short-circuits, so the plugin link is written only after the connection info
                // has been saved successfully.
                return utils.SetServerConnectionInfo(info) && utils.SetConnectionPlugin(info, supportedPackageType.PluginID);
            });
        }

        /// <summary>
        /// Records the history at Catalog, Application and Package levels.  It also
        /// adds the SCCM system information to the application record.  This means,
        /// that this method should be called after the Client is finished publising.
        /// </summary>
        /// <param name="groupID">The group RowID of the application</param>
        /// <param name="connectionName">Name of the system destination.</param>
        /// <param name="result">SCCM generated values calculated during publish.</param>
        /// <param name="data">Import data of the published application.</param>
        public void AddDeploymentData(int groupID, string connectionName, DistributionResult result, IImportData data)
        {
            ExecuteInTransaction((UnitOfWork session) =>
            {
                // The connection plugin is looked up by connection name and is used as part of
                // every deployment record's key below; without it nothing is written, a verbose
                // message is raised and an error is logged.
                SysConnectionPlugin connectionPlugin = SysConnectionPlugin.GetConnectionByPlugin(session, connectionName);
                if (connectionPlugin == null)
                {
                    SendMessageEvent("Unable to add publish records for group {0} to the catalog.", groupID);
                    Logging.logger.ErrorFormat("Unable to add publish records for group {0} to the catalog.", groupID);
                    return false;
                }

                // Captured once so every deployment record, history entry and release date written
                // in this call shares the same timestamp.
                DateTime now = DateTime.Now;

                // Application-level records are written only when the distribution system returned
                // an application ID; package and other deployment records below are written either
                // way.
                if (!string.IsNullOrEmpty(result.ApplicationID))
                {
                    // The application deployment record is keyed by group and connection plugin,
                    // so republishing to the same connection updates the record instead of adding
                    // one.
                    ASCMApplicationDeployment appDeployment = session.FindObject<ASCMApplicationDeployment>
                            (new BinaryOperator("Group_", groupID) & new BinaryOperator("ConnectionPluginID", connectionPlugin));
                    if (appDeployment == null)
                    {
                        appDeployment = new ASCMApplicationDeployment(session);
                        appDeployment.ApplicationID = result.ApplicationID;
                        appDeployment.ScopeID = result.ApplicationScopeID;
                        appDeployment.ConnectionPluginID = connectionPlugin;
                        // Only a new record gets its group and connection plugin; an existing one
                        // already has the same pair because that pair was used to find it.
                        appDeployment.Group_ = session.GetObjectByKey<ASCMGroups>(groupID);
                        appDeployment.PublishDate = now;
                        appDeployment.CustomID = result.CustomID;
                        appDeployment.Revision = result.Version;
                    }
                    else
                    {
                        appDeployment.ApplicationID = result.ApplicationID;
                        appDeployment.ScopeID = result.ApplicationScopeID;
                        appDeployment.PublishDate = now;
                        appDeployment.CustomID = result.CustomID;
                        appDeployment.Revision = result.Version;
                    }

                    // Every application row in the group receives the returned application ID,
                    // scope ID and version.
                    using (XPCollection<ASCMApplication> applications = new XPCollection<ASCMApplication>(session, new BinaryOperator("Group_", groupID)))
                    {
                        foreach (ASCMApplication app in applications)
                        {
                            app.ApplicationID = result.ApplicationID;
                            app.ScopeID = result.ApplicationScopeID;
                            app.Version = result.Version;

                            // Finds the application-class ReleaseDate property by case-insensitive
                            // name; it is set to today's short date only when it has no value yet,
                            // so an earlier release date is kept.
                            ASCMPropertyValue releaseDateProperty = app.Properties.FirstOrDefault(prop => prop.PropertyName.Equals("ReleaseDate", StringComparison.OrdinalIgnoreCase) 
                                                                                                        && prop.Property.Class.Equals("ASCMApplication", StringComparison.OrdinalIgnoreCase));
                            if (releaseDateProperty != null && string.IsNullOrEmpty(releaseDateProperty.Value))
                            {
                                releaseDateProperty.FormattedValue = now.ToShortDateString();
                            }
                            // The same CatalogId import property is passed for each application,
                            // together with that application's own group ID.
                            UpdateAppPortalCatalogId(data.GetImportProperty("CatalogId"), app.GroupID);
                        }
                    }
                }

                string history = string.Empty;
                // Each key is a package RowID and each value the deployment ID returned for it. A
                // first publish creates the record and logs "Published to X => id"; a later one
                // updates it and logs "Republished to X => id", for example "Republished to Site1
                // => 42".
                foreach (KeyValuePair<int, string> id in result.DeploymentTypeIDs)
                {
                    ASCMPackage package = session.GetObjectByKey<ASCMPackage>(id.Key);
                    ASCMPackageDeployment deployment = session.FindObject<ASCMPackageDeployment>
                            (new BinaryOperator("Package", package) & new BinaryOperator("ConnectionPluginID", connectionPlugin));
                    if (deployment == null)
                    {
                        deployment = new ASCMPackageDeployment(session);
                        deployment.DeploymentID = id.Value;
                        deployment.ConnectionPluginID = connectionPlugin;
                        deployment.Package = package;
                        deployment.PublishDate = now;
                        history = string.Format("{0} to {1} => {2}", "Published", connectionName, id.Value);
                        RecordPackageHistory(session, package, history, PackageLogAction.Published);
                    }
                    else
                    {
                        deployment.DeploymentID = id.Value;
                        deployment.PublishDate = now;
                        // DeploymentID was just set to id.Value, so the text contains the same ID
                        // as in the Published case.
                        history = string.Format("{0} to {1} => {2}", "Republished", connectionName, deployment.DeploymentID);
                        RecordPackageHistory(session, package, history, PackageLogAction.Republished);
                    }
                }

                foreach (KeyValuePair<int, string> id in result.CustomRequirementTemplateIDs)
                {
                    // Custom requirement templates only get their logical name updated; keys with
                    // no matching template are skipped.
                    ASCMCustomRequirementTemplate templateID = session.GetObjectByKey<ASCMCustomRequirementTemplate>(id.Key);
                    if (templateID != null)
                    {
                        templateID.LogicalName = id.Value;
                    }
                }

                foreach (KeyValuePair<int, string> id in result.CustomRequirementTemplateMetaDataIDs)
                {
                    ASCMCustomRequirementTemplateMetaData metadata = session.GetObjectByKey<ASCMCustomRequirementTemplateMetaData>(id.Key);
                    ASCMCustomRequirementDeployment deployment = session.FindObject<ASCMCustomRequirementDeployment>
                            (new BinaryOperator("CustomRequirementTemplateMetaData", metadata) & new BinaryOperator("ConnectionPluginID", connectionPlugin));
                    if (deployment == null)
                    {
                        deployment = new ASCMCustomRequirementDeployment(session);
                        deployment.LogicalName = id.Value;
                        // The authoring scope ID combines the application scope with the metadata
                        // name and setting type; for scope "S1", name "Disk" and type "Registry"
                        // it becomes "S1|Disk [Registry]".
                        deployment.AuthoringScopeID = string.Format("{0}|{1}", result.ApplicationScopeID, string.Format("{0} [{1}]", metadata.Name, metadata.SettingType));
                        deployment.ConnectionPluginID = connectionPlugin;
                        deployment.CustomRequirementTemplateMetaData = metadata;
                        deployment.PublishDate = now;
                    }
                    else
                    {
                        deployment.LogicalName = id.Value;
                        deployment.AuthoringScopeID = string.Format("{0}|{1}", result.ApplicationScopeID, string.Format("{0} [{1}]", metadata.Name, metadata.SettingType));
                        deployment.PublishDate = now;
                    }
                }

                foreach (KeyValuePair<int, string> id in result.AppVEnvironmentIDs)
                {
                    // Each key must match an existing App-V environment, because env.Oid is read
                    // without a null check.
                    ASCMAppVEnv env = session.GetObjectByKey<ASCMAppVEnv>(id.Key);
                    // App-V environment deployments are keyed by environment and connection
                    // plugin, and new or existing records both receive the returned ID, the
                    // timestamp and the application scope.
                    ASCMAppVEnvDeployment appVEnvDeployment = session.FindObject<ASCMAppVEnvDeployment>
                            (new BinaryOperator("AppVEnv", env.Oid) & new BinaryOperator("ConnectionPluginID", connectionPlugin));
                    if (appVEnvDeployment == null)
                    {
                        appVEnvDeployment = new ASCMAppVEnvDeployment(session);
                        appVEnvDeployment.AppVEnvID = id.Value;
                        appVEnvDeployment.ConnectionPluginID = connectionPlugin;
                        appVEnvDeployment.AppVEnv = env;
                        appVEnvDeployment.PublishDate = now;
                        appVEnvDeployment.ScopeID = result.ApplicationScopeID;
                    }
                    else
                    {
                        appVEnvDeployment.AppVEnvID = id.Value;
                        appVEnvDeployment.PublishDate = now;
                        appVEnvDeployment.ScopeID = result.ApplicationScopeID;
                    }
                }

                // Each value dictionary supplies the group GUID as its first key and the version
                // GUID as its first value; First throws when a dictionary is empty.
                foreach (KeyValuePair<int, Dictionary<string, string>> id in result.AppvConnectionGroupIDs)
                {
                    AdminStudio.SCCM.Model.ASAppVServerConnectionGroup group = session.GetObjectByKey<AdminStudio.SCCM.Model.ASAppVServerConnectionGroup>(id.Key);
                    AdminStudio.SCCM.Model.ASAppVServerConnectionGroupDeployment groupDeployment =
                        session.FindObject<AdminStudio.SCCM.Model.ASAppVServerConnectionGroupDeployment>(
                        new BinaryOperator("GroupID", group.Oid) & new BinaryOperator("ConnectionPluginID", connectionPlugin));
                    if (groupDeployment == null)
                    {
                        groupDeployment = new AdminStudio.SCCM.Model.ASAppVServerConnectionGroupDeployment(session);
                        groupDeployment.GroupID = group;
                        groupDeployment.ConnectionPluginID = connectionPlugin;
                        groupDeployment.GroupGUID = id.Value.Keys.First<string>();
                        groupDeployment.VersionGUID = id.Value.Values.First<string>();
                    }
                    else
                    {
                        groupDeployment.ConnectionPluginID = connectionPlugin;
                        groupDeployment.GroupID = group;
                        groupDeployment.GroupGUID = id.Value.Keys.First<string>();
                        groupDeployment.VersionGUID = id.Value.Values.First<string>();
                    }
                }

                // Records on the import data which connection the application was published to;
                // this runs inside the delegate and only after every record above has been
                // written.
                data.SystemConnectionName = connectionName;

                return true;
            });
        }

        /// <summary>
        /// Load the group record from the catalog.
        /// </summary>
        /// <param name="id">
        /// Primary key of the group record.
        /// </param>
        /// <returns>
        /// An ASCMGroup.
        /// </returns>
        public ASCMGroups GetOneGroup(int id)
        {
            ASCMGroups group = null;
            Execute((UnitOfWork session) =>
            {
                // Uses the class's own GetObjectByKey rather than the session passed to the
                // delegate.
                group = GetObjectByKey<ASCMGroups>(id);
                return true;
            });

            return group;
        }

        /// <summary>
        /// Find the specified saved connection.
        /// </summary>
        /// <param name="DeploymentSystemName">Name of the saved connection.</param>
        /// <returns>
        /// The saved connection information.
        /// </returns>
        public SysConnectionInfo GetDistributionCredentials(string DeploymentSystemName)
        {
            SysConnectionInfo file = null;
            ExecuteInTransaction((UnitOfWork session) =>
            {
                // Matches the connection by its name column; null is returned when there is no
                // match.
                file = session.FindObject<SysConnectionInfo>(new BinaryOperator(STR_NAME, DeploymentSystemName));
                return true;
            });
            return file;
        }

        public IEnumerable<string> GetConnectionNamesByPluginId(Guid id)
        {
            List<string> connections = new List<string>();

            try
            {
                Execute((UnitOfWork session) =>
                {
                    // Joins supported package types on PluginID to their connection plugins and
                    // then to connection info, returning the name of each connection linked to
                    // that plugin. The Guid's ToString output contains only hex digits and
                    // hyphens.
                    var query = string.Format("select ci.Name from cssysConnectionInfo ci, cssysConnectionPlugin cp, ASCMSupportedPackageTypes spt where spt.PluginID = '{0}' and spt.OID = cp.PluginRowID and cp.ConnectionRowID = ci.RowID", id.ToString());
                    var result = session.ExecuteQuery(query).ResultSet.FirstOrDefault();
                    if (result != null && result.Rows.Count() > 0)
                    {
                        foreach (var row in result.Rows)
                        {
                            connections.Add((string)row.Values[0]);
                        }
                    }
                    // The delegate reports success only when at least one connection name was
                    // found.
                    return connections.Count > 0;
                });
            }
            catch (Exception ex)
            {
                // A failure is logged at debug level only, and the caller gets whatever names were
                // collected before it, which may be none.
                Logging.logger.Debug(ex);
            }

            return connections;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Formats with string.Format, so a placeholder index without a matching argument throws
        /// FormatException.
        /// </summary>
        protected void SendMessageEvent(string messageFormat, params object[] args)
        {
            SendMessageEvent(string.Format(messageFormat, args));
        }

        protected void SendMessageEvent(string message)
        {
            // Without a receipt ID there is no transaction to attach the message to, so nothing is
            // raised.
            if (ReceiptID == Guid.Empty)
            {
                return;
            }

            // Raised through EventNexus as a verbose transaction message tagged with the current
            // receipt ID.
            EventNexus.Raise<ProviderMessageEventArgs>(this,
                new ProviderMessageEventArgs(new TransactionMessage(message, ReceiptID, TransactionMessageType.Verbose)));
        }

        /// <summary>
        /// Doubles single quotes so text can sit inside a T-SQL string literal, for example "Bob's"
        /// becomes "Bob''s". Callers add the surrounding quotes themselves, and null becomes an
        /// empty string, so it ends up as ''.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        #endregion

        public IEnumerable<object> GetApplicationInfo(string parentGroupId)
        {
            var applicationData = new List<object>();

            Execute((UnitOfWork session) =>
           {
               // The subquery takes the names of the groups whose ParentGroup equals the argument,
               // and the outer query returns the applications whose GroupName is one of them.
               var query = string.Format("select Id, Label, DisplayVersion, Version from ASCMApplication where GroupName in (select Name from ASCMGroups where ParentGroup = '{0}')", EscapeSqlLiteral(parentGroupId));
               var result = session.ExecuteQuery(query).ResultSet.FirstOrDefault();
               if (result != null && result.Rows.Count() > 0)
               {
                   foreach (var row in result.Rows)
                   {
                       // Each row becomes an anonymous object with Id, Label, DisplayVersion and
                       // Version; because the list is typed as object, callers must read these
                       // members through reflection or dynamic.
                       applicationData.Add(new
                       {
                           Id = row.Values[0],
                           Label = row.Values[1],
                           DisplayVersion = row.Values[2],
                           Version = row.Values[3]
                       });
                   }
               }
               // An empty list is returned when no application matches; the delegate's result only
               // reports whether any rows were found.
               return applicationData.Count > 0;
           });

            return applicationData;
        }
    }
}
