/*
 * Holds application catalog choices as auto-properties: three strings for catalog, server URL and
 * compatibility database, and two flags.
 */
using Newtonsoft.Json;

namespace AdminStudio.Utilities.Model
{
    public class ApplicationCatalogOptions
    {
        public string DefaultApplicationCatalog { get; set; }
        public string AdminStudioEnterpriseServerURL { get; set; }
        public bool MakeAESURLDefault { get; set; }
        public bool AllowAutomaticAuthentication { get; set; }
        public string CompatibilitySolverDatabase { get; set; }
    }
}
