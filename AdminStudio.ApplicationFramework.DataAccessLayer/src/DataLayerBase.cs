using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;

using DevExpress.Xpo;

using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using PluginInfo;
using static AdminStudio.Logger.Logging;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// Base of the catalog and test-engine data layers: the unit-of-work helpers of
	/// DatabaseService over one catalog connection, the receipt that progress messages travel
	/// under, and the bool forms of IASDataLayer, which count true as success (DatabaseService's
	/// generic forms commit when the result equals expectedValue, default(T) unless given).
	/// </summary>
	public abstract class DataLayerBase : DatabaseService, IASDataLayer
	{
		/// <summary>
		/// Whether catalog entries rebuilt from stored package data replace entries of the same
		/// storage name that the import data already holds.
		/// </summary>
		protected bool overwrite = true;

		/// <summary>
		/// addConnectionEvent subscribes AfterConnect, which makes DatabaseService cache one data
		/// layer per connection and raise ConnectionEvent through EventNexus the first time this
		/// process connects to that catalog. Without it each instance gets its own data layer.
		/// </summary>
		protected DataLayerBase(IFNConnectionInfo connection, bool addConnectionEvent, Guid receiptID)
			: base(connection)
		{
			ReceiptID = receiptID;
			if (addConnectionEvent)
			{
				AfterConnect += (sender, connectionInfo) => EventNexus.Raise(this, new ConnectionEvent(connectionInfo));
			}
		}

		protected DataLayerBase(IFNConnectionInfo connection, bool addConnectionEvent)
			: this(connection, addConnectionEvent, Guid.Empty)
		{
		}

		public IFNConnectionInfo Connection
		{
			get { return ConnectionInfo; }
		}

		/// <summary>
		/// Guid.Empty when no client request is waiting on this data layer; no messages are sent
		/// then.
		/// </summary>
		public Guid ReceiptID { get; private set; }

		#region IASDataLayer

		public bool ExecuteInTransaction(GenericFunctionReturnsValueType<bool> function)
		{
			return ExecuteInTransaction<bool>(function, true);
		}

		public bool ExecuteInTransaction(List<GenericFunctionReturnsValueType<bool>> functions)
		{
			return ExecuteInTransaction<bool>(functions, true);
		}

		public bool ExecuteInNestedTransaction(GenericFunctionReturnsValueType<bool> function)
		{
			return ExecuteInNestedTransaction<bool>(function, true);
		}

		/// <summary>
		/// Runs the functions in order on one unit of work without a transaction and stops at the
		/// first that returns false.
		/// </summary>
		public bool Execute(List<GenericFunctionReturnsValueType<bool>> functions)
		{
			using (var uow = new UnitOfWork(DataLayer))
			{
				return functions.All(function => function(uow));
			}
		}

		#endregion

		/// <summary>
		/// Posts an information message to the client waiting on ReceiptID.
		/// </summary>
		protected void SendTransactionMessage(string message)
		{
			if (ReceiptID == Guid.Empty)
			{
				return;
			}

			EventNexus.Raise(this, new ProviderMessageEventArgs(new TransactionMessage(message, ReceiptID, TransactionMessageType.Information)));
		}

		/// <summary>
		/// Hands the action data to the publish action of the plugin with the given id. The data
		/// layer sits below the controller, so it composes the plugins itself, the way the
		/// controller does: every *plugin.dll in the Plugins folder beside the program. Results
		/// are read from the action data; when no such plugin is installed none are added.
		/// </summary>
		protected void ExecutePublishAction(Guid pluginID, PublishActionData actionData)
		{
			var plugin = LoadPlugins().FirstOrDefault(p => p.ID == pluginID) as ISupportPublish;
			if (plugin == null)
			{
				logger.ErrorFormat("No plugin with id {0} that can publish is installed", pluginID);
				SendTransactionMessage(string.Format("No plugin with id {0} that can publish is installed", pluginID));
				return;
			}

			plugin.Publish(null, actionData);
		}

		private static IEnumerable<BasePlugin> LoadPlugins()
		{
			var folder = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"));
			if (!folder.Exists)
			{
				return Enumerable.Empty<BasePlugin>();
			}

			var catalog = new AggregateCatalog();
			foreach (var file in folder.GetFiles("*plugin.dll"))
			{
				try
				{
					var assemblyCatalog = new AssemblyCatalog(Assembly.LoadFrom(file.FullName));
					// Reading the parts loads the types here, so a broken assembly is skipped.
					assemblyCatalog.Parts.ToArray();
					catalog.Catalogs.Add(assemblyCatalog);
				}
				catch (ReflectionTypeLoadException ex)
				{
					logger.Error(ex.Message);
				}
			}

			return new CompositionContainer(catalog).GetExportedValues<BasePlugin>();
		}
	}
}
