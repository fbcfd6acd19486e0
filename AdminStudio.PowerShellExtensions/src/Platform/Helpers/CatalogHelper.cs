using System.Collections.Generic;
using System.Linq;

using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.Utilities;

namespace AdminStudio.Platform.Helpers
{
    /// <summary>
    /// The cmdlets' name for the catalog helper of the utilities layer
    /// (AdminStudio.Utilities.Provider.Catalog.CatalogHelper), with the package and group lookups
    /// Get-ASApplicationID and Test-ASConflicts call. Those lookups go to the catalog data layer.
    /// </summary>
    public class CatalogHelper : AdminStudio.Utilities.Provider.Catalog.CatalogHelper
    {
        /// <param name="connectionString">Catalog connection string without the provider prefix.</param>
        public CatalogHelper(string connectionString) : base(connectionString)
        {
        }

        private CatalogDataLayer DataLayer
        {
            get { return new CatalogDataLayer(new FNConnectionInfo(ConnectionString)); }
        }

        /// <summary>
        /// The application (the group row holding the package), or -1.
        /// </summary>
        public int GetApplicationIDForPackage(int packageId)
        {
            return DataLayer.GetApplicationIDForPackage(packageId);
        }

        /// <summary>
        /// The group row that holds the package, or -1.
        /// </summary>
        public int GetGroupIDFromPacakgeID(int packageId)
        {
            return DataLayer.GetApplicationIDForPackage(packageId);
        }

        public IEnumerable<int> GetPackageIDsInGroup(int groupId)
        {
            return DataLayer.GetPackageIdsByGroupId(groupId) ?? Enumerable.Empty<int>();
        }

        /// <summary>
        /// The packages of the group at a catalog path such as "Applications\Office"; none when the
        /// path does not resolve.
        /// </summary>
        public IEnumerable<int> GetPackageIDsInGroup(string groupPath)
        {
            CatalogDataLayer dataLayer = DataLayer;
            int groupId = dataLayer.ResolveGroupPath(groupPath);
            return groupId > 0 ? dataLayer.GetPackageIdsByGroupId(groupId) ?? Enumerable.Empty<int>() : Enumerable.Empty<int>();
        }
    }
}
