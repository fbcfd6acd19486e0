/*
 * Every operation here wraps its work in a lambda and passes it to Many, One or Flag. An exception
 * therefore comes back as a fault packet, or, for the bool operations, as the FaultException that
 * Flag throws. Job operations raise an event for a handler to start the work and return copies of
 * the receipts it attached, and the client then polls each receipt through PollReceipt. Data
 * operations build a new TestEngineDataLayer on the given connection for each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.SCCM.Model.MobileTestingDataModelCode;
using AdminStudio.Utilities;
using AdminStudioServices;
using AdminStudioServices.DataLayer;
using static AdminStudioHost.Services.ServicePackets;

namespace AdminStudioHost.Services
{
    /// <summary>
    /// The test center contract: test results, settings and compliance through the test-engine
    /// data layer; tests and fixes as jobs through the transaction manager; and the polling of
    /// every job's receipt.
    /// </summary>
    public partial class HostServices : ITestCenterServices
    {
        #region Jobs

        public ReturnPacket<ClientRequest> Test(FNConnectionInfo connection, UserOptions options)
        {
            // UniversalEventNotification builds and raises the event. Requests then returns one
            // request per job the handler attached, and plain receipts are copied so that the
            // packet does not share the instances the manager keeps updating.
            return Many(() => Requests(EventNexus.UniversalEventNotification<TestEventArgs, UserOptions>(connection, options)));
        }

        public ReturnPacket<ClientRequest> Fix(FNConnectionInfo connection, UserOptions options)
        {
            return Many(() => Requests(EventNexus.UniversalEventNotification<FixEventArgs, UserOptions>(connection, options)));
        }

        public ReturnPacket<ClientRequest> SelectiveFix(FNConnectionInfo connection, string TestIDs, UserOptions options)
        {
            // SelectiveFixEventArgs takes the test ids as an extra argument, so it is built here
            // and raised through Notify. If no handler takes it, the InvalidOperationException
            // makes a fault packet instead of an empty list.
            return Many(() => Requests(Notify(new SelectiveFixEventArgs(connection, options, TestIDs))));
        }

        public ReturnPacket<IClientRequest> GetTestPluginInformation(FNConnectionInfo connection, string TestId)
        {
            // The type argument is written out because Requests yields ClientRequest items while
            // the packet is typed by the interface.
            return Many<IClientRequest>(() => Requests(EventNexus.UniversalEventNotification<TestPluginInfoEventArgs, string>(connection, TestId)));
        }

        /// <summary>
        /// The receipt as the manager tracks it, with the messages posted for it since the last
        /// poll (the message handler hands each out once). A receipt the host does not track (it
        /// was released, or the host was started again since) is a fault, so the client stops
        /// polling it.
        /// </summary>
        public ReturnPacket<Receipt> PollReceipt(Receipt receipt)
        {
            return Many(() =>
            {
                // These checks run inside Many, so a null receipt or an unknown id reaches the
                // client as a fault packet and not as an exception through the channel.
                if (receipt == null)
                {
                    throw new ArgumentNullException("receipt");
                }
                // The id is checked before the message handler is asked, because for an unknown id
                // the manager would hand back a new receipt instead of failing.
                if (!IsTracked(receipt.ReceiptID))
                {
                    throw new InvalidOperationException(string.Format("The host does not know the receipt {0}; it was released, or the host was started again since.", receipt.ReceiptID));
                }
                ConsumerMessageEventArgs request = Notify(new ConsumerMessageEventArgs(new List<Receipt> { receipt }, MessageAction.RequestReceipt));
                // The handler fills Receipts on the event; if it is left null, Many returns an
                // empty packet.
                return request.Receipts;
            });
        }

        #endregion

        #region Results

        public ReturnPacket<ASGroupTestSummaryDisconnected> GetApplicationTestAssessment(FNConnectionInfo connection, int applicationId)
        {
            return Many(() => new TestEngineDataLayer(connection).GetApplicationTestSummary(applicationId));
        }

        public ReturnPacket<ASPackageTestSummaryDisconnected> GetDeploymentTypeTestAssessment(FNConnectionInfo connection, int packageId)
        {
            return Many(() => new TestEngineDataLayer(connection).GetPackageTestSummary(packageId));
        }

        public ReturnPacket<ASTestCenterResultDisconnected> GetTestCenterResults(FNConnectionInfo connection, int PackageId, TestType TestType)
        {
            // The data layer takes the test type before the package id, the reverse of this
            // operation's parameter order.
            return Many(() => new TestEngineDataLayer(connection).GetTestResults(TestType, PackageId));
        }

        public ReturnPacket<int> GetVirtualReadinessStatusForDeploymentType(FNConnectionInfo connection, int id)
        {
            // One wraps the single value in a one-item list, so the client reads the int with
            // First().
            return One(() => new TestEngineDataLayer(connection).GetVirtualizationReadiness(id));
        }

        public ReturnPacket<bool> GetShouldRunAceBestPractices(FNConnectionInfo connection, UserOptions options)
        {
            return One(() => new TestEngineDataLayer(connection).GetShouldRunAceBestPractices(options));
        }

        #endregion

        #region Compliance

        public ReturnPacket<ASTestComplianceDisconnected> GetTestComplianceLevels(FNConnectionInfo connection)
        {
            return Many(() => new TestEngineDataLayer(connection).GetTestComplianceLevels());
        }

        public bool SetActiveComplianceLevel(FNConnectionInfo connection, int newLevel)
        {
            // Operations that return a plain bool have no packet to carry a fault, so a failure
            // reaches the client only as the exception Flag throws.
            return Flag(() => new TestEngineDataLayer(connection).SetActiveComplianceLevel(newLevel));
        }

        public ReturnPacket<ASTestDisconnected> GetComplianceLevelTests(FNConnectionInfo connection, int level)
        {
            return Many(() => new TestEngineDataLayer(connection).GetComplianceLevelTests(level));
        }

        #endregion

        #region Mobile tests

        public ReturnPacket<ASMobileTestDisconnected> GetMobileTestsByParentCategoryID(FNConnectionInfo connection, int parentCategoryID)
        {
            return Many(() => new TestEngineDataLayer(connection).GetMobileTestsByParentCategoryID(parentCategoryID));
        }

        public ReturnPacket<ASCMMobileDevice> GetMobileDevices(FNConnectionInfo connection, int id)
        {
            return Many(() => new TestEngineDataLayer(connection).GetMobileDevices(id));
        }

        public ReturnPacket<ASCMMobileOperatingSystem> GetMobileOperatingSystems(FNConnectionInfo connection, int id)
        {
            return Many(() => new TestEngineDataLayer(connection).GetMobileOperatingSystems(id));
        }

        public ReturnPacket<ASCMMobileEnterprisePolicy> GetMobileEnterprisePolicies(FNConnectionInfo connection, int id)
        {
            return Many(() => new TestEngineDataLayer(connection).GetMobileEnterprisePolicies(id));
        }

        public ReturnPacket<ASCMMobileTestCategory> GetMobileTestCategories(FNConnectionInfo connection)
        {
            return Many(() => new TestEngineDataLayer(connection).GetMobileTestCategories());
        }

        #endregion

        #region Test state

        public bool GetSetTestState(FNConnectionInfo connection, string TestId, bool IsGet, bool TestStateOn)
        {
            return Flag(() => new TestEngineDataLayer(connection).GetSetTestState(TestId, IsGet, TestStateOn));
        }

        public bool SaveTestsState(FNConnectionInfo connection, IEnumerable<ASTestDisconnected> tests)
        {
            // A null collection from the client becomes an empty one, so the data layer always
            // receives a sequence.
            return Flag(() => new TestEngineDataLayer(connection).SaveTestsState(tests ?? Enumerable.Empty<ASTestDisconnected>()));
        }

        public bool SaveExTestsState(FNConnectionInfo connection, IEnumerable<ASMobileTestDisconnected> tests)
        {
            // This calls the same data-layer method name as SaveTestsState, and the overload is
            // chosen by the mobile test type.
            return Flag(() => new TestEngineDataLayer(connection).SaveTestsState(tests ?? Enumerable.Empty<ASMobileTestDisconnected>()));
        }

        public bool ResetTestsState(FNConnectionInfo connection, bool state)
        {
            return Flag(() => new TestEngineDataLayer(connection).ResetTestsState(state));
        }

        #endregion
    }
}
