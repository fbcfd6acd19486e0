using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model.Disconnected;
using PluginInfo;
using static AdminStudio.Logger.Logging;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// Runs the catalog construction scripts that Upgrade.xml lists. The file and the scripts
	/// sit in the folder the request names, else in the Catalog folder beside this assembly:
	/// <code>
	/// &lt;AdminStudio&gt;
	///   &lt;Upgrades&gt;
	///     &lt;Upgrade Target="13286611"&gt;
	///       &lt;SQLServer&gt;&lt;Script&gt;Catalog.sql&lt;/Script&gt;&lt;/SQLServer&gt;
	///     &lt;/Upgrade&gt;
	///   &lt;/Upgrades&gt;
	/// &lt;/AdminStudio&gt;
	/// </code>
	/// Target is the catalog identifier (cssysSchemaInfo.UniqueID) a catalog has once the scripts
	/// of that Upgrade have run. Subclasses pick the scripts (GetTargetNodes); Execute runs them
	/// in order.
	/// </summary>
	public abstract class CatalogConstructionBase : ICatalogConstruction
	{
		protected const string STR_AdminStudio = "AdminStudio";
		protected const string STR_Upgrades = "Upgrades";
		protected const string STR_Upgrade = "Upgrade";
		protected const string STR_SQLServer = "SQLServer";
		protected const string STR_Script = "Script";
		protected const string STR_Target = "Target";

		private const string STR_UpgradeXml = "Upgrade.xml";

		/// <summary>
		/// The catalog identifier the catalog has now (0 for a new catalog) and the one it will
		/// have when the scripts have run.
		/// </summary>
		protected int _sourceVersion;
		protected int _targetVersion;

		private readonly bool _ignoreNonFatalErrors;

		protected CatalogConstructionBase(IASDataLayer datalayer, ICatalogAFInterface data, bool ignoreNonFatalErrors)
		{
			Datalayer = datalayer;
			Data = data;
			_ignoreNonFatalErrors = ignoreNonFatalErrors;

			string upgradeXml = Path.Combine(ScriptDirectory, STR_UpgradeXml);
			if (File.Exists(upgradeXml))
			{
				XmlElement = XDocument.Load(upgradeXml);
			}
		}

		public ICatalogAFInterface Data { get; private set; }

		public IASDataLayer Datalayer { get; private set; }

		public int SqlErrorCount { get; private set; }

		/// <summary>
		/// The folder that holds Upgrade.xml and the scripts it names.
		/// </summary>
		public string ScriptDirectory
		{
			get { return string.IsNullOrEmpty(Data.ScriptPath) ? Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Catalog") : Data.ScriptPath; }
		}

		/// <summary>
		/// Upgrade.xml as a document, so Element(STR_AdminStudio) is its root element; null
		/// when the file is missing.
		/// </summary>
		protected XDocument XmlElement { get; private set; }

		/// <summary>
		/// The script file names to run, in the order they run.
		/// </summary>
		protected abstract ICollection<string> GetTargetNodes();

		/// <summary>
		/// The Target attributes of the Upgrade elements.
		/// </summary>
		protected virtual List<string> GetVersionsFromXml()
		{
			return XmlElement.Element(STR_AdminStudio).Elements(STR_Upgrades).Elements(STR_Upgrade)
				.Attributes(STR_Target).Select(attribute => attribute.Value).ToList();
		}

		/// <summary>
		/// The highest Target in Upgrade.xml, or 0 when the file is missing or lists none.
		/// </summary>
		protected int GetLatestVersionFromXml()
		{
			if (XmlElement == null || XmlElement.Element(STR_AdminStudio) == null)
			{
				return 0;
			}

			return GetVersionsFromXml().Select(version => int.Parse(version)).DefaultIfEmpty(0).Max();
		}

		protected CSSysSchemaInfoDisconnected GetCatalogInformation()
		{
			return ((ICatalogDataLayer)Datalayer).GetCatalogInformation();
		}

		protected bool IsSubscriberCatalog()
		{
			return ((ICatalogDataLayer)Datalayer).IsSubscriberCatalog();
		}

		protected bool CatalogExists()
		{
			return ((ICatalogDataLayer)Datalayer).DoesCatalogExist(Data.Connection.Database);
		}

		/// <summary>
		/// Logs the message and posts it to the client that asked for the construction.
		/// </summary>
		protected void LogAndPostMessage(string message)
		{
			logger.Info(message);

			Guid receiptID = Data.Receipt != null ? Data.Receipt.ReceiptID : Guid.Empty;
			if (receiptID != Guid.Empty)
			{
				EventNexus.Raise(this, new ProviderMessageEventArgs(new TransactionMessage(message, receiptID, TransactionMessageType.Information)));
			}
		}

		/// <summary>
		/// Checks Upgrade.xml and the versions, then runs each script's batches (split on GO) on
		/// the catalog. With ignoreNonFatalErrors a failing batch is counted in SqlErrorCount and
		/// the run goes on; otherwise the first failure stops it with SqlExecutionException.
		/// </summary>
		public virtual CatalogConstructionResults Execute()
		{
			if (XmlElement == null || XmlElement.Element(STR_AdminStudio) == null)
			{
				LogAndPostMessage(string.Format("{0} was not found in {1}", STR_UpgradeXml, ScriptDirectory));
				return CatalogConstructionResults.UpgradeXmlFileNotFound;
			}

			if (_sourceVersion > _targetVersion)
			{
				return CatalogConstructionResults.ClientIsDownLevel;
			}

			List<string> scripts = GetTargetNodes().ToList();
			if (!scripts.Any())
			{
				return Data.IsUpgrade ? CatalogConstructionResults.CatalogUpToDate : CatalogConstructionResults.TargetLevelNotFoundInUpgradeXmlFile;
			}

			List<string> missing = scripts.Where(script => !File.Exists(Path.Combine(ScriptDirectory, script))).ToList();
			if (missing.Any())
			{
				LogAndPostMessage(string.Format("Catalog scripts not found: {0}", string.Join(", ", missing)));
				return CatalogConstructionResults.SqlFilesNotFound;
			}

			CatalogConstructionResults result = CatalogConstructionResults.Success;
			Datalayer.Execute(uow =>
			{
				foreach (string script in scripts)
				{
					LogAndPostMessage(string.Format("Running {0} on catalog {1}", script, Data.Connection.Database));
					List<string> commands = CatalogDataLayer.ParseSqlCommandsString(File.ReadAllText(Path.Combine(ScriptDirectory, script)), Data.IsSubscriberCatalog);
					ISqlExecutionResult executionResult = CatalogDataLayer.ExecuteSqlCommands(uow, commands, command => logger.DebugFormat("Ran: {0}", command), _ignoreNonFatalErrors);
					SqlErrorCount += executionResult.FailedSqlCommands.Count;
					if (executionResult.ExecutionResult != CatalogConstructionResults.Success)
					{
						result = executionResult.ExecutionResult;
						return false;
					}
				}

				return true;
			});

			return result;
		}
	}
}
