using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using AdminStudioServices;
using AdminStudio.Utilities;
using AdminStudio.SCCM.Model.Disconnected;

namespace AdminStudio.Services.Client
{
    /// <summary>
    /// Used for compliance data
    /// </summary>
    public class Compliance
    {
        /// <summary>
        /// The same connection info is passed on every call; each method opens and disposes its own
        /// proxy.
        /// </summary>
        private FNConnectionInfo _connection;
        /// <summary>
        /// Initializes a new instance of the Compliance class
        /// </summary>
        /// <param name="connection">Connection information</param>
        public Compliance(FNConnectionInfo connection)
        {
            _connection = connection;
        }
        /// <summary>
        /// Sets the active compliance level
        /// </summary>
        /// <param name="newLevel">New level</param>
        /// <returns>True if successful; otherwise false</returns>
        public bool SetActiveLevel(int newLevel)
        {
            using (TestCenterServiceProxy ProxyClient = ApplicationFrameworkInterface.GetTestCenterServiceProxy())
            {
                // A failed call throws a FaultException here rather than returning false.
                return ProxyClient.SetActiveComplianceLevel(_connection, newLevel);
            }
        }
        /// <summary>
        /// Retrieves the Tests for a selected Compliance level
        /// </summary>
        /// <param name="level">Compliance Level</param>
        /// <returns>List of Test Disconnected Objects</returns>
        public System.Collections.Generic.List<ASTestDisconnected> GetLevelTests(int level)
        {
            using (TestCenterServiceProxy ProxyClient = ApplicationFrameworkInterface.GetTestCenterServiceProxy())
            {
                // On a service fault the packet's data may be absent, so ToList can throw; no
                // fault check is made first.
                return ProxyClient.GetComplianceLevelTests(_connection, level).response.data.ToList();
            }
        }
        /// <summary>
        /// Retrieves the Compliance level summary information
        /// </summary>
        /// <returns>List of Compliance Disconnected Objects</returns>
        public List<ASTestComplianceDisconnected> GetLevels()
        {
            using (TestCenterServiceProxy ProxyClient = ApplicationFrameworkInterface.GetTestCenterServiceProxy())
            {
                // Returns the packet's list as is; a faulted call is not reported separately from
                // an empty or missing result.
                return ProxyClient.GetTestComplianceLevels(_connection).response.data;
            }
        }
    }
}
