/*
 * Implements the test-center service contract on the client side by forwarding each call to a
 * channel from BaseServiceProxy. Every method except Test routes the call through one of two
 * ExecuteInExceptionWrapper overloads. Packet-returning calls turn any exception into a packet
 * with HasFault set. Bool-returning calls log the exception and rethrow it as
 * FaultException<BaseAdminStudioFault>. Channel is read inside each lambda, so failures while the
 * channel is being created are handled by the wrapper too.
 */
using AdminStudio.Utilities;
using AdminStudioServices;
using AdminStudioServices.DataLayer;
using System.Collections.Generic;
using AdminStudio.ApplicationFramework.SharedObjects;
using System;
using AdminStudio.SCCM.Model.MobileTestingDataModelCode;
using AdminStudio.SCCM.Model.Disconnected;

namespace AdminStudio.Services.Client
{
    /// <summary>
    /// Provides a Proxy class for sending and receiving data from the WCF services
    /// </summary>
    public class TestCenterServiceProxy : BaseServiceProxy<ITestCenterServices>, ITestCenterServices
    {
        /// <summary>
        /// Test is the only call here not wrapped, so any exception from the channel, or from
        /// creating it, reaches the caller unchanged.
        /// </summary>
        public ReturnPacket<ClientRequest> Test(FNConnectionInfo connection, UserOptions options)
        {
            return Channel.Test(connection, options);
        }

        public ReturnPacket<ASMobileTestDisconnected> GetMobileTestsByParentCategoryID(FNConnectionInfo connection, int parentCategoryID)
        {
            // The explicit type argument is the packet's data type, which selects the packet
            // overload. The calling member name comes from CallerMemberName at this call, so a
            // failure is logged and reported as "GetMobileTestsByParentCategoryID : <message>".
            return ExecuteInExceptionWrapper<ASMobileTestDisconnected>(() => Channel.GetMobileTestsByParentCategoryID(connection, parentCategoryID));
        }

        public ReturnPacket<ASCMMobileOperatingSystem> GetMobileOperatingSystems(FNConnectionInfo connection, int id)
        {
            return ExecuteInExceptionWrapper<ASCMMobileOperatingSystem>(() => Channel.GetMobileOperatingSystems(connection, id));
        }

        public ReturnPacket<ASCMMobileEnterprisePolicy> GetMobileEnterprisePolicies(FNConnectionInfo connection, int id)
        {
            return ExecuteInExceptionWrapper<ASCMMobileEnterprisePolicy>(() => Channel.GetMobileEnterprisePolicies(connection, id));
        }

        public ReturnPacket<ASCMMobileDevice> GetMobileDevices(FNConnectionInfo connection, int id)
        {
            return ExecuteInExceptionWrapper<ASCMMobileDevice>(() => Channel.GetMobileDevices(connection, id));
        }

        public ReturnPacket<ASCMMobileTestCategory> GetMobileTestCategories(FNConnectionInfo connection)
        {
            return ExecuteInExceptionWrapper<ASCMMobileTestCategory>(() => Channel.GetMobileTestCategories(connection));
        }

        public ReturnPacket<ASTestDisconnected> GetComplianceLevelTests(FNConnectionInfo connection, int level)
        {
            return ExecuteInExceptionWrapper<ASTestDisconnected>(() => Channel.GetComplianceLevelTests(connection, level));
        }

        public ReturnPacket<ASTestComplianceDisconnected> GetTestComplianceLevels(FNConnectionInfo connection)
        {
            return ExecuteInExceptionWrapper<ASTestComplianceDisconnected>(() => Channel.GetTestComplianceLevels(connection));
        }

        public bool SetActiveComplianceLevel(FNConnectionInfo connection, int newLevel)
        {
            // With no type argument, the lambda returns bool, which only matches the plain
            // overload. A failure therefore throws FaultException<BaseAdminStudioFault> instead of
            // returning false.
            return ExecuteInExceptionWrapper(() => Channel.SetActiveComplianceLevel(connection, newLevel));
        }

        public ReturnPacket<ASGroupTestSummaryDisconnected> GetApplicationTestAssessment(FNConnectionInfo connection, int applicationId)
        {
            return ExecuteInExceptionWrapper<ASGroupTestSummaryDisconnected>(() => Channel.GetApplicationTestAssessment(connection, applicationId));
        }

        public ReturnPacket<ASPackageTestSummaryDisconnected> GetDeploymentTypeTestAssessment(FNConnectionInfo connection, int PackageId)
        {
            return ExecuteInExceptionWrapper<ASPackageTestSummaryDisconnected>(() => Channel.GetDeploymentTypeTestAssessment(connection, PackageId));
        }

        /// <summary>
        /// This is the only call that takes no connection info. The receipt is passed through as
        /// given.
        /// </summary>
        public ReturnPacket<Receipt> PollReceipt(Receipt receipt)
        {
            return ExecuteInExceptionWrapper<Receipt>(() => Channel.PollReceipt(receipt));
        }

        public ReturnPacket<ASTestCenterResultDisconnected> GetTestCenterResults(FNConnectionInfo connection, int PackageId, TestType TestType)
        {
            return ExecuteInExceptionWrapper<ASTestCenterResultDisconnected>(() => Channel.GetTestCenterResults(connection, PackageId, TestType));
        }

        /// <summary>
        /// The flags are passed to the service unchanged; this proxy does not interpret them.
        /// </summary>
        public bool GetSetTestState(FNConnectionInfo connection, string TestId, bool IsGet, bool TestStateOn)
        {
            return ExecuteInExceptionWrapper(() => Channel.GetSetTestState(connection, TestId, IsGet, TestStateOn));
        }

        public bool ResetTestsState(FNConnectionInfo connection, bool state)
        {
            return ExecuteInExceptionWrapper(() => Channel.ResetTestsState(connection,state));
        }

        /// <summary>
        /// The enumerable is handed to the channel as is, so it is enumerated when the call
        /// serializes it.
        /// </summary>
        public bool SaveTestsState(FNConnectionInfo connection, IEnumerable<ASTestDisconnected> tests)
        {
            return ExecuteInExceptionWrapper(() => Channel.SaveTestsState(connection,tests));
        }

        public bool SaveExTestsState(FNConnectionInfo connection, IEnumerable<ASMobileTestDisconnected> tests)
        {
            return ExecuteInExceptionWrapper(() => Channel.SaveExTestsState(connection,tests));
        }

        public ReturnPacket<ClientRequest> Fix(FNConnectionInfo connection, UserOptions options)
        {
            return ExecuteInExceptionWrapper<ClientRequest>(() => Channel.Fix(connection, options));
        }

        public ReturnPacket<ClientRequest> SelectiveFix(FNConnectionInfo connection, string TestIDs, UserOptions options)
        {
            return ExecuteInExceptionWrapper<ClientRequest>(() => Channel.SelectiveFix(connection, TestIDs, options));
        }

        public ReturnPacket<bool> GetShouldRunAceBestPractices(FNConnectionInfo connection, UserOptions options)
        {
            return ExecuteInExceptionWrapper<bool>(() => Channel.GetShouldRunAceBestPractices(connection, options));
        }

        public ReturnPacket<int> GetVirtualReadinessStatusForDeploymentType(FNConnectionInfo connection, int id)
        {
            return ExecuteInExceptionWrapper<int>(() => Channel.GetVirtualReadinessStatusForDeploymentType(connection, id));
        }

        /// <summary>
        /// Gets information about tests contained in a plugin
        /// </summary>
        /// <param name="connection">Contains authentication and other information related to a user session.</param>
        /// <param name="TestId">Test ID</param>
        /// <returns>if an exception occurs, Return Packet Object will be null</returns>
        /// <returns>
        /// if successfull, package  will contain:
        /// return Packet Data=Array of AdminStudio.ApplicationFramework.SharedObjects.IClientRequests;
        /// </returns>
        public ReturnPacket<IClientRequest> GetTestPluginInformation(FNConnectionInfo connection, string TestId)
        {
            // When the call throws, the wrapper logs it and returns a packet with HasFault set and
            // the exception message stored under the response's fault key.
            return ExecuteInExceptionWrapper<IClientRequest>(() => Channel.GetTestPluginInformation(connection, TestId));
        }
    }
}
