/*
 * Builds one WCF ChannelFactory for each service contract and endpoint, caches it, and hands it to
 * callers such as BaseServiceProxy, which create channels from it. The public overload picks an
 * endpoint by the contract's type name, gets the unsecured net.tcp binding from
 * WCFConfigurationManager, and passes both to the private overload. All callers share the static
 * cache.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace AdminStudio.Services.Client
{
    public class ASClientServicesFactory
    {
        private ASClientServicesFactory() { }

        private static EndpointAddress InitBaseAddress(string Address)
        {
            return new EndpointAddress(new Uri(Address));
        }

        const string CHANNEL_KEY = "_KEY";

        static ConcurrentDictionary<string, object> _cacheFactory = new ConcurrentDictionary<string, object>();

        public static ChannelFactory<T> GetChannelFactory<T>()
        {
            EndpointAddress endPointAddress = null;
            // The contract is matched by simple type name only. For any T other than these three,
            // endpointAddress stays null, and the overload then throws NullReferenceException when
            // it reads Uri.
            if (typeof(T).Name == "ICatalogServices")
            {
                endPointAddress = WCFConfigurationManager.GetCatalogEndpointAddress();
            }
            else if (typeof(T).Name == "ITestCenterServices")
            {
                endPointAddress = WCFConfigurationManager.GetTestCenterEndpointAddress();
            }
            else if (typeof(T).Name == "IDeploymentServices")
            {
                endPointAddress = WCFConfigurationManager.GetDeploymentEndpointAddress();
            }
            
            // Asks for the binding without security (SecurityMode.None), the only mode the host
            // serves here.
            return ASClientServicesFactory.GetChannelFactory<T>(WCFConfigurationManager.GetNetTcpBinding(false), endPointAddress);
        }

        private static ChannelFactory<T> GetChannelFactory<T>(System.ServiceModel.Channels.Binding binding, EndpointAddress endpointAddress)
        {
            // Example: for ITestCenterServices, the key is the endpoint URI text followed by
            // "ITestCenterServices_KEY". The binding is not part of the key.
            string key = endpointAddress.Uri.OriginalString + typeof(T).Name + CHANNEL_KEY;
            if (!_cacheFactory.ContainsKey(key))
            {
                ChannelFactory<T> channelFactory = new ChannelFactory<T>(binding, endpointAddress);
                foreach (OperationDescription op in channelFactory.Endpoint.Contract.Operations)
                {
                    DataContractSerializerOperationBehavior dataContractBehavior = op.Behaviors.Find<DataContractSerializerOperationBehavior>();
                    if (dataContractBehavior != null)
                    {
                        dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                    }
                }
                // If two threads both pass ContainsKey, the update delegate keeps the stored
                // value, so the first factory cached wins.
                _cacheFactory.AddOrUpdate(key, channelFactory, (existingKey, oldvalue) => oldvalue);
            }

            return _cacheFactory[key] as ChannelFactory<T>;
        }
    }
}
