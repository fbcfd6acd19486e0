/*
 * Holds a fixed set of five catalog construction results that call for deletion on failure;
 * contains reports whether a result is one of them.
 */
using System.Collections.Generic;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    public static class DeleteOnFailResults
    {
        static List<CatalogConstructionResults> results;
        static DeleteOnFailResults()
        {
            // The list is filled once, in the static constructor; any result not added here makes
            // contains return false.
            results = new List<CatalogConstructionResults>();
            results.Add(CatalogConstructionResults.GeneralFailure);
            results.Add(CatalogConstructionResults.UpgradeXmlFileNotFound);
            results.Add(CatalogConstructionResults.SqlFilesNotFound);
            results.Add(CatalogConstructionResults.SqlExecutionException);
            results.Add(CatalogConstructionResults.SoftwareRepositoryError);
        }

        public static bool contains(CatalogConstructionResults result)
        {
            return results.Contains(result);
        }
    }
}
