using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using AdminStudio.ApplicationFramework.SharedObjects;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// Builds the tables of a new, empty catalog: every script of every Upgrade in Upgrade.xml,
	/// in the order the file lists them. The database itself is made beforehand
	/// (CatalogDataLayer.CreateCatalog on master).
	/// </summary>
	public sealed class CatalogCreation : CatalogConstructionBase
	{
		public CatalogCreation(Interfaces.IASDataLayer datalayer, ICatalogAFInterface data, bool ignoreNonFatalErrors = false)
			: base(datalayer, data, ignoreNonFatalErrors)
		{
			_sourceVersion = 0;
			_targetVersion = GetLatestVersionFromXml();
		}

		protected override ICollection<string> GetTargetNodes()
		{
			return XmlElement
				.Element(STR_AdminStudio)
				.Elements(STR_Upgrades)
				.Elements(STR_Upgrade)
				.Elements(STR_SQLServer)
				.Descendants(STR_Script)
				.Select(x => x.Value)
				.ToList();
		}
	}
}
