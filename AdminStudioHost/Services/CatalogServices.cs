/*
 * Answers the catalog contract's operations in one of three ways: lookups and edits build a new
 * CatalogDataLayer on the caller's connection for each call; jobs raise an EventNexus notification
 * and read the answer, usually the queued requests, off the event args it returns; and the
 * software repository calls open a SoftwareRepositoryWrapper for each call. Except Ping, each
 * operation hands its work as a lambda to One, Many or Flag. Receipts from the job calls come back
 * to Poll, ReleaseRequest and CancelRequest, which reach the transaction manager through events
 * and, for cancel, through AFController.Manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.Utilities;
using AdminStudio.Wrappers;
using AdminStudioServices;
using AdminStudioServices.DataLayer;
using DevExpress.Data.Filtering;
using PluginInfo;
using static AdminStudioHost.Services.ServicePackets;

namespace AdminStudioHost.Services
{
    /// <summary>
    /// The catalog contract. Reads and writes go to the catalog data layer; long jobs are handed
    /// to the transaction manager as EventNexus events, and the client gets back the requests with
    /// the receipts it polls.
    /// </summary>
    public partial class HostServices : ICatalogServices
    {
        #region Host

        /// <summary>
        /// No work is done: any reply means a host is listening, which is how Program.HostAnswers
        /// tells a second start that one already runs.
        /// </summary>
        public bool Ping()
        {
            return true;
        }

        #endregion

        #region Catalog items

        /// <summary>
        /// The object casts make the list's item type object to match Many&lt;object&gt;; each
        /// child group is first rebuilt by ToGroup.
        /// </summary>
        public ReturnPacket<object> GetGroup(FNConnectionInfo connection, int id)
        {
            // The groups under the given group, as the client rebuilds them.
            return Many<object>(() => new CatalogDataLayer(connection).GetGroups(id).Select(group => (object)ToGroup(group)).ToList());
        }

        /// <summary>
        /// Takes the application's own row id and returns the application row, whereas
        /// GetApplication below takes a group row id and returns that group.
        /// </summary>
        public ReturnPacket<ASCMApplicationDisconnected> GetApplicationByID(FNConnectionInfo connection, int id)
        {
            return One(() => new CatalogDataLayer(connection).GetApplicationByID(id));
        }

        public ReturnPacket<object> GetApplication(FNConnectionInfo connection, int id)
        {
            // An application is known by the row id of its group, so this is that group.
            return Many<object>(() =>
            {
                ASCMGroups group = new CatalogDataLayer(connection).GetOneGroup(id);
                // A missing group gives an empty list rather than a list holding null, so the
                // client gets no data item instead of a null one.
                return group == null ? new List<object>() : new List<object> { ToGroup(group) };
            });
        }

        public ReturnPacket<ASCMPackageDisconnected> GetPackage(FNConnectionInfo connection, int id)
        {
            return One(() => new CatalogDataLayer(connection).GetPackageByID(id));
        }

        /// <summary>
        /// The resolved value is boxed as object, so the packet type does not depend on what the
        /// data layer returns for the path.
        /// </summary>
        public ReturnPacket<object> ResolveGroupPath(IFNConnectionInfo connection, string groupPath)
        {
            return One<object>(() => new CatalogDataLayer(connection).ResolveGroupPath(groupPath));
        }

        public ReturnPacket<ASTestCenterTreeDisconnected> GetItems(FNConnectionInfo connection, int id)
        {
            return Many(() => new CatalogDataLayer(connection).GetItems(id, null));
        }

        public ReturnPacket<DeleteResults> DeleteItem(FNConnectionInfo connection, DeleteType objectType, int id, int? parentID = null)
        {
            return One(() =>
            {
                // One data layer serves both the parent lookup and the delete, so both run on the
                // same connection.
                CatalogDataLayer dataLayer = new CatalogDataLayer(connection);
                // A parent the caller names wins; only a null parentID triggers the lookup.
                // Example: DeleteItem(conn, Package, 42) asks ParentOf for package 42's
                // application, while DeleteItem(conn, Package, 42, 7) sends 7 as given, even if it
                // is not the real parent.
                return dataLayer.DeleteItem(objectType, id, parentID ?? ParentOf(dataLayer, objectType, id));
            });
        }

        /// <summary>
        /// The cmdlets name only the item. The parent of a package is the application group that
        /// holds it, that of an application the group that holds it (cstblGroupPackages); -1 when
        /// no group holds it, so the data layer reports the item as not found.
        /// </summary>
        private static int? ParentOf(CatalogDataLayer dataLayer, DeleteType objectType, int id)
        {
            switch (objectType)
            {
                case DeleteType.Package:
                    // For a package the data layer's own lookup gives the application id, and
                    // whatever it returns is passed on unchanged.
                    return dataLayer.GetApplicationIDForPackage(id);
                case DeleteType.Application:
                case DeleteType.ApplicationByGroup:
                    // The ?? -1 keeps an unheld application apart from the default case below,
                    // which returns null; without it both would reach the data layer as null.
                    return dataLayer.Execute(uow => uow.FindObject<ASCMGroupPackages>(new BinaryOperator("MemberGroupCode", id))?.ParentGroupCode ?? -1);
                default:
                    return null;
            }
        }

        public ReturnPacket<ASCMPackageDisconnected> GetSnapshots(IFNConnectionInfo connection)
        {
            return Many(() => new CatalogDataLayer(connection).GetSnapshots());
        }

        public ReturnPacket<ASTestDisconnected> GetSnapshotTests(IFNConnectionInfo connection, int pkgID)
        {
            return Many(() => new CatalogDataLayer(connection).GetSnapshotTests(pkgID));
        }

        public ReturnPacket<object> GetKeywords(IFNConnectionInfo connection)
        {
            // Each keyword is flattened by ToBag into a property bag; categories and templates
            // below go out the same way.
            return Many(() => new CatalogDataLayer(connection).GetKeywords().Select(ToBag));
        }

        public ReturnPacket<object> GetCategories(IFNConnectionInfo connection)
        {
            return Many(() => new CatalogDataLayer(connection).GetCategories().Select(ToBag));
        }

        public ReturnPacket<object> GetTemplates(IFNConnectionInfo connection)
        {
            return Many(() => new CatalogDataLayer(connection).GetTemplates().Select(ToBag));
        }

        #endregion

        #region Catalog

        public ReturnPacket<object> BuildCatalog(FNConnectionInfo connection, ICatalogBuilderData data)
        {
            // Nothing is built during this call: the handlers queue the build and the requests
            // come back at once, their receipts to be followed through Poll.
            return Many<object>(() => Requests(EventNexus.UniversalEventNotification<CatalogConstructionEventArgs, ICatalogBuilderData>(connection, data)));
        }

        public ReturnPacket<object> DoesCatalogExist(FNConnectionInfo connection, string catalogName)
        {
            return One<object>(() => new CatalogDataLayer(connection).DoesCatalogExist(catalogName));
        }

        public ReturnPacket<bool> IsSubscriberCatalog(FNConnectionInfo connection)
        {
            return One(() => new CatalogDataLayer(connection).IsSubscriberCatalog());
        }

        public ReturnPacket<int> GetApplicationRootID(FNConnectionInfo connection)
        {
            return One(() => new CatalogDataLayer(connection).GetApplicationRootID());
        }

        public ReturnPacket<object> DoesCatalogRequireUpgrade(FNConnectionInfo connection)
        {
            // A CatalogVersion wraps a data layer made only for this check, and RequiresUpgrade's
            // answer is boxed as object.
            return One<object>(() => new CatalogVersion(new CatalogDataLayer(connection)).RequiresUpgrade());
        }

        public ReturnPacket<CSSysSchemaInfoDisconnected> GetCatalogInformation(FNConnectionInfo connection)
        {
            return One(() => new CatalogDataLayer(connection).GetCatalogInformation());
        }

        #endregion

        #region Receipts

        public ReturnPacket<object> Poll(Receipt receipt)
        {
            return Many<object>(() =>
            {
                // The update event takes many receipts, so the one receipt goes in a one-element
                // list; the args Notify hands back carry the manager's tracked receipts in
                // status.Receipts.
                GetTransactionUpdateEventArgs status = Notify(new GetTransactionUpdateEventArgs(new List<Receipt> { receipt }));
                // Each tracked receipt passes through Snapshot and is boxed as object, so the
                // packet has one item per receipt the event returned, and none when it returned no
                // receipts.
                return status.Receipts.Select(tracked => (object)Snapshot(tracked)).ToList();
            });
        }

        public ReturnPacket<object> ReleaseRequest(Receipt receipt)
        {
            // The transaction manager sets Handled once it has marked the receipts; a receipt it
            // does not track leaves it unset.
            return One<object>(() => EventNexus.UniversalEventNotification<DeleteReceiptEventArgs, List<Receipt>>(new List<Receipt> { receipt }, false).Handled);
        }

        public ReturnPacket<object> CancelRequest(Receipt receipt)
        {
            return One<object>(() =>
            {
                // The event is raised before the token is read, so a receipt cancelled by this
                // call answers true, as does one cancelled earlier, since a token stays cancelled;
                // an untracked receipt answers false without FindReceipt being called, as && stops
                // at IsTracked.
                EventNexus.UniversalEventNotification<CancelRequestEvent, List<Receipt>>(new List<Receipt> { receipt }, false);
                // The manager cancels a tracked receipt's token and reports nothing back.
                return IsTracked(receipt.ReceiptID) && AFController.Manager.FindReceipt(receipt.ReceiptID).CancelTokenSource.IsCancellationRequested;
            });
        }

        #endregion

        #region Plug-ins

        /// <summary>
        /// The three plug-in queries differ only in the RequestType handed to SupportedTypes.
        /// </summary>
        public ReturnPacket<object> GetSupportedImportTypes()
        {
            return Many<object>(() => SupportedTypes(RequestType.ImportQuery));
        }

        public ReturnPacket<object> GetDeploymentPluginsSupported()
        {
            return Many<object>(() => SupportedTypes(RequestType.DeploymentQuery));
        }

        public ReturnPacket<object> GetPackageConversionPluginsSupported()
        {
            return Many<object>(() => SupportedTypes(RequestType.PackageConversionQuery));
        }

        public ReturnPacket<object> GetSupportedPluginsByType(IEnumerable<string> suportedTypes)
        {
            return Many<object>(() =>
            {
                // A null type list is replaced by an empty one before the event is raised, and a
                // null answer gives an empty packet; otherwise the whole plug-in list is one data
                // item, as in SupportedTypes.
                List<SupportedPlugin> plugins = EventNexus.UniversalEventNotification<SupportedPluginsEventArgs, IEnumerable<string>>(suportedTypes ?? new List<string>()).SupportedPlugins;
                return plugins == null ? new List<object>() : new List<object> { plugins };
            });
        }

        public ReturnPacket<string> GetCustomViewer(FNConnectionInfo connection, string pluginID)
        {
            return One(() => EventNexus.UniversalEventNotification<CustomViewerEventArgs, string>(connection, pluginID).Viewer);
        }

        public ReturnPacket<IClientRequest> GetPluginOptionsViewer(IFNConnectionInfo connection, string pluginID)
        {
            // The options viewer comes back as requests to poll, unlike GetCustomViewer above,
            // whose viewer string is read straight off the event args.
            return Many<IClientRequest>(() => Requests(EventNexus.UniversalEventNotification<PluginOptionsEventArgs, string>(connection, pluginID)));
        }

        public ReturnPacket<IClientRequest> InvokePluginUpgrade(FNConnectionInfo connection, IUpgradeData data)
        {
            return Many<IClientRequest>(() => Requests(EventNexus.UniversalEventNotification<PluginUpgradeEventArgs, IUpgradeData>(connection, data)));
        }

        /// <summary>
        /// The client reads each data item as a whole list of plug-ins; a query no plug-in
        /// answers leaves the packet empty.
        /// </summary>
        private static List<object> SupportedTypes(RequestType query)
        {
            // Example: an import query that two plug-ins answer gives one data item holding a list
            // of two, not two items.
            List<SupportedPlugin> plugins = EventNexus.UniversalEventNotification<QueryEventArgs, RequestType>(query, false).TypesSupported;
            return plugins == null ? new List<object>() : new List<object> { plugins };
        }

        #endregion

        #region Import

        public ReturnPacket<object> Import(FNConnectionInfo connection, List<IImportItem> importItems)
        {
            // The whole item list travels in one ImportEventArgs; ImportFromDistribution and
            // ValidateSupportFiles below follow the same shape with their own event types.
            return Many<object>(() => Requests(EventNexus.UniversalEventNotification<ImportEventArgs, List<IImportItem>>(connection, importItems)));
        }

        public ReturnPacket<object> ImportFromDistribution(FNConnectionInfo connection, List<IDeploymentImport> importItems)
        {
            return Many<object>(() => Requests(EventNexus.UniversalEventNotification<ImportFromDistributionEventArgs, List<IDeploymentImport>>(connection, importItems)));
        }

        public ReturnPacket<IClientRequest> ValidateSupportFiles(FNConnectionInfo connection, List<IImportItem> importItems)
        {
            return Many<IClientRequest>(() => Requests(EventNexus.UniversalEventNotification<ValidateSupportFilesEventArgs, List<IImportItem>>(connection, importItems)));
        }

        public ReturnPacket<IClientRequest> GetApplicationInformation(FNConnectionInfo connection, string url)
        {
            return Many<IClientRequest>(() => Requests(EventNexus.UniversalEventNotification<ApplicationInformationEventArgs, string>(connection, url)));
        }

        public ReturnPacket<IClientRequest> WrapPackage(FNConnectionInfo connection, IWrapData data)
        {
            return Many<IClientRequest>(() => Requests(EventNexus.UniversalEventNotification<PackageWrapEventArgs, IWrapData>(connection, data)));
        }

        public ReturnPacket<IClientRequest> DeploymentTypeConversion(FNConnectionInfo connection, DeploymentTypeConversionRequest options)
        {
            return Many<IClientRequest>(() => Requests(EventNexus.UniversalEventNotification<DeploymentTypeConversionEvent, DeploymentTypeConversionRequest>(connection, options)));
        }

        public ReturnPacket<IClientRequest> ProcessPackageFeedRequests(FNConnectionInfo connection, PackageFeedRequestData data)
        {
            return Many<IClientRequest>(() => Requests(EventNexus.UniversalEventNotification<PackageFeedArgs, PackageFeedRequestData>(connection, data)));
        }

        public ReturnPacket<object> ExtractFID(FNConnectionInfo connection)
        {
            // The FID extraction event needs no data beyond the connection, so the
            // single-type-argument overload of UniversalEventNotification is used.
            return Many<object>(() => Requests(EventNexus.UniversalEventNotification<FNMPSyncEventArgs>(connection)));
        }

        public bool AdjustPackageDataForNewVersion(IFNConnectionInfo connection, int NewPackageId, int ExistingPackageId)
        {
            // Returns a bare bool through Flag rather than a ReturnPacket, so the client receives
            // no packet for this call.
            return Flag(() => new CatalogDataLayer(connection).AdjustPackageDataForNewVersion(NewPackageId, ExistingPackageId));
        }

        #endregion

        #region Auto import

        public ReturnPacket<bool> WatchAutoImportPath(FNConnectionInfo connection)
        {
            // Watch, manage and stop raise the same AutoImportEvent and answer with its Handled
            // flag; they differ only in the action, which WatchAutoImportPath fixes as NewWatch.
            return One(() => RaiseAutoImport(connection, AutoImportActions.NewWatch).Handled);
        }

        public ReturnPacket<bool> ManageAutoImportWatcher(FNConnectionInfo connection, AutoImportActions action)
        {
            return One(() => RaiseAutoImport(connection, action).Handled);
        }

        public ReturnPacket<bool> StopWatchingAutoImportPath(FNConnectionInfo connection, AutoImportActions action)
        {
            return One(() => RaiseAutoImport(connection, action).Handled);
        }

        public ReturnPacket<bool> QueryAutoImportState(FNConnectionInfo connection)
        {
            // The state query answers true only for AutoImportState.Active; any other state,
            // including one no handler set, reads as false.
            return One(() => RaiseAutoImport(connection, AutoImportActions.GetAutoImportState).State == AutoImportState.Active);
        }

        private static AutoImportEvent RaiseAutoImport(IFNConnectionInfo connection, AutoImportActions action)
        {
            // Shared by the four auto-import calls: the action is the event's data, and each
            // caller reads its answer off the returned event.
            return EventNexus.UniversalEventNotification<AutoImportEvent, AutoImportActions>(connection, action);
        }

        #endregion

        #region Distribution

        public ReturnPacket<bool> CreateDistributionConnection(FNConnectionInfo connection, string name, int pluginID, string serverAddress, string siteCode, string sharePath, AuthenticationDetail distributionSystem, AuthenticationDetail shareSystem)
        {
            return One(() => new CatalogDataLayer(connection).CreateDistributionConnection(connection, name, pluginID, serverAddress, siteCode, sharePath, distributionSystem, shareSystem));
        }

        public ReturnPacket<object> Distribute(FNConnectionInfo connection, List<IDeploymentData> distributionType)
        {
            return Many<object>(() => Requests(EventNexus.UniversalEventNotification<DistributeEventArgs, List<IDeploymentData>>(connection, distributionType)));
        }

        /// <summary>
        /// Publishes one catalog application (named by its group id) to a group of the named
        /// distribution connection: the same job as Distribute, built from the three values.
        /// </summary>
        public ReturnPacket<object> DoPublish(IFNConnectionInfo connection, string applicationID, string targetGroup, string connectionname)
        {
            return Many<object>(() =>
            {
                // The three strings fill one DeploymentData sent as a one-element list, so the
                // handlers see the same event and shape that Distribute sends.
                IDeploymentData data = new DeploymentData
                {
                    ApplicationID = applicationID,
                    TargetGroup = targetGroup,
                    ConnectionName = connectionname
                };
                return Requests(EventNexus.UniversalEventNotification<DistributeEventArgs, List<IDeploymentData>>(connection, new List<IDeploymentData> { data }));
            });
        }

        public ReturnPacket<IClientRequest> GetDistributionTree(FNConnectionInfo connection, IDeploymentData distributionData)
        {
            return Many<IClientRequest>(() => Requests(EventNexus.UniversalEventNotification<ApplicationTreeEventArgs, IDeploymentData>(connection, distributionData)));
        }

        public ReturnPacket<object> SyncToAppPortal(FNConnectionInfo connection, IDeploymentData syncData)
        {
            return Many<object>(() => Requests(EventNexus.UniversalEventNotification<SyncToAppPortalArgs, IDeploymentData>(connection, syncData)));
        }

        public ReturnPacket<IClientRequest> GetDeploymentCustomData(IFNConnectionInfo connection, IDeploymentData serverDetails, Dictionary<string, string> customData)
        {
            return Many<IClientRequest>(() =>
            {
                // The event carries only the deployment data, so the caller's values travel in
                // its custom data.
                if (customData != null)
                {
                    // A null CustomData is created only when there are caller values to merge, so
                    // a call without them leaves serverDetails untouched.
                    if (serverDetails.CustomData == null)
                    {
                        serverDetails.CustomData = new Dictionary<string, string>();
                    }
                    foreach (KeyValuePair<string, string> entry in customData)
                    {
                        // The merge works in place on the caller's object: a key already present
                        // is overwritten, others are kept. Example: CustomData {a=1, b=2} merged
                        // with {b=9, c=3} becomes {a=1, b=9, c=3}.
                        serverDetails.CustomData[entry.Key] = entry.Value;
                    }
                }
                return Requests(EventNexus.UniversalEventNotification<GetDeploymentCustomDataEventArgs, IDeploymentData>(connection, serverDetails));
            });
        }

        public ReturnPacket<IClientRequest> NonPluginTestConnection(FNConnectionInfo connection, INonPluginTestConnectionData data)
        {
            // The connection test does not go through EventNexus: a ConnectionTest is built and
            // started here, and the request Start returns is sent in a one-element list.
            return Many<IClientRequest>(() => new List<IClientRequest> { new ConnectionTest(connection, data).Start() });
        }

        public ReturnPacket<string> GetConnectionNamesByPluginId(FNConnectionInfo connection, Guid id)
        {
            return Many(() => new CatalogDataLayer(connection).GetConnectionNamesByPluginId(id));
        }

        public ReturnPacket<bool> IsSysConnectionDefined(FNConnectionInfo connection, Guid id)
        {
            return One(() => new CatalogDataLayer(connection).IsSysConnectionDefined(id));
        }

        public ReturnPacket<bool> IsPackageDeployable(IFNConnectionInfo connection, int PkgRowID)
        {
            return One(() => new CatalogDataLayer(connection).IsPackageDeployable(PkgRowID));
        }

        public ReturnPacket<bool> IsGroupDeployable(IFNConnectionInfo connection, int GrpRowID)
        {
            return One(() => new CatalogDataLayer(connection).IsGroupDeployable(GrpRowID));
        }

        public ReturnPacket<bool> DoesPackageHaveFixes(IFNConnectionInfo connection, int PkgRowID)
        {
            return One(() => new CatalogDataLayer(connection).DoesPackageHaveFixes(PkgRowID));
        }

        public ReturnPacket<bool> DoesGroupHaveFixes(IFNConnectionInfo connection, int GrpRowID)
        {
            return One(() => new CatalogDataLayer(connection).DoesGroupHaveFixes(GrpRowID));
        }

        public ReturnPacket<object> GetApplicationDeploymentInfo(IFNConnectionInfo connection, string connectionName)
        {
            // Cast and ToList give the object list the packet needs, whatever type the data
            // layer's items are.
            return Many<object>(() => new CatalogDataLayer(connection).GetApplicationDeploymentInfo(connectionName).Cast<object>().ToList());
        }

        public ReturnPacket<string> GetDistributionProperty(FNConnectionInfo connection, string distributionName, int packageId, string propertyName)
        {
            return One(() => new CatalogDataLayer(connection).GetDistributionProperty(distributionName, packageId, propertyName));
        }

        public ReturnPacket<bool> SetDistributionProperty(FNConnectionInfo connection, string distributionName, int packageId, string propertyName, string propertyValue)
        {
            return One(() => new CatalogDataLayer(connection).SetDistributionProperty(distributionName, packageId, propertyName, propertyValue));
        }

        #endregion

        #region Packages

        public ReturnPacket<bool> SetExtendedAttribute(IFNConnectionInfo connection, int packageId, string attributeName, string attributeValue)
        {
            return One(() => new CatalogDataLayer(connection).SetExtendedAttribute(connection, packageId, attributeName, attributeValue));
        }

        public ReturnPacket<bool> CreateSoftwareTag(FNConnectionInfo connection, int packageId)
        {
            return One(() => new CatalogDataLayer(connection).CreateSoftwareTag(packageId));
        }

        public ReturnPacket<bool> SetSoftwareTagProperties(FNConnectionInfo connection, SoftwareTagData data)
        {
            return One(() => new CatalogDataLayer(connection).SetSoftwareTagProperties(data));
        }

        #endregion

        #region Software repository

        /// <summary>
        /// Checks a checked-out package back in: its local copy goes back into the repository and
        /// the checkout ends; the local copy stays. The answer is the repository's result code
        /// (0 success, 1 failure), as for the other repository calls: a catalog without a
        /// repository, or a package that is not checked out, gives 1.
        /// </summary>
        public ReturnPacket<int> RepositoryCheckIn(FNConnectionInfo connection, int pkgID)
        {
            return One(() => InRepository(connection, pkgID, repository =>
            {
                // Check-in needs an open checkout; without one the call stops with 1 before the
                // repository is changed.
                if (!repository.IsCheckedOut(pkgID))
                {
                    Logging.logger.ErrorFormat("Package {0} is not checked out, so it cannot be checked in", pkgID);
                    return RepositoryFailure;
                }
                // Check-in is an undo of the checkout with false as the deleteLocal value, so the
                // local copy stays; the last argument is what sets it apart from
                // RepositoryUndoCheckOut, which passes false there.
                return repository.UndoCheckOut(pkgID, false, true);
            }));
        }

        public ReturnPacket<int> RepositoryCheckOut(FNConnectionInfo connection, int pkgID, string productName, string username)
        {
            // Transact and the repository type are fixed here; only the package, user name and
            // product name come from the caller, and CheckOut's result code is returned as is.
            return One(() => InRepository(connection, pkgID, repository => repository.CheckOut(new RepositoryCheckoutOptions
            {
                PackageRowId = pkgID,
                RepositoryType = ManagedRepositoryType.SoftwareRepository,
                Transact = true,
                UserName = username,
                ProductName = productName
            })));
        }

        public ReturnPacket<long> RepositoryUndoCheckOut(FNConnectionInfo connection, int pkgID, bool deleteLocal)
        {
            // UndoCheckOut's int code is widened to long for this operation's packet type, so 0
            // and 1 keep their meaning.
            return One(() => (long)InRepository(connection, pkgID, repository => repository.UndoCheckOut(pkgID, deleteLocal, false)));
        }

        /// <summary>
        /// Used for failures found here, a missing repository or a package not checked out, with
        /// the same value the repository gives for its own failures.
        /// </summary>
        private const int RepositoryFailure = 1;

        private static int InRepository(IFNConnectionInfo connection, int pkgID, Func<SoftwareRepositoryWrapper, int> work)
        {
            // Each repository call opens its own wrapper on the catalog's ADO connection string;
            // using disposes it even when work throws.
            using (SoftwareRepositoryWrapper repository = new SoftwareRepositoryWrapper(connection.ADOConnectionString))
            {
                // work runs only when the catalog has the repository enabled; otherwise the
                // failure is logged with the database name and 1 is returned.
                if (!repository.IsSoftwareRepositoryEnabled())
                {
                    Logging.logger.ErrorFormat("The catalog {0} has no software repository (package {1})", connection.Database, pkgID);
                    return RepositoryFailure;
                }
                return work(repository);
            }
        }

        #endregion

        #region Conversions

        /// <summary>
        /// A catalog group as the client rebuilds it: a bag of its values made into the
        /// disconnected type, which travels as a known type.
        /// </summary>
        private static ASCMGroupsDisconnected ToGroup(ASCMGroups group)
        {
            // The row becomes a property bag first, through the same Convert call ToBag makes, and
            // Reconstitute builds the disconnected group from that bag.
            return DynamicConverter.Reconstitute<ASCMGroupsDisconnected>((object)DynamicConverter.Convert(group, false));
        }

        /// <summary>
        /// Keywords, categories and templates have no known type on this contract; they travel
        /// as property bags.
        /// </summary>
        private static object ToBag(object item)
        {
            // No reconstitution here: the bag itself is sent, boxed as object.
            return (object)DynamicConverter.Convert(item, false);
        }

        #endregion
    }
}
