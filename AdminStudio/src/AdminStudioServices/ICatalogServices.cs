/*
 * Declares the WCF service contract through which clients read catalog entities, import and
 * distribute packages, start plugin-backed jobs, manage auto-import watching, and edit package and
 * distribution properties. Most operations wrap their result in a ReturnPacket whose payload or
 * parameters are declared as object or an interface, so each operation lists with ServiceKnownType
 * the concrete types the DataContractSerializer may meet on that call; a runtime type missing from
 * that list makes the message fail to serialize. Several operations carry ClientRequest and
 * Receipt objects, and Poll, CancelRequest and ReleaseRequest take a Receipt, so a client hands
 * Receipt values back through those three.
 */
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.ApplicationFramework.SharedObjects;
using System.Collections.Generic;
using System.ServiceModel;
using AdminStudio.Utilities;
using PluginInfo;
using AdminStudioServices.DataLayer;
using System;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.SCCM.Interfaces;
using System.Collections;

namespace AdminStudioServices
{
    /// <summary>
    /// EncryptAndSign makes WCF require signed and encrypted messages for every operation; a
    /// binding that cannot provide that protection makes the service fail to open rather than run
    /// unprotected.
    /// </summary>
    [ServiceContract(ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign)]
    public interface ICatalogServices
    {
        /// <summary>
        /// Returns a bare bool rather than a ReturnPacket, so a server error reaches the client
        /// only as the declared typed fault.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        bool Ping();

        /// <summary>
        /// The payload is declared as object, so only types the serializer already knows, such as
        /// ASCMGroupsDisconnected or primitives, can travel in it; placing any other runtime type
        /// in the packet makes the reply fail to serialize.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ASCMGroupsDisconnected))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<object> GetGroup(FNConnectionInfo connection, int id);

        /// <summary>
        /// Unlike GetApplication below, the payload type is fixed as ASCMApplicationDisconnected,
        /// so the client gets a typed result without casting.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ASCMApplicationDisconnected))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<ASCMApplicationDisconnected> GetApplicationByID(FNConnectionInfo connection, int id);

        /// <summary>
        /// Same object-payload shape as GetGroup; the types listed on this operation are the only
        /// non-primitive types the payload may hold here.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ASCMGroupsDisconnected))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<object> GetApplication(FNConnectionInfo connection, int id);

        /// <summary>
        /// The packet's payload type is already ASCMPackageDisconnected; the List entry only
        /// matters if the reply carries such a list in a member declared as object or an interface.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(List<ASCMPackageDisconnected>))]
        [ServiceKnownType(typeof(ASCMGroupsDisconnected))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(ASCMPackageDisconnected))]
        ReturnPacket<ASCMPackageDisconnected> GetPackage(FNConnectionInfo connection, int id);

        /// <summary>
        /// connection is declared as an interface, so FNConnectionInfo must be listed for a client
        /// to send that class; ClientRequest and Receipt are listed so the object payload may be
        /// one of them.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Receipt))]
        ReturnPacket<object> ResolveGroupPath(IFNConnectionInfo connection, string groupPath);

        /// <summary>
        /// importItems is a list of interfaces, so every concrete item class sent must appear as a
        /// known type, here ImportItem; Guid and Hashtable are listed so they may appear wherever
        /// the message declares object.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(Guid))]
        [ServiceKnownType(typeof(Hashtable))]
        [ServiceKnownType(typeof(ImportItem))]
        ReturnPacket<object> Import(FNConnectionInfo connection, List<IImportItem> importItems);

        /// <summary>
        /// Same rule as Import, with IDeploymentImport elements and DeploymentImportItem as the
        /// listed class; ReleaseRequest lists DeploymentImportItem too, so a Receipt carrying it
        /// can be sent back there.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(DeploymentImportItem))]
        ReturnPacket<object> ImportFromDistribution(FNConnectionInfo connection, List<IDeploymentImport> importItems);

        /// <summary>
        /// Declares no FaultContract, so a typed fault is not part of this operation's contract and
        /// clients cannot catch it as one; TestStates is listed so its values can appear inside the
        /// returned tree.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(TestStates))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(ASTestCenterTreeDisconnected))]
        ReturnPacket<ASTestCenterTreeDisconnected> GetItems(FNConnectionInfo connection, int id);

        // New Catelog functions below
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(CatalogBuilderData))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<object> BuildCatalog(FNConnectionInfo connection, ICatalogBuilderData data);

        /// <summary>
        /// Although the question is yes or no, the payload is object rather than bool, so the
        /// client must cast it, and with no entity types listed it has to be a type the serializer
        /// handles without a known-type entry.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<object> DoesCatalogExist(FNConnectionInfo connection, string catalogName);

        /// <summary>
        /// No argument besides the connection is passed, so the answer depends only on the catalog
        /// that connection reaches.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<bool> IsSubscriberCatalog(FNConnectionInfo connection);

        /// <summary>
        /// The int payload is typed, so no payload known types are needed; the connection alone
        /// selects the catalog.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<int> GetApplicationRootID(FNConnectionInfo connection);

        /// <summary>
        /// Deletes A Specific Catalog Item
        /// </summary>
        /// <param name="objectType">Catalog Item Type</param>
        /// <param name="id">Catalog Item Id</param>
        /// <returns>Deleted Results</returns>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(DeleteType))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<DeleteResults> DeleteItem(FNConnectionInfo connection, DeleteType objectType, int id, int? parentID = null);

        /// <summary>
        /// CSSysSchemaInfoDisconnected is listed for the object payload, the same type
        /// GetCatalogInformation returns directly, so this reply may carry schema details rather
        /// than a bare flag.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(CSSysSchemaInfoDisconnected))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<object> DoesCatalogRequireUpgrade(FNConnectionInfo connection);

        /// <summary>
        /// Returns the schema information in a typed packet, so the client needs no cast.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(CSSysSchemaInfoDisconnected))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<CSSysSchemaInfoDisconnected> GetCatalogInformation(FNConnectionInfo connection);

        /// <summary>
        /// Accepts a Receipt and may return any payload a running request produces, so its known
        /// types gather the data, progress and conversion types used by the receipt-based
        /// operations, including both GenericReceipt forms; a payload type not listed here cannot
        /// come back through Poll. No FaultContract is declared.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(CatalogBuilderData))]
        [ServiceKnownType(typeof(Guid))]
        [ServiceKnownType(typeof(DeploymentData))]
        [ServiceKnownType(typeof(ProgressReport))]
        [ServiceKnownType(typeof(DeploymentTypeConversionRequestResult))]
        [ServiceKnownType(typeof(DeploymentTypeConversionRequest))]
        [ServiceKnownType(typeof(ConversionTargetInfo))]
        [ServiceKnownType(typeof(AACDeploymentTypeConversionRequest))]
        [ServiceKnownType(typeof(GenericReceipt<DeploymentTypeConversionRequest>))]
        [ServiceKnownType(typeof(GenericReceipt<AACDeploymentTypeConversionRequest>))]
        [ServiceKnownType(typeof(BaseActionData))]
        ReturnPacket<object> Poll(Receipt receipt);

        /// <summary>
        /// Lists the data types of WrapPackage, InvokePluginUpgrade, NonPluginTestConnection and
        /// the import operations, so a Receipt holding any of them can be sent back; if the Receipt
        /// passed in carries a type not listed here, the call fails to serialize.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(Guid))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(TransactionMessage))]
        [ServiceKnownType(typeof(DeploymentData))]
        [ServiceKnownType(typeof(DeploymentImportItem))]
        [ServiceKnownType(typeof(PackageConversionImportItem))]
        [ServiceKnownType(typeof(WrapData))]
        [ServiceKnownType(typeof(UpgradeData))]
        [ServiceKnownType(typeof(NonPluginTestConnectionData))]
        ReturnPacket<object> ReleaseRequest(Receipt receipt);

        /// <summary>
        /// Takes no connection, so the answer does not depend on a catalog; each List type is
        /// listed beside its element type because the payload is object and List&lt;T&gt; is a
        /// distinct type to the serializer.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(SupportedPlugin))]
        [ServiceKnownType(typeof(List<SupportedPlugin>))]
        [ServiceKnownType(typeof(PluginExtraSupport))]
        [ServiceKnownType(typeof(List<PluginExtraSupport>))]
        ReturnPacket<object> GetSupportedImportTypes();


        /// <summary>
        /// Same payload shape and known types as GetSupportedImportTypes.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(SupportedPlugin))]
        [ServiceKnownType(typeof(List<SupportedPlugin>))]
        [ServiceKnownType(typeof(PluginExtraSupport))]
        [ServiceKnownType(typeof(List<PluginExtraSupport>))]
        ReturnPacket<object> GetDeploymentPluginsSupported();

        /// <summary>
        /// Lists the most types of the plugin listings because its object payload can hold
        /// conversion plugins, conversion info, file operation details and conversion targets, each
        /// both singly and as a List.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(SupportedPlugin))]
        [ServiceKnownType(typeof(List<SupportedPlugin>))]
        [ServiceKnownType(typeof(PluginExtraSupport))]
        [ServiceKnownType(typeof(List<PluginExtraSupport>))]
        [ServiceKnownType(typeof(List<FileOperationDetails>))]
        [ServiceKnownType(typeof(FileOperationDetails))]
        [ServiceKnownType(typeof(List<ConversionInfo>))]
        [ServiceKnownType(typeof(ConversionInfo))]
        [ServiceKnownType(typeof(List<SupportedConversionPlugin>))]
        [ServiceKnownType(typeof(SupportedConversionPlugin))]
        [ServiceKnownType(typeof(ConversionTargetInfo))]
        [ServiceKnownType(typeof(List<ConversionTargetInfo>))]
        ReturnPacket<object> GetPackageConversionPluginsSupported();

        /// <summary>
        /// The distribution system and the share get separate AuthenticationDetail values, so each
        /// can use different credentials; pluginID is an int here, while
        /// GetConnectionNamesByPluginId and IsSysConnectionDefined take a Guid.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(AuthenticationDetail))]
        ReturnPacket<bool> CreateDistributionConnection(FNConnectionInfo connection, string name, int pluginID, string serverAddress, string siteCode, string sharePath, AuthenticationDetail distributionSystem, AuthenticationDetail shareSystem);

        /// <summary>
        /// distributionType is a list of IDeploymentData, so DeploymentData must be listed to be
        /// sent; the concrete FNConnectionInfo parameter needs no entry. No FaultContract is
        /// declared.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(DeploymentData))]
        ReturnPacket<object> Distribute(FNConnectionInfo connection, List<IDeploymentData> distributionType);

        /// <summary>
        /// Takes the same Receipt as Poll and ReleaseRequest, but its known types cover only
        /// TransactionMessage and the two GenericReceipt forms, so a receipt sent here can only
        /// carry payload types known to this operation.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(Guid))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(TransactionMessage))]
        [ServiceKnownType(typeof(GenericReceipt<DeploymentTypeConversionRequest>))]
        [ServiceKnownType(typeof(GenericReceipt<AACDeploymentTypeConversionRequest>))]
        ReturnPacket<object> CancelRequest(Receipt receipt);

        /// <summary>
        /// The reply is declared as IClientRequest, so ClientRequest is listed for it, and
        /// DeploymentData is listed because distributionData is declared as the interface.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(Guid))]
        [ServiceKnownType(typeof(DeploymentData))]
        [ServiceKnownType(typeof(Hashtable))]
        ReturnPacket<IClientRequest> GetDistributionTree(FNConnectionInfo connection, IDeploymentData distributionData);

        /// <summary>
        /// IUpgradeData is sent as its listed class UpgradeData and the reply is an IClientRequest;
        /// ReleaseRequest also lists UpgradeData, so the same data can travel back there in a
        /// Receipt.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(Hashtable))]
        [ServiceKnownType(typeof(Guid))]
        [ServiceKnownType(typeof(UpgradeData))]
        ReturnPacket<IClientRequest> InvokePluginUpgrade(FNConnectionInfo connection, IUpgradeData data);

        /// <summary>
        /// Same request shape as InvokePluginUpgrade, with IWrapData sent as WrapData.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(Guid))]
        [ServiceKnownType(typeof(WrapData))]
        [ServiceKnownType(typeof(Hashtable))]
        ReturnPacket<IClientRequest> WrapPackage(FNConnectionInfo connection, IWrapData data);

        /// <summary>
        /// Same request shape again, with INonPluginTestConnectionData sent as
        /// NonPluginTestConnectionData.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(Guid))]
        [ServiceKnownType(typeof(NonPluginTestConnectionData))]
        [ServiceKnownType(typeof(Hashtable))]
        ReturnPacket<IClientRequest> NonPluginTestConnection(FNConnectionInfo connection, INonPluginTestConnectionData data);

        /// <summary>
        /// The target is given as a url string rather than a catalog id, and the result comes back
        /// as an IClientRequest.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(Guid))]
        ReturnPacket<IClientRequest> GetApplicationInformation(FNConnectionInfo connection, string url);

        /// <summary>
        /// The plugin is identified by Guid, and the reply is a single string rather than a list.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Guid))]
        ReturnPacket<string> GetConnectionNamesByPluginId(FNConnectionInfo connection, Guid id);

        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Guid))]
        ReturnPacket<bool> IsSysConnectionDefined(FNConnectionInfo connection, Guid id);

        /// <summary>
        /// This and the three checks below share one shape: an interface connection, hence
        /// FNConnectionInfo listed, an int row id, and a bool packet.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<bool> IsPackageDeployable(IFNConnectionInfo connection, int PkgRowID);

        /// <summary>
        /// Group counterpart of IsPackageDeployable, taking a group row id.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<bool> IsGroupDeployable(IFNConnectionInfo connection, int GrpRowID);

        /// <summary>
        /// Package check taking the same row id as IsPackageDeployable.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<bool> DoesPackageHaveFixes(IFNConnectionInfo connection, int PkgRowID);

        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<bool> DoesGroupHaveFixes(IFNConnectionInfo connection, int GrpRowID);

        /// <summary>
        /// No known types are listed; the connection is the concrete FNConnectionInfo, so none are
        /// needed for it.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        ReturnPacket<bool> WatchAutoImportPath(FNConnectionInfo connection);

        /// <summary>
        /// AutoImportActions is listed so the action value can be sent; StopWatchingAutoImportPath
        /// takes the same pair of arguments.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(AutoImportActions))]
        ReturnPacket<bool> ManageAutoImportWatcher(FNConnectionInfo connection, AutoImportActions action);

        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(AutoImportActions))]
        ReturnPacket<bool> StopWatchingAutoImportPath(FNConnectionInfo connection, AutoImportActions action);

        /// <summary>
        /// Takes only the connection and reports the state as a bool in a typed packet.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        ReturnPacket<bool> QueryAutoImportState(FNConnectionInfo connection);

        /// <summary>
        /// Returns a bare bool like Ping. NewPackageId and ExistingPackageId are both ints, so
        /// swapping them compiles silently; pass them in the declared order.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        bool AdjustPackageDataForNewVersion(IFNConnectionInfo connection, int NewPackageId, int ExistingPackageId);

        /// <summary>
        /// The distribution is chosen by connection name, and ApplicationDeploymentInfo is listed
        /// so the object payload can carry it.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(ApplicationDeploymentInfo))]
        ReturnPacket<object> GetApplicationDeploymentInfo(IFNConnectionInfo connection, string connectionName);

        /// <summary>
        /// applicationID, targetGroup and connectionname are all strings, so a swapped argument
        /// compiles silently; ClientRequest and Receipt are listed for the object payload.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Receipt))]
        ReturnPacket<object> DoPublish(IFNConnectionInfo connection, string applicationID, string targetGroup, string connectionname);

        /// <summary>
        /// This and the two lookups below take only the interface connection and list no entity
        /// types, so each object payload must be a type the serializer handles without a known-type
        /// entry.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<object> GetKeywords(IFNConnectionInfo connection);

        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<object> GetCategories(IFNConnectionInfo connection);

        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<object> GetTemplates(IFNConnectionInfo connection);

        /// <summary>
        /// Takes the same item list and known types as Import but returns an IClientRequest instead
        /// of an object packet.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(Guid))]
        [ServiceKnownType(typeof(Hashtable))]
        [ServiceKnownType(typeof(ImportItem))]
        ReturnPacket<IClientRequest> ValidateSupportFiles(FNConnectionInfo connection, List<IImportItem> importItems);

        /// <summary>
        /// syncData is declared as IDeploymentData, so DeploymentData is listed; no FaultContract
        /// is declared.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(DeploymentData))]
        ReturnPacket<object> SyncToAppPortal(FNConnectionInfo connection, IDeploymentData syncData);

        /// <summary>
        /// The payload is typed; the List entry only matters if a list of packages appears in a
        /// member declared as object or an interface.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(List<ASCMPackageDisconnected>))]
        ReturnPacket<ASCMPackageDisconnected> GetSnapshots(IFNConnectionInfo connection);

        /// <summary>
        /// pkgID selects the package whose tests come back; as with GetSnapshots, the List form is
        /// listed beside the typed packet.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(List<ASTestDisconnected>))]
        ReturnPacket<ASTestDisconnected> GetSnapshotTests(IFNConnectionInfo connection, int pkgID);

        /// <summary>
        /// Takes only the connection; ClientRequest and Receipt are listed so the object payload
        /// may be either.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(Receipt))]
        ReturnPacket<object> ExtractFID(FNConnectionInfo connection);

        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(Receipt))]
        ReturnPacket<int> RepositoryCheckIn(FNConnectionInfo connection, int pkgID);

        /// <summary>
        /// productName and username are adjacent strings, so a swapped pair compiles silently.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(Receipt))]
        ReturnPacket<int> RepositoryCheckOut(FNConnectionInfo connection, int pkgID, string productName, string username);

        /// <summary>
        /// Returns a long, unlike the int of RepositoryCheckIn and RepositoryCheckOut; deleteLocal
        /// is passed through as a flag.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(Receipt))]
        ReturnPacket<long> RepositoryUndoCheckOut(FNConnectionInfo connection, int pkgID, bool deleteLocal);

        /// <summary>
        /// pluginID is a string here, whereas other plugin calls take a Guid or an int.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<string> GetCustomViewer(FNConnectionInfo connection, string pluginID);

        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(GenericReceipt<DeploymentTypeConversionRequest>))]
        [ServiceKnownType(typeof(GenericReceipt<AACDeploymentTypeConversionRequest>))]
        ReturnPacket<IClientRequest> GetPluginOptionsViewer(IFNConnectionInfo connection, string pluginID);

        /// <summary>
        /// AACDeploymentTypeConversionRequest and the GenericReceipt forms are listed so they can
        /// appear wherever this operation's messages declare a base, interface or object type; the
        /// result type and ConversionTargetInfo are listed for the reply.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(ClientRequest))]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(GenericReceipt<DeploymentTypeConversionRequest>))]
        [ServiceKnownType(typeof(GenericReceipt<AACDeploymentTypeConversionRequest>))]
        [ServiceKnownType(typeof(BaseActionData))]
        [ServiceKnownType(typeof(DeploymentTypeConversionRequest))]
        [ServiceKnownType(typeof(AACDeploymentTypeConversionRequest))]
        [ServiceKnownType(typeof(DeploymentTypeConversionRequestResult))]
        [ServiceKnownType(typeof(ConversionTargetInfo))]
        [ServiceKnownType(typeof(Guid))]
        ReturnPacket<IClientRequest> DeploymentTypeConversion(FNConnectionInfo connection, DeploymentTypeConversionRequest options);

        /// <summary>
        /// No connection is passed, so, as with GetSupportedImportTypes, the answer does not depend
        /// on a catalog.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(SupportedPlugin))]
        [ServiceKnownType(typeof(List<SupportedPlugin>))]
        [ServiceKnownType(typeof(PluginExtraSupport))]
        [ServiceKnownType(typeof(List<PluginExtraSupport>))]
        ReturnPacket<object> GetSupportedPluginsByType(IEnumerable<string> suportedTypes);

        /// <summary>
        /// The attribute name and value are both strings, so a swapped pair compiles silently.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<bool> SetExtendedAttribute(IFNConnectionInfo connection, int packageId, string attributeName, string attributeValue);

        /// <summary>
        /// serverDetails is declared as IDeploymentData, so DeploymentData is listed; a
        /// Dictionary&lt;string, string&gt; needs no entry because both key and value are
        /// primitives.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(Receipt))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(DeploymentData))]
        ReturnPacket<IClientRequest> GetDeploymentCustomData(IFNConnectionInfo connection, IDeploymentData serverDetails, Dictionary<string, string> customData);

        /// <summary>
        /// The property is identified by distributionName, packageId and propertyName, the same
        /// three arguments SetDistributionProperty takes.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<string> GetDistributionProperty(FNConnectionInfo connection, string distributionName, int packageId, string propertyName);

        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<bool> SetDistributionProperty(FNConnectionInfo connection, string distributionName, int packageId, string propertyName, string propertyValue);

        /// <summary>
        /// PackageFeedRequestData is the declared parameter type, so its entry only matters for
        /// subclasses sent in its place.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(PackageFeedRequestData))]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<IClientRequest> ProcessPackageFeedRequests(FNConnectionInfo connection, PackageFeedRequestData data);

        /// <summary>
        /// The package is identified by id alone, and success comes back as a typed bool.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        ReturnPacket<bool> CreateSoftwareTag(FNConnectionInfo connection, int packageId);

        /// <summary>
        /// Takes one SoftwareTagData object instead of separate arguments; its known-type entry
        /// only matters for subclasses sent in its place.
        /// </summary>
        [FaultContract(typeof(BaseAdminStudioFault))]
        [OperationContract]
        [ServiceKnownType(typeof(FNConnectionInfo))]
        [ServiceKnownType(typeof(SoftwareTagData))]
        ReturnPacket<bool> SetSoftwareTagProperties(FNConnectionInfo connection, SoftwareTagData data);
    }
}
