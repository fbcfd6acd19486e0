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
using AdminStudio.DeploymentTypeHelpers;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using PluginInfo;
using Xunit;

namespace AdminStudio.Tests
{
	public class ConversionTests : IClassFixture<CatalogFixture>, IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
		/// deletes it.
		/// </summary>
		readonly string _folder = Path.Combine(Path.GetTempPath(), "ConversionTests." + Guid.NewGuid().ToString("N"));
		readonly CatalogFixture _catalog;

		public ConversionTests(CatalogFixture catalog)
		{
			_catalog = catalog;
			Directory.CreateDirectory(_folder);
		}

		/// <summary>The controller with the plug-ins beside it, their catalog rows written as on connecting.</summary>
		AFController Controller()
		{
			var controller = new AFController();
			controller.StopController();
			// UpdatePluginType writes the loaded plug-ins' rows into the catalog, which the later
			// lookups by plug-in id depend on.
			controller.UpdatePluginType(_catalog.Connection);
			return controller;
		}

		/// <summary>A package row of the file (App-V for .sft) in the group, as the MSI plug-in's import stores it.</summary>
		int Row(string file, string group)
		{
			var data = new PluginImport(file, false) { ProductName = Path.GetFileNameWithoutExtension(file), ProductVersion = "1.0", Manufacturer = "Demo Corp", GroupPath = group };
			// Only .sft files are typed App-V. Every other file keeps PluginImport's default type.
			if (file.EndsWith(".sft"))
				data.PkgType = (int)PackageType.eptAppV;
			return new CatalogDataLayer(_catalog.Connection).ImportPackage(new Guid("D0CC83B7-2B04-438f-8F8F-0C57D6B3AB1B"), data);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		string Write(string name)
		{
			string path = Path.Combine(_folder, name);
			// The files are empty because only their existence and paths matter here.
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
			// A second converter on the same project adds to the existing file. Adding the same
			// path again does not duplicate it, so the project still holds 2 packages.
			Assert.True(new ApplicationConverter(project).AddPackage(exe, false, ref message));
			Assert.Contains("2 package(s)", message);
			// A missing file is refused with a "Could not find" message.
			Assert.False(first.AddPackage(Path.Combine(_folder, "none.msi"), false, ref message));
			Assert.Contains("Could not find", message);

			var messages = new List<string>();
			var run = new ApplicationConverter(project);
			run.SetOutputTechOptions(enOutputTech.AppV | enOutputTech.Msix);
			run.SetOutputPath(Path.Combine(_folder, "out"));
			run.On_ConverterMessage += messages.Add;
			// Conversion fails here, but it still writes each package's outputs into the project
			// and reports one message per package.
			Assert.False(run.ConvertUsingAACFile(project, true));

			XElement[] packages = XDocument.Load(project).Descendants("Package").ToArray();
			Assert.Equal(new[] { msi, exe }, packages.Select(p => (string)p.Attribute("Path")));
			Assert.Equal("/qn", (string)packages[0].Attribute("CommandLine"));
			Assert.Equal("fix.mst", (string)packages[0].Element("Transform"));
			// A package added with false gets neither the command line nor the transforms.
			Assert.Null(packages[1].Attribute("CommandLine"));
			Assert.Equal(new[] { Path.Combine(_folder, "out", "setup", "App-VPackage"), Path.Combine(_folder, "out", "setup", "Msix") }, packages[1].Elements("Output").Select(o => o.Value));
			Assert.Equal(2, messages.Count(m => m.Contains(msi) || m.Contains(exe)));

			// After this call through the first converter, the project holds a single Package.
			Assert.True(first.AddPackage(exe, true, ref message));
			Assert.Single(XDocument.Load(project).Descendants("Package"));
		}

		[Fact]
		public void CatalogPackageIsHandedToTheConversionPluginTheControllerLoaded()
		{
			AFController controller = Controller();
			int packageId = Row(Write("app.msi"), "Apps");
			AvailablePlugins plugin = controller.AvailablePlugins.Single(p => p.SupportsInterface(typeof(ISupportDeploymentTypeConversion)));
			var target = plugin.ConversionInfoList.First(c => c.Source.Extension == ".msi").TargetInfoList.Single();
			var request = new AACDeploymentTypeConversionRequest(packageId, new ConversionTargetInfo(target.Extension, target.Name, target.Description, target.AssociatedPluginID, target.TargetType)) { AACSettings = Write("settings.aacx") };
			var client = new GenericAFInterface<DeploymentTypeConversionRequest>(RequestType.AutomatedApplicationConverter, _catalog.Connection, request);
			// The receipt is tracked before the task runs, so FindReceipt can return it
			// afterwards.
			AFController.Manager.TrackChildReceipts(client.Receipt);
			new PackageConversionTask(client, client.Receipt).RunTask(plugin.GetInstance(controller), plugin);

			Receipt receipt = AFController.Manager.FindReceipt(client.Receipt.ReceiptID);
			var messages = receipt.Messages.Select(m => m.Text).ToList();
			Assert.Equal(TransactionState.Error, receipt.State);
			// The failure message starts with the package path and names the settings file.
			Assert.Contains(messages, m => m.StartsWith(Path.Combine(_folder, "app.msi") + ": no virtual machine") && m.Contains(request.AACSettings));
			Assert.Contains("Package failed to convert!", messages);
		}

		[Fact]
		public void LoadedPluginsOptionsAreStoredFromItsOptionsPageAndOneIsChanged()
		{
			AFController controller = Controller();
			string plugin = controller.AvailablePlugins.Single(p => p.SupportsInterface(typeof(ISupportPluginOptions))).ID.ToString();
			// ApplicationInterface takes the string without its provider prefix. Substring removes
			// exactly that prefix by length, so the string must begin with it.
			var options = new ApplicationInterface(_catalog.Server.ConnectionString("Demo").Substring("PROVIDER=SQLNCLI11;".Length));

			Assert.Contains("\"Property\":\"OutputPath\"", options.ASGetPluginOptions(plugin));
			Assert.Equal("True", options.ASSetPluginOptions(plugin, "OutputPath", "/srv/converted"));
			// Setting an option name the plug-in does not have returns "Null" rather than "True".
			Assert.Equal("Null", options.ASSetPluginOptions(plugin, "NoSuchOption", "x"));
			// Registering the plug-ins again keeps the stored option value instead of resetting
			// it.
			controller.UpdatePluginType(_catalog.Connection);
			var dataLayer = new CatalogDataLayer(_catalog.Connection);
			Assert.Equal("/srv/converted", dataLayer.GetPluginProperty("Options", "OutputPath", dataLayer.GetPluginRowIdByPluginId(new Guid(plugin))));
		}

		[Fact]
		public void AppVUpgradeRecordsEachConvertedPackageAndLeavesAFailedOne()
		{
			// A converter module of the test's own: it writes the App-V 5 package, or fails for a
			// folder named "broken".
			string modules = Path.Combine(_folder, "powershell", "Modules", "AppvPkgConverter");
			Directory.CreateDirectory(modules);
			File.WriteAllText(Path.Combine(modules, "AppvPkgConverter.psm1"), string.Join("\n",
				"function ConvertFrom-AppvLegacyPackage { param($SourcePath, $DestinationPath)",
				"  if ($SourcePath -like '*broken') { throw \"can't read $SourcePath\" }",
				"  Set-Content (Join-Path $DestinationPath 'viewer.appv') 'appv' }"));
			// Controller() is called only for the plug-in rows it writes. The controller itself is
			// discarded.
			Controller();
			Directory.CreateDirectory(Path.Combine(_folder, "good"));
			Directory.CreateDirectory(Path.Combine(_folder, "broken"));
			int good = Row(Write(Path.Combine("good", "viewer.sft")), "Legacy"), broken = Row(Write(Path.Combine("broken", "old.sft")), "Legacy");
			var dataLayer = new CatalogDataLayer(_catalog.Connection);

			// pwsh looks first in the user's modules, under XDG_DATA_HOME.
			string path = Environment.GetEnvironmentVariable("PATH"), data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			// Environment variables are process-wide, so both are restored in finally, even when
			// the upgrade throws.
			Environment.SetEnvironmentVariable("PATH", "/opt/pwsh" + Path.PathSeparator + path);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", _folder);
			var helper = new AppVHelper();
			try
			{
				helper.BulkUpgradeAppV4xTo5AndReimport(dataLayer.ResolveGroupPath("Legacy"), "Upgraded", _catalog.Server.ConnectionString("Demo"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
			}

			ASCMPackage upgraded = dataLayer.GetASCMPackageByID(good), failed = dataLayer.GetASCMPackageByID(broken);
			// The converted package is written to an AppV5 folder beside its source. The comment
			// passed to the upgrade is stored on the package.
			Assert.Equal(Path.Combine(_folder, "good", "AppV5", "viewer.appv"), upgraded.FileName);
			Assert.Equal("Upgraded", upgraded.Comments);
			// A package that fails to convert keeps its original file. The error is collected in
			// ErrorString, and the other packages still upgrade.
			Assert.Equal(Path.Combine(_folder, "broken", "old.sft"), failed.FileName);
			Assert.Contains("can't read", helper.ErrorString);
		}
	}
}
