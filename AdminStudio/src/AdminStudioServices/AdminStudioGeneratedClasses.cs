/*
 * Declares two WCF service contracts that callers use to reach the services layer. One holds a
 * single deployment connection check. The other holds the test center's operations: running tests
 * and fixes, reading results and compliance levels, saving test state, and reading mobile test
 * catalogs. Every operation except PollReceipt takes an FNConnectionInfo first. Five operations
 * return a bare bool, and the rest wrap their result in a DataLayer ReturnPacket. The attribute
 * stacks are part of the wire contract: ServiceKnownType entries tell the serializer which
 * concrete types may stand in for declared ones, and FaultContract names the typed fault a client
 * can catch.
 */
using System.CodeDom.Compiler;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml.Serialization;
using AdminStudio.ApplicationFramework;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudioServices.DataLayer;
using AdminStudio.Utilities;

namespace AdminStudioServices
{
    /// <summary>
    /// EncryptAndSign makes WCF demand that every message of this contract be signed and encrypted.
    /// Opening a host or channel on a binding that cannot provide that protection fails, so binding
    /// changes must keep message or transport security in place. ITestCenterServices below carries
    /// the same setting.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign)]
    public interface IDeploymentServices
    {
        
        /// <summary>
        /// The serializer resolves only the types the contract names. Any class derived from the
        /// listed parameter or packet types that crosses this operation must be added as another
        /// ServiceKnownType, or serialization fails at run time rather than at compile time.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(BaseAdminStudioFault))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.ClientRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.DeploymentData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.Receipt))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.ApplicationFramework.SharedObjects.ClientRequest> TestConnection(AdminStudio.Utilities.FNConnectionInfo connection, AdminStudio.ApplicationFramework.SharedObjects.DeploymentData data);
    }
}
namespace AdminStudioServices
{
    /// <summary>
    /// All the test center operations share this one contract and its protection level. Because WCF
    /// uses operation and parameter names as message element names, renaming either breaks clients
    /// built against the current contract even when the C# still compiles.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign)]
    public interface ITestCenterServices
    {

        /// <summary>
        /// This takes an application id and returns a group-level summary, while the next operation
        /// takes a package id and returns a package-level summary. Both declare
        /// BaseAdminStudioFault, so callers can catch it as a typed fault.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(BaseAdminStudioFault))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.SCCM.Model.Disconnected.ASGroupTestSummaryDisconnected> GetApplicationTestAssessment(AdminStudio.Utilities.FNConnectionInfo connection, int applicationId);

        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(BaseAdminStudioFault))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.SCCM.Model.Disconnected.ASPackageTestSummaryDisconnected> GetDeploymentTypeTestAssessment(AdminStudio.Utilities.FNConnectionInfo connection, int packageId);

        /// <summary>
        /// Test and Fix have identical signatures and return types, so only the operation name
        /// tells the two calls apart on the wire.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(BaseAdminStudioFault))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.ApplicationFramework.SharedObjects.ClientRequest> Test(AdminStudio.Utilities.FNConnectionInfo connection, AdminStudio.ApplicationFramework.SharedObjects.UserOptions options);

        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(BaseAdminStudioFault))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.ApplicationFramework.SharedObjects.ClientRequest> Fix(AdminStudio.Utilities.FNConnectionInfo connection, AdminStudio.ApplicationFramework.SharedObjects.UserOptions options);

        /// <summary>
        /// The test ids travel as one string rather than a collection, so whatever separator the
        /// service expects lives outside this contract. Renaming the TestIDs parameter changes the
        /// message element and breaks existing callers.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(BaseAdminStudioFault))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.ApplicationFramework.SharedObjects.ClientRequest> SelectiveFix(AdminStudio.Utilities.FNConnectionInfo connection, string TestIDs, AdminStudio.ApplicationFramework.SharedObjects.UserOptions options);

        /// <summary>
        /// This is the only operation without a connection argument, so it depends entirely on the
        /// Receipt passed in. WCF matches closed generic types exactly, which is why each
        /// GenericReceipt form is registered separately. Any new request or data type that can come
        /// back through a polled receipt needs its own entry here.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.FaultContractAttribute(typeof(BaseAdminStudioFault))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.CatalogBuilderData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.ClientRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.Receipt))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Guid))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.TransactionMessage))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.DeploymentData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.ProgressReport))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.DeploymentImportItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.PackageConversionImportItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.PackageConversionData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.Shared.Classes.DeploymentTypeConversionRequestResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.Shared.Classes.DeploymentTypeConversionRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.Shared.Classes.ConversionTargetInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.Shared.Classes.AACDeploymentTypeConversionRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.GenericReceipt<AdminStudio.ApplicationFramework.Shared.Classes.DeploymentTypeConversionRequest>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.GenericReceipt<AdminStudio.ApplicationFramework.Shared.Classes.AACDeploymentTypeConversionRequest>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.Shared.Classes.BaseActionData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.WrapData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.NonPluginTestConnectionData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.UpgradeData))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.ApplicationFramework.SharedObjects.Receipt> PollReceipt(AdminStudio.ApplicationFramework.SharedObjects.Receipt receipt);

        /// <summary>
        /// From this operation on, none of the operations declares a FaultContract, so there is no
        /// typed fault here for a client to catch.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.SCCM.Model.Disconnected.ASTestCenterResultDisconnected> GetTestCenterResults(AdminStudio.Utilities.FNConnectionInfo connection, int PackageId, AdminStudio.Utilities.TestType TestType);

        /// <summary>
        /// The List of compliance entries is registered beside the single type because the declared
        /// packet argument names only the element type. A list instance sent in its place must be
        /// known to the serializer.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.SCCM.Model.Disconnected.ASTestComplianceDisconnected))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.Disconnected.ASTestComplianceDisconnected>))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.SCCM.Model.Disconnected.ASTestComplianceDisconnected> GetTestComplianceLevels(AdminStudio.Utilities.FNConnectionInfo connection);

        /// <summary>
        /// Only a bool comes back, so a caller learns whether the level change succeeded but gets
        /// no detail or typed fault.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        bool SetActiveComplianceLevel(AdminStudio.Utilities.FNConnectionInfo connection, int newLevel);

        /// <summary>
        /// Follows the same pattern as the compliance-levels call, with the single element type and
        /// its List both registered. The int level selects which level's tests are returned.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.SCCM.Model.Disconnected.ASTestDisconnected))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.Disconnected.ASTestDisconnected>))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.SCCM.Model.Disconnected.ASTestDisconnected> GetComplianceLevelTests(AdminStudio.Utilities.FNConnectionInfo connection, int level);

        /// <summary>
        /// The parent category id is passed straight through as an int, and the mobile test type is
        /// registered both singly and as a List.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.SCCM.Model.Disconnected.ASMobileTestDisconnected))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.Disconnected.ASMobileTestDisconnected>))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.SCCM.Model.Disconnected.ASMobileTestDisconnected> GetMobileTestsByParentCategoryID(AdminStudio.Utilities.FNConnectionInfo connection, int parentCategoryID);

        /// <summary>
        /// Each generic shape is a distinct type to the serializer. The List of ASCMMergedFeature
        /// and the List of Lists of it are therefore listed separately, and a new nesting depth
        /// would need another entry.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMergedFeature))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMFeature>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMobileDevice>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMergedFeature>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<System.Collections.Generic.List<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMergedFeature>>))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMobileDevice> GetMobileDevices(AdminStudio.Utilities.FNConnectionInfo connection, int id);

        /// <summary>
        /// Feature lists are registered here as in GetMobileDevices, so the same feature type can
        /// appear in operating-system results as well.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMFeature>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMobileOperatingSystem>))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMobileOperatingSystem> GetMobileOperatingSystems(AdminStudio.Utilities.FNConnectionInfo connection, int id);

        /// <summary>
        /// Mirrors the operating-system call: an int id in, with the ASCMFeature list registered
        /// alongside the policy list.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMFeature>))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMobileEnterprisePolicy>))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMobileEnterprisePolicy> GetMobileEnterprisePolicies(AdminStudio.Utilities.FNConnectionInfo connection, int id);

        /// <summary>
        /// Unlike the other mobile catalog calls, this one takes no id, so it returns categories
        /// for the connection as a whole.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMobileTestCategory>))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.SCCM.Model.MobileTestingDataModelCode.ASCMMobileTestCategory> GetMobileTestCategories(AdminStudio.Utilities.FNConnectionInfo connection);

        /// <summary>
        /// The test id is a string here, while other operations use int ids, and the two bools go
        /// over the wire as separate message elements. With no known types or fault contract, only
        /// the declared parameter types are part of this operation's contract.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        bool GetSetTestState(AdminStudio.Utilities.FNConnectionInfo connection, string TestId, bool IsGet, bool TestStateOn);

        /// <summary>
        /// The packet is closed over bool, so the answer comes back wrapped in a ReturnPacket
        /// rather than as the bare bool used by neighbouring operations.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.ApplicationFramework.SharedObjects.UserOptions))]
        AdminStudioServices.DataLayer.ReturnPacket<bool> GetShouldRunAceBestPractices(AdminStudio.Utilities.FNConnectionInfo connection, AdminStudio.ApplicationFramework.SharedObjects.UserOptions options);

        /// <summary>
        /// The parameter is declared as IEnumerable, so the registered List of ASTestDisconnected
        /// is what allows a list instance to be serialized in its place. Passing any other
        /// collection type would need its own registration.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.SCCM.Model.Disconnected.ASTestDisconnected))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.Disconnected.ASTestDisconnected>))]
        bool SaveTestsState(AdminStudio.Utilities.FNConnectionInfo connection, System.Collections.Generic.IEnumerable<AdminStudio.SCCM.Model.Disconnected.ASTestDisconnected> tests);

        /// <summary>
        /// This matches SaveTestsState but carries the mobile test type, so the two must be kept in
        /// step when either test model changes.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.SCCM.Model.Disconnected.ASMobileTestDisconnected))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<AdminStudio.SCCM.Model.Disconnected.ASMobileTestDisconnected>))]
        bool SaveExTestsState(AdminStudio.Utilities.FNConnectionInfo connection, System.Collections.Generic.IEnumerable<AdminStudio.SCCM.Model.Disconnected.ASMobileTestDisconnected> tests);

        /// <summary>
        /// A single bool applies to the whole reset, and no test ids are passed, so the call is not
        /// scoped to particular tests.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        bool ResetTestsState(AdminStudio.Utilities.FNConnectionInfo connection, bool state);

        /// <summary>
        /// The status comes back as a ReturnPacket of int, so the meaning of each value is set by
        /// the service and its callers, not by this contract.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        AdminStudioServices.DataLayer.ReturnPacket<int> GetVirtualReadinessStatusForDeploymentType(AdminStudio.Utilities.FNConnectionInfo connection, int id);

        /// <summary>
        /// The packet is declared over the IClientRequest interface, so the serializer must be able
        /// to resolve whatever concrete class the service actually returns.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AdminStudio.Utilities.FNConnectionInfo))]
        AdminStudioServices.DataLayer.ReturnPacket<AdminStudio.ApplicationFramework.SharedObjects.IClientRequest> GetTestPluginInformation(AdminStudio.Utilities.FNConnectionInfo connection, string TestId);
    }
}
