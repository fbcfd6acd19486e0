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
            // The cast runs before the null check, so a stored null for a non-nullable T fails
            // here instead of producing default(T).
            var val = (T)row.Values[ordinal];
            return val == null ? default(T) : val;
        }

        public static bool HasDistributionData(this IImportData data)
        {
            // Distribution data counts as present only when the application, deployment and scope
            // IDs are all non-empty.
            return !string.IsNullOrEmpty(data.CMApplicationID) && !string.IsNullOrEmpty(data.CMDeploymentID) && !string.IsNullOrEmpty(data.CMScopeID);
        }
    }
}
