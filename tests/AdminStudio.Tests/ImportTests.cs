using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.Controller.Tasks;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Model;
using AdminStudio.Utilities.PluginHelpers;
using AdminStudio.Utilities.Provider;
using AdminStudio.SCCM.Model;
using Microsoft.Deployment.WindowsInstaller;
using PluginInfo;
using Xunit;

namespace AdminStudio.Tests
{
	/// <summary>
	/// The controller as the host runs it, here in the test process, for the jobs it starts only
	/// behind its licence checks (ImportTask.ReadyTask's evaluation query, Licensing.ValidPluginLicense),
	/// which refuse on this machine. Its request loop is stopped; a request the transaction manager
	/// queues is taken here and started as StartTasks starts it once both checks have passed, with
	/// the plug-in the controller loaded, and the controller's import types are those it lists then.
	/// </summary>
	public static class BehindLicence
	{
		static readonly Lazy<AFController> _controller = new Lazy<AFController>(() =>
		{
			var controller = new AFController();
			controller.StopController();
			return controller;
		});

		public static AFController Controller
		{
			get
			{
				// GatherSupportedTypes' import list, as it reads when the licence passes.
				List<SupportedPlugin> importTypes = _controller.Value.AvailablePlugins
					.Where(x => x.SupportedAction == AFActionType.Import && x.SupportedInterfaces.Contains(typeof(ISupportImport).Name))
					.Select(x => new SupportedPlugin(x.PluginName, x.Description, x.FileExtensions, x.Icon, x.PluginVersion, x.SupportData, x.SupportedAction, x.ID, x.SupportedInterfaces))
					.ToList();
				typeof(AFController).GetField("_supportedImportTypes", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, importTypes);
				return _controller.Value;
			}
		}

		/// <summary>
		/// Builds a catalog on the host's SQL Server stand-in with the controller in place, so the
		/// catalog's first plug-in update runs the plug-ins' catalog scripts.
		/// </summary>
		public static FNConnectionInfo BuildCatalog(HostFixture host, string name)
		{
			Assert.NotNull(Controller);
			var connection = new FNConnectionInfo(host.ConnectionString.Replace("Demo", name));
			var client = new CatalogAFInterface(RequestType.CatalogConstruction, connection, new CatalogBuilderData { CatalogName = name });
			client.CreateTransaction();
			Assert.Equal(CatalogConstructionResults.Success, new CatalogTask(client, client.Receipt).BuildCatalog(client));
			return connection;
		}

		/// <summary>
		/// Imports one file as the host's Import operation hands it on, and the imports its task
		/// queues in turn (a suite's packages); returns the file's final receipt. Other queued
		/// requests (the test after import) are left unrun.
		/// </summary>
		public static Receipt Import(FNConnectionInfo connection, string path, string groupPath, Hashtable metadata = null)
		{
			var item = new ImportItem { Path = path, GroupPath = groupPath, Metadata = metadata ?? new Hashtable(), EnforceDuplicateDetection = true };
			IClientRequest request = EventNexus.UniversalEventNotification<ImportEventArgs, List<IImportItem>>(connection, new List<IImportItem> { item }).ClientRequest.Single();
			RunQueuedImports();
			return AFController.Manager.FindReceipt(request.Receipt.ReceiptID);
		}

		/// <summary>
		/// Starts the queued import requests and those their tasks queue in turn (a suite's
		/// packages), and waits for them; other queued requests (the test after import) are
		/// cancelled unrun, and those whose receipt the controller doesn't keep (other tests') dropped.
		/// </summary>
		public static void RunQueuedImports()
		{
			var started = new List<Receipt>();
			for (int i = 0; i < 1200 && (RequestQueue.QueueCount > 0 || started.Any(r => AFController.Manager.FindReceipt(r.ReceiptID).State.PendingState())); i++)
			{
				IClientAFInterface client = RequestQueue.GetRequest();
				if (client != null && client.RequestedAction == RequestType.Import)
					started.AddRange(Start(client));
				else if (client != null && ((System.Collections.Concurrent.ConcurrentDictionary<Guid, Receipt>)typeof(TransactionManager)
					.GetField("_receipts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AFController.Manager)).ContainsKey(client.Request.Receipt.ReceiptID))
					AFController.Manager.UpdateReceipt(client.Request.Receipt, r => r.ChangeState(TransactionState.Cancelled));
				else
					Thread.Sleep(100);
			}
		}

		/// <summary>StartTasks' plug-in search and start for each item of a request (a task of no plug-in starts without one).</summary>
		public static IEnumerable<Receipt> Start(IClientAFInterface client)
		{
			Receipt request = client.Request.Receipt;
			foreach (Receipt receipt in ClientAFInterface.IsGroup(request) ? request.ChildReceipts : new List<Receipt> { request })
			{
				var task = (ITask)typeof(AFController).GetMethod("CreateTask", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { client, receipt });
				AvailablePlugins plugin = Controller.AvailablePlugins.Where(task.SupportedPlugin).OrderBy(x => x.Priority)
					.FirstOrDefault(x => x.GetInstance(Controller).ValidateTarget(receipt.FileName));
				if (plugin == null && task.IsPluginType())
					continue;
				typeof(AFController).GetMethod("StartLongRunningTask", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(Controller, new object[] { task, plugin?.GetInstance(Controller), plugin, receipt });
				yield return receipt;
			}
		}

		/// <summary>
		/// The queued request the transaction manager made for the given one; those queued before
		/// it (the test after an import) are cancelled unrun.
		/// </summary>
		public static IClientAFInterface Take(IClientRequest request)
		{
			IClientAFInterface client;
			while ((client = RequestQueue.GetRequest()) != null && client.Request.Receipt.ReceiptID != request.Receipt.ReceiptID)
				AFController.Manager.UpdateReceipt(client.Request.Receipt, r => r.ChangeState(TransactionState.Cancelled));
			Assert.NotNull(client);
			return client;
		}

		public static Receipt WaitFor(Receipt receipt)
		{
			for (int i = 0; i < 1200 && AFController.Manager.FindReceipt(receipt.ReceiptID).State.PendingState(); i++)
				Thread.Sleep(100);
			return AFController.Manager.FindReceipt(receipt.ReceiptID);
		}

		/// <summary>The first column of the first row the query returns.</summary>
		public static object Scalar(FNConnectionInfo connection, string sql)
		{
			object value = null;
			((IASDataLayer)new CatalogDataLayer(connection)).Execute(session =>
			{
				value = session.ExecuteScalar(sql);
				return true;
			});
			return value;
		}
	}

	/// <summary>The host started, with catalog "Imports" built by the controller behind the licence.</summary>
	public sealed class ImportFixture : IDisposable
	{
		public ImportFixture()
		{
			Host = new HostFixture();
			Connection = BehindLicence.BuildCatalog(Host, "Imports");
			Folder = Path.Combine(Host.RunFolder, "packages");
			Directory.CreateDirectory(Folder);
		}

		public HostFixture Host { get; }

		public FNConnectionInfo Connection { get; }

		/// <summary>Where the tests make their packages.</summary>
		public string Folder { get; }

		public void Dispose()
		{
			Host.Dispose();
		}
	}

	public class ImportTests : IClassFixture<ImportFixture>
	{
		readonly ImportFixture _fixture;

		public ImportTests(ImportFixture fixture)
		{
			_fixture = fixture;
		}

		object Scalar(string sql)
		{
			return BehindLicence.Scalar(_fixture.Connection, sql);
		}

		[Fact]
		public void MsiImportLandsInTheCatalogRowsTheHostShows()
		{
			string folder = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "msi")).FullName;
			string msi = PluginTests.BuildMsi(folder, "demo.msi", "Demo App", "2.5.1", "{6F9A3C2E-1D4B-4E8A-9C7F-2B5D8E1A4C36}");

			Receipt receipt = BehindLicence.Import(_fixture.Connection, msi, "Apps");

			Assert.Equal(TransactionState.Succeeded, receipt.State);
			int id = receipt.PackageID;
			Assert.True(id > 0);
			Assert.Equal("Demo App", Scalar("select a.Name from ASCMDeploymentType d join ASCMApplication a on a.OID = d.Application where d.Package = " + id));
			Assert.Equal("demo.msi", Scalar("select Path from cstblSetupFiles where PkgRowID_ = " + id));
			// The plug-in's own tables, which its catalog script made.
			Assert.Equal(@"[ProgramFilesFolder]Demo App\app.exe", Scalar("select FilePath from csmsiFile where PkgRowID_ = " + id));
			Assert.Equal(@"[ProgramFilesFolder]Demo App\", Scalar("select csFullPath from csmsiDirectory where Directory = 'INSTALLDIR' and PkgRowID_ = " + id));

			string output = _fixture.Host.Pwsh(string.Join("\n",
				"$afi = [AdminStudio.Services.Client.ApplicationFrameworkInterface]::new($cs.Replace('Demo', 'Imports'))",
				"$afi.GetPackage(" + id + ") | ForEach-Object { 'package: ' + $_.ProductName + ' ' + $_.ProductVersion + ' ' + $_.Manufacturer }"));
			Assert.Contains("package: Demo App 2.5.1 Demo Corp", output);
		}

		[Fact]
		public void MsiIsImportedWithItsPatchApplied()
		{
			const string product = "{7B3E9D21-4C5A-4F68-8E1B-3A2C9D7F6E50}";
			string folder = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "patched")).FullName;
			string msi = PluginTests.BuildMsi(folder, "app.msi", "Patched App", "1.0.0", product);
			string work = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "patch-work")).FullName;
			string patch = BuildPatch(msi, PluginTests.BuildMsi(work, "app.msi", "Patched App", "1.0.1", product), product, Path.Combine(folder, "fix.msp"));

			Receipt receipt = BehindLicence.Import(_fixture.Connection, msi, "Apps", new Hashtable { { "Patches", patch } });

			Assert.Equal(TransactionState.Succeeded, receipt.State);
			int id = receipt.PackageID;
			Assert.Equal("1.0.1", Scalar("select ProductVersion from cstblPackage where RowID = " + id));
			Assert.Equal("1.0.1", Scalar("select Value from csmsiProperty where Property = 'ProductVersion' and PkgRowID_ = " + id));
			Assert.Equal(patch, Scalar("select OriginalPatchLocation from cstblPatchFile where PkgRowID_ = " + id));
		}

		[DllImport("libmsi.so.0")] static extern IntPtr libmsi_database_new(string path, uint flags, string persist, out IntPtr error);
		[DllImport("libmsi.so.0")] static extern IntPtr libmsi_query_new(IntPtr database, string query, out IntPtr error);
		[DllImport("libmsi.so.0")] static extern IntPtr libmsi_record_new(uint count);
		[DllImport("libmsi.so.0")] static extern bool libmsi_record_set_string(IntPtr record, uint field, string value);
		[DllImport("libmsi.so.0")] static extern bool libmsi_record_load_stream(IntPtr record, uint field, string file);
		[DllImport("libmsi.so.0")] static extern bool libmsi_query_execute(IntPtr query, IntPtr record, out IntPtr error);
		[DllImport("libmsi.so.0")] static extern bool libmsi_database_commit(IntPtr database, out IntPtr error);
		[DllImport("libgobject-2.0.so.0")] static extern void g_object_unref(IntPtr instance);

		/// <summary>
		/// A patch as Windows Installer lays one out: the transform from the old package to the new
		/// one as its sub-storage (a _Storages row), named by the summary's Last Saved By, with the
		/// product as its target (Template).
		/// </summary>
		static string BuildPatch(string oldMsi, string newMsi, string productCode, string patch)
		{
			string transform = Path.ChangeExtension(newMsi, ".mst");
			using (var target = new Database(newMsi))
			using (var reference = new Database(oldMsi))
			{
				Assert.True(target.GenerateTransform(reference, transform));
				target.CreateTransformSummaryInfo(reference, transform, TransformErrors.None, TransformValidations.Product);
			}
			PluginTests.Run("msibuild", string.Format("\"{0}\" -s Patch \"Demo Corp\" \"{1}\" \"{2}\"", patch, productCode, Guid.NewGuid().ToString("B")));
			IntPtr error, database = libmsi_database_new(patch, 4, null, out error);
			IntPtr query = libmsi_query_new(database, "INSERT INTO `_Storages` (`Name`, `Data`) VALUES (?, ?)", out error);
			IntPtr record = libmsi_record_new(2);
			libmsi_record_set_string(record, 1, "RTM");
			Assert.True(libmsi_record_load_stream(record, 2, transform) && libmsi_query_execute(query, record, out error) && libmsi_database_commit(database, out error));
			foreach (IntPtr instance in new[] { record, query, database })
				g_object_unref(instance);
			using (var summary = new SummaryInfo(patch, true))
			{
				summary.LastSavedBy = "RTM";
				summary.Persist();
			}
			return patch;
		}

		[Fact]
		public void SetupExeIsImportedWithThePackageInsideIt()
		{
			// A self-extracting setup: an executable image with a zip of setup.ini and the
			// Windows Installer package it names appended.
			string work = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "exe-work")).FullName;
			string inner = PluginTests.BuildMsi(work, "inner.msi", "Inner App", "3.1.0", "{5B1D6E8A-2C4F-4A9B-8E3D-7F0A1C2B3D4E}");
			File.WriteAllText(Path.Combine(work, "setup.ini"), "[Startup]\r\nPackageName=inner.msi\r\n");
			string zip = Path.Combine(work, "payload.zip");
			PluginTests.Run("7z", string.Format("a -tzip \"{0}\" \"{1}\" \"{2}\"", zip, Path.Combine(work, "setup.ini"), inner));
			string exe = Path.Combine(Directory.CreateDirectory(Path.Combine(_fixture.Folder, "exe")).FullName, "setup.exe");
			File.WriteAllBytes(exe, PluginTests.PortableExecutable(".rsrc", "resources").Concat(File.ReadAllBytes(zip)).ToArray());

			Receipt receipt = BehindLicence.Import(_fixture.Connection, exe, "Apps");

			Assert.Equal(TransactionState.Succeeded, receipt.State);
			int id = receipt.PackageID;
			Assert.Equal("Inner App", Scalar("select ProductName from cstblPackage where RowID = " + id));
			Assert.Equal(ExeHelper.ExeType.MSI_Exe.GetEnumDescription(), Scalar("select EntityValue from ASCMPackageData where StorageName = 'csExePackageType' and PkgRowID_ = " + id));
			// The package inside, unpacked, is the setup's bundled package, imported from the
			// unpacked folder as a package of its own; the folder is let go afterwards.
			string unpacked = (string)Scalar("select FileName from ASCMSuitePackages where ParentPkgRowID_ = " + id);
			Assert.EndsWith("inner.msi", unpacked);
			int child = Convert.ToInt32(Scalar("select PkgRowID_ from ASCMSuitePackages where ParentPkgRowID_ = " + id));
			Assert.Equal("inner.msi", Scalar("select Path from cstblSetupFiles where PkgRowID_ = " + child));
			Assert.False(File.Exists(unpacked));
			string bundled = _fixture.Host.Pwsh("[AdminStudio.Platform.Core.ApplicationInterface]::new($cs.Replace('Demo', 'Imports')).GetBundledPackages(" + id + ")");
			Assert.Contains("\"PackageId\":" + child + ",", bundled);

			// A setup of no kind the helper knows, and without a name of its own: the plug-in's
			// section scan tells its kind, its file names its application.
			string nsis = Path.Combine(Directory.CreateDirectory(Path.Combine(_fixture.Folder, "nsis")).FullName, "tool-setup.exe");
			File.WriteAllBytes(nsis, PluginTests.PortableExecutable(".ndata", "Nullsoft Install System v3.08"));
			receipt = BehindLicence.Import(_fixture.Connection, nsis, "Apps");
			Assert.Equal(TransactionState.Succeeded, receipt.State);
			Assert.Equal("tool-setup", Scalar("select g.GroupName from ASCMDeploymentType d join ASCMApplication a on a.OID = d.Application join cstblGroups g on g.RowID = a.Group_ where d.Package = " + receipt.PackageID));
		}

		[Fact]
		public void PackageOfAnOlderPluginVersionIsUpgradedThroughTheHost()
		{
			string folder = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "upgrade")).FullName;
			string msi = PluginTests.BuildMsi(folder, "old.msi", "Old App", "1.0.0", "{2E7C9A14-6B3D-4F58-A1C2-9D8E7F6A5B4C}");
			int id = BehindLicence.Import(_fixture.Connection, msi, "Apps").PackageID;
			// The catalog as an older MSI plug-in left it; the controller meets the newer one when
			// it registers the plug-in types for the catalog.
			Scalar("update ASCMSupportedPackageTypes set PluginVersion = '4.0' where PluginID = 'D0CC83B7-2B04-438F-8F8F-0C57D6B3AB1B'");
			BehindLicence.Controller.UpdatePluginType(_fixture.Connection);
			Assert.Equal("Created", Scalar("select UpgradeStatus from ASPluginUpgradeRequest where PluginVersion = '4.0' and PkgRowId_ = " + id));

			// What Invoke-ASUpdatePackage's worker calls, and its status loop.
			string output = _fixture.Host.Pwsh(string.Join("\n",
				"$afiType = [AdminStudio.Services.Client.ApplicationFrameworkInterface]",
				"$imports = $cs.Replace('Demo', 'Imports')",
				"$data = [AdminStudio.ApplicationFramework.SharedObjects.UpgradeData]::new()",
				"$data.PackageId = " + id,
				"$data.UpgradeType = 'FeatureUpdate'",
				"$receipt = $afiType::new($imports).InvokePluginUpgrade($imports, $data)[0].Receipt",
				"for ($i = 0; $i -lt 240 -and $receipt.State -le [AdminStudio.ApplicationFramework.SharedObjects.TransactionState]::Running; $i++) { Start-Sleep -Milliseconds 250; $receipt = $afiType::PollReceipt($receipt) }",
				"'upgrade: ' + $receipt.State + ' ' + $receipt.FileName"));
			Assert.Contains("upgrade: Succeeded " + msi, output);
		}

		[Fact]
		public void PowerShellWrapFillsTheTemplateThroughTheHost()
		{
			string folder = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "wrap")).FullName;
			string msi = PluginTests.BuildMsi(folder, "wrapme.msi", "Wrap App", "4.2.0", "{8C3A5E71-9D2B-4C6F-B0A1-E2D3C4B5A697}");
			int id = BehindLicence.Import(_fixture.Connection, msi, "Apps").PackageID;
			string template = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "template", "AppDeployToolkit")).Parent.FullName;
			File.WriteAllText(Path.Combine(template, "AppDeployToolkit", "AppDeployToolkitConfig.xml"), "<AppDeployToolkit_Config />");
			File.WriteAllText(Path.Combine(template, "Deploy-Application.ps1"), "[string]$appVendor = '{appVendor}'\n[string]$appName = '{appName}'\n[string]$appVersion = '{appVersion}'\n[string]$appArch = '{appArch}'\n{InstallPackage}\n{UnInstallPackage}\n");
			string output = Path.Combine(_fixture.Folder, "wrapped");

			// In the host the import of the wrapped script stops at its licence check.
			Assert.Contains("wrap: Error", WrapThroughHost(id, "Ps1", output, template));
			string wrapped = Path.Combine(output, "wrapme_" + id);
			Assert.True(File.Exists(Path.Combine(wrapped, "Files", "wrapme.msi")));
			Assert.True(File.Exists(Path.Combine(wrapped, "AppDeployToolkit", "AppDeployToolkitConfig.xml")));
			string script = File.ReadAllText(Path.Combine(wrapped, "Deploy-Application.ps1"));
			Assert.Contains("[string]$appVendor = 'Demo Corp'\n[string]$appName = 'Wrap App'\n[string]$appVersion = '4.2.0'\n[string]$appArch = 'X86'", script);
			Assert.Contains("Execute-MSI -Action Install  -path \"$dirFiles\\wrapme.msi\"", script);
			Assert.Contains("Execute-MSI -Action Uninstall -Path \"{8C3A5E71-9D2B-4C6F-B0A1-E2D3C4B5A697}\"", script);

			// Behind it the script is imported as a package of its own, with the source package
			// as its child and the source's application model data.
			Receipt receipt = WrapBehindLicence(new WrapData { SourcePackageId = id, TargetPath = output, TemplatePath = template, TargetType = TargetType.Ps1 });
			Assert.Equal(TransactionState.Succeeded, receipt.State);
			int ps1 = Convert.ToInt32(Scalar("select RowID from cstblPackage where FileName = '" + Path.Combine(wrapped, "Deploy-Application.ps1") + "'"));
			Assert.Equal("Wrap App 4.2.0 Demo Corp", Scalar("select ProductName + ' ' + ProductVersion + ' ' + Manufacturer from cstblPackage where RowID = " + ps1));
			AssertWrapped(id, ps1);
		}

		[Fact]
		public void ExeWrapMakesASetupTheExePluginImportsBack()
		{
			string folder = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "exe-wrap")).FullName;
			string msi = PluginTests.BuildMsi(folder, "boxed.msi", "Boxed App", "2.0.0", "{3F6B8D2A-7C1E-4B5D-9A0F-1E2D3C4B5A6F}");
			int id = BehindLicence.Import(_fixture.Connection, msi, "Apps").PackageID;
			// The template: the setup program the wrapped setup starts with, and its setup.ini.
			string template = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "exe-template")).FullName;
			File.WriteAllBytes(Path.Combine(template, "launch.exe"), PluginTests.PortableExecutable(".rsrc", "resources"));
			File.WriteAllText(Path.Combine(template, "setup.ini"), "[Startup]\r\nCmdLine=/qb\r\n");
			string output = Path.Combine(_fixture.Folder, "exe-wrapped");
			int appv = 0;
			Assert.True(new CatalogDataLayer(_fixture.Connection).ExecuteInTransaction(uow =>
			{
				var package = new ASCMPackage(uow) { ProductName = "Virtual App", FileName = Path.Combine(folder, "virtual.appv"), Flags = PackageType.eptAppV };
				uow.FlushChanges();
				appv = package.RowID;
				return true;
			}));

			// Invoke-ASWrapPackage's check refuses an App-V package; an MSI's request stops in the
			// host at the wrap plug-in's licence check.
			Assert.Contains("wrap: Package with RowID[" + appv + "] cannot be wrapped: only MSI and EXE packages can be wrapped.", WrapThroughHost(appv, "Exe", output, template));
			Assert.Contains("wrap: Error \r\nYour license doesn't support the Wrap request for the package specified.  A license supporting the EXE Wrap Plugin is required.", WrapThroughHost(id, "Exe", output, template));

			Receipt receipt = WrapBehindLicence(new WrapData { SourcePackageId = id, TargetPath = output, TemplatePath = template, TargetType = TargetType.EXE });
			Assert.Equal(TransactionState.Succeeded, receipt.State);
			int setup = Convert.ToInt32(Scalar("select RowID from cstblPackage where FileName = '" + Path.Combine(output, "boxed_" + id, "boxed.exe") + "'"));
			Assert.Equal(ExeHelper.ExeType.MSI_Exe.GetEnumDescription(), Scalar("select EntityValue from ASCMPackageData where StorageName = 'csExePackageType' and PkgRowID_ = " + setup));
			AssertWrapped(id, setup);
		}

		[Fact]
		public void UninstallCommandLineOfAPackageAwaitingUpgradeIsStored()
		{
			string folder = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "uninstall")).FullName;
			string msi = PluginTests.BuildMsi(folder, "ondemand.msi", "On Demand App", "1.0.0", "{5B2D7E94-1C3A-4F6B-8D0E-7A9C2B4D6E81}");
			int id = BehindLicence.Import(_fixture.Connection, msi, "Apps").PackageID;
			var cdl = new CatalogDataLayer(_fixture.Connection);
			Assert.True(cdl.ExecuteInTransaction(uow =>
			{
				new ASPluginUpgradeRequest(uow) { PkgRowId_ = uow.GetObjectByKey<ASCMPackage>(id), PluginVersion = "4.0", UpgradeStatus = "Created", DateUpgraded = DateTime.Now };
				return true;
			}));
			Scalar("update cstblPackage set FileModifiedDate = '2001-01-01' where RowID = " + id);

			// What WrapTask calls for a wrapped package's uninstall program.
			var messages = new List<string>();
			cdl.UpdateUninstallCommandLineToPackage(id, "ondemandUninstall.exe", messages.Add);
			Assert.Equal(new[] { "Updated uninstall commandLine for the package." }, messages);
			Assert.True(Convert.ToDateTime(Scalar("select FileModifiedDate from cstblPackage where RowID = " + id)).Year > 2001);
		}

		[Fact]
		public void WrapTypeInLowerCaseTakesThePowerShellFolders()
		{
			string folder = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "lower-wrap")).FullName;
			string msi = PluginTests.BuildMsi(folder, "lower.msi", "Lower App", "1.0.0", "{5B2E8C47-3A1D-4E9F-8C6B-7D0A1F2E3B4C}");
			int id = BehindLicence.Import(_fixture.Connection, msi, "Apps").PackageID;

			// Invoke-ASWrapPackage -WrapType ps1 (its ValidateSet takes any case): its check of the
			// options, behind its licence check.
			string output = _fixture.Host.Pwsh("Set-ASConfigPlatform -ConnectionString ('PROVIDER=SQLNCLI11;' + $cs.Replace('Demo', 'Imports')) -Group 'Imports\\Apps'\n" + CatalogJobTests.CmdletPrelude + string.Join("\n",
				"$ai = [AdminStudio.Platform.Core.ApplicationInterface]::new($cs.Replace('Demo', 'Imports'))",
				"'PSOutputLocation', 'PSTemplateLocation', 'EXEOutputLocation', 'EXETemplateLocation' | ForEach-Object { [void]$ai.SetASOptionsProperty('PowerShellWrapOptions', $_, '" + folder + "/' + $_) }",
				"$cmd = [AdminStudio.PowerShellExtensions.ASWrapPackageCommand]::new(); $cmd.PackageID = " + id + "; $cmd.WrapType = 'ps1'",
				"$base.GetProperty('Settings', $flags).SetValue($cmd, $settings)",
				"'valid: ' + $cmd.GetType().GetMethod('ValidateAndSetAPIParameters', $flags).Invoke($cmd, $null)",
				"'output: ' + $cmd.OutputLocation",
				"'template: ' + $cmd.GetType().GetField('TemplateLocation', $flags).GetValue($cmd)"));
			Assert.Contains("valid: True", output);
			Assert.Contains("output: " + folder + "/PSOutputLocation", output);
			Assert.Contains("template: " + folder + "/PSTemplateLocation", output);
		}

		/// <summary>
		/// Set-ASOptionProperty's calls for the wrap kind's output and template folders, then
		/// Invoke-ASWrapPackage's: its check of the package, its options, its worker and its status
		/// loop through the host; what it printed ("wrap: " and the outcome).
		/// </summary>
		string WrapThroughHost(int id, string kind, string output, string template)
		{
			string prefix = kind == "Ps1" ? "PS" : "EXE";
			return _fixture.Host.Pwsh(string.Join("\n",
				"$imports = $cs.Replace('Demo', 'Imports')",
				"$ai = [AdminStudio.Platform.Core.ApplicationInterface]::new($imports)",
				"[void]$ai.SetASOptionsProperty('PowerShellWrapOptions', '" + prefix + "OutputLocation', '" + output + "')",
				"[void]$ai.SetASOptionsProperty('PowerShellWrapOptions', '" + prefix + "TemplateLocation', '" + template + "')",
				"$message = $null",
				"if (-not $ai.CanPackageBeWrapped(" + id + ", [ref]$message)) { 'wrap: ' + $message; return }",
				"$options = $ai.GetASOptionsEntries()",
				"$data = [AdminStudio.ApplicationFramework.SharedObjects.WrapData]::new()",
				"$data.SourcePackageId = " + id,
				"$data.TargetPath = $options['" + prefix + "OutputLocation']",
				"$data.TemplatePath = $options['" + prefix + "TemplateLocation']",
				"$data.TargetType = '" + kind + "'",
				"$afiType = [AdminStudio.Services.Client.ApplicationFrameworkInterface]",
				"$receipt = $afiType::new($imports).WrapPackage($imports, $data)[0].Receipt",
				"for ($i = 0; $i -lt 240 -and $receipt.State -le [AdminStudio.ApplicationFramework.SharedObjects.TransactionState]::Running; $i++) { Start-Sleep -Milliseconds 250; $receipt = $afiType::PollReceipt($receipt) }",
				"'wrap: ' + $receipt.State + ' ' + ($receipt.Messages | ForEach-Object Text)"));
		}

		/// <summary>
		/// The wrap request as the host's WrapPackage raises it, started as the controller starts
		/// it once the licence checks have passed, and the imports it queues likewise; its final
		/// receipt.
		/// </summary>
		Receipt WrapBehindLicence(WrapData data)
		{
			IClientRequest request = EventNexus.UniversalEventNotification<PackageWrapEventArgs, IWrapData>(_fixture.Connection, data).ClientRequest.Single();
			Receipt receipt = BehindLicence.Start(BehindLicence.Take(request)).Single();
			for (int i = 0; i < 600 && AFController.Manager.FindReceipt(receipt.ReceiptID).State.PendingState(); i++)
			{
				BehindLicence.RunQueuedImports();
				Thread.Sleep(100);
			}
			return AFController.Manager.FindReceipt(receipt.ReceiptID);
		}

		/// <summary>
		/// The wrapped package holds the source package as its child, and took over its product code
		/// and detection method.
		/// </summary>
		void AssertWrapped(int source, int wrapped)
		{
			Assert.Equal(source, Convert.ToInt32(Scalar("select PkgRowID_ from ASCMSuitePackages where ParentPkgRowID_ = " + wrapped)));
			Assert.Equal(Scalar("select ProductCode from cstblPackage where RowID = " + source), Scalar("select ProductCode from cstblPackage where RowID = " + wrapped));
			Assert.Equal(0, Convert.ToInt32(Scalar("select count(*) from ASCMDetectionMethod where Package = " + source)));
		}

		[Fact]
		public void PackageInAWatchedFolderIsImportedByTheAutoImportStep()
		{
			string folder = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "watched")).FullName;
			string msi = PluginTests.BuildMsi(folder, "watched.msi", "Watched App", "1.2.3", "{4D2B7C19-8A6E-4F3D-9B1C-2E5A7D8F0C64}");
			// The folder row as the options write it, then the rest of it as the options page
			// keeps it: enabled, its file types, its group.
			new OptionsProvider(_fixture.Connection.NoProviderConnectionString).SetAutoImportOptions(new AutoImportOption(folder, true, 0, 0, "", "", "msi") { GroupName = "Applications" });
			Scalar("update cstblSubscribedDirectory set Status = 1, WatcherExtensions = 'msi', GroupPath = 'Watched' where Directory = '" + folder + "'");

			// The host's WatchAutoImportPath, then the step the state machine's timer takes.
			Assert.NotNull(BehindLicence.Controller);
			EventNexus.UniversalEventNotification<AutoImportEvent, AutoImportActions>(_fixture.Connection, AutoImportActions.NewWatch);
			Assert.Equal(msi, Scalar("select FileName from ASAutoImportRequest where ImportStatus = 'Created'"));
			var autoImports = (List<AutoImport>)typeof(TransactionManager).GetField("_autoImports", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AFController.Manager);
			AutoImport watcher = autoImports.Single(ai => ai.Connection.Database == "Imports");
			Assert.True(watcher.CheckAndKickOffImport());
			BehindLicence.RunQueuedImports();
			watcher.StopWatching();

			Assert.Equal("Watched App", Scalar("select ProductName from cstblPackage where FileName = '" + msi + "'"));
		}

		[Fact]
		public void SupportFilesOfAPackageAreValidatedThroughTheHost()
		{
			string folder = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "support")).FullName;
			string msi = PluginTests.BuildMsi(folder, "base.msi", "Base App", "1.0.0", "{6A5B4C3D-2E1F-4A0B-9C8D-7E6F5A4B3C2D}");
			// A patch for that product as its summary names it.
			string patch = Path.Combine(folder, "fix.msp");
			PluginTests.Run("msibuild", string.Format("\"{0}\" -s \"Base App fix\" \"Demo Corp\" \"{{6A5B4C3D-2E1F-4A0B-9C8D-7E6F5A4B3C2D}}\" \"{1}\"", patch, Guid.NewGuid().ToString("B")));

			string output = _fixture.Host.Pwsh(string.Join("\n",
				"$afiType = [AdminStudio.Services.Client.ApplicationFrameworkInterface]",
				"$receipt = $afi.ValidateSupportFiles('" + msi + "', [string[]]@('" + patch + "'))[0].Receipt",
				"for ($i = 0; $i -lt 120 -and $receipt.State -le [AdminStudio.ApplicationFramework.SharedObjects.TransactionState]::Running; $i++) { Start-Sleep -Milliseconds 250; $receipt = $afiType::PollReceipt($receipt) }",
				"'validated: ' + $receipt.State"));
			Assert.Contains("validated: Succeeded", output);
		}

		[Fact]
		public void MsixPackageIsSignedAndRecordedAsSigned()
		{
			string folder = Directory.CreateDirectory(Path.Combine(_fixture.Folder, "sign")).FullName;
			string msix = Path.Combine(folder, "demo.msix");
			string pfx = Path.Combine(folder, "demo.pfx");
			// The package row as an MSIX import leaves it, its IsSigned data row unset.
			int id = 0;
			Assert.True(_fixture.Host.DataLayer.ExecuteInTransaction(uow =>
			{
				var package = new ASCMPackage(uow) { ProductName = "Demo App", FileName = msix, Flags = PackageType.eptMSIX };
				new ASCMPackageData(uow) { PkgRowID_ = package, StorageName = "csMsixCustomTable", EntityKey = "IsSigned", EntityValue = "0" };
				uow.FlushChanges();
				id = package.RowID;
				return true;
			}));

			// The package (the parts a signer hashes) and a certificate made in pwsh, then
			// Invoke-ASSignPackage's own step with the certificate its ProcessRecord makes.
			string output = _fixture.Host.Pwsh(CatalogJobTests.CmdletPrelude + string.Join("\n",
				"$zip = [IO.Compression.ZipFile]::Open('" + msix + "', 'Create')",
				"foreach ($part in @(@('AppxManifest.xml', '<Package xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\"><Identity Name=\"Demo.App\" Publisher=\"CN=Demo Corp\" Version=\"1.0.0.0\"/></Package>'),",
				"    @('AppxBlockMap.xml', '<BlockMap xmlns=\"http://schemas.microsoft.com/appx/2010/blockmap\" HashMethod=\"http://www.w3.org/2001/04/xmlenc#sha256\"/>'),",
				"    @('[Content_Types].xml', '<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Override PartName=\"/AppxManifest.xml\" ContentType=\"application/vnd.ms-appx.manifest+xml\"/><Override PartName=\"/AppxBlockMap.xml\" ContentType=\"application/vnd.ms-appx.blockmap+xml\"/></Types>'))) {",
				"  $writer = [IO.StreamWriter]::new($zip.CreateEntry($part[0]).Open()); $writer.Write($part[1]); $writer.Dispose() }",
				"$zip.Dispose()",
				"$request = [Security.Cryptography.X509Certificates.CertificateRequest]::new('CN=Demo Corp', [Security.Cryptography.RSA]::Create(2048), 'SHA256', [Security.Cryptography.RSASignaturePadding]::Pkcs1)",
				"[IO.File]::WriteAllBytes('" + pfx + "', $request.CreateSelfSigned([DateTimeOffset]::Now.AddDays(-1), [DateTimeOffset]::Now.AddDays(30)).Export('Pfx', 'secret'))",
				"$cmd = [AdminStudio.PowerShellExtensions.ASSignPackage]::new(); $cmd.PackageId = " + id,
				"$base.GetProperty('Settings', $flags).SetValue($cmd, $settings)",
				"$certificate = [AdminStudio.Utilities.Signing.PfxCertificateInfo.PfxCertificateFileInfo]::new('" + pfx + "', 'secret')",
				"'signed: ' + $cmd.GetType().GetMethod('SignPackage', $flags).Invoke($cmd, @($certificate))",
				"'signature: ' + [IO.Compression.ZipFile]::OpenRead('" + msix + "').GetEntry('AppxSignature.p7x').Name"));
			Assert.Contains("signed: True", output);
			Assert.Contains("signature: AppxSignature.p7x", output);
			Assert.Equal("1", BehindLicence.Scalar(_fixture.Host.Connection, "SELECT EntityValue FROM ASCMPackageData WHERE PkgRowID_ = " + id));
		}
	}
}
