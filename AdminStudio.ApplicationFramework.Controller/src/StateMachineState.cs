/*
 * Lists the two states a controller state machine can be in, Idle or Waiting, with Idle as the
 * default value zero.
 */
using System.Collections.Concurrent;

using AdminStudio.ApplicationFramework.Controller.Tasks;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using log4net;

namespace AdminStudio.ApplicationFramework.Controller
{
    /// <summary>
    /// State of the state machine
    /// </summary>
    public enum StateMachineState
    {
        Idle,
        Waiting
    }
}
