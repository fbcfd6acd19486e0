/*
 * Deployment data counts as configured only when both the connection name and the server are
 * non-empty; an empty server gives false.
 */
using AdminStudio.ApplicationFramework.SharedObjects;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    static class DistributeTaskExtensions
    {
        public static bool IsConfigured(this IDeploymentData data)
        {
            return !string.IsNullOrEmpty(data.ConnectionName) && !string.IsNullOrEmpty(data.Server);
        }
    }
}
