using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using AdminStudio.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AdminStudio.ApplicationFramework.Events
{
    /// <summary>
    /// Static hub that maps each event type to one combined delegate. Subscribe, Unsubscribe and
    /// Raise run inside ExecuteInLogWrapper, so their exceptions are logged and not passed to the
    /// caller.
    /// </summary>
    public static class EventNexus
    {
        #region Delegates
        public delegate void EventDelegate<T>(object sender, T eventClass) where T : BaseEventArgs;
        #endregion

        #region Internal Fields

        internal delegate void MethodReturnsVoid();

        #endregion

        #region Private Static Fields

        private static long _eventInstance = 0;

        #endregion

        #region Private Static Methods

        #region ExecuteInLogWrapper

        /// <summary>
        /// Runs the method between Entering/Leaving debug lines that share one instance number, so
        /// nested calls can be paired up in the log. An exception is logged as an error and
        /// swallowed; the caller sees no failure.
        /// </summary>
        private static void ExecuteInLogWrapper(MethodReturnsVoid method, [CallerMemberName] string memberName = "")
        {
            long eventInstance = _eventInstance++;

            try
            {
                Logging.logger.DebugFormat("Entering: {0} - {1}", memberName, eventInstance);

                method.Invoke();

                Logging.logger.DebugFormat("Leaving: {0} - {1}", memberName, eventInstance);
            }
            catch (Exception exp)
            {
                Logging.logger.ErrorFormat(string.Format("An exception occured in the EventNexus => {0} Exception : {1}", memberName, exp));
            }
        }

        #endregion

        #endregion

        #region Public Static Methods

        #region EventHandling

        #region EventMap

        /// <summary>
        /// A separate static dictionary exists for each closed T. The only key used is T's full
        /// name, so each dictionary holds at most one entry and the logged Count is 0 or 1.
        /// </summary>
        private static class EventMap<T> where T : BaseEventArgs
        {
            public static ConcurrentDictionary<string, EventDelegate<T>> _eventMapping = new ConcurrentDictionary<string, EventDelegate<T>>();
        }

        #endregion

        #region Subscription & Notification

        #region Unsubscribe
        /// <summary>
        /// Takes the entry out, removes the delegate, then puts the remainder back. While it is
        /// out, a concurrent Raise for T finds no subscribers.
        /// </summary>
        public static void Unsubscribe<T>(EventDelegate<T> eventDelegate) where T : BaseEventArgs
        {
            ExecuteInLogWrapper(() =>
            {
                var typeName = GetTypeFullName<T>();

                EventDelegate<T> current;

                if (EventMap<T>._eventMapping.TryRemove(typeName, out current))
                {
                    // Only the given delegate is subtracted; any remaining delegates are stored
                    // again, ahead of handlers subscribed while the entry was out.
                    current -= eventDelegate;
                    if (current != null)
                    {
                        EventMap<T>._eventMapping.AddOrUpdate(typeName, current, (key, existing) => current + existing);

                        Logging.logger.DebugFormat("{0} => Unsubscribe event {1}", DateTime.Now, eventDelegate);
                        return;
                    }

                    Logging.logger.InfoFormat("Unsubscribe event {0}, but invocation list count was <= 0", typeName);
                    return;
                }

                // Reached only when TryRemove found no entry.
                if (!EventMap<T>._eventMapping.ContainsKey(typeName))
                {
                    Logging.logger.DebugFormat("Event {0} not found - Count={1}", typeName, EventMap<T>._eventMapping.Count);
                    return;
                }

                Logging.logger.WarnFormat("Unable to unsubscribe event {0} - Count={1}", typeName, EventMap<T>._eventMapping.Count);
            });
        }

        #endregion

        #region Subscribe
        /// <summary>
        /// Several handlers for the same T are combined into one multicast delegate under the
        /// single key.
        /// </summary>
        public static void Subscribe<T>(EventDelegate<T> eventDelegate) where T : BaseEventArgs
        {
            ExecuteInLogWrapper(() =>
            {
                var typeName = GetTypeFullName<T>();

                // TryAdd fails when T already has handlers; the new delegate is then appended to
                // the existing chain.
                if (!EventMap<T>._eventMapping.TryAdd(typeName, eventDelegate))
                {
                    // Combines the new delegate with the stored one atomically; if the entry was
                    // removed meanwhile, it is added again.
                    EventMap<T>._eventMapping.AddOrUpdate(typeName, eventDelegate, (key, existing) => existing + eventDelegate);

                    Logging.logger.DebugFormat("{0} => Subscribed to event {1} - Count={2}", DateTime.Now, eventDelegate, EventMap<T>._eventMapping.Count);
                    return;
                }

                if (EventMap<T>._eventMapping.ContainsKey(typeName))
                {
                    Logging.logger.DebugFormat("Already subscribed to event {0} - Count={1}", typeName, EventMap<T>._eventMapping.Count);
                    return;
                }

                Logging.logger.ErrorFormat("Failed to subscribe to event {0} - Count={1}", typeName, EventMap<T>._eventMapping.Count);
            });
        }
        #endregion

        #region GetTypeFullName
        private static string GetTypeFullName<T>() where T : BaseEventArgs
        {
            return typeof(T).FullName;
        }
        #endregion

        #region Raise
        /// <summary>
        /// Handlers run synchronously on the caller's thread, in subscription order. An exception
        /// from one handler stops the rest and is logged by the wrapper.
        /// </summary>
        public static void Raise<T>(object sender, T args) where T : BaseEventArgs
        {
            ExecuteInLogWrapper(() =>
            {
                var typeName = GetTypeFullName<T>();

                EventDelegate<T> current;

                // Logs only the first request's receipt ID.
                if(args.ClientRequest != null)
                {
                    Logging.logger.WarnFormat("ClientRequest ReceiptID : {0}", args.ClientRequest.Any() ? args.ClientRequest[0].Receipt.ReceiptID.ToString() :"no receipts found");
                }

                if (EventMap<T>._eventMapping.TryGetValue(typeName, out current))
                {
                    // Invokes a copy taken at lookup time, so Subscribe or Unsubscribe calls made
                    // during the invocation do not change which handlers run now.
                    EventDelegate<T> _event = (EventDelegate<T>)current.Clone();

                    if (_event != null)
                    {
                        Logging.logger.DebugFormat("{0} => Raise Event {1}", DateTime.Now, _event);
                        _event(sender, args);
                    }

                    return;
                }

                // Raising a type with no subscribers is not an error; the args come back
                // unchanged, so Handled stays false.
                Logging.logger.InfoFormat("Raise called with event type {0} not found", typeName);
            });
        }
        #endregion

        #region UniversalEventNotification

        #region UniversalEventNotification<T>(bool checkHandled = true)
        /// <summary>
        /// Universal Notifier when T doesn't require and property set
        /// </summary>
        /// <typeparam name="T">Event to be raised</typeparam>
        /// <param name="checkHandled">checks to see if event was handled, throws exception when not (Default = true)</param>
        /// <returns>instance of T</returns>
        public static T UniversalEventNotification<T>(bool checkHandled = true) where T : BaseEventArgs
        {
            // Passes both checkConnection and checkData as false.
            return UniversalEventNotification<T, string>(null, string.Empty, checkHandled: checkHandled, checkConnection: false, checkData: false);
        }
        #endregion

        #region UniversalEventNotification<T, D>(D data, bool checkHandled = true)
        /// <summary>
        /// Universal Notifier when T doesn't require a connection.
        /// </summary>
        /// <typeparam name="T">Event to be raised</typeparam>
        /// <typeparam name="D">Data type of the notification</typeparam>`
        /// <param name="data">the data</param>
        /// <param name="checkHandled">checks to see if event was handled, throws exception when not (Default = true)</param>
        /// <returns>instance of T</returns>
        public static T UniversalEventNotification<T, D>(D data, bool checkHandled = true) where T : BaseEventArgs
        {
            // Skips the connection check, so T is built from the data alone through a
            // one-parameter constructor.
            return UniversalEventNotification<T, D>(null, data, checkHandled, false);
        }
        #endregion

        #region UniversalEventNotification<T>(IFNConnectionInfo connection, bool checkHandled = true)
        /// <summary>
        /// Universal Notifier for event raising.  Simplified method that delegates to full method
        /// </summary>
        /// <typeparam name="T">Event to be raised</typeparam>
        /// <param name="connection">Connection information for the event</param>
        /// <param name="checkHandled">checks to see if event was handled, throws exception when not (Default = true)</param>
        /// <returns>instance of T</returns>
        public static T UniversalEventNotification<T>(IFNConnectionInfo connection, bool checkHandled = true) where T : BaseEventArgs
        {
            // Skips the data check, so T is built from the connection alone through a
            // one-parameter constructor.
            return UniversalEventNotification<T, string>(connection, string.Empty, checkHandled, true, false);
        }
        #endregion

        #region UniversalEventNotification<T, D>(IFNConnectionInfo connection, D data, bool checkHandled = true)
        /// <summary>
        /// Universal Notifier for event raising
        /// </summary>
        /// <typeparam name="T">The Event to Raise</typeparam>
        /// <typeparam name="D">Data to pass to the event</typeparam>
        /// <param name="connection">The connection information to be passed</param>
        /// <param name="data">The data to be passed</param>
        /// <param name="checkHandled">checks to see if Handled is set to true</param>
        /// <param name="checkConnection">Do not check connection for null values</param>
        /// <param name="checkData">Do not check data for null values</param>
        /// <returns>
        /// Returns type T upon successful completion. 
        /// Otherwise, throws exceptions: 
        ///     InvalidOperationException - can't find T to create with /
        ///     InvalidOperationException - T failed to handle the event /
        ///     Exception - thrown if the custom event did not have 2 parm constructor
        /// </returns>
        public static T UniversalEventNotification<T, D>(IFNConnectionInfo connection, D data, bool checkHandled = true, bool checkConnection = true, bool checkData = true) where T : BaseEventArgs
        {
            // Message for the case where no two-parameter constructor taking the connection first
            // is found.
            string errors = string.Format("Event, {0}, must have a 2 parm constructor, containing the connection and data element, to be used within this system.", typeof(T).Name);

            T eventArgs;
            eventArgs = null;

            // The branch chosen decides which constructor is called: both flags set means
            // (connection, data), only checkData means (data), only checkConnection means
            // (connection), neither means the parameterless constructor.
            if (checkConnection & checkData)
            {
                // Both arguments must be non-null before construction.
                MethodHelper.ParamNullCheck(connection, data);
                // Requires a constructor with exactly two parameters whose first parameter type
                // can hold an IFNConnectionInfo. The second parameter's type is not checked here;
                // Activator matches it against data at run time.
                if (typeof(T).GetConstructors().Where(ctor1 => ctor1.GetParameters().Count() == 2).Any(ctor2 => ctor2.GetParameters().First().ParameterType.IsAssignableFrom(typeof(IFNConnectionInfo))))
                {
                    eventArgs = Activator.CreateInstance(typeof(T), connection, data) as T;
                }
                else
                {
                    throw new Exception(errors);
                }
            }
            else if (checkData)
            {
                MethodHelper.ParamNullCheck(data);
                // Needs a public constructor taking just D. Activator throws when none matches.
                eventArgs = Activator.CreateInstance(typeof(T), data) as T;
            }
            else if (checkConnection)
            {
                MethodHelper.ParamNullCheck(connection);
                eventArgs = Activator.CreateInstance(typeof(T), connection) as T;
            }
            else
            {
                eventArgs = Activator.CreateInstance(typeof(T)) as T;
            }

            // Raised with a null sender, so handlers cannot rely on sender to identify the caller.
            Raise(null, eventArgs);

            // Handled is read after every handler has run. With checkHandled false, an event no
            // one handled is returned with Handled still false.
            if (checkHandled && !eventArgs.Handled)
            {
                string eventName = typeof(T).Name;

                Logging.logger.ErrorFormat("{0} => Unhandled {1} - {2}", DateTime.Now, eventName, eventArgs);
                throw new InvalidOperationException(string.Format("{0} was unhandled", eventName));
            }

            return eventArgs;
        }
        #endregion

        #region UniversalEventNotificationConvertReturn

        #region UniversalEventNotificationConvertReturn<T>(IFNConnectionInfo connection, bool checkHandled = true)
        /// <summary>
        /// Universal Notifier for event raising that converts the result back into IClient.  Simplified method that delegates to full method
        /// *This should stop the for loops from being added in all over the place
        /// *Most used for converting to an end-use type such as "Connection", "Project", etc
        /// </summary>
        /// <typeparam name="T">Event to be raised</typeparam>
        /// <param name="connection">Connection information for the event</param>
        /// <param name="checkHandled">checks to see if event was handled, throws exception when not (Default = true)</param>
        /// <returns>
        /// IEnumerable typed by dynamic after attempting to convert back from IClient
        /// </returns>
        public static IEnumerable<dynamic> UniversalEventNotificationConvertReturn<T>(IFNConnectionInfo connection, bool checkHandled = true) where T : BaseEventArgs
        {
            // Uses the requests the handlers added to ClientRequest during the raise.
            var unconverted = UniversalEventNotification<T>(connection, checkHandled);
            return DynamicConverter.Convert<IClientRequest>(unconverted.ClientRequest, false);
        }
        #endregion

        #region UniversalEventNotificationConvertReturn<T, D>(D data, bool checkHandled = true)
        /// <summary>
        /// Universal Notifier for event raising with data, that converts the result back into IClient, for when the connection is 'optional'.  Simplified method that delegates to full method
        /// *This should stop the for loops from being added in all over the place
        /// *Most used for converting to an end-use type such as "Connection", "Project", etc
        /// </summary>
        /// <typeparam name="T">Event to be raised</typeparam>
        /// <typeparam name="D">Data type of the param</typeparam>
        /// <param name="data">Optional param to be passed</param>
        /// <param name="checkHandled">checks to see if event was handled, throws exception when not (Default = true)</param>
        /// <returns>
        /// IEnumerable typed by dynamic after attempting to convert back from IClient
        /// </returns>
        public static IEnumerable<dynamic> UniversalEventNotificationConvertReturn<T, D>(D data, bool checkHandled = true) where T : BaseEventArgs
        {
            // Only the data is checked and passed on, so T must have a one-parameter constructor
            // taking D.
            var unconverted = UniversalEventNotification<T, D>(null, data, checkHandled, checkConnection: false);
            return DynamicConverter.Convert<IClientRequest>(unconverted.ClientRequest, false);
        }
        #endregion

        #region UniversalEventNotificationConvertReturn<T, D>(IFNConnectionInfo connection, D data, bool checkHandled = true)
        /// <summary>
        /// Universal Notifier for event raising that converts the result back into IClient.  Full method 
        /// *This should stop the for loops from being added in all over the place
        /// *Most used for converting to an end-use type such as "Connection", "Project", etc
        /// </summary>
        /// <typeparam name="T">Event to be raised</typeparam>
        /// <typeparam name="D">Data type of the param</typeparam>
        /// <param name="connection">Connection information for the event</param>
        /// <param name="data">The data to be passed</param>
        /// <param name="checkHandled">checks to see if event was handled, throws exception when not (Default = true)</param>
        /// <returns>
        /// IEnumerable typed by dynamic after attempting to convert back from IClient
        /// </returns>
        public static IEnumerable<dynamic> UniversalEventNotificationConvertReturn<T, D>(IFNConnectionInfo connection, D data, bool checkHandled = true) where T : BaseEventArgs
        {
            // Both connection and data must be non-null, and T needs the two-parameter
            // (connection, data) constructor.
            var unconverted = UniversalEventNotification<T, D>(connection, data, checkHandled, checkData: true);
            return DynamicConverter.Convert<IClientRequest>(unconverted.ClientRequest, false);
        }
        #endregion

        #endregion

        #endregion

        #endregion

        #endregion

        #endregion

    }

}
