using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ServiceModel;

using AdminStudio.Utilities;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.SharedObjects;
using PluginInfo;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;

namespace AdminStudio.Services.Client
{
    /// <summary>
    /// Catalog Service proxy used to invoke a call to the domain service for making AdminWorkflow calls
    /// </summary>
    public class CatalogServiceProxy : BaseServiceProxy<AdminStudioServices.ICatalogServices>, AdminStudioServices.ICatalogServices
    {
        #region Service Contract Methods

        #region Distribution Conversion

        /// <summary>
        /// Services call to perform deployment type conversion.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="options">Conversion options.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<IClientRequest> DeploymentTypeConversion(FNConnectionInfo connection, DeploymentTypeConversionRequest options)
        {
            // Every wrapped call follows the same pattern. An anonymous delegate forwards the
            // arguments unchanged to the same-named operation on Channel. The string literal after
            // it is the operation name handed to the wrapper. The literal is not tied to the
            // method name, so renaming a method requires updating the string by hand.
            return ExecuteInExceptionWrapper<IClientRequest>(
            delegate ()
            {
                // The options object is passed by reference to the channel call. Any serialization
                // of it happens inside the channel, not in this proxy.
                return this.Channel.DeploymentTypeConversion(connection, options);
            }
            , "DeploymentTypeConversion"
           );
        }

        #endregion

        #region Catalog Methods

        #region Catalog Get Methods

        /// <summary>
        /// Services call to retrieve group data.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="id">ID of the group to retrieve.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> GetGroup(FNConnectionInfo connection, int id)
        {
            // Methods whose packet type is object leave the caller to cast the payload. The proxy
            // performs no type checks on what the service returns.
            return ExecuteInExceptionWrapper<object>(
            delegate()
            {
                return this.Channel.GetGroup(connection, id);
            }
            , "GetGroup"
           );
        }

        /// <summary>
        /// Services call to retrieve an application.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="id">ID of the application to retrieve.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<ASCMApplicationDisconnected> GetApplicationByID(FNConnectionInfo connection, int id)
        {
            return ExecuteInExceptionWrapper<ASCMApplicationDisconnected>(
            delegate()
            {
                return this.Channel.GetApplicationByID(connection, id);
            }
            , "GetApplicationByID"
           );
        }

        /// <summary>
        /// Services call to retrieve application data.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="id">ID of the application to retrieve.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> GetApplication(FNConnectionInfo connection, int id)
        {
            return ExecuteInExceptionWrapper<object>(
            delegate()
            {
                return this.Channel.GetApplication(connection, id);
            }
            , "GetApplication"
           );
        }

        /// <summary>
        /// Services call to retrieve package data.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="id">ID of the package to retrieve.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<ASCMPackageDisconnected> GetPackage(FNConnectionInfo connection, int id)
        {
            // The wrapper is instantiated with the declared packet type, as in the other
            // calls.
            return ExecuteInExceptionWrapper<ASCMPackageDisconnected>(
            delegate()
            {
                return this.Channel.GetPackage(connection, id);
            }
            , "GetPackage"
           );
        }

        /// <summary>
        /// Services call to resolve the group path into IDs.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="groupPath">The group path to resolve.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> ResolveGroupPath(IFNConnectionInfo connection, string groupPath)
        {
            // This is the IFNConnectionInfo overload of ResolveGroupPath. It is chosen only when
            // the static type of the argument is the interface, not FNConnectionInfo.
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.ResolveGroupPath(connection, groupPath);
            }
            , "ResolveGroupPath"
           );
        }

        #endregion

        #region Catalog Builder Methods

        /// <summary>
        /// Services call to import deployment items into catalog
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="ImportItems">List of items to be imported</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> Import(FNConnectionInfo connection, List<IImportItem> ImportItems)
        {
            // The list is forwarded as given. An empty or null list is not rejected here, so how
            // it is handled is up to the service.
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.Import(connection, ImportItems);
            }
            , "Import"
           );
        }

        /// <summary>
        /// Services call to import deployment items into catalog
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="importItems">List of items to be imported</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> ImportFromDistribution(FNConnectionInfo connection, List<IDeploymentImport> importItems)
        {
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.ImportFromDistribution(connection, importItems);
            }
            , "ImportFromDistribution"
           );
        }

        /// <summary>
        /// Services call to start building a catalog in a thread and return immediately.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="data">The data needed for building a catalog.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> BuildCatalog(FNConnectionInfo connection, ICatalogBuilderData data)
        {
            // The summary describes this as returning immediately while the build runs on the
            // service side. The packet returned here is therefore not a completion signal.
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.BuildCatalog(connection, data);
            }
            , "BuildCatalog"
           );
        }

        #endregion

        #region General Catalog Methods

        /// <summary>
        /// Services call to return Catalog information.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<CSSysSchemaInfoDisconnected> GetCatalogInformation(FNConnectionInfo connection)
        {
            return ExecuteInExceptionWrapper<CSSysSchemaInfoDisconnected>(
            delegate()
            {
                return this.Channel.GetCatalogInformation(connection);
            }
            , "GetCatalogInformation"
           );
        }

        /// <summary>
        /// Services call to return whether the catalog needs upgrade.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> DoesCatalogRequireUpgrade(FNConnectionInfo connection)
        {
            return ExecuteInExceptionWrapper<object>(
            delegate()
            {
                return this.Channel.DoesCatalogRequireUpgrade(connection);
            }
            , "DoesCatalogRequireUpgrade"
           );
        }

        /// <summary>
        /// Services call to return whether the catalog is the Subscriber catalog.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> IsSubscriberCatalog(FNConnectionInfo connection)
        {
            // The packet is typed bool, so the payload is a bool rather than an object the caller
            // must unbox.
            return ExecuteInExceptionWrapper<bool>(
            delegate ()
            {
                return this.Channel.IsSubscriberCatalog(connection);
            }
            , "IsSubscriberCatalog"
           );
        }

        /// <summary>
        /// Services call to retrieve the application root ID.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<int> GetApplicationRootID(FNConnectionInfo connection)
        {
            // The payload is typed int, so the caller gets the root ID without a cast.
            return ExecuteInExceptionWrapper<int>(
            delegate()
            {
                return this.Channel.GetApplicationRootID(connection);
            }
            , "GetApplicationRootID"
           );
        }

        /// <summary>
        /// Services call to return whether the catalog exists on the database.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> DoesCatalogExist(FNConnectionInfo connection, string catalogName)
        {
            // catalogName is forwarded as given. No check for null or empty is made in this proxy.
            return ExecuteInExceptionWrapper<object>(
            delegate()
            {
                return this.Channel.DoesCatalogExist(connection, catalogName);
            }
            , "DoesCatalogExist"
           );
        }

        /// <summary>
        /// Services call to publish an application to the portal catalog.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> DoPublish(IFNConnectionInfo connection, string ApplicationID, string TargetGroup, string ConnectionName)
        {
            // The three string arguments are all forwarded positionally. Swapping ApplicationID,
            // TargetGroup and ConnectionName at a call site still compiles, because they share one
            // type.
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.DoPublish(connection, ApplicationID, TargetGroup, ConnectionName);
            }
            , "DoPublish"
           );
        }

        /// <summary>
        /// Services call to retrieve templates.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> GetTemplates(IFNConnectionInfo connection)
        {
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.GetTemplates(connection);
            }
            , "GetTemplates"
           );
        }

        /// <summary>
        /// Services call to retrieve categories.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> GetCategories(IFNConnectionInfo connection)
        {
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.GetCategories(connection);
            }
            , "GetCategories"
           );
        }

        /// <summary>
        /// Services call to retrieve keywords.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> GetKeywords(IFNConnectionInfo connection)
        {
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.GetKeywords(connection);
            }
            , "GetKeywords"
           );
        }

        /// <summary>
        /// Services call to retrieve Test Center Tree Items
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="id">ID of the group to retrieve.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<ASTestCenterTreeDisconnected> GetItems(FNConnectionInfo connection, int id)
        {
            return ExecuteInExceptionWrapper<ASTestCenterTreeDisconnected>(
            delegate()
            {
                return this.Channel.GetItems(connection, id);
            }
            , "GetItems"
           );
        }
        
        /// <summary>
        /// Services call to delete a node from the datastore.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="objectType">Type of object being deleted</param>
        /// <param name="id">ID (OID) of the object being deleted.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<DeleteResults> DeleteItem(FNConnectionInfo connection, DeleteType objectType, int id, int? parentID = null)
        {
            // parentID defaults to null. Because optional values are bound at the caller's call
            // site, a caller that omits it always sends null to the service. The value is
            // forwarded unchanged, whether or not it is null.
            return ExecuteInExceptionWrapper<DeleteResults>(
            delegate()
            {
                // All four arguments are captured by the anonymous delegate. They are read when
                // the wrapper invokes the delegate, not when DeleteItem is entered.
                return this.Channel.DeleteItem(connection, objectType, id, parentID);
            }
            , "DeleteItem"
           );
        }

        /// <summary>
        /// Services call to poll the server for the actions results
        /// </summary>
        /// <param name="receipt">Receipt keeping track of the service action performed.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> Poll(Receipt receipt)
        {
            // Unlike every other call in this class, Poll does not go through
            // ExecuteInExceptionWrapper. Any exception thrown by the channel reaches the caller
            // unchanged and is not tagged with an operation name. Callers that poll in a loop must
            // handle channel faults themselves.
            return this.Channel.Poll(receipt);
        }

        /// <summary>
        /// Services call to resolve the group path into IDs.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="groupPath">The group path to resolve.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> ResolveGroupPath(FNConnectionInfo connection, string groupPath)
        {
            // This overload takes the concrete FNConnectionInfo, and the other overload takes
            // IFNConnectionInfo. A caller holding an FNConnectionInfo binds here at compile time.
            // A caller holding only the interface binds to the other overload. Both report the
            // same operation name, "ResolveGroupPath", so the wrapper cannot tell them apart by
            // name.
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.ResolveGroupPath(connection, groupPath);
            }
            , "ResolveGroupPath"
           );
        }

        /// <summary>
        /// Services call releasing a running service request.
        /// </summary>
        /// <param name="receipt">Receipt keeping track of the service action performed.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> ReleaseRequest(Receipt receipt)
        {
            // A receipt is the handle for a service-side request. ReleaseRequest goes through the
            // wrapper, unlike Poll on the same receipt type.
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.ReleaseRequest(receipt);
            }
            , "ReleaseRequest"
           );
        }

        /// <summary>
        /// Services call to return supported input types.
        /// </summary>
        public AdminStudioServices.DataLayer.ReturnPacket<object> GetSupportedImportTypes()
        {
            // This call takes no connection information, so it can be made before any catalog
            // connection is known.
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.GetSupportedImportTypes();
            }
            , "GetSupportedImportTypes"
           );
        }

        /// <summary>
        /// Services call to return whether any deployment solutions are defined.
        /// </summary>
        public AdminStudioServices.DataLayer.ReturnPacket<object> GetDeploymentPluginsSupported()
        {
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.GetDeploymentPluginsSupported();
            }
            , "GetDeploymentPluginsSupported"
           );
        }
        /// <summary>
        /// Services call to return whether any PackageConversion tool is defined.
        /// </summary>
        public AdminStudioServices.DataLayer.ReturnPacket<object> GetPackageConversionPluginsSupported()
        {
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.GetPackageConversionPluginsSupported();
            }
            , "GetPackageConversionPluginsSupported"
           );
        }

        /// <summary>
        /// Services call to create a new distribution connection.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="name">The name given to the name distribution connection.</param>
        /// <param name="pluginID">The plugin id of type IDeploymentPlugin used for the deployment.</param>
        /// <param name="serverAddress">The server address of the deployment solution. (i.e. ConfigMgr Server or Subscriber Server)</param>
        /// <param name="siteCode">The site code associated with the deployment.</param>
        /// <param name="sharePath">The share path used with this connection.</param>
        /// <param name="distributionSystem">Holds the distribution system credentials for processing against the distribution solution.</param>
        /// <param name="shareSystem">Holds the share system credentials for processing against the distribution system.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> CreateDistributionConnection(FNConnectionInfo connection, string name, int pluginID, string serverAddress, string siteCode, string sharePath, AuthenticationDetail distributionSystem, AuthenticationDetail shareSystem)
        {
            // The two AuthenticationDetail arguments are forwarded in the order distribution
            // system, then share system. Both have the same type, so a swap would compile.
            return ExecuteInExceptionWrapper<bool>(
            delegate ()
            {
                // Eight arguments are passed positionally. The order here must mirror the channel
                // contract, because several adjacent parameters are strings.
                return this.Channel.CreateDistributionConnection(connection, name, pluginID, serverAddress, siteCode, sharePath, distributionSystem, shareSystem);
            }
            , "CreateDistributionConnection"
           );
        }


        /// <summary>
        /// Service call to perform a distribution handled by a IDeploymentPlugin.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="distributionData">The distribution data needed for the distribution plugin to perform a distribution.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> Distribute(FNConnectionInfo connection, List<IDeploymentData> distributionData)
        {
            // The whole list of deployment data is sent in a single service call, not once per
            // item.
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.Distribute(connection, distributionData);
            }
            , "Distribute"
           );
        }


        /// <summary>
        /// Services call to cancel a running service request, rolling back any changes made.
        /// </summary>
        /// <param name="receipt">Receipt keeping track of the service action performed.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> CancelRequest(Receipt receipt)
        {
            // This call passes the same Receipt type as Poll and ReleaseRequest, but it goes
            // through the wrapper.
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.CancelRequest(receipt);
            }
            , "CancelRequest"
           );
        }

        /// <summary>
        /// Service call to return the distribution tree items.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="distributionData">The distribution data needed for the distribution plugin to perform its task of retrieving the tree.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<IClientRequest> GetDistributionTree(FNConnectionInfo connection, IDeploymentData distributionData)
        {
            return ExecuteInExceptionWrapper<IClientRequest>(
            delegate ()
            {
                return this.Channel.GetDistributionTree(connection, distributionData);
            }
            , "GetDistributionTree"
           );
        }

        /// <summary>
        /// Service call to perform an upgrade handled by a IDeploymentPlugin.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="data">The upgrade data needed for the distribution plugin to perform a distribution.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<IClientRequest> InvokePluginUpgrade(FNConnectionInfo connection, IUpgradeData data)
        {
            return ExecuteInExceptionWrapper<IClientRequest>(
            delegate ()
            {
                return this.Channel.InvokePluginUpgrade(connection, data);
            }
            , "InvokePluginUpgrade"
           );
        }

        /// <summary>
        /// Service call to perform packag wraping
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="data">Wrap Data, consists of Wrapper name, assembly , base directory etc. necessary to perform wrapping</param>
        public AdminStudioServices.DataLayer.ReturnPacket<IClientRequest> WrapPackage(FNConnectionInfo connection,IWrapData data)
        {
            return ExecuteInExceptionWrapper<IClientRequest>(
            delegate ()
            {
                return this.Channel.WrapPackage(connection, data);
            }
            , "WrapPackage"
           );

        }

        /// <summary>
        /// Service call to perform Non plugin test connection
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="data">NonPluginDummyDate, which consists of ServerAddress, Username, Password</param>
        public AdminStudioServices.DataLayer.ReturnPacket<IClientRequest> NonPluginTestConnection(FNConnectionInfo connection, INonPluginTestConnectionData data)
        {
            return ExecuteInExceptionWrapper<IClientRequest>(
            delegate ()
            {
                return this.Channel.NonPluginTestConnection(connection, data);
            }
            , "NonPluginTestConnection"
           );

        }

        /// <summary>
        /// Service call to retrieve application information.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<IClientRequest> GetApplicationInformation(FNConnectionInfo connection, string url)
        {
            return ExecuteInExceptionWrapper<IClientRequest>(
            delegate ()
            {
                return this.Channel.GetApplicationInformation(connection, url);
            }
            , "GetApplicationInformation"
           );

        }

        #endregion

        /// <summary>
        /// Services call to return defined distribution connections.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="id">Plugin GUID.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<string> GetConnectionNamesByPluginId(FNConnectionInfo connection, Guid id)
        {
            // The packet is typed string, even though the summary speaks of connections in the
            // plural.
            return ExecuteInExceptionWrapper<string>(
            delegate()
            {
                return this.Channel.GetConnectionNamesByPluginId(connection, id);
            }
            , "GetConnectionNamesByPluginId"
           );
        }

        /// <summary>
        /// Services call to return whether the Connection is defined
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="guid">PluginID</param>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> IsSysConnectionDefined(FNConnectionInfo connection, Guid guid)
        {
            // This takes a Guid plugin ID, while GetCustomViewer and GetPluginOptionsViewer take
            // the plugin ID as a string.
            return ExecuteInExceptionWrapper<bool>(
                delegate()
                {
                    return this.Channel.IsSysConnectionDefined(connection, guid);
                }
                , "IsSysConnectionDefined"
           );
        }

        /// <summary>
        /// Services call to return whether the Package is Deployable or not
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="PkgRowID">Row ID of the Package</param>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> IsPackageDeployable(IFNConnectionInfo connection, int PkgRowID)
        {
            // The package is identified by a row ID here, while Get methods elsewhere use an ID.
            // The value is forwarded unchanged.
            return ExecuteInExceptionWrapper<bool>(
                delegate()
                {
                    return this.Channel.IsPackageDeployable(connection, PkgRowID );
                }
                , "IsPackageDeployable"
           );
        }
 
        /// <summary>
        /// Services call to return whether the Group is Deployable or not
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="GrpRowID">Row ID of the Group</param>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> IsGroupDeployable(IFNConnectionInfo connection, int GrpRowID)
        {
            return ExecuteInExceptionWrapper<bool>(
                delegate()
                {
                    return this.Channel.IsGroupDeployable(connection, GrpRowID);
                }
                , "IsGroupDeployable"
           );
        }


        /// <summary>
        /// Services call to return whether the Package Has any Fixes or not
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="PkgRowID">Row ID of the Package</param>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> DoesPackageHaveFixes(IFNConnectionInfo connection, int PkgRowID)
        {
            return ExecuteInExceptionWrapper<bool>(
                delegate()
                {
                    return this.Channel.DoesPackageHaveFixes(connection, PkgRowID);
                }
                , "DoesPackageHaveFixes"
           );
        }

        /// <summary>
        /// Services call to return whether the Group Has any Fixes or not
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="GrpRowID">Row ID of the Group</param>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> DoesGroupHaveFixes(IFNConnectionInfo connection, int GrpRowID)
        {
            return ExecuteInExceptionWrapper<bool>(
                delegate()
                {
                    return this.Channel.DoesGroupHaveFixes(connection, GrpRowID);
                }
                , "DoesGroupHaveFixes"
           );
        }

        /// <summary>
        /// Services call to Start the AutoImportWatcher
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> WatchAutoImportPath(FNConnectionInfo connection)
        {
            // This call takes no action argument, whereas ManageAutoImportWatcher and
            // StopWatchingAutoImportPath do.
            return ExecuteInExceptionWrapper<bool>(
            delegate()
            {
                return this.Channel.WatchAutoImportPath(connection);
            }
            , "WatchAutoImportPath"
           );
        }

       
        /// <summary>
        /// Services call to Enable or Disable or Query the AutoImportWatcher
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="action">Enable or Disable or Query</param>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> ManageAutoImportWatcher(FNConnectionInfo connection, AutoImportActions action)
        {
            return ExecuteInExceptionWrapper<bool>(
            delegate()
            {
                return this.Channel.ManageAutoImportWatcher(connection, action);
            }
            , "ManageAutoImportWatcher"
           );
        }

        /// <summary>
        /// Services call to Stop the AutoImportWatcher
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="action">Enable or Disable or Query</param> 
        public AdminStudioServices.DataLayer.ReturnPacket<bool> StopWatchingAutoImportPath(FNConnectionInfo connection, AutoImportActions action)
        {
            // The action is forwarded to the service even though the method name implies stopping.
            // Which actions the service honours here is not decided in this proxy.
            return ExecuteInExceptionWrapper<bool>(
            delegate()
            {
                return this.Channel.StopWatchingAutoImportPath(connection, action);
            }
            , "StopWatchingAutoImportPath"
           );
        }

        /// <summary>
        /// Services call to Query the Auto Import state
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> QueryAutoImportState(FNConnectionInfo connection)
        {
            return ExecuteInExceptionWrapper<bool>(
            delegate()
            {
                return this.Channel.QueryAutoImportState(connection);
            }
            , "QueryAutoImportState"
           );
        }

        /// <summary>
        /// This is the only contract method here that returns a bare bool instead of a
        /// ReturnPacket. The result of the wrapper is returned directly, so no packet-level status
        /// reaches the caller. The new package ID comes before the existing package ID, and that
        /// order must match the channel signature.
        /// </summary>
        public bool AdjustPackageDataForNewVersion(IFNConnectionInfo connection, int NewPackageId, int ExistingPackageId)
        {
            return ExecuteInExceptionWrapper<bool>(
                delegate()
                {
                    // NewPackageId and ExistingPackageId are both ints, so swapping them at a call
                    // site still compiles. Keep the order new first, existing second.
                    return this.Channel.AdjustPackageDataForNewVersion(connection, NewPackageId, ExistingPackageId);
                }
                , "AdjustPackageDataForNewVersion"
           );
        }

        /// <summary>
        /// Services call to retrieve the application deployment information
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="connectionName">Name of the distribution connection</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> GetApplicationDeploymentInfo( IFNConnectionInfo connection, string connectionName  )
        {
            // connectionName is forwarded as given. Validation of null or empty values is left to
            // the service.
            return ExecuteInExceptionWrapper<object>(
                delegate()
                {
                    return this.Channel.GetApplicationDeploymentInfo( connection, connectionName  );
                }
                , "GetApplicationDeploymentInfo"
           );
        }

        /// <summary>
        /// Services call to ping the service
        /// </summary>
        /// <returns>Bool Value, True if the service can be reached, false if not.</returns>
        public bool Ping()
        {            
            // This is the only method that converts failures into a specific exception type.
            // Whatever the channel throws, the caller sees an AdminStudioPollException carrying
            // the original message, with the original exception kept as InnerException.
            try
            {
                // A false return from the service is passed through as is. Only a thrown exception
                // leads to the AdminStudioPollException below.
                return this.Channel.Ping();
            }
            catch (Exception e)
            {
                // As this ping service is called by AdminStudioService  to check
                // whether WCF service is still there(human intervention didn't stop it)
                // Hence raising AdminStudioPollException to triger AdminStudio Polling 
                // which executes a process monitor thread and does the LaunchService.
                throw new AdminStudioPollException(e.Message, e);
            }
        }

        /// <summary>
        /// Services call to Validate Support files.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="ImportItems">List of items to be imported</param>
        public AdminStudioServices.DataLayer.ReturnPacket<IClientRequest> ValidateSupportFiles( FNConnectionInfo connection, List<IImportItem> ImportItems )
        {
            // This takes the same List of IImportItem as Import, but it returns an IClientRequest
            // packet instead of an object packet.
            return ExecuteInExceptionWrapper<IClientRequest>(
            delegate()
            {
                return this.Channel.ValidateSupportFiles( connection, ImportItems );
            }
            , "ValidateSupportFiles"
           );
        }

        /// <summary>
        /// Services call to sync content to Subscriber through distribution.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="distributionData">The distribution data needed for the distribution plugin to perform a distribution.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> SyncToAppPortal(FNConnectionInfo connection, IDeploymentData distributionData)
        {
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.SyncToAppPortal(connection, distributionData);
            }
            , "SyncToAppPortal"
           );
        }

        /// <summary>
        /// Services call to extract package fingerprint
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<object> ExtractFID(FNConnectionInfo connection)
        {
            return ExecuteInExceptionWrapper<object>(
            delegate ()
            {
                return this.Channel.ExtractFID(connection);
            }
            , "ExtractFID"
           );
        }

        /// <summary>
        /// Services call to enum snapshot packages
        /// </summary>
        /// <param name="connection">Service connection information</param>
        public AdminStudioServices.DataLayer.ReturnPacket<ASCMPackageDisconnected> GetSnapshots(IFNConnectionInfo connection)
        {
            return ExecuteInExceptionWrapper<ASCMPackageDisconnected>(
            delegate ()
            {
                return this.Channel.GetSnapshots(connection);
            }
            , "GetSnapshots"
           );
        }

        /// <summary>
        /// Services call to enum all tests
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="pkgID">Package ID</param>
        public AdminStudioServices.DataLayer.ReturnPacket<ASTestDisconnected> GetSnapshotTests(IFNConnectionInfo connection, int pkgID)
        {
            return ExecuteInExceptionWrapper<ASTestDisconnected>(
                delegate ()
                {
                    return this.Channel.GetSnapshotTests(connection, pkgID);
                }
                , "GetSnapshotTests"
           );
        }

        /// <summary>
        /// Services call to check a package into the repository
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="pkgID">Package ID</param>
        public AdminStudioServices.DataLayer.ReturnPacket<int> RepositoryCheckIn(FNConnectionInfo connection, int pkgID)
        {
            // The check-in payload is an int.
            return ExecuteInExceptionWrapper<int>(
                delegate ()
                {
                    return this.Channel.RepositoryCheckIn(connection, pkgID);
                }
                , "RepositoryCheckIn"
           );
        }

        /// <summary>
        /// Services call to check a package out of the repository
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="pkgID">Package ID</param>
        /// <param name="productName">Product Name</param>
        /// <param name="username">Current Mgmt Studio User</param>
        public AdminStudioServices.DataLayer.ReturnPacket<int> RepositoryCheckOut(FNConnectionInfo connection, int pkgID, string productName, string username)
        {
            return ExecuteInExceptionWrapper<int>(
                delegate ()
                {
                    return this.Channel.RepositoryCheckOut(connection, pkgID, productName, username);
                }
                , "RepositoryCheckOut"
           );
        }

        /// <summary>
        /// Services call to undo the check out of a package
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="pkgID">Package ID</param>
        /// <param name="deleteLocal">Flag to indicate if there are any changes</param>
        public AdminStudioServices.DataLayer.ReturnPacket<long> RepositoryUndoCheckOut(FNConnectionInfo connection, int pkgID, bool deleteLocal)
        {
            // The undo payload is typed long, unlike the int payloads of check-in and check-out.
            return ExecuteInExceptionWrapper<long>(
                delegate ()
                {
                    return this.Channel.RepositoryUndoCheckOut(connection, pkgID, deleteLocal);
                }
                , "RepositoryUndoCheckOut"
           );
        }

        /// <summary>
        /// Services call to retrieve the custom viewer of a plugin.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="pluginID">The plugin id.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<string> GetCustomViewer(FNConnectionInfo connection, string pluginID)
        {
            return ExecuteInExceptionWrapper<string>(
            delegate()
            {
                return this.Channel.GetCustomViewer(connection, pluginID);
            }
            , "GetCustomViewer"
           );
        }

        /// <summary>
        /// Services call to resolve the specified deployment plugin's GUI configuration.
        /// </summary>
        /// <param name="connection">Service connection information</param>
        /// <param name="PluginID">The plugin id associated with the deployment plugin.</param>
        public AdminStudioServices.DataLayer.ReturnPacket<IClientRequest> GetPluginOptionsViewer(IFNConnectionInfo connection,string PluginID)
        {
            return ExecuteInExceptionWrapper<IClientRequest>(
            delegate()
            {
                return this.Channel.GetPluginOptionsViewer(connection, PluginID);
            }
            , "GetPluginOptionsViewer"
           );
        }

        /// <summary>
        /// This call carries no connection information. The sequence of supported types is
        /// forwarded without being enumerated, so a lazy sequence is enumerated wherever the
        /// channel serializes it.
        /// </summary>
        public AdminStudioServices.DataLayer.ReturnPacket<object> GetSupportedPluginsByType(IEnumerable<string> supportedTypes)
        {
            return ExecuteInExceptionWrapper<object>(
            delegate()
            {
                return this.Channel.GetSupportedPluginsByType(supportedTypes);
            }
            , "GetSupportedPluginsByType"
           );
        }

        /// <summary>
        /// The attribute name and value are both strings, so a swapped pair at a call site still
        /// compiles.
        /// </summary>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> SetExtendedAttribute(IFNConnectionInfo connection, int packageId, string attributeName, string attributeValue)
        {
            return ExecuteInExceptionWrapper<bool>(
                delegate ()
                {
                    return this.Channel.SetExtendedAttribute(connection, packageId, attributeName, attributeValue);
                }
                , "SetExtendedAttribute"
           );
        }

        /// <summary>
        /// The dictionary is passed by reference. This proxy neither copies nor inspects it.
        /// </summary>
        public AdminStudioServices.DataLayer.ReturnPacket<IClientRequest> GetDeploymentCustomData(IFNConnectionInfo connection, IDeploymentData data, Dictionary<string, string> customData)
        {
            return ExecuteInExceptionWrapper<IClientRequest>(
                delegate ()
                {
                    return this.Channel.GetDeploymentCustomData(connection, data, customData);
                }
                , "GetDeploymentCustomData"
           );
        }

        /// <summary>
        /// distributionName and propertyName are both strings, separated by packageId. Their order
        /// must match the channel contract.
        /// </summary>
        public AdminStudioServices.DataLayer.ReturnPacket<string> GetDistributionProperty(FNConnectionInfo connection, string distributionName, int packageId, string propertyName)
        {
            return ExecuteInExceptionWrapper<string>(
                delegate ()
                {
                    return this.Channel.GetDistributionProperty(connection, distributionName, packageId, propertyName);
                }
                , "GetDistributionProperty"
           );
        }

        /// <summary>
        /// The trailing three arguments are forwarded positionally: packageId, propertyName,
        /// propertyValue.
        /// </summary>
        public AdminStudioServices.DataLayer.ReturnPacket<bool> SetDistributionProperty(FNConnectionInfo connection, string distributionName, int packageId, string propertyName, string propertyValue)
        {
            return ExecuteInExceptionWrapper<bool>(
                delegate ()
                {
                    return this.Channel.SetDistributionProperty(connection, distributionName, packageId, propertyName, propertyValue);
                }
                , "SetDistributionProperty"
           );
        }

        public AdminStudioServices.DataLayer.ReturnPacket<IClientRequest> ProcessPackageFeedRequests(FNConnectionInfo connection, PackageFeedRequestData data)
        {
            // The request data is forwarded without validation. Its handling and result are
            // reported through the IClientRequest packet.
            return ExecuteInExceptionWrapper<IClientRequest>(
                delegate ()
                {
                    return this.Channel.ProcessPackageFeedRequests(connection, data);
                }
                , "ProcessPackageFeedRequests"
           );
        }

        public AdminStudioServices.DataLayer.ReturnPacket<bool> CreateSoftwareTag(FNConnectionInfo connection, int packageId)
        {
            // The tag is created for a single package ID. The bool payload reports the service's
            // answer.
            return ExecuteInExceptionWrapper<bool>(
                delegate ()
                {
                    return this.Channel.CreateSoftwareTag(connection, packageId);
                }
                , "CreateSoftwareTag"
           );
        }

        public AdminStudioServices.DataLayer.ReturnPacket<bool> SetSoftwareTagProperties(FNConnectionInfo connection, SoftwareTagData data)
        {
            return ExecuteInExceptionWrapper<bool>(
                delegate ()
                {
                    // All tag properties travel in one SoftwareTagData object, not as separate
                    // arguments.
                    return this.Channel.SetSoftwareTagProperties(connection, data);
                }
                , "SetSoftwareTagProperties"
           );
        }

        #endregion

        #endregion
    }
}
