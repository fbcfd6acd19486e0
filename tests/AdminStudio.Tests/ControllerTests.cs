/*
 * Exercises AFController in two ways: the private static CreateTask must turn each request kind
 * into the task class named for it, checked by type name, and a new controller must load the MSI
 * and EXE plug-ins while leaving the supported import types empty without a licence.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using Xunit;

namespace AdminStudio.Tests
{
	public class ControllerTests
	{
		static readonly FNConnectionInfo Connection = new FNConnectionInfo("Data Source=127.0.0.1,1;Initial Catalog=Demo;User ID=sa;Password=x");

		[Fact]
		public void EachRequestKindTheTransactionManagerSendsReachesItsTask()
		{
			var expected = new Dictionary<RequestType, string>
			{
				{ RequestType.Import, "ImportTask" },
				{ RequestType.PackageTesting, "TestTask" },
				{ RequestType.PackageFix, "FixTask" },
				{ RequestType.SelectiveFix, "FixTask" },
				{ RequestType.Deployment, "DistributeTask" },
				{ RequestType.Connector, "DistributionTreeTask" },
				{ RequestType.ApplicationInformation, "ApplicationInformationTask" },
				{ RequestType.DistributionImport, "DistributionImportTask" },
				{ RequestType.DeploymentTestConnection, "DistributionConnectionTestTask" },
				{ RequestType.SyncToAppPortal, "AppPortalSyncTask" },
				{ RequestType.ExtractFID, "FNMPSyncTask" },
				{ RequestType.ValidateSupportFilesForPackage, "ValidateSupportFilesTask" },
				{ RequestType.ExtractInfo, "ExtractPackageInfoTask" },
				{ RequestType.PluginOptionsUI, "PluginOptionsUITask" },
				{ RequestType.TestPluginInformation, "TestPluginInformationTask" },
				{ RequestType.UpdatePackageFeatures, "UpdatePackageFeaturesTask" },
				{ RequestType.GetDeploymentCustomData, "DeploymentCustomDataTask" },
				{ RequestType.PluginUpgrade, "PluginUpgradeTask" },
				{ RequestType.PackageWrap, "WrapTask" },
			};
			// GetMethod gives null if CreateTask is renamed or stops being non-public and static,
			// and the Invoke below then throws NullReferenceException instead of failing an
			// assert.
			MethodInfo createTask = typeof(AFController).GetMethod("CreateTask", BindingFlags.NonPublic | BindingFlags.Static);
			foreach (var pair in expected)
			{
				var client = new ClientAFInterface(pair.Key, Connection);
				Receipt receipt = client.CreateReceipt(Connection);
				object task = createTask.Invoke(null, new object[] { client, receipt });
				// The message names the task actually reached, so a failure shows which request
				// kind went astray.
				Assert.True(task != null && task.GetType().Name == pair.Value, pair.Key + " reached " + (task == null ? "no task" : task.GetType().Name));
			}

			// Catalog construction is checked apart: it needs a CatalogAFInterface, whose
			// CreateTransaction supplies the receipt, rather than CreateReceipt.
			var catalog = new CatalogAFInterface(RequestType.CatalogConstruction, Connection, new CatalogBuilderData { CatalogName = "Demo" });
			catalog.CreateTransaction();
			Assert.Equal("CatalogTask", createTask.Invoke(null, new object[] { catalog, catalog.Receipt }).GetType().Name);
		}

		[Fact]
		public void ControllerLoadsThePluginsBesideItButRegistersNoneWithoutALicence()
		{
			var controller = new AFController();
			// The controller is stopped at once; the asserts only read what its constructor
			// loaded.
			controller.StopController();

			Assert.Contains(controller.LoadedPlugins, plugin => plugin is global::MsiPlugin.MsiPlugin);
			Assert.Contains(controller.LoadedPlugins, plugin => plugin is global::ExePlugin.ExePlugin);
			Assert.Empty(AFController.SupportedImportTypes);
		}
	}
}
