using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities.Provider;
using AdminStudio.Utilities.Provider.Catalog;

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

		/// <summary>
		/// Runs the scripts, then records the software repository the request asks for, with its
		/// proxy password encrypted as the repository options keep it.
		/// </summary>
		public override CatalogConstructionResults Execute()
		{
			CatalogConstructionResults results = base.Execute();
			SoftRepData repository = Data.SoftRepData;
			if (results != CatalogConstructionResults.Success || repository == null || !repository.SoftRepEnabled)
			{
				return results;
			}

			LogAndPostMessage(string.Format("Recording the software repository {0}", repository.Path));
			string connection = Data.Connection.NoProviderConnectionString;
			return new CatalogHelper(connection).SetSoftwareRepository(repository.User, new GeneralUtilities(connection).EncryptString(repository.Password), repository.Path, null)
				? results
				: CatalogConstructionResults.SoftwareRepositoryError;
		}
	}
}
