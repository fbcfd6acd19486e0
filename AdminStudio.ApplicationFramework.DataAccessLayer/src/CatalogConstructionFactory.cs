/*
 * Builds the catalog construction object: CatalogCreation for a new catalog, or CatalogUpgrade
 * when the client reports an upgrade, which always receives true instead of ignoreNonFatalErrors.
 */
namespace AdminStudio.ApplicationFramework.DataAccessLayer
{

	public static class CatalogConstructionFactory
    {
        public static ICatalogConstruction GetCatalogConstruction(CatalogDataLayer dl, SharedObjects.ICatalogAFInterface client, bool ignoreNonFatalErrors = true)
        {
            if (client.IsUpgrade == false)
                return new CatalogCreation(dl, client, ignoreNonFatalErrors);
            return new CatalogUpgrade(dl, client, true);
        }

    }
}
