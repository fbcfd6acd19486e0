/*
 * Checks, on a background task, whether the server the client named can be reached and accepts the
 * given credentials, and reports each step as a message tied to one receipt. Start puts the
 * receipt under the transaction manager and returns a snapshot of it before Run has begun, so an
 * early poll may still see the starting state. Run chooses the web test or the server test from
 * the shape of the server string. Each test reports through Post and returns a pass flag, which
 * Run turns into the receipt's final state. An exception that a test does not catch ends the
 * receipt in Error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.Utilities;
using PluginInfo;

namespace AdminStudioHost.Services
{
    /// <summary>
    /// A connection test no plug-in carries out: can the named server be reached, and does it
    /// take the user name and password. A web address (http, https) is asked for with those
    /// credentials; any other server is looked up by name and, when it names a port
    /// ("host:port" or "host,port"), connected to. The test runs as a job under a receipt the
    /// transaction manager tracks, so the client polls and releases it like any other.
    /// </summary>
    internal sealed class ConnectionTest
    {
        /// <summary>
        /// This bounds both the HTTP request and the wait for a TCP connection; the timeout message
        /// divides it by 1000 and so reports 30 seconds.
        /// </summary>
        private const int TimeoutMilliseconds = 30000;

        private readonly IFNConnectionInfo _connection;
        private readonly INonPluginTestConnectionData _data;
        private readonly Receipt _receipt;

        /// <summary>
        /// A missing or blank server is rejected before any receipt exists, so a bad request leaves
        /// nothing tracked. If the IFNConnectionInfo is not an FNConnectionInfo, the receipt's
        /// Connection is null.
        /// </summary>
        public ConnectionTest(IFNConnectionInfo connection, INonPluginTestConnectionData data)
        {
            if (data == null || string.IsNullOrWhiteSpace(data.Server))
            {
                throw new ArgumentException("The connection test names no server.");
            }

            _connection = connection;
            _data = data;
            _receipt = new Receipt { Connection = connection as FNConnectionInfo, FileName = data.Server };
        }

        /// <summary>
        /// Tracks the receipt, starts the test and hands back the request to poll.
        /// </summary>
        public ClientRequest Start()
        {
            // Tracking comes first, so the manager knows the receipt before the client gets the
            // request that names it and before Run can update it.
            AFController.Manager.TrackChildReceipts(_receipt);
            ClientRequest request = new ClientRequest(ServicePackets.Snapshot(_receipt));
            Task.Run(() => Run());
            return request;
        }

        private void Run()
        {
            SetState(TransactionState.Running);
            try
            {
                Post(string.Format("Testing the connection {0} to {1}", _data.ConnectionName, _data.Server), TransactionMessageType.Information);
                Uri address;
                // Only http and https count as web addresses. A string such as host:1433 can parse
                // as an absolute URI whose scheme is host, and the scheme check sends it to the
                // server test instead.
                bool passed = Uri.TryCreate(_data.Server, UriKind.Absolute, out address) && (address.Scheme == Uri.UriSchemeHttp || address.Scheme == Uri.UriSchemeHttps)
                    ? TestWebAddress(address)
                    : TestServer(_data.Server);
                SetState(passed ? TransactionState.Completed : TransactionState.Failed);
            }
            catch (Exception e)
            {
                // The full exception goes to the log, while the client is sent only its message.
                Logging.logger.Error(string.Format("The connection test of {0} failed", _data.Server), e);
                Post(string.Format("The connection to {0} could not be tested: {1}", _data.Server, e.Message), TransactionMessageType.Error);
                SetState(TransactionState.Error);
            }
        }

        private bool TestWebAddress(Uri address)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
            request.Method = "GET";
            request.Timeout = TimeoutMilliseconds;
            request.AllowAutoRedirect = true;
            // With no user name, the request goes out as the host process's own account, and a
            // refusal message then names the current user.
            if (!string.IsNullOrEmpty(_data.UserName))
            {
                request.Credentials = new NetworkCredential(_data.UserName, _data.Password ?? string.Empty);
                request.PreAuthenticate = true;
            }
            else
            {
                request.UseDefaultCredentials = true;
            }

            HttpStatusCode status;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    status = response.StatusCode;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                // GetResponse throws for error statuses such as 401 or 500. When the exception
                // carries a response, the server did answer, so its status is read the same way as
                // a normal one.
                using (HttpWebResponse response = (HttpWebResponse)e.Response)
                {
                    status = response.StatusCode;
                }
            }
            catch (WebException e)
            {
                Post(string.Format("{0} could not be reached: {1}", address, e.Message), TransactionMessageType.Error);
                return false;
            }

            // 401 and 403 are reported apart from other errors because they show that the server
            // was reached and only the credentials failed.
            if (status == HttpStatusCode.Unauthorized || status == HttpStatusCode.Forbidden)
            {
                Post(string.Format("{0} answered, but refused the credentials of {1} ({2} {3}).", address, string.IsNullOrEmpty(_data.UserName) ? "the current user" : _data.UserName, (int)status, status), TransactionMessageType.Error);
                return false;
            }
            if ((int)status >= 400)
            {
                Post(string.Format("{0} answered with an error ({1} {2}).", address, (int)status, status), TransactionMessageType.Error);
                return false;
            }

            Post(string.Format("{0} answered ({1} {2}).", address, (int)status, status), TransactionMessageType.Success);
            return true;
        }

        private bool TestServer(string server)
        {
            // The port comes from after the last ':' or ','. So sqlhost,1433 gives host sqlhost
            // and port 1433, and db01\inst:1500 gives port 1500 and, after the instance split,
            // host db01. A non-numeric tail such as server:abc keeps the whole string and leaves
            // the port at zero.
            string host = server.Trim();
            int port = 0;
            int separator = host.LastIndexOfAny(new[] { ':', ',' });
            if (separator > 0 && int.TryParse(host.Substring(separator + 1), out port))
            {
                host = host.Substring(0, separator);
            }
            // A named instance (server\instance) is found on its server.
            int instance = host.IndexOf('\\');
            if (instance > 0)
            {
                host = host.Substring(0, instance);
            }

            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostAddresses(host);
            }
            catch (SocketException e)
            {
                Post(string.Format("The server name {0} could not be resolved: {1}", host, e.Message), TransactionMessageType.Error);
                return false;
            }
            Post(string.Format("{0} resolves to {1}.", host, string.Join(", ", (IEnumerable<IPAddress>)addresses)), TransactionMessageType.Information);

            // A zero or negative port, as from host:-5, counts as no port, and then a resolved
            // name is the whole test.
            if (port <= 0)
            {
                Post(string.Format("{0} was found; no port was given, so no connection was made.", host), TransactionMessageType.Success);
                return true;
            }

            // The socket takes the family of the first resolved address, and only addresses of
            // that family go to the connect.
            using (TcpClient client = new TcpClient(addresses[0].AddressFamily))
            {
                try
                {
                    // Wait returns false once the timeout passes, and a refused connection throws
                    // from Wait as an AggregateException, which the catch below handles.
                    if (!client.ConnectAsync(Array.FindAll(addresses, address => address.AddressFamily == addresses[0].AddressFamily), port).Wait(TimeoutMilliseconds) || !client.Connected)
                    {
                        Post(string.Format("No connection to {0} port {1} within {2} seconds.", host, port, TimeoutMilliseconds / 1000), TransactionMessageType.Error);
                        return false;
                    }
                }
                catch (AggregateException e)
                {
                    Post(string.Format("No connection to {0} port {1}: {2}", host, port, e.GetBaseException().Message), TransactionMessageType.Error);
                    return false;
                }
            }

            Post(string.Format("Connected to {0} port {1}.", host, port), TransactionMessageType.Success);
            return true;
        }

        private void Post(string text, TransactionMessageType type)
        {
            // Each message carries the receipt's id, so it reaches the client with the polls of
            // this receipt.
            EventNexus.Raise(this, new ProviderMessageEventArgs(new TransactionMessage(text, _receipt.ReceiptID, type)));
        }

        private void SetState(TransactionState state)
        {
            AFController.Manager.UpdateReceipt(_receipt, receipt => receipt.ChangeState(state));
        }
    }
}
