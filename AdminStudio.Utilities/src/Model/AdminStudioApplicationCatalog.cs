/*
 * Holds application catalog connection settings as four independently settable values: a shared
 * catalog string, an enterprise server URL string and two flags. Nothing here validates or links
 * them.
 */
namespace AdminStudio.Utilities.Model
{
    public class AdminStudioApplicationCatalog
    {
        private string sharedASAppCatalog;
        private string enterpriseServerURL;
        private bool defaultSharedAESURL;
        private bool allowAutomaticAuthentication;

        public string SharedASAppCatalog { get => sharedASAppCatalog; set => sharedASAppCatalog = value; }
        public string EnterpriseServerURL { get => enterpriseServerURL; set => enterpriseServerURL = value; }
        public bool DefaultSharedAESURL { get => defaultSharedAESURL; set => defaultSharedAESURL = value; }
        public bool AllowAutomaticAuthentication { get => allowAutomaticAuthentication; set => allowAutomaticAuthentication = value; }
    }
}
