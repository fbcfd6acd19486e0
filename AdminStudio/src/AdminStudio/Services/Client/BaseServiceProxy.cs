using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using AdminStudio.Logger;
using AdminStudioServices.DataLayer;
using AdminStudioServices;

namespace AdminStudio.Services.Client
{
    /// <summary>
    /// Provides a base service class.
    /// </summary>
    /// <typeparam name="T">Type of class which inherits from BaseServiceProxy</typeparam>
    public abstract class BaseServiceProxy<T> : IDisposable where T : class
    {
        /// <summary>
        /// WCF Service channel
        /// </summary>
        private T _channel;

        /// <summary>
        /// Used to lock methods
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Method used to ensure channels are disposed appropriately
        /// </summary>
        ~BaseServiceProxy()
        {
            // Runs on the finalizer thread and takes the shared static lock, so a finalizer can
            // wait on live proxies of the same contract.
            Dispose();
        }

        /// <summary>
        /// Gets the channel set to this instance.
        /// </summary>
        public T Channel
        {
            // Every access may replace the channel, so callers should not hold a channel across
            // calls and expect it to stay the same.
            get
            {
                this.InitChannel();
                return this._channel;
            }
        }

        /// <summary>
        /// Used to create a WCF service channel
        /// </summary>
        private void InitChannel()
        {
            // The lock is static per contract type, so all proxies of one contract serialize
            // channel creation and disposal.
            lock (BaseServiceProxy<T>._lockObject)
            {
                // A channel that is faulted, closed or still in Created state is replaced, not
                // reused.
                if (_channel != null && ((ICommunicationObject)_channel).State == CommunicationState.Opened)
                {
                    return;
                }

                if (_channel != null && ((ICommunicationObject)_channel).State == CommunicationState.Faulted)
                {
                    ((ICommunicationObject)_channel).Abort();
                }

                ChannelFactory<T> factory = ASClientServicesFactory.GetChannelFactory<T>();
                _channel = factory.CreateChannel();
            }
        }

        /// <summary>
        /// Terminates the interaction between a client and a WCF service
        /// </summary>
        private void CloseChannel()
        {
            if (_channel != null)
            {
                var communicationObject = ((ICommunicationObject)_channel);
                // Only an opened channel is closed; a faulted channel is aborted and a
                // never-opened channel is just dropped.
                if (communicationObject.State != CommunicationState.Faulted && communicationObject.State == CommunicationState.Opened)
                {
                    try
                    {
                        // Close can throw on a broken connection; Abort then releases the channel
                        // without the graceful handshake.
                        communicationObject.Close();
                    }
                    catch (CommunicationException)
                    {
                        if (communicationObject != null)
                            communicationObject.Abort();
                    }
                    catch (TimeoutException)
                    {
                        if (communicationObject != null)
                            communicationObject.Abort();
                    }
                    catch (Exception)
                    {
                        if (communicationObject != null)
                            communicationObject.Abort();
                    }
                }
                else if (communicationObject.State == CommunicationState.Faulted)
                {
                    communicationObject.Abort();
                }
            }
        }

        /// <summary>
        /// Disposes of the WCF Channel
        /// </summary>
        public void Dispose()
        {
            lock (BaseServiceProxy<T>._lockObject)
            {
                try
                {
                    CloseChannel();

                    // The field is cleared even when closing failed, so a later Dispose or
                    // finalizer does not retry the same channel.
                    _channel = default(T);
                }
                catch (Exception e)
                {
                    Logging.logger.Error("An error occurred attempting to close a channel", e);
                    _channel = default(T);
                }
            }
        }

        /// <summary>
        /// Provides a delegate used by ExecuteInExceptionWrapper which returns a ReturnPacket
        /// </summary>
        /// <typeparam name="Tp">ReturnPacket data type</typeparam>
        /// <returns>A ReturnPacket object</returns>
        protected delegate ReturnPacket<Tp> MethodReturnsGenericReturnPacket<Tp>();

        /// <summary>
        /// Provides a delegate used by ExecuteInExceptionWrapper
        /// </summary>
        /// <typeparam name="Tp">Return data type</typeparam>
        /// <returns>Data</returns>
        protected delegate Tp MethodReturnsGeneric<Tp>();

        /// <summary>
        /// Used to wrap WCF service calls
        /// </summary>
        /// <typeparam name="Tp">Return Type</typeparam>
        /// <param name="method">Service call</param>
        /// <param name="memberName">Member Name calling this method</param>
        /// <returns>Return Packet containing widget data</returns>
        protected ReturnPacket<Tp> ExecuteInExceptionWrapper<Tp>(MethodReturnsGenericReturnPacket<Tp> method, [CallerMemberName] string memberName = "")
        {
            ReturnPacket<Tp> result = null;

            try
            {
                // Failures never escape: the caller gets a packet with HasFault set, and its data
                // is left as CreatePacket made it.
                result = method();
            }
            catch (Exception e)
            {
                Logging.logger.Error(string.Format("{0} : {1}", memberName, e));
                // The fault text carries the calling member name and the exception message; the
                // full exception with stack is only in the log.
                result = BuildFaultPacket<Tp>(new FaultException<BaseAdminStudioFault>(new BaseAdminStudioFault(string.Format("{0} : {1}",memberName, e.Message)), new FaultReason(e.Message)));
            }

            return result;
        }

        /// <summary>
        /// Used to wrap any method which needs to pass up fault exceptions
        /// </summary>
        /// <typeparam name="Tp">Return type</typeparam>
        /// <param name="method">Service call</param>
        /// <param name="memberName">Member Name calling this method</param>
        /// <returns>Data</returns>
        protected Tp ExecuteInExceptionWrapper<Tp>(MethodReturnsGeneric<Tp> method, [CallerMemberName]string memberName = "")
        {
            Tp result = default(Tp);

            try
            {
                // Unlike the packet overload, this one logs and rethrows as a FaultException, so
                // bool-returning calls throw on failure.
                result = method();
            }
            catch (Exception e)
            {
                Logging.logger.Error(string.Format("{0} : {1}",memberName, e));
                throw new FaultException<BaseAdminStudioFault>(new BaseAdminStudioFault(string.Format("{0} : {1}", memberName, e.Message)), new FaultReason(e.Message));
            }

            return result;
        }

        /// <summary>
        /// Builds a Return Packet out of a fault exception
        /// </summary>
        /// <typeparam name="Tp">Return Packet data type</typeparam>
        /// <param name="fault">Fault exception</param>
        /// <returns>Instance of a Return Packet which contains fault data</returns>
        protected ReturnPacket<Tp> BuildFaultPacket<Tp>(FaultException<BaseAdminStudioFault> fault)
        {
            ReturnPacket<Tp> retPacket = ReturnPacket<Tp>.CreatePacket();
            retPacket.response.HasFault = true;
            // The fault reason is stored under the packet's own fault key, which readers use to
            // find the error text.
            retPacket.response.headers.Add(retPacket.response.GetFaultKey(), fault.Reason);
            return retPacket;
        }

    }
}
