using System.ServiceModel;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using AdminStudioServices;
using AdminStudioServices.DataLayer;
using static AdminStudioHost.Services.ServicePackets;

namespace AdminStudioHost.Services
{
    /// <summary>
    /// The deployment contract: a test of a distribution connection, run by the connection's
    /// plug-in as a job the client polls.
    /// </summary>
    public partial class HostServices : IDeploymentServices
    {
        public ReturnPacket<ClientRequest> TestConnection(FNConnectionInfo connection, DeploymentData data)
        {
            return Many(() => Requests(EventNexus.UniversalEventNotification<DeploymentTestConnectionArgs, IDeploymentData>(connection, data)));
        }
    }
}
