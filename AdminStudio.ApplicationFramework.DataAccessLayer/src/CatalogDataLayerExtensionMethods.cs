using AdminStudio.SCCM.Model.Disconnected;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using AdminStudio.DeploymentTypeHelpers;
using DevExpress.Xpo.DB;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    internal static class CatalogDataLayerExtensionMethods
    {
        public static T SafeGetValue<T>(this SelectStatementResultRow row, int ordinal)
        {
            // The null check runs before the cast, so a stored null or DBNull produces
            // default(T) even for a non-nullable T.
            var val = row.Values[ordinal];
            return val == null || val is System.DBNull ? default(T) : (T)val;
        }

        public static bool HasDistributionData(this IImportData data)
        {
            // Distribution data counts as present only when the application, deployment and scope
            // IDs are all non-empty.
            return !string.IsNullOrEmpty(data.CMApplicationID) && !string.IsNullOrEmpty(data.CMDeploymentID) && !string.IsNullOrEmpty(data.CMScopeID);
        }
    }
}
