using System.ServiceModel;

namespace AdminStudioHost.Services
{
    /// <summary>
    /// The one service type behind the three contracts; each contract's operations are in the
    /// file named after it. One type, so one ServiceHost serves all three addresses: the client
    /// finds them on one port, and Mono's net.tcp listener cannot share a port between two
    /// ServiceHosts of one process (the second fails with "Address already in use"), while the
    /// endpoints of one host share it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class HostServices
    {
    }
}
