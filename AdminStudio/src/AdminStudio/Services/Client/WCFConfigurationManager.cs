/*
 * Supplies the endpoint addresses and the net.tcp binding that ASClientServicesFactory uses to
 * build channel factories. The endpoints are fixed strings for the catalog, test-center and
 * deployment services on the local machine. All callers share one static binding, which is built
 * on the first request and rebuilt only when a call asks for a different security setting. The
 * binding raises size and quota limits and sets long timeouts.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace AdminStudio.Services.Client
{
    class WCFConfigurationManager
    {
        private WCFConfigurationManager() { }

        internal static EndpointAddress GetTestCenterEndpointAddress()
        {
            return new EndpointAddress(new Uri(TESTCENTER_SERVICE_ADDRESS));
        }

        internal static EndpointAddress GetCatalogEndpointAddress()
        {
            return new EndpointAddress(new Uri(CATALOG_SERVICE_ADDRESS));
        }

        internal static EndpointAddress GetDeploymentEndpointAddress()
        {
            return new EndpointAddress(new Uri(DEPLOYMENT_SERVICE_ADDRESS));
        }

        private static NetTcpBinding _defaultBinding = null;

        private static string CATALOG_SERVICE_ADDRESS = @"net.tcp://localhost:8082/tcp/catalog";
        private static string TESTCENTER_SERVICE_ADDRESS = @"net.tcp://localhost:8082/tcp/testcenter";

        private static string DEPLOYMENT_SERVICE_ADDRESS = @"net.tcp://localhost:8082/tcp/deployment";
        

        internal static NetTcpBinding GetNetTcpBinding(bool secured = false)
        {
            // Example: asking for false while the cached mode is None gives (true) == false, so
            // the cached binding is reused. Asking for true then gives true == true, and a
            // Transport binding replaces it.
            if (_defaultBinding == null || (_defaultBinding.Security.Mode == SecurityMode.None) == secured)
            {
                // The binding is rebuilt when the requested security differs from the existing
                // binding.
                InitDefaultNetTcpBinding(secured);
            }
            return _defaultBinding;
        }

        private static void SetListenerSettings(NetTcpBinding binding)
        {
            binding.ListenBacklog = Int32.MaxValue;
            binding.TransactionFlow = false;
            binding.PortSharingEnabled = false;
        }

        //https://msdn.microsoft.com/en-us/library/ee958158.aspx
        private static void InitDefaultNetTcpBinding(bool secured = false)
        {
            // A new object is created on each rebuild, so callers before and after a security
            // switch hold different binding instances.
            _defaultBinding = new NetTcpBinding();

            _defaultBinding.Name = "NetTcp";
            // The size and reader-quota limits set here are all Int32.MaxValue, so this client
            // does not reject large replies on size grounds.
            _defaultBinding.MaxBufferPoolSize = Int32.MaxValue;
            _defaultBinding.MaxBufferSize = Int32.MaxValue;
            _defaultBinding.MaxConnections = 10;
            _defaultBinding.MaxReceivedMessageSize = Int32.MaxValue;
            try
            {
                SetListenerSettings(_defaultBinding);
            }
            catch (MissingMethodException)
            {
                // The WCF client of .NET (pwsh) has none of the listener-side settings.
            }
            _defaultBinding.SendTimeout = new TimeSpan(0, 20, 0);//20 minutes
            _defaultBinding.ReceiveTimeout = new TimeSpan(0, 20, 0);//20 minutes
            _defaultBinding.OpenTimeout = new TimeSpan(0, 20, 0);//20 minutes
            _defaultBinding.CloseTimeout = new TimeSpan(0, 20, 0);//20 minutes
            _defaultBinding.TransferMode = TransferMode.Streamed;

            _defaultBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            _defaultBinding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            _defaultBinding.ReaderQuotas.MaxDepth = Int32.MaxValue;
            _defaultBinding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
            _defaultBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            // Mono's binding has no reliable session to turn off.
            if (_defaultBinding.ReliableSession != null)
                _defaultBinding.ReliableSession.Enabled = false;
            // False gives SecurityMode.None and true gives SecurityMode.Transport; no other mode
            // is ever set.
            if (!secured)
            {
                _defaultBinding.Security.Mode = SecurityMode.None;
            }
            else
            {
                _defaultBinding.Security.Mode = SecurityMode.Transport;
            }
        }
    }
}
