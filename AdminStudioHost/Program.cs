using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.Logger;
using AdminStudio.Services.Client;
using AdminStudioHost.Services;
using AdminStudioServices;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace AdminStudioHost
{
    /// <summary>
    /// The host process the client starts and calls: it creates the controller (which starts its
    /// request and plug-in threads and subscribes the transaction manager), serves the catalog,
    /// test center and deployment contracts where the client looks for them, and runs until it is
    /// stopped (Ctrl-C; SIGTERM ends the process).
    /// </summary>
    public static class Program
    {
        private static AFController _controller;

        public static int Main(string[] args)
        {
            ConfigureLogging();

            // A second start finds the first by asking it, as the client does.
            if (HostAnswers())
            {
                Console.WriteLine("AdminStudioHost is already running; this one exits.");
                return 0;
            }

            // The constructor loads the plug-ins, subscribes the transaction manager and the message
            // handler, and starts the controller.
            _controller = new AFController();

            // The client's own channel factories give the addresses and the binding: both ends must
            // match (transfer mode, quotas, timeouts, security).
            var clientEndpoints = new List<ServiceEndpoint>
            {
                ASClientServicesFactory.GetChannelFactory<ICatalogServices>().Endpoint,
                ASClientServicesFactory.GetChannelFactory<ITestCenterServices>().Endpoint,
                ASClientServicesFactory.GetChannelFactory<IDeploymentServices>().Endpoint
            };

            ServiceHost host;
            try
            {
                host = Open(typeof(HostServices), clientEndpoints);
            }
            catch (Exception e) when (e is AddressAlreadyInUseException || (e as SocketException)?.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
                // Mono reports the taken port as the socket's own exception.
                Logging.logger.Error("The host's address is taken by another program", e);
                Console.Error.WriteLine("AdminStudioHost could not listen: {0}", e.Message);
                return 1;
            }

            using (var stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };

                Logging.logger.Info("AdminStudioHost is ready: " + string.Join(", ", host.Description.Endpoints.Select(endpoint => endpoint.Address.Uri.ToString())));
                stop.WaitOne();
            }

            Logging.logger.Info("AdminStudioHost is stopping");
            try
            {
                host.Close(TimeSpan.FromSeconds(5));
            }
            catch (Exception)
            {
                host.Abort();
            }
            _controller.StopController();
            return 0;
        }

        /// <summary>
        /// One host, one endpoint per contract at the client's address with the client's binding.
        /// Each operation's serializer gets the operation's known types and the item limit the
        /// client's factory sets (Int32.MaxValue), so large result graphs are not cut off.
        /// </summary>
        private static ServiceHost Open(Type serviceType, IEnumerable<ServiceEndpoint> clientEndpoints)
        {
            var host = new ServiceHost(serviceType);
            foreach (ServiceEndpoint clientEndpoint in clientEndpoints)
            {
                ServiceEndpoint endpoint = host.AddServiceEndpoint(clientEndpoint.Contract.ContractType, clientEndpoint.Binding, clientEndpoint.Address.Uri);
                OperationSerializerBehavior.Apply(endpoint.Contract, Int32.MaxValue);
            }
            host.Open();
            return host;
        }

        private static bool HostAnswers()
        {
            try
            {
                using (var proxy = new CatalogServiceProxy())
                {
                    return proxy.Ping();
                }
            }
            catch (AdminStudioPollException)
            {
                return false;
            }
        }

        /// <summary>
        /// The log goes to standard output; ADMINSTUDIO_HOST_LOG names the level (INFO unless set).
        /// </summary>
        private static void ConfigureLogging()
        {
            var layout = new PatternLayout("%date %-5level [%thread] %message%newline");
            layout.ActivateOptions();
            var appender = new ConsoleAppender { Layout = layout };
            appender.ActivateOptions();
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Root.AddAppender(appender);
            Level level = hierarchy.LevelMap[Environment.GetEnvironmentVariable("ADMINSTUDIO_HOST_LOG") ?? "INFO"];
            hierarchy.Root.Level = level ?? Level.Info;
            hierarchy.Configured = true;
        }
    }
}
