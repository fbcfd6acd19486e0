/*
 * Handles catalog deletes, package import and reimport, lookups and creation along
 * backslash-separated group paths, Welrotec ID lookup, a catalog ID property, and syncing plugin
 * package types. Queued import requests are taken one at a time by ProcessImportRequests, which
 * calls ImportPackage; that sends the request to AddPackageToCatalog or ReImportPackageInCatalog
 * based on ExistingPackageId. Both import paths back up the import data first, then run their
 * catalog steps, and call CleanUpBackup in the order described at each path. Each database step
 * runs in its own unit of work through Execute, ExecuteInTransaction or
 * ExecuteInNestedTransaction, so a failure is limited to the step it happens in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.DeploymentTypeHelpers;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;

using PluginInfo;
using AdminStudio.ApplicationFramework.SharedObjects.Interfaces;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.Logger;
using AdminStudio.ESB.Integration;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer, IASDataLayer
    {
        #region Delete

        /// <summary>
        /// Routes one delete request by type inside a single transaction and returns the helper's
        /// DeleteResults; the single-item application and package types require parentID, while the
        /// Multiple variants accept a missing parentID and pass 0.
        /// </summary>
        public DeleteResults DeleteItem(DeleteType deleteType, int id, int? parentID)
        {
            return ExecuteInTransaction<DeleteResults>(uow =>
            {
                switch (deleteType)
                {
                    case DeleteType.ApplicationByGroup:
                    case DeleteType.Application:
                        // Checked before calling the helper so that a missing parent is rejected
                        // instead of being silently replaced by 0.
                        if (!parentID.HasValue)
                        {
                            throw new Exception("parentID is required for DeleteType.Application and DeleteType.ApplicationByGroup");
                        }
                        return DeleteApplication(uow, id, parentID ?? 0, false, false);

                    case DeleteType.ApplicationMultiple:
                    case DeleteType.ApplicationMultipleByGroup:
                        return DeleteApplication(uow, id, parentID ?? 0, false, true);

                    case DeleteType.Group:
                        return DeleteGroup(uow, id);

                    case DeleteType.Package:
                        if (!parentID.HasValue)
                        {
                            throw new Exception("parentID is required for DeleteType.Package");
                        }
                        return DeletePackage(uow, id, parentID ?? 0, false);
                    case DeleteType.PackageMultiple:
                        // For this type the parent is always 0, even when a parentID was supplied.
                        return DeletePackage(uow, id, 0, true);
                    default:
                        throw new Exception(string.Format("Unexpected value in DeleteItem : {0}", deleteType));
                }
            // The second argument is the result that commits (IASDataLayer); a failed delete rolls back.
            }, DeleteResults.Success);
        }

        #endregion
        #region Asset Search

        /// <summary>
        /// Finds the catalog application that matches the import: first through the distribution
        /// identifiers when asked, then by package code under the group named by
        /// importData.GroupPath. Returns null when nothing matches.
        /// </summary>
        ASCMGroups FindRelatedApplication(UnitOfWork uow, IImportData importData, bool useDistributionData)
        {
            string productCode = importData.PackageCode;

            // A matching application deployment for this connection decides the answer outright;
            // the package-code search runs only when none is found.
            if (useDistributionData)
            {
                ASCMApplicationDeployment existingAppl = PackageServices.FindApplicationDeployment(uow, importData.CMApplicationID, importData.CMScopeID, SysConnectionPlugin.GetConnectionByPlugin(uow, importData.SystemConnectionName));

                if (existingAppl != null)
                {
                    return existingAppl.Group_;
                }
            }

            
            // Package-code search rooted at row 1; a result of zero or less means the code is not
            // in the catalog, and null is returned.
            int catalogLocate = PackageServices.LocateApplicationIdByPackageCode(uow, 1, productCode);
            if (catalogLocate > 0)
            {
                string groupPath = importData.GroupPath;

                // The root is the group whose Properties value is 1; without it no path can be
                // walked.
                ASCMGroups root = uow.FindObject<ASCMGroups>(new BinaryOperator("Properties", 1));
                if (root == null)
                {
                    return null;
                }

                // An empty path means the root itself, so the walk below is skipped.
                if (string.IsNullOrEmpty(groupPath))
                {
                    groupPath = root.GroupName;
                }

                ASCMGroups current = root;
                if (!StringExtensions.EqualsIgnoreCase(root.GroupName, groupPath))
                {
                    // Segments are matched below the root, case-insensitively, so "\Apps\Office"
                    // is walked as "Apps" and then "Office" from the root's children.
                    var trimmedPath = groupPath.TrimStart('\\');
                    string[] groups = trimmedPath.Split('\\');
                    string groupName;
                    ASCMGroups group;
                    for (int i = 0; i < groups.Length; i++)
                    {
                        groupName = groups[i];
                        group = current.ChildGroups.Where(g => StringExtensions.EqualsIgnoreCase(g.GroupName, groupName)).FirstOrDefault();
                        if (group == null)
                        {  // if the last token failed to locate a group try a package
                            // Only the final segment may name an application; an unmatched middle
                            // segment ends the search with null.
                            if (i == groups.Length - 1)
                            {
                                return current.ChildApplications.Where(g => StringExtensions.EqualsIgnoreCase(g.GroupName, groupName)).FirstOrDefault();
                            }

                            return null;
                        }
                        else
                        {
                            current = group;
                        }
                    }
                }

                if (current != null)
                {
                    // The path itself ended on an application, so it is returned without checking
                    // the package code under it.
                    if (current.Properties == ASCMGroups.PROPERTY_APPLICATION_VALUE)
                    {
                        return current;
                    }

                    // Repeats the package-code search scoped to the group that was reached and
                    // returns only the child application whose RowID equals the located ID.
                    catalogLocate = PackageServices.LocateApplicationIdByPackageCode(uow, current.RowID, productCode);

                    if (catalogLocate > 0)
                    {
                        foreach (ASCMGroups app in current.ChildApplications)
                        {
                            if (app.RowID == catalogLocate)
                            {
                                return app;
                            }
                        }
                    }
                }
            }

            return null;
        }

        #endregion
        #region Import

        /// <summary>
        /// Reports whether a deployment type with the import's deployment ID exists, or else
        /// whether its application deployment exists, or else Unknown. The deployment-type check is
        /// made first.
        /// </summary>
        private DistributionPackageState PackageExistsWithDistributionID(IImportData data)
        {
            return Execute<DistributionPackageState>(uow =>
             {
                 // must locate DeploymentType because we need a rowid to see I we are doing a reimport or import - find the rowid to reimport
                 ASCMPackageDeployment existingPkg = PackageServices.LocateDeploymentTypeByDistribution(uow, data.CMDeploymentID);

                 if (existingPkg != null)
                 {
                     return DistributionPackageState.DeploymentTypeExists;

                 }
                 var depl = PackageServices.FindApplicationDeployment(uow, data.CMApplicationID, data.CMScopeID, SysConnectionPlugin.GetConnectionByPlugin(uow, data.SystemConnectionName));
                 return depl != null ? DistributionPackageState.ApplicationExists : DistributionPackageState.Unknown;
             });
        }


        /// <summary>
        /// Runs forever on the import thread, taking one queued request at a time and storing the
        /// resulting package ID back on the request's data object.
        /// </summary>
        public static void ProcessImportRequests()
        {
            importRunning = false;
            while (true)
            {
                try
                {
                    DataImportQueue item;
                    // The importRunning flag is static, so the flag is shared by every thread that
                    // runs this loop.
                    if (false == importRunning && PackageQueue.TryDequeue(out item))
                    {
                        importRunning = true;
                        CatalogDataLayer importer = new CatalogDataLayer(item.Connection, item.ReceiptID, true);
                        // The data object stays locked until PackageId has been written, and the
                        // finally block releases it even when the import throws.
                        Monitor.Enter(item.Data);
                        try
                        {
                            item.Data.PackageId = importer.ImportPackage(item.PluginID,item.Data);
                        }
                        finally
                        {
                            Monitor.Exit(item.Data);
                        }
                        importRunning = false;
                    }

                    // Joining the current thread with a timeout just blocks for 150 ms, so the
                    // queue is polled at most about once every 150 ms.
                    Thread.CurrentThread.Join(150);
                }
                catch (Exception ex)
                {
                    // Any error starts a new import thread and is then rethrown, which ends this
                    // loop.
                    Logging.logger.Error("AdminStudio encountered an error on import processing thread - restarting the task executing thread!", ex);
                    StartImportTaskThread();
                    throw;
                }
            }
        }

        /// <summary>
        /// A positive ExistingPackageId selects a reimport of that package; zero or negative adds a
        /// new one. Either path returns -1 on failure.
        /// </summary>
        public int ImportPackage(Guid pluginID, IImportData data)
        {
            int packageId = data.ExistingPackageId > 0 ? ReImportPackageInCatalog(pluginID, data) : AddPackageToCatalog(pluginID, data);

            Logging.logger.DebugFormat("ImportPackage Pkgid {0}", packageId);

            return packageId;
        }


        #region Add

        /// <summary>
        /// Adds a new package to the catalog. 
        /// If it has distribution data and exists then it calls reimport, if it has distribution data then the state of that package is checked.
        /// </summary>
        /// <param name="data">Imported data.</param>
        /// <returns>Added if it does not have distribution data and the pkgid</returns>
        private int AddPackageToCatalog(Guid pluginID, IImportData data)
        {
            MethodHelper.ParamNullCheck(data, Connection.ClientWorkstation);
            Logging.logger.DebugFormat("Adding import data to catalog for {0}", data.OriginalPackageLocation);
            DistributionPackageState state = DistributionPackageState.Unknown;
            SendTransactionMessage("Adding package to catalog");
            if (data.HasDistributionData())
            {
                state = PackageExistsWithDistributionID(data);
                // The deployment type is already in the catalog, so the add becomes a reimport of
                // the package that owns it; if that second lookup misses, ExistingPackageId is set
                // to -1.
                if (state == DistributionPackageState.DeploymentTypeExists)
                {
                    data.ExistingPackageId = Execute<int>(uow=>
                    {
                        ASCMPackageDeployment existingPkg = PackageServices.LocateDeploymentTypeByDistribution(uow, data.CMDeploymentID);
                        return existingPkg != null ? existingPkg.Package.RowID : -1;
                    });
                    return ReImportPackageInCatalog(pluginID, data);
                }
            }
            int packageID = -1;
         
            
            // Nothing is created unless the backup succeeds; in that case the method returns -1
            // without touching the catalog. It also returns -1, after the backup is cleaned up,
            // when the package is not created.
            if (ExecuteInNestedTransaction(uow => data.Backup(pluginID, uow)))
            {
                if (!ExecuteInNestedTransaction(uow =>
                {
                    // state is still Unknown here, or ApplicationExists when only the application
                    // deployment was found.
                    packageID = CreatePackage(uow, pluginID, data, state);
                    return packageID > 0;
                }))
                {
                    ExecuteInTransaction(uow2 => data.CleanUpBackup(pluginID, uow2));
                    return -1;
                }

                // Child packages of a suite are linked to their suite and skip both the
                // wrapped-package check and the Welrotec ID lookup.
                if (data.SuiteData.IsChildPackage)
                {
                    ExecuteInTransaction(uow => AddChildPackageToSuite(uow, data, packageID));
                }
                else
                {
                    // Wrapped packages that resolve to a suite get a relative path instead of a
                    // Welrotec ID lookup; every other non-child package goes through the Welrotec ID
                    // lookup.
                    bool fetchFID = true;
                    if(data.WrapData!= null && data.WrapData.IsWrappedPackage )
                    {
                        Execute(uow2 =>
                        {
                            ASCMSuitePackages suitePackage;
                            if (TryGetSuiteWrappedPackage(data, out suitePackage))
                            {
                                data.WrapData.RelativePath = SetRelativepath(packageID, uow2, suitePackage);
                                fetchFID = false;
                            }
                            return true;
                        });
                    }
                    if (fetchFID)
                    {
                        // A missing Welrotec ID does not fail this step; see AddFUIDToCatalog.
                        ExecuteInNestedTransaction(uow2 => AddFUIDToCatalog(uow2, packageID));
                    }

                }

                // CleanUpBackup runs after the package, suite link and Welrotec ID steps, whether
                // or not those steps succeeded.
                ExecuteInTransaction( uow2 => data.CleanUpBackup(pluginID, uow2));

                // Suite member packages are added only after the backup has been cleaned up.
                if (data.SuitePackages != null && data.SuitePackages.Count > 0)
                    ExecuteInTransaction( uow2 => AddSuitePackagesToCatalog(packageID, uow2, data));

                Logging.logger.DebugFormat("AddPackageToCatalog Pkgid {0}", packageID);

                // A non-empty PackageFeedId links the new package to that feed; a non-numeric
                // value makes Convert.ToInt32 throw inside that transaction.
                if (data.ImportProperties.ContainsKey("PackageFeedId"))
                {
                    string packageFeedId = data.ImportProperties["PackageFeedId"];
                    if (!String.IsNullOrEmpty(packageFeedId))
                    {
                        ExecuteInTransaction(uow3 =>
                        {
                            new ASPackageFeedPackageMap(uow3)
                            {
                                PackageFeedId = String.IsNullOrEmpty(packageFeedId) ? 0 : Convert.ToInt32(packageFeedId),
                                PackageId = packageID
                            };
                            return true;
                        });

                        Logging.logger.DebugFormat("Created ASPackageFeedPackageMap record for Pkgid {0}", packageID);
                    }
                }
                return packageID;
            }
            return -1;
        }

        /// <summary>
        /// Looks up the suite record named by SuiteData's OID and returns true whenever a record
        /// with that Oid exists.
        /// </summary>
        private bool TryGetSuiteWrappedPackage(IImportData data, out ASCMSuitePackages suitePackage)
        {
            ASCMSuitePackages suite = null;
            if( data.SuiteData != null )
            {
                 // The EXE-type test only sets the value this lambda returns to Execute, and this
                 // method ignores that value, so it does not affect the out result.
                 Execute( session => { 
                suite = session.FindObject<ASCMSuitePackages>(new BinaryOperator("Oid", data.SuiteData.SuitPackageOID));
                return suite != null && suite.ParentPkgRowID_.PkgType.IsPackageType(PackageType.eptEXE);
                 });
            }
            suitePackage = suite;
            return suitePackage != null;
        }
        /// <summary>
        /// Turns the suite's file name and the package's transform paths into paths relative to
        /// their first folder under the temp location, and rewrites both stored transform fields.
        /// </summary>
        static string SetRelativepath(int packageID, UnitOfWork uow, ASCMSuitePackages suitePackage)
        {
            string temp = RegistryHelper.GetTempLocation(false);
            string fileName = suitePackage.FileName.Replace(temp, "");
            // Example: with temp "C:\T\" and FileName "C:\T\ab\x\s.exe", the Replace gives
            // "ab\x\s.exe" and the Remove keeps "\x\s.exe"; with no backslash left, IndexOf is -1
            // and Remove throws.
            string relativePath = fileName.Remove(0, fileName.IndexOf("\\"));
            XPCollection<ASCMTransformFile> tranforms = new XPCollection<ASCMTransformFile>(uow, new BinaryOperator("PkgRowID_", packageID));
            string tempPath = String.Empty;
            foreach (var item in tranforms)
            {
                tempPath = item.TransformFile.Replace(temp, "");
                item.TransformFile = item.OriginalTransformLocation = tempPath.Remove(0, tempPath.IndexOf("\\"));
            }
            return relativePath;
        }
        /// <summary>
        /// Deletes every object in the collection from the store; a null collection does nothing.
        /// </summary>
        internal static void DeleteCollection<T>(XPCollection<T> collection)
        {
            if (collection == null)
            {
                return;
            }
            // Without this flag, Remove would only detach the objects from the collection and
            // would not delete them.
            collection.DeleteObjectOnRemove = true;
            // Walks from the end so that each removal does not shift the indexes still to be
            // visited.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                collection.Remove(collection[i]);
            }
        }

        #endregion
        #region Reimport

        /// <summary>
        /// Reimports a deployment type, which contains a reftype of any type
        /// </summary>
        /// <param name="pluginID">Plugin that imported the package</param>
        /// <param name="data">Package import data</param>
        /// <returns>packageID for reimported item or -1 if failure</returns>
        private int ReImportPackageInCatalog(Guid pluginID, IImportData data)
        {
            // Steps run in order and && stops at the first false; the rest, including
            // CleanUpBackup, are then skipped, and -1 is returned instead of ExistingPackageId.
            return  Execute(uow => {
                return data.Backup(pluginID, uow);
                    }) &&
           ExecuteInNestedTransaction(uow => DeleteReferenceData(uow, data.ExistingPackageId, data.DoNotTouchMSIData)) &&
                ExecuteInNestedTransaction(uow => UpdatePackageInfo(pluginID, uow, data)) &&
                ExecuteInNestedTransaction(uow => UpdatePackageToADMILibrary(uow, data)) &&
                Execute(uow => { return data.CleanUpBackup(pluginID, uow); })
             ? data.ExistingPackageId
             : -1;
        }
        #endregion



        #region AddApllicationInformation

        /// <summary>
        /// Returns the first parent application of the package's parent package when it has one,
        /// otherwise of the package itself; null when that list is empty.
        /// </summary>
        private static ASCMApplication SetParentApplication(ASCMPackage existingPackage)
        {
            ASCMApplication parentCode;

            if (existingPackage.TryGetParentPackage(out ASCMPackage package))
            {
                parentCode = package.ParentApplications.FirstOrDefault();
            }
            else
            {
                parentCode = existingPackage.ParentApplications.FirstOrDefault();
            }
            return parentCode;
        }

        #endregion
        #region AddSuitePackageInformation

        /// <summary>
        /// Returns the suite parent's RowID when the package is a suite member; otherwise returns
        /// the given ID, so 42 with no suite record returns 42.
        /// </summary>
        public int GetParentPackageID(int childpackageRowID)
        {
            int parentPkgID = childpackageRowID;
            Execute(session =>
            {
                ASCMSuitePackages esdVendor = session.FindObject<ASCMSuitePackages>(new BinaryOperator("PkgRowID_", childpackageRowID));
                if (esdVendor != null)
                {
                    parentPkgID = esdVendor.ParentPkgRowID_.RowID;
                }

                return parentPkgID;
            });

            return parentPkgID;
        }
        #endregion
        #region Welrotec ID
      
        /// <summary>
        /// Looks up the Welrotec ID and stores it on the package's applications. An ID that cannot
        /// be found is only logged, and true is returned so that the enclosing transaction still
        /// commits.
        /// </summary>
        private bool AddFUIDToCatalog(UnitOfWork uow, int packageID)
        {
            string fuid = RetrieveFNMPFuid(uow, packageID);
            if (!string.IsNullOrEmpty(fuid))
            {
                return AddApplicationFUID(uow, fuid, packageID);
            }
            Logging.logger.InfoFormat("{0} => Could not retrieve Welrotec ID for package id {1}", DateTime.Now, packageID);
            return true;
        }

        
        /// <summary>
        /// Returns an empty string when the gateway is not configured, without making the external
        /// call.
        /// </summary>
        private string RetrieveFNMPFuid(UnitOfWork uow, int packageID)
        {
            if (!PackageServices.IsFSBConfigured(uow))
            {
                Console.WriteLine("FSG Not Configured package id " + packageID);
                Logging.logger.Info("Welrotec Gateway is not configured");
                return string.Empty;
            }

            SendTransactionMessage("Extracting Welrotec Identifier from FlexNet Manager Platform...");
            // SendTransactionMessage is passed through so that the integration can report progress
            // through the same channel.
            return new FNMPIntegration().ImportWelrotecID(uow.ConnectionString, packageID, true, SendTransactionMessage);
        }

        /// <summary>
        /// Builds a separate data layer on the given connection and reads the Welrotec ID from it.
        /// </summary>
        private static string GetCatalogFuid(IFNConnectionInfo connection, int id)
        {
            CatalogDataLayer dl = new CatalogDataLayer(connection, new Guid(), true);
            return dl.GetFuid(id);
        }

        #endregion
        #region CreateNewLibraryFolderInCatalog
        /// <summary>
        /// Like the walk in FindRelatedApplication, but any missing group is created, so the result
        /// is null only when there is no root group of groupType.
        /// </summary>
        private ASCMGroups CreateGroupPath(Session session, string groupPath,int groupType=1)
        {
            ASCMGroups root = session.FindObject<ASCMGroups>(new BinaryOperator("Properties", groupType));
            if (root == null)
            {
                return null;
            }
            // The root name matches case-insensitively, and an empty path also returns the root.
            if (string.IsNullOrEmpty(groupPath) || String.Compare(root.GroupName, groupPath, true) == 0)
            {
                return root;
            }

            ASCMGroups current = root;
            var trimmedPath = groupPath.TrimStart('\\');
            string[] groups = trimmedPath.Split('\\');
            string groupName;
            ASCMGroups group;
            // Example: for "\A\B" with A missing, A is created under the root, and B is then
            // looked up and created under the new A.
            for (int i = 0; i < groups.Length; i++)
            {
                groupName = groups[i];
                group = current.ChildGroups.Where(g => String.Compare(g.GroupName, groupName, true) == 0).FirstOrDefault();
                if (group == null)
                {
                    if (i == groups.Length - 1)   // if the last token failed to locate a group try a package
                    {
                        group = current.ChildApplications.Where(g => String.Compare(g.GroupName, groupName, true) == 0).FirstOrDefault();
                    }

                    // Creates a group when no group matched, or when the final segment matched
                    // neither a group nor an application.
                    if (group == null)
                    {
                        group = AddFolder(session, new NewCatalogItem(groups[i], current.RowID, "", ""));
                    }
                }
                current = group;
            }

            return current;
        }
        #endregion

        #region Write to Catalog

        /// <summary>
        /// Creates a group row and a link row that places it under folder.Parent.
        /// </summary>
        private ASCMGroups AddFolder(Session session, INewCatalogItem folder)
        {
            SendTransactionMessage(String.Format("Adding group {0}", folder.Name));

            ASCMGroups group = new ASCMGroups(session);
            group.GroupName = folder.Name;
            group.Properties = ASCMGroups.PROPERTY_GROUP_VALUE;
            group.Description = folder.Description;
            group.Comments = folder.Comments;
            group.CreatedDate = DateTime.Now;
            group.ModifiedDate = DateTime.Now;
            // The flush gives the new group its RowID, which the link row below needs as
            // MemberGroupCode.
            session.FlushChanges();
            // The link row has PkgRowID_ set to 0 and the new group as its member group.
            new ASCMGroupPackages(session)
            {
                ParentGroupCode = folder.Parent,
                PkgRowID_ = 0,
                MemberGroupCode = group.RowID
            };

            return group;
        }

        /// <summary>
        /// Runs the session overload in its own transaction, which commits when a group was
        /// created; returns that group.
        /// </summary>
        public ASCMGroups AddFolder(INewCatalogItem folder)            
        {
            ASCMGroups group = null;
            ExecuteInTransaction(session =>
            {
                group = AddFolder(session, folder);
                return group != null;
            });

            return group;
        }

        /// <summary>
        /// This function is used to update the catalog id from the app portal
        /// </summary>
        public bool UpdateAppPortalCatalogId(string catalogId, int applicationID)
        {
            // Empty, "-1" or an application ID below 1 is rejected before any database work.
            if (string.IsNullOrEmpty(catalogId) || catalogId == "-1" || applicationID<1)
            {
                return false;
            }

            bool success = false;

            SendTransactionMessage("Persisting App Portal Catalog ID");
            ExecuteInTransaction(session =>
            {
                const string APACATALOGID = "CatalogId";

                // Reads the existing CatalogId value row for this application; nothing is created
                // when that row is missing, and false is returned.
                ASCMPropertyValue propVal = session.FindObject<ASCMProperty>(new BinaryOperator(STR_NAME, APACATALOGID)).PropertyValues.FirstOrDefault(x => x.Application.GroupID == applicationID);
                if (propVal != null)
                {
                    // Empty or "-1" counts as no previous ID, so the history entry says "Created";
                    // otherwise it says "Updated".
                    string history = (string.IsNullOrEmpty(propVal.Value) || propVal.Value == "-1") ? "Created" : "Updated"; 

                    propVal.Value = catalogId;

                    // The change is recorded in the history of every child package of the
                    // application.
                    foreach (var childpackage in propVal.Application.ChildPackages)
                    {
                        string description = String.Format("Catalog Item {0} => {1}", history ,catalogId);
                        RecordPackageHistory(session, childpackage, description, PackageLogAction.AssignApplicationPortal);
                    }

                    success = true;
                }

                return success;
            });

            return success;
        } 

        /// <summary>
        /// Writes the ID into the FID value of each parent application of the package that already
        /// has one, with one history entry per value written. Returns true for any non-empty ID,
        /// even when no value was written.
        /// </summary>
        public bool AddApplicationFUID(UnitOfWork uow, string fuid, int packageID)
        {
            SendTransactionMessage("Persisting Welrotec ID in catalog");
            if (!string.IsNullOrEmpty(fuid))
            {
                ASCMProperty property = uow.FindObject<ASCMProperty>(new BinaryOperator(STR_NAME, "FID")); // Get the property object for FID
                ASCMPackage createdPackage = uow.GetObjectByKey<ASCMPackage>(packageID);
                foreach (ASCMApplication application in createdPackage.ParentApplications)
                {
                    ASCMPropertyValue propVal = property.PropertyValues.FirstOrDefault(x => x.Application.GroupID == application.GroupID);
                    if(propVal != null)
                    {
                        propVal.FormattedValue = fuid;
                        string historyDescription = String.Format("Welrotec ID Assigned => {0}", fuid);
                        RecordPackageHistory(uow, createdPackage, historyDescription, PackageLogAction.AssignFID);
                    }
                }
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Returns the FID value of the application whose Oid matches; this lookup is by Oid, while
        /// the setters match on GroupID.
        /// </summary>
        public string GetFuid(int applicationID)
        {
            string fuid = null;
            ExecuteInTransaction(session =>
            {
                SendTransactionMessage("Requesting Welrotec ID");
                ASCMProperty property = session.FindObject<ASCMProperty>(new BinaryOperator(STR_NAME, "FID"));
                ASCMPropertyValue propVal = property.PropertyValues.FirstOrDefault(x => x.Application.Oid == applicationID);
                fuid = propVal.FormattedValue;
                return true;
            });

            return fuid;
        }
        /// <summary>
        /// using the data from plugins updates the table of the plugin type for the product
        /// types defined by the user.
        /// </summary>
        public List<ASCMSupportedPackageTypes> UpdatePackageTypes(List<IRegisteredPlugin> plugins)
        {
            List<ASCMSupportedPackageTypes> info = new List<ASCMSupportedPackageTypes>();
            ExecuteInTransaction(session =>
            {
                // When the INFORMATION_SCHEMA query finds no such table, the transaction is
                // reported as failed and an empty list is returned.
                object resultStr = session.ExecuteScalar("SELECT * FROM INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'ASCMSupportedPackageTypes'");
                if(resultStr == null || string.IsNullOrEmpty(resultStr.ToString()))
                {
                    return false;
                }

                plugins.ForEach(x =>
                {
                    // Plugins are matched by ID; an unknown plugin gets a new row marked New, with
                    // the same value in both version fields.
                    ASCMSupportedPackageTypes pt = session.FindObject<ASCMSupportedPackageTypes>(new BinaryOperator("PluginID", x.ID));
                    if (pt == null)
                    {
                        pt = new ASCMSupportedPackageTypes(session);
                        pt.PluginName = x.PluginName;
                        pt.PluginID = x.ID;
                        pt.PluginType = GeneralUtilities.GetEnumDescription(x.SupportedAction);
                        pt.PackageTypeDescription = x.Description;
                        pt.FileExtension = x.FileExtensions;
                        pt.Icon = x.Icon;
                        pt.ChangeType = PluginChangeType.New;
                        pt.PluginVersion = x.PluginVersion;
                        pt.OlderPluginVersion = x.PluginVersion;
                    }
                    else
                    {
                        // Version parses dotted numbers and throws on any other format.
                        Version olderPluginVersion = new Version(pt.PluginVersion);
                        Version newerPluginVersion = new Version(x.PluginVersion);
                        // The stored version is always kept as the older version, even when
                        // nothing else changes.
                        pt.OlderPluginVersion = pt.PluginVersion;
                        // The comparison is numeric, so "1.10.0" is newer than "1.2.0"; an equal
                        // or older plugin leaves ChangeType and the other fields as stored.
                        if (newerPluginVersion > olderPluginVersion)
                        {
                            pt.ChangeType = PluginChangeType.Update;
                            pt.PluginVersion = x.PluginVersion;
                            pt.FileExtension = x.FileExtensions;
                            pt.PluginName = x.PluginName;
                            pt.PackageTypeDescription = x.Description;
                            pt.Save();
                        }
                    }
                    // Every plugin's row is returned, whether it was new, updated or unchanged.
                    info.Add(pt);
                });
                return true;
            });

            return info;

        }

        #endregion
    }
}
