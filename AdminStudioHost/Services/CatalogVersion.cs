using System;
using System.Collections.Generic;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model.Disconnected;

namespace AdminStudioHost.Services
{
    /// <summary>
    /// Compares a catalog's identifier (cssysSchemaInfo.UniqueID) with the newest one the
    /// construction scripts in Upgrade.xml lead to. It reads Upgrade.xml and the catalog the way
    /// the upgrade does, and runs no script.
    /// </summary>
    internal sealed class CatalogVersion : CatalogConstructionBase
    {
        public CatalogVersion(CatalogDataLayer dataLayer)
            : base(dataLayer, new CatalogAFInterface(RequestType.CatalogConstruction, dataLayer.Connection, new CatalogBuilderData { IsUpgrade = true, CatalogName = dataLayer.Connection.Database }), false)
        {
        }

        /// <summary>
        /// True when Upgrade.xml names a newer identifier than the catalog has. A catalog that is
        /// newer than the scripts (a down-level host) needs no upgrade from here.
        /// </summary>
        public bool RequiresUpgrade()
        {
            int latest = GetLatestVersionFromXml();
            if (latest == 0)
            {
                throw new InvalidOperationException(string.Format("No catalog version is listed in Upgrade.xml in {0}.", ScriptDirectory));
            }

            CSSysSchemaInfoDisconnected information = GetCatalogInformation();
            if (information == null)
            {
                throw new InvalidOperationException(string.Format("The catalog {0} has no schema information.", Data.Connection.Database));
            }

            return latest > information.UniqueId;
        }

        /// <summary>
        /// Nothing is run from here.
        /// </summary>
        protected override ICollection<string> GetTargetNodes()
        {
            return new List<string>();
        }
    }
}
