/*
 * Counts a connection as usable when its state is Open, Executing or Fetching; SqlHelper reopens
 * any other state.
 */
using System.Data;

namespace AdminStudio.SCCM.Model
{
    public static class ConnectionStateExtension
    {
        public static bool IsConnected(this ConnectionState state)
        {
            return state == ConnectionState.Open || state == ConnectionState.Executing || state == ConnectionState.Fetching;
        }
    }
}
