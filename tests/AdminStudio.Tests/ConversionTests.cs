using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.Controller.Tasks;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Platform.Core;
using PluginInfo;
using Xunit;

namespace AdminStudio.Tests
{
	public class ConversionTests : IClassFixture<CatalogFixture>, IDisposable
	{
		readonly string _folder = Path.Combine(Path.GetTempPath(), "ConversionTests." + Guid.NewGuid().ToString("N"));
		readonly CatalogFixture _catalog;

		public ConversionTests(CatalogFixture catalog)
		{
			_catalog = catalog;
			Directory.CreateDirectory(_folder);
		}

		/// <summary>
		/// The controller with the plug-ins beside it, their catalog rows written as on connecting,
		/// and a package of the MSI plug-in in the catalog.
		/// </summary>
		AFController Controller(out int packageId)
		{
			var controller = new AFController();
			controller.StopController();
			controller.UpdatePluginType(_catalog.Connection);
			var data = new PluginImport(Write("app.msi"), false) { ProductName = "Demo App", ProductVersion = "1.0", Manufacturer = "Demo Corp", GroupPath = "Apps" };
			packageId = new CatalogDataLayer(_catalog.Connection).ImportPackage(new Guid("D0CC83B7-2B04-438f-8F8F-0C57D6B3AB1B"), data);
			return controller;
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		string Write(string name)
		{
			string path = Path.Combine(_folder, name);
			File.WriteAllText(path, string.Empty);
			return path;
		}

		[Fact]
		public void ConverterProjectKeepsEachPackageWithItsOptionsAndWhereItsOutputGoes()
		{
			string project = Write("project.aacx"), msi = Write("app.msi"), exe = Write("setup.exe");
			string message = null;
			var first = new ApplicationConverter(project);
			first.SetCommandLine("/qn");
			first.SetTransformsList(new List<string> { "fix.mst" });
			Assert.True(first.AddPackage(msi, true, ref message));
			Assert.True(first.AddPackage(exe, false, ref message));
			Assert.True(new ApplicationConverter(project).AddPackage(exe, false, ref message));
			Assert.Contains("2 package(s)", message);
			Assert.False(first.AddPackage(Path.Combine(_folder, "none.msi"), false, ref message));
			Assert.Contains("Could not find", message);

			var messages = new List<string>();
			var run = new ApplicationConverter(project);
			run.SetOutputTechOptions(enOutputTech.AppV | enOutputTech.Msix);
			run.SetOutputPath(Path.Combine(_folder, "out"));
			run.On_ConverterMessage += messages.Add;
			Assert.False(run.ConvertUsingAACFile(project, true));

			XElement[] packages = XDocument.Load(project).Descendants("Package").ToArray();
			Assert.Equal(new[] { msi, exe }, packages.Select(p => (string)p.Attribute("Path")));
			Assert.Equal("/qn", (string)packages[0].Attribute("CommandLine"));
			Assert.Equal("fix.mst", (string)packages[0].Element("Transform"));
			Assert.Null(packages[1].Attribute("CommandLine"));
			Assert.Equal(new[] { Path.Combine(_folder, "out", "setup", "App-VPackage"), Path.Combine(_folder, "out", "setup", "Msix") }, packages[1].Elements("Output").Select(o => o.Value));
			Assert.Equal(2, messages.Count(m => m.Contains(msi) || m.Contains(exe)));

			Assert.True(first.AddPackage(exe, true, ref message));
			Assert.Single(XDocument.Load(project).Descendants("Package"));
		}

		[Fact]
		public void CatalogPackageIsHandedToTheConversionPluginTheControllerLoaded()
		{
			int packageId;
			AFController controller = Controller(out packageId);
			Assert.True(packageId > 0, "no package row");
			AvailablePlugins plugin = controller.AvailablePlugins.Single(p => p.SupportsInterface(typeof(ISupportDeploymentTypeConversion)));
			var target = plugin.ConversionInfoList.First(c => c.Source.Extension == ".msi").TargetInfoList.Single();
			var request = new AACDeploymentTypeConversionRequest(packageId, new ConversionTargetInfo(target.Extension, target.Name, target.Description, target.AssociatedPluginID, target.TargetType)) { AACSettings = Write("settings.aacx") };
			var client = new GenericAFInterface<DeploymentTypeConversionRequest>(RequestType.AutomatedApplicationConverter, _catalog.Connection, request);
			AFController.Manager.TrackChildReceipts(client.Receipt);
			new PackageConversionTask(client, client.Receipt).RunTask(plugin.GetInstance(controller), plugin);

			Receipt receipt = AFController.Manager.FindReceipt(client.Receipt.ReceiptID);
			var messages = receipt.Messages.Select(m => m.Text).ToList();
			Assert.Equal(TransactionState.Error, receipt.State);
			Assert.Contains(messages, m => m.StartsWith(Path.Combine(_folder, "app.msi") + ": no virtual machine") && m.Contains(request.AACSettings));
			Assert.Contains("Package failed to convert!", messages);
		}
	}
}
