using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using AdminStudioServices;
using AdminStudioServices.DataLayer;

namespace AdminStudio.Services.Client
{
    /// <summary>
    /// Provides a Proxy class for sending and receiving data from the WCF services
    /// </summary>
    public class DeploymentServiceProxy : BaseServiceProxy<IDeploymentServices>, IDeploymentServices
    {
        public ReturnPacket<ClientRequest> TestConnection(FNConnectionInfo connection, DeploymentData data)
        {
            // Connection failures come back as a fault packet, not as an exception.
            return ExecuteInExceptionWrapper<ClientRequest>(() => Channel.TestConnection(connection, data));
        }
    }
}
