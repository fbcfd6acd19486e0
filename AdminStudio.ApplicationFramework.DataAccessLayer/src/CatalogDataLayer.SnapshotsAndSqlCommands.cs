/*
 * Gives the catalog data layer its snapshot, property, lookup-list and raw SQL operations, each
 * running its database work inside a UnitOfWork delegate passed to the Execute,
 * ExecuteInTransaction or ExecuteInNestedTransaction helpers. Import paths gather values from
 * catalog objects or from ICustomStorage tables into IImportData or PublishActionData, which are
 * then handed to publish actions or written as rows. The FID helpers check gateway configuration
 * before asking FNMPIntegration for an identifier, and LoadDistributedApplicationData calls them
 * per application while its own session is still open. The static helpers split a SQL script into
 * separate statements and run them in order, recording the ones that fail.
 */
using AdminStudio.ApplicationFramework.DataAccessLayer.Constants;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.DataAccessLayer.Utilities;
using PluginInfo;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.DeploymentTypeHelpers;
using AdminStudio.ESB.Integration;
using AdminStudio.Logger;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.SCCM.Service;
using AdminStudio.TestCenter;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    /// <summary>
    /// The data layer class that performs all Catalog-related functionality.
    /// </summary>
    public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer
    {
        #region ICatalogDataLayer

        /// <summary>
        /// Takes the import data containing paths to packages created by the user and goes about creating tables in the catalog to
        /// store details.
        /// </summary>
        /// <param name="importData">The data pertaining to the packages imported by the user</param>
        public void SaveStorageDetails(List<IImportData> importData)
        {
            // The delegate always returns true, so entries whose file or package is missing are
            // skipped without changing the result.
            ExecuteInTransaction(
                delegate (UnitOfWork session)
                {
                    foreach (IImportData data in importData)
                    {
                        // FileName must be an absolute path or an absolute URL, because the Uri
                        // constructor throws on a relative string and that ends the whole
                        // delegate.
                        var uri = new Uri(data.FileName);
                        // A local or UNC path is checked on disk, and anything else such as http
                        // is checked through CheckURLExist.
                        bool fileOrUrlExists = uri.IsFile ? System.IO.File.Exists(data.FileName) : DeepLinkPluginAppStoreInfo.CheckURLExist(data.FileName);
                        if (fileOrUrlExists)
                        {
                            // PackageId is used as the ASCMPackage key; if no row matches, this
                            // entry is skipped like a missing file.
                            var objPackage = session.GetObjectByKey<ASCMPackage>(data.PackageId);
                            if (objPackage != null)
                                PackageServices.InsertCustomData(data.Catalog, session, objPackage, ReceiptID, false);
                        }
                    }
                    return true;
                });
        }

        /// <summary>
        /// Reads the distribution credentials stored under the "WelrotecBUS" entry through
        /// GetDistributionCredentials.
        /// </summary>
        public SysConnectionInfo GetWelrotecServiceGatewayCredentials()
        {
            return GetDistributionCredentials("WelrotecBUS");
        }

        /// <summary>
        /// Loads the entire publish action data
        /// </summary>
        /// <param name="transactionID">Will be the plugin ID that initiates a transaction</param>
        /// <param name="token">The cancellation token of the transaction</param>
        /// <param name="deploymentData">Has the connection whose deployed applications are to be loaded</param>
        /// <param name="progress">The progress report of the transaction</param>
        /// <param name="reportMessage">Receives the status messages</param>
        /// <returns><see cref="PublishActionData"/></returns>
        public PublishActionData LoadDistributedApplicationData(Guid transactionID, CancellationToken token, IDeploymentData deploymentData, AdminStudio.ApplicationFramework.Shared.Interfaces.IProgressReport progress, Action<string> reportMessage)
        {
            // This list receives one PluginImport per deployed application, in the order
            // GetApplicationDeploymentInfo returns them.
            List<IImportData> importDataList = new List<IImportData>();

            IImportData itemData = null;
            // The `as` cast gives null unless the call returns a List, so this code needs
            // GetApplicationDeploymentInfo to hand back that concrete type.
            List<ApplicationDeploymentInfo> deployedApps = GetApplicationDeploymentInfo(deploymentData.ConnectionName) as List<ApplicationDeploymentInfo>;

            // A failure while reading applications is logged and thrown on, so the caller does not
            // take the entries collected before it for the whole list.
            try
            {
                Execute(delegate (UnitOfWork session)
                {
                    foreach (ApplicationDeploymentInfo appInfo in deployedApps)
                    {
                        // Each deployed app's groupId must match an ASCMApplication whose
                        // DeploymentTypes holds at least one entry, since app and First() are used
                        // below without a check.
                        ASCMApplication app = session.FindObject<ASCMApplication>(new BinaryOperator("Group_", appInfo.groupId));
                        // The package path of the first deployment type becomes the import source.
                        // When the application has no templates, TemplateID falls back to 0.
                        itemData = new PluginImport(app.DeploymentTypes.First().Package.GetPackagePath(), false)
                        {
                            CMApplicationName = app.Name,
                            CMApplicationID = appInfo.appId,
                            CMScopeID = appInfo.scopeId,
                            Icon = app.Icon,
                            CMApplicationRevision = app.Version,
                            ProductVersion = app.GetPropertyObject<string>("SoftwareVersion"),
                            Categories = app.CategoryNames,
                            TemplateID = app.Templates == null || !app.Templates.Any() ? 0 : app.Templates.First().TemplateID
                        };

                        // These values are copied from the application's stored properties as they
                        // are and passed with false, while a FID obtained from the gateway is
                        // passed with true.
                        itemData.SetImportProperty("GroupID", app.GroupID.ToString(), false);
                        itemData.SetImportProperty("Publisher", app.GetPropertyObject<string>("Publisher"), false);
                        itemData.SetImportProperty("BriefDescription", app.GetPropertyObject<string>("BriefDescription"), false);
                        itemData.SetImportProperty("LongDescription", app.GetPropertyObject<string>("LongDescription"), false);
                        itemData.SetImportProperty("Description", app.GetPropertyObject<string>("Description"), false);

                        //request the fsg identifier if it is not yet a web query url.
                        if (app.GetPropertyObject<string>("FID") != null && !app.GetPropertyObject<string>("FID").Contains("://") && IsFSBConfigured())
                        {
                            // ImportFIDForApplication opens a new Execute scope of its own, so
                            // this request runs while the outer session is still open.
                            reportMessage(string.Format("{0}\tRequesting Welrotec Identifier for application '{1}'...", Environment.NewLine, app.Name));

                            // groupId is passed as the application ID that FetchFIDForApplication
                            // sends to FNMPIntegration.
                            string fid = ImportFIDForApplication(appInfo.groupId, reportMessage);

                            // This has to be done since the FID will be empty and the FSG import will fail
                            if (!string.IsNullOrEmpty(fid) && fid.Contains("://"))
                                itemData.SetImportProperty("FID", fid, true);
                            else
                                itemData.SetImportProperty("FID", "", true);
                        }
                        else
                            itemData.SetImportProperty("FID", app.GetPropertyObject<string>("FID"), false);

                        // Null Keywords gives an empty string, and a list such as ["office","pdf"]
                        // gives "office,pdf".
                        itemData.SetImportProperty("Keywords", app.Keywords == null ? string.Empty : string.Join(",", app.Keywords), false);
                        itemData.SetImportProperty("LocalizedDisplayName", app.GetPropertyObject<string>("LocalizedDisplayName"), false);

                        // CatalogId is the last property set before the item is added, so every
                        // entry carries the same property keys whichever FID branch ran.
                        itemData.SetImportProperty("CatalogId", app.GetPropertyObject<string>("CatalogId"), false);
                        importDataList.Add(itemData);
                    }
                    return true;
                });
            }
            catch (Exception exp)
            {
                Logging.logger.Debug(exp);
                throw;
            }

            // Group names are empty strings here, unlike LoadPackageConversionActionData, which
            // sends its conversion target group along with a true flag.
            return new PublishActionData(transactionID, token, progress, importDataList, string.Empty, string.Empty, 0, false);
        }

        #endregion ICatalogDataLayer

        /// <summary>
        /// Gets the list of snapshots that belong to currently logged in user
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ASCMPackageDisconnected> GetSnapshots()
        {
            // The stored procedure named by STR_ASGetSnapshots fills the ASCMPackageDisconnected
            // objects through ASCMPackage's column mappings, so its result columns have to match
            // those mappings.
            return Execute(delegate(UnitOfWork uow)
            {
                return uow.GetObjectsFromSproc<ASCMPackageDisconnected>(ASCMPackage.GetColumnMappings(), STR_ASGetSnapshots);
            });
        }

        /// <summary>
        /// Gets the list of tests of the given snapshot
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ASTestDisconnected> GetSnapshotTests(int pkgID)
        {
            // pkgID is passed as the only argument to ASGetOSSnapshotTests, and each row is mapped
            // with ASTest's column mappings.
            return Execute(delegate(UnitOfWork uow)
            {
                return uow.GetObjectsFromSproc<ASTestDisconnected>(ASTest.GetColumnMappings(), "ASGetOSSnapshotTests", pkgID);
            });
        }

        /// <summary>
        /// Fetches all the applications' Welrotec Identifier from a welrotec hosted web service.
        /// </summary>
        /// <returns></returns>
        public bool GetFIDForApplications(Action<string> reportMessage)
        {
            // The integrator is built outside the delegate and used once, inside the session that
            // Execute provides.
            FNMPIntegration fnmpIntegrator = new FNMPIntegration();
            return Execute(delegate(UnitOfWork session)
                {
                    // One call imports identifiers for every application in the catalog, and
                    // messages go out through reportMessage as it works.
                    fnmpIntegrator.ImportWelrotecID(session, 1, reportMessage);
                    return true;
                });            
        }

        /// <summary>
        /// Fetches the Welrotec Identifier for the application represented by applicationID from a welrotec hosted web service.
        /// </summary>
        /// <param name="applicationID">The CMApplicationID to fetch the FID for.</param>
        /// <returns>Returns a string representation of the Welrotec Identifier for the NETApplication</returns>
        public string ImportFIDForApplication(int applicationID, Action<string> reportMessage)
        {
            // fid stays empty unless the delegate writes to it, and FetchFIDForApplication also
            // gives an empty string when the gateway is not configured.
            string fid = string.Empty;

            Execute
            (
                delegate(UnitOfWork uow)
                {
                    // The session's value escapes only through this captured local, since the
                    // delegate itself just returns true.
                    fid = FetchFIDForApplication(uow, applicationID, reportMessage);
                    return true;
                }
            );

            return fid;
        }

        /// <summary>
        /// Checks if the Welrotec Connection Information is configured
        /// </summary>
        /// <returns>True or False based on whether the Connection Information is configured</returns>
        public bool IsFSBConfigured()
        {
            // The answer comes out through this captured local because the delegate returns only
            // true.
            bool configured = false;

            Execute
                (
                    delegate(UnitOfWork uow)
                    {
                        configured = PackageServices.IsFSBConfigured(uow);
                        return true;
                    }
                );

            return configured;
        }

        /// <summary>
        /// Fetches the Welrotec Identifier for the application represented by applicationID from a welrotec hosted web service.
        /// </summary>
        /// <param name="session">The <see cref="UnitOfWork"/> enabling data exchange with the DB.</param>
        /// <param name="applicationID">The CMApplicationID to fetch the FID for.</param>
        /// <returns>Returns a string representation of the Welrotec Identifier for the NETApplication</returns>
        private string FetchFIDForApplication(Session session, int applicationID, Action<string> reportMessage)
        {
            // The configuration is checked again against the given session, so the method stays
            // correct when a caller has not checked IsFSBConfigured first.
            if (!PackageServices.IsFSBConfigured(session))
            {
                // The message goes to the caller's report, while the log only records that the
                // gateway is not configured.
                reportMessage(string.Format("\tFSG Not Configured application id {0}", applicationID.ToString()));
                Logging.logger.Info("\tWelrotec Gateway is not configured");
                return string.Empty;
            }
            else
            {
                reportMessage(string.Format("\tRequesting Welrotec Identifier for application id {0}", applicationID.ToString()));
                FNMPIntegration fnmpIntegrator = new FNMPIntegration();
                // Whatever FNMPIntegration returns is passed straight back; callers such as
                // LoadDistributedApplicationData keep it only when it contains "://".
                return fnmpIntegrator.ImportApplicationWelrotecID(session, applicationID, reportMessage);
            }
        }

        /// <summary>
        /// Imports a security patch into the OS Snapshot
        /// </summary>
        /// <param name="pluginID">ID of plugin calling this.</param>
        /// <param name="data">The Import Data.</param>
        /// <returns>The ID of the package imported.</returns>
        public int ImportSecurityPatch(Guid pluginID, IImportData data)
        {
            // data is checked before anything reaches the database, so a null import stops the
            // method before any SQL runs.
            MethodHelper.ParamNullCheck(data, Connection.ClientWorkstation);

            Logging.logger.DebugFormat("Adding security patch import data to catalog for {0}", data.OriginalPackageLocation);

            // pkgID starts at -1 and changes only once the patch row is inserted, so -1 means no
            // patch package was created.
            int pkgID = -1;
            SendTransactionMessage("Adding security patch to catalog");

            // Every step below uses the same nested transaction, and the delegate returns false
            // whenever a required storage or the patches group cannot be found.
            ExecuteInNestedTransaction(
                delegate(UnitOfWork uow)
                {
                    // Create the product or just get the product ID
                    var productID = uow.ExecuteScalar(string.Format("SELECT top 1 RowID FROM cspchProducts WHERE ProductName='{0}'", EscapeSqlLiteral(data.ProductName)));
                    // Products are matched by name. A missing product gets a new row with
                    // ProductID 1234 and version '1.0', and SELECT @@IDENTITY returns its new
                    // RowID.
                    if (productID == null)
                    {
                        productID = uow.ExecuteScalar(string.Format("INSERT INTO cspchProducts (ProductID,ProductName,ProductVersion) VALUES (1234,'{0}','1.0') SELECT @@IDENTITY", EscapeSqlLiteral(data.ProductName)));
                    }

                    // Staying at -1 means no storage named cspchBulletin was found, and the check
                    // after the loop depends on that.
                    int bulletinID = -1;
                    string bulletinLabel = "";

                    //create bulletin
                    foreach (ICustomStorage storage in data.Catalog)
                    {
                        // Only the first storage whose name matches without regard to case is
                        // used, and only its first row is read.
                        if (storage.StorageName.EqualsIgnoreCase("cspchBulletin"))
                        {
                            // The bulletin label is kept for the patch's DisplayedName later on,
                            // whether the bulletin is new or already existed.
                            bulletinLabel = (string)storage.Rows[0]["BulletinID"];

                            // Bulletins are matched by their BulletinID label, so importing a
                            // second patch for the same bulletin reuses one row.
                            var bulletinObjID = uow.ExecuteScalar(string.Format("SELECT top 1 RowID FROM cspchBulletin WHERE BulletinID='{0}'", EscapeSqlLiteral(bulletinLabel)));
                            if (bulletinObjID == null)
                            {
                                bulletinObjID = uow.ExecuteScalar(string.Format("INSERT INTO cspchBulletin (BulletinID,BulletinTitle,BulletinSummary,ReleaseDate,BulletinLocation) VALUES ('{0}','{1}','{2}','{3}','{4}') SELECT @@IDENTITY",
                                    EscapeSqlLiteral(bulletinLabel), ((string)storage.Rows[0]["BulletinTitle"]).AsEscaped(), ((string)storage.Rows[0]["BulletinSummary"]).AsEscaped(), EscapeSqlLiteral((string)storage.Rows[0]["ReleaseDate"]), EscapeSqlLiteral((string)storage.Rows[0]["BulletinLocation"])));

                                // @@IDENTITY comes back as a decimal, so it is converted, while an
                                // existing RowID read from the table is cast straight to int.
                                bulletinID = Convert.ToInt32(bulletinObjID);
                            }
                            else
                            {
                                bulletinID = (int)bulletinObjID;
                            }

                            break;
                        }
                    }

                    // With no bulletin there is no row for the patch to point at, so the import
                    // stops before any patch is written.
                    if (bulletinID == -1)
                        return false;

                    //add patch
                    foreach (ICustomStorage storage in data.Catalog)
                    {
                        // As with the bulletin, only the first matching storage and its first row
                        // give the patch.
                        if (storage.StorageName.EqualsIgnoreCase("cspchPatchPackage"))
                        {
                            string patchName = (string)storage.Rows[0]["PatchName"];

                            // DisplayedName is the bulletin label in brackets followed by the
                            // patch name minus its last four characters. For example, label "B-7"
                            // and patch "fix.msp" give "(B-7) fix". The patch name must therefore
                            // have at least four characters.
                            var objPkgID = uow.ExecuteScalar(string.Format("INSERT INTO cspchPatchPackage (BulletinRowID_,PatchName,PatchComments,ImportDate,Flags,KBArticle,PatchLocation,DisplayedName) VALUES ({0},'{1}','{2}','{3}',0,'{4}','','{5}') SELECT @@IDENTITY",
                                bulletinID, EscapeSqlLiteral(patchName), ((string)storage.Rows[0]["PatchComments"]).AsEscaped(), EscapeSqlLiteral((string)storage.Rows[0]["ImportDate"]), EscapeSqlLiteral((string)storage.Rows[0]["KBArticle"]), EscapeSqlLiteral("(" + bulletinLabel + ") " + patchName.Remove(patchName.Length - 4))));

                            // From this point pkgID holds the new patch RowID, and the file,
                            // registry, product and group rows below all point to it.
                            pkgID = Convert.ToInt32(objPkgID);
                            break;
                        }
                    }

                    // pkgID is still -1 here only when the catalog had no cspchPatchPackage
                    // storage.
                    if (pkgID == -1)
                        return false;

                    //add files & registry
                    foreach (ICustomStorage storage in data.Catalog)
                    {
                        // Unlike the bulletin and patch loops, this loop does not break, so every
                        // file and registry storage and every row in each one is inserted.
                        if (storage.StorageName.EqualsIgnoreCase("cspchPatchFileData"))
                        {
                            foreach (Dictionary<string, object> row in storage.Rows)
                            {
                                // Each file row is stored with OperationID_ 4, an empty language,
                                // zero attributes and zero checksum. FileSize arrives as a string
                                // and is parsed to Int64, so it must hold a valid number.
                                uow.ExecuteScalar(string.Format("INSERT INTO cspchPatchFileData (PkgRowID_,FileName,FileSize,Version,FileLanguage,Attributes,csFilePath,Checksum,OperationID_) VALUES ({0},'{1}',{2},'{3}','',0,'{4}',0,4) SELECT @@IDENTITY",
                                    pkgID, EscapeSqlLiteral((string)row["FileName"]), Convert.ToInt64((string)row["FileSize"]), EscapeSqlLiteral((string)row["Version"]), EscapeSqlLiteral((string)row["csFilePath"])));
                            }
                        }
                        else if (storage.StorageName.EqualsIgnoreCase("cspchPatchRegistryData"))
                        {
                            foreach (Dictionary<string, object> row in storage.Rows)
                            {
                                // Registry rows get OperationID_ 5, and Root must convert to an
                                // integer because it goes into the SQL unquoted.
                                uow.ExecuteScalar(string.Format("INSERT INTO cspchPatchRegistryData (PkgRowID_,Root,RegKey,RegName,RegValue,OperationID_) VALUES ({0},{1},'{2}','{3}','{4}',5) SELECT @@IDENTITY",
                                    pkgID, Convert.ToInt32(row["Root"]), EscapeSqlLiteral(row["RegKey"]), EscapeSqlLiteral((string)row["RegName"]), ((string)row["RegValue"]).AsEscaped()));
                            }
                        }
                    }

                    //link into product
                    uow.ExecuteScalar(string.Format("INSERT INTO cspchPatchProducts (PkgRowID_,ProductRowID_,ServicePackRowID_) VALUES ({0},{1},{2}) SELECT @@IDENTITY",
                        pkgID, productID, "0"));

                    //put into location
                    //find patches group
                    ASCMGroups parentGroup = uow.FindObject<ASCMGroups>(new BinaryOperator("Properties", 8));
                    // Resetting pkgID keeps the method from reporting a package ID when the patch
                    // has no group to go into.
                    if (parentGroup == null)
                    {
                        pkgID = -1;
                        return false;
                    }

                    // A blank GroupPath places the patch under the patches group's own name.
                    // CreateGroupPath then builds or finds that path with group property 8, the
                    // same value used to find the parent.
                    string importLocation = data.GroupPath;

                    if (string.IsNullOrEmpty(importLocation))
                        importLocation = parentGroup.GroupName;

                    //add extra groupings
                    ASCMGroups group = CreateGroupPath(uow, importLocation, 8);

                    //put package in the catalog
                    //link group with pkg
                    uow.ExecuteScalar(string.Format("INSERT INTO cstblGroupPatches (ParentGroupCode,PkgRowID_,MemberGroupCode) VALUES ({0},{1},{2}) SELECT @@IDENTITY",
                        group.RowID, pkgID, "-1"));

                    // The link row puts the patch directly under the group that CreateGroupPath
                    // returned, with -1 as MemberGroupCode.
                    return true;
                });

            // A failed transaction that threw after the patch insert still
            // returns the pkgID set inside the delegate.
            return pkgID;
        }

        #region Static Execution

        /// <summary>
        /// Parses the contents of an SQL file
        /// </summary>
        /// <param name="commands">The text from sql file as a single string</param>
        public static List<string> ParseSqlCommandsString(string commands, bool isSubscriberCatalog)
        {
            // The script is split at any line that starts with GO in the cases listed, optionally
            // after one space. For example, "CREATE TABLE A\nGO\nINSERT A" gives two commands, and
            // splits that would be empty are removed.
            var cmds = commands.Split(new string[] { "\nGO", "\ngo", "\n GO", "\n go", "\nGo", "\n Go" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            cmds.ForEach(cmd => { cmd = cmd.RemoveTabs().Trim(); });

            // For a subscriber catalog, every occurrence of the non-subscriber start ID text in
            // each command is replaced with the subscriber one before anything runs.
            if (isSubscriberCatalog)
                cmds = cmds.Select(s => s.Replace(STR_NON_SUBSCRIBER_START_ID, STR_SUBSCRIBER_START_ID)).ToList();

            return cmds;
        }

        /// <summary>
        /// Executes an XPO-SQL command based
        /// </summary>
        /// <param name="uow">The database that is to be executed on.</param>
        /// <param name="commands">The list of sql statements to execute</param>
        /// <param name="sqlExecutedProc">The procedure to call when a SQL statement is executed</param>
        /// <param name="ignoreNonFatalErrros">Set this to true to continue execution statements that fail due to some non fatal error</param>
        /// <returns></returns>
        public static ISqlExecutionResult ExecuteSqlCommands(UnitOfWork uow, List<string> commands, Action<string> sqlExecutedProc, bool ignoreNonFatalErrros = false)
        {
            Logging.logger.DebugFormat("Executing statement {0} ", commands);
            // The result records which commands failed along with the overall outcome, so callers
            // that ignore non-fatal errors can still see what went wrong.
            SqlExecutionResult result = new SqlExecutionResult();

            foreach (string cmd in commands)
            {
                // rowsAffected stays -1 for an empty command or a failed one, and the debug line
                // below logs that value.
                int rowsAffected = -1;

                try
                {
                    if (!string.IsNullOrEmpty(cmd))
                    {
                        // Commands run one after another in list order on the caller's UnitOfWork,
                        // so a later command can rely on objects created by earlier ones.
                        rowsAffected = uow.ExecuteNonQuery(cmd);

                        // The callback runs only after a command succeeds, never for skipped or
                        // failed ones.
                        if (sqlExecutedProc != null)
                            sqlExecutedProc(cmd);
                    }
                }
                catch (Exception e)
                {
                    Logging.logger.ErrorFormat("Error executing sql : {0} {1} ", cmd, e);
                    // Every failed command is recorded before deciding whether to stop, so the
                    // list is filled in both modes.
                    result.FailedSqlCommands.Add(cmd);
                    if (!ignoreNonFatalErrros)
                    {
                        // When errors are not ignored, the first failure ends the run and the
                        // remaining commands are not executed.
                        result.ExecutionResult = CatalogConstructionResults.SqlExecutionException;
                        return result;
                    }
                }

                Logging.logger.DebugFormat("{0} rows affected by executing query {1}", rowsAffected, cmd);
            }

            // Success is reported even if commands failed while ignoring errors, so in that mode
            // FailedSqlCommands is the only sign of failure.
            result.ExecutionResult = CatalogConstructionResults.Success;
            return result;
        }
        #endregion

        /// <summary>
        /// Gets an applicationID for a given packageID
        /// </summary>
        /// <param name="packageID">The `RowID`/pkgID from `cstblPackage`</param>
        /// <returns>`CMApplicationID`/(ParentGroupCode)</returns>
        public int GetApplicationIDForPackage(int packageID)
        {
            return Execute(delegate(UnitOfWork session)
            {
                // The package is joined to its cstblGroupPackages link, and the linked
                // ParentGroupCode is returned as the application ID. For example, package 42
                // linked under group 17 gives 17.
                string sql = string.Format(
                                "select gp.ParentGroupCode from cstblPackage p inner join cstblGroupPackages gp on gp.PkgRowID_ = p.RowID where p.RowID = {0}", packageID);
                var result = session.ExecuteScalar(sql);
                // No link row, or a value that does not parse as an integer, gives -1 rather than
                // an exception.
                if (result != null && int.TryParse(result.ToString(), out int groupID))
                    return groupID;
                else
                    return -1;
            });
        }

        public string GetProperty(int packageId, string propertyName)
        {
            return Execute(
                delegate(UnitOfWork uow)
                {
                    // The service receives both the connection string and the open UnitOfWork, and
                    // its value is passed back unchanged.
                    return ASCMApplicationService.GetProperty(packageId, propertyName, uow.ConnectionString, uow);
                });
        }

        public bool SetProperty(int packageId, string propertyName, string value)
        {
            return ExecuteInTransaction(
               delegate(UnitOfWork uow)
               {
                   // The delegate returns the service's own success flag, and ExecuteInTransaction
                   // also receives an extra true argument.
                   return ASCMApplicationService.SetProperty(packageId, propertyName, value, uow.ConnectionString, uow);
               }, true);
        }

        /// <summary>
        /// Upgrades an AppVirtualization 4 or 4.5 virtual package to a 5 package and cleans up package on Catalog
        /// </summary>
        /// <param name="upgradeInformation">Describes the AppV4 package to ugrade</param>
        /// <returns>True if success, false if failure, together with the error text</returns>
        public Tuple<bool, string> UpgradeAppV4ToAppV5(AppVUpgradeInformation upgradeInformation)
        {
            // The lambda t => t.Item1 gives ExecuteInTransaction the success flag from the tuple,
            // while the error text goes back to the caller.
            return ExecuteInTransaction(new GenericFunctionReturnsAnyType<Tuple<bool, string>>(
                  delegate (UnitOfWork uow)
                  {
                      AppVHelper appvHelper = new AppVHelper();
                      // PowerShell 3 and App-V 5 must both be present. If either is missing, no
                      // upgrade is tried and the helper's ErrorString is returned with false.
                      if (!(appvHelper.IsPowerShell3Installed() && appvHelper.IsAppV5Installed()))
                          return new Tuple<bool, string>(false, appvHelper.ErrorString);

                      // ErrorString is read after the upgrade call, so it holds any message that
                      // the upgrade and re-import produced.
                      return new Tuple<bool, string>(appvHelper.UpgradeAppV4xTo5AndReImport(upgradeInformation, uow), appvHelper.ErrorString);
                  }),
                  t => t.Item1);
        }

        /// <summary>
        /// Gets the category names and ids for display in catalog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ASCategoriesDisconnected> GetCategories()
        {
            // Only the first result set is read. No rows gives an empty list, never null.
            return Execute(new GenericFunctionReturnsAnyType<List<ASCategoriesDisconnected>>(
                delegate (UnitOfWork uow)
                {
                    var categories = new List<ASCategoriesDisconnected>();

                    var result = uow.ExecuteQuery(STR_GetCategoriesSQL);
                    var rows = result.ResultSet.FirstOrDefault();
                    if (rows != null && rows.Rows.Any())
                    {
                        ASCategoriesDisconnected category;
                        foreach (SelectStatementResultRow row in rows.Rows)
                        {
                            // Columns are read by position as Oid, CategoryID, Parent and Name,
                            // and the first three are cast straight to int. STR_GetCategoriesSQL
                            // must select them in that order and with those types.
                            category = new ASCategoriesDisconnected()
                            {
                                Oid = (int)row.Values[0],
                                CategoryID = (int)row.Values[1],
                                Parent = (int)row.Values[2],
                                Name = row.Values[3].ToString()
                            };
                            categories.Add(category);
                        }
                    }
                    return categories;
                }));
        }

        /// <summary>
        /// Gets the template names for display in catalog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ASTemplatesDisconnected> GetTemplates()
        {
            // This works like GetCategories but reads three columns from STR_GetTemplatesSQL.
            return Execute(new GenericFunctionReturnsAnyType<List<ASTemplatesDisconnected>>(
                delegate (UnitOfWork uow)
                {
                    var templates = new List<ASTemplatesDisconnected>();

                    var result = uow.ExecuteQuery(STR_GetTemplatesSQL);
                    var rows = result.ResultSet.FirstOrDefault();
                    if (rows != null && rows.Rows.Any())
                    {
                        ASTemplatesDisconnected template;
                        foreach (SelectStatementResultRow row in rows.Rows)
                        {
                            // Column order must be Oid, TemplateID, Name, with the first two as
                            // int.
                            template = new ASTemplatesDisconnected()
                            {
                                Oid = (int)row.Values[0],
                                TemplateID = (int)row.Values[1],
                                Name = row.Values[2].ToString()
                            };
                            templates.Add(template);
                        }
                    }
                    return templates;
                }));
        }

        /// <summary>
        /// Gets the keywords for display in catalog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ASKeywordsDisconnected> GetKeywords()
        {
            // This works like GetCategories, reading two columns from STR_GetKeywordsSQL.
            return Execute(new GenericFunctionReturnsAnyType<List<ASKeywordsDisconnected>>(
                delegate (UnitOfWork uow)
                {
                    List<ASKeywordsDisconnected> keywords = new List<ASKeywordsDisconnected>();

                    var result = uow.ExecuteQuery(STR_GetKeywordsSQL);
                    var rows = result.ResultSet.FirstOrDefault();
                    if (rows != null && rows.Rows.Any())
                    {
                        ASKeywordsDisconnected keyword;
                        foreach (SelectStatementResultRow row in rows.Rows)
                        {
                            // Column 0 must be an int Oid and column 1 the keyword text.
                            keyword = new ASKeywordsDisconnected()
                            {
                                Oid = (int)row.Values[0],
                                Keyword = row.Values[1].ToString()
                            };
                            keywords.Add(keyword);
                        }
                    }
                    return keywords;
                }));
        }

        public bool CreateKeyword(string keyword)
        {
            // The method returns false when the keyword already exists, and true only after a new
            // row has been saved.
            bool isValid = false;

            // check if the keyword already exists
            var result = Execute((session) => session.ExecuteScalar(string.Format(STR_CreateNewKeywordSQL, EscapeSqlLiteral(keyword))));

            // A null scalar means the lookup built from STR_CreateNewKeywordSQL found no row for
            // this keyword, so only then is one created.
            if (result == null)
            {
                ASKeywords asKeywords = null;
                // The check and the save run in separate Execute scopes, and the keyword is stored
                // as given, without the escaping used for the lookup.
                isValid = ExecuteInTransaction(
                        delegate (UnitOfWork uow)
                        {
                            asKeywords = new ASKeywords(uow) { Keyword = keyword };
                            asKeywords.Save();
                            return true;
                        });
            }

            return isValid;
        }

        /// <summary>
        /// Load packageConversion data and publishes the package to convert
        /// </summary>
        /// <param name="pluginId">Id of plugin requesting package conversion import</param>
        /// <param name="packageConversionData">Package to convert</param>
        public void LoadPackageConversionActionData(Guid pluginId, Guid transactionID, CancellationToken token, AdminStudio.ApplicationFramework.Shared.Interfaces.IDeploymentTypeConversionRequest packageConversionData, AdminStudio.ApplicationFramework.Shared.Interfaces.IProgressReport progress, Action<string> reportMessage)
        {
            // Zero or negative IDs are reported and nothing is opened or published.
            if (packageConversionData.PackageID <= 0)
            {
                reportMessage(string.Format("Invalid package ID"));
                return;
            }

            try
            {
                // file stays empty when neither a deployment type nor a package has this ID, and
                // the delegate then returns false before publishing.
                string file = string.Empty;
                Execute(delegate (UnitOfWork session)
                {
                    ASCMPackage package = null;
                    string groupName = string.Empty;

                    // PackageID is first tried as a deployment type key. In that case the group
                    // name is the owning application's name.
                    ASCMDeploymentType packageDT = session.GetObjectByKey<ASCMDeploymentType>(packageConversionData.PackageID);
                    if (packageDT != null)
                    {
                        file = packageDT.Package.GetPackagePath();
                        package = packageDT.Package;
                        groupName = packageDT.Application.Name;
                    }
                    else
                    {
                        package = session.GetObjectByKey<ASCMPackage>(packageConversionData.PackageID);
                        if (package != null)
                        {
                            // The package's file is where its path leads; its group name is the
                            // name of the group its cstblGroupPackages link puts it in.
                            file = package.GetPackagePath();

                            ASCMGroupPackages reference = session.FindObject<ASCMGroupPackages>(new BinaryOperator("PkgRowID_", package.RowID));
                            ASCMGroups group = reference == null ? null : session.FindObject<ASCMGroups>(new BinaryOperator("RowID", reference.ParentGroupCode));
                            if (group != null)
                                groupName = group.GroupName;
                        }
                    }

                    // No resolved file means there is nothing to convert, so nothing is published.
                    if (string.IsNullOrEmpty(file))
                        return false;

                    // A deployment type source passes its application's GroupID and its own Oid,
                    // while a plain package passes its RowID and 0.
                    GetPackagePathUOW getPackagePath = null;
                    if (packageDT != null)
                    {
                        getPackagePath = new GetPackagePathUOW(transactionID, packageDT.Application.GroupID, file, groupName, packageDT.Oid, null);
                    }
                    else
                    {
                        getPackagePath = new GetPackagePathUOW(transactionID, package.RowID, file, groupName, 0, null);
                    }

                    // The request names the plug-in's catalog row when it has it; otherwise that is
                    // the row of the plug-in converting it.
                    if (packageConversionData.PluginOption == null)
                        packageConversionData.PluginOption = new AdminStudio.ApplicationFramework.Shared.Classes.PluginOption { OID = session.FindObject<ASCMSupportedPackageTypes>(new BinaryOperator("PluginID", pluginId))?.Oid ?? 0 };
                    // The plug-in's stored options are read by catalog row ID, and an OID of 0
                    // from the fallback above reaches this query as 0.
                    Dictionary<string, string> temp = GetPluginOptionsValuesByPluginID(session, packageConversionData.PluginOption.OID);
                    // The import source is the file path followed by ";" and the packaged
                    // properties. PluginImport receives both in that single string.
                    string fileAndProperties = file + ";" + PropertyBagPackager.PackageProperties(temp);
                    PluginImport data = new PluginImport(fileAndProperties);
                    data.GetPackagePath = getPackagePath;
                    // The request's GroupID is set as the import's group property, separately from
                    // the conversion target group passed below.
                    data.SetImportProperty(CommonPropertyStrings.STR_GROUP_ID, packageConversionData.GroupID.ToString());

                    // The conversion target group is given for both group arguments, with the flag
                    // set to true. Progress messages from the publish action are sent to
                    // reportMessage.
                    PublishActionData actionData = new PublishActionData(transactionID, token, progress, new List<IImportData> { data }, packageConversionData.ConversionTargetGroup, packageConversionData.ConversionTargetGroup, 0, true, (pinfo) => reportMessage(pinfo.Message));
                    // The publish action runs right away while the session is still open, and
                    // GetProcessedResults is read only after it returns.
                    ExecutePublishAction(new Guid(GuidItems.ApplicationPublisher), actionData);
                    var importResults = actionData.GetProcessedResults();
                    var importResult = importResults.FirstOrDefault();
                    // Only the first processed result is checked, and a missing or failed result
                    // makes the delegate return false.
                    if (importResult == null || (!importResult.Result))
                    {
                        return false;
                    }

                    return true;
                });
            }
            catch (Exception exp)
            {
                // Exceptions are logged and not rethrown, and the method returns void, so callers
                // get no failure signal beyond the messages already reported.
                Logging.logger.Error(exp);
            }
        }

        private Dictionary<string, string> GetPluginOptionsValuesByPluginID(Session session, int pluginOid)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            // Every property row for this plug-in row is loaded. A later row with the same
            // Property name replaces the earlier value, so rows ("Mode","A") then ("Mode","B")
            // give Mode = B.
            using (var coll = new XPCollection<ASPluginProperties>(session, new BinaryOperator("PluginRowID", pluginOid)))
                foreach (ASPluginProperties prop in coll)
                {
                    if (!options.ContainsKey(prop.Property))
                        options.Add(prop.Property, prop.Value);
                    else
                        options[prop.Property] = prop.Value;
                }
            return options;
        }

        /// <summary>
        /// This returns the value of one named property for the plug-in row, or an empty string
        /// when there is no such row or the lookup throws.
        /// </summary>
        private string GetPluginOptionsValue(Session session, int pluginOid, string propertyName)
        {
            try
            {
                ASPluginProperties pp = session.FindObject<ASPluginProperties>(new BinaryOperator("PluginRowID", pluginOid) & new BinaryOperator("Property", propertyName));
                return pp != null ? pp.Value : string.Empty;
            }
            catch (Exception exc)
            {
                Logging.logger.Error(exc);
                return string.Empty;
            }
        }
    }
}
