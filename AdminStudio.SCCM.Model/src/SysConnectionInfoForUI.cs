/*
 * Carries connection details for display and editing without any XPO session. It holds
 * ServerAuthentication as a bool and adds ApplicationID and ScopeID fields that SysConnectionInfo
 * lacks.
 */
namespace AdminStudio.SCCM.Model
{
    using System;

    public class SysConnectionInfoForUI
    {
        // Properties
        public string Name { get; set; }

        public string Server { get; set; }

        public bool ServerAuthentication { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Object { get; set; }

        public int RowID { get; set; }

        public string ApplicationID { get; set; }

        public string ScopeID { get; set; }
    }
}
