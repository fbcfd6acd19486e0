/*
 * Upgrades an existing catalog by picking the upgrade scripts whose version lies between the
 * catalog's current version and the newest version listed in the XML. The constructor fixes both
 * versions once. It reads the target from the XML and the source from the catalog's own
 * information, and it records whether the catalog is a subscriber. Execute first confirms that the
 * catalog exists, then hands over to the base run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    public sealed class CatalogUpgrade : CatalogConstructionBase
    {
        #region Constructor(s)

        public CatalogUpgrade(Interfaces.IASDataLayer datalyer, ICatalogAFInterface data, bool ignoreNonFatalErrors = false)
            : base(datalyer, data, ignoreNonFatalErrors)
        {
            _targetVersion = GetLatestVersionFromXml();

            var catalogInformation = GetCatalogInformation();
            // If no catalog information comes back, _sourceVersion keeps whatever value it already
            // held.
            if (catalogInformation != null)
            {
                _sourceVersion = catalogInformation.UniqueId;
            }

            Data.IsSubscriberCatalog = IsSubscriberCatalog();
        }

        #endregion

        protected override ICollection<string> GetTargetNodes()
        {
            List<string> targetNodes = XmlElement
                                        .Element(STR_AdminStudio)
                                        .Elements(STR_Upgrades)
                                        .Elements(STR_Upgrade)
                                        .Elements(STR_SQLServer)
                                        .Descendants(STR_Script)
                                        .Where(x => ((int)x.Parent.Parent.Attribute(STR_Target)) >= _sourceVersion && ((int)x.Parent.Parent.Attribute(STR_Target)) <= _targetVersion)
                                        .Select(x => x.Value)
                                        .ToList();

            return targetNodes;
        }

        public override CatalogConstructionResults Execute()
        {
            // A missing catalog returns early, so the base run never starts against it.
            if (!CatalogExists())
            {
                LogAndPostMessage(string.Format("The target catalog, {0}, could not be found.", Data.Connection.Database));
                return CatalogConstructionResults.TargetCatalogNotFound;
            }

            CatalogConstructionResults results = base.Execute();

            // Success logs a fixed message; any other result logs its enum description.
            Logger.Logging.logger.Debug(results == CatalogConstructionResults.Success ? "The catalog upgrade request completed successfully" : GeneralUtilities.GetEnumDescription(results));

            return results;
        }

        /// <summary>
        ///  Returns a List of only the "target" attributes from the Upgrade node in Catalog.xml 
        /// </summary>
        protected override List<string> GetVersionsFromXml()
        {
            // Values come back as raw strings in document order, one for each Upgrade element that
            // carries the attribute.
            List<string> versions = XmlElement
                .Element(STR_AdminStudio)
                .Elements(STR_Upgrades)
                .Elements(STR_Upgrade)
                .Attributes(STR_Target)
                .Select(el => el.Value).ToList();

            return versions;
        }
    }
}
