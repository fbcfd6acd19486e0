using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.Controller.Tasks;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.Platform.Core;
using AdminStudio.SCCM.Model;
using AdminStudio.TestCenter;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using PluginInfo;
using Xunit;

namespace AdminStudio.Tests
{
	/// <summary>
	/// The catalog operations no cmdlet calls, through the client against the started host.
	/// </summary>
	public class HostOperationsTests : IClassFixture<HostFixture>
	{
		readonly HostFixture _host;

		public HostOperationsTests(HostFixture host)
		{
			_host = host;
		}

		/// <summary>
		/// xUnit makes a new instance for each test, so each test checks the catalog once, with its
		/// first import.
		/// </summary>
		bool _catalogKnown;

		/// <summary>
		/// A package as an import leaves it: the data layer's ImportPackage of what the MSI
		/// plug-in read. Packages of one package code join one application. The host's first
		/// connection to the catalog records the plug-ins' package types an import needs.
		/// </summary>
		int Import(string name, string version, string group, string packageCode)
		{
			// A fresh product code makes every import a product of its own. Only the package code
			// decides which application it joins.
			return Import(new global::MsiPlugin.MsiPlugin().Initialize().ID, new PluginImport(Path.Combine(_host.RunFolder, name + " " + version + ".msi"), false)
			{
				ProductName = name,
				ProductVersion = version,
				ProductCode = "{" + Guid.NewGuid().ToString().ToUpper() + "}",
				PackageCode = packageCode,
				GroupPath = group
			});
		}

		int Import(Guid plugin, IImportData data)
		{
			// The flag is set only when the root ID printed starts with "1", the root the tree
			// test expects. Any other output leaves it unset, and the next import asks again.
			if (!_catalogKnown)
				_catalogKnown = _host.Pwsh("$afi.GetApplicationRootID()").StartsWith("1");
			// Each import gets a new data layer with a new Guid.
			return new CatalogDataLayer(_host.Connection, Guid.NewGuid(), true).ImportPackage(plugin, data);
		}

		[Fact]
		public void CatalogTreeAndMenuQueriesAnswerThroughTheHost()
		{
			// Both versions have one package code and so share one application, old before
			// current. The snapshot has a code of its own.
			int old = Import("Tree App", "1.0", "Demo\\Tree", "{5A0E4C21-7B3D-4F9A-8E61-2C7D9B0A3F15}");
			int current = Import("Tree App", "2.0", "Demo\\Tree", "{5A0E4C21-7B3D-4F9A-8E61-2C7D9B0A3F15}");
			int snapshot = Import("Base Image", "1.0", "Demo\\Tree", "{9C4B7E02-3A6F-4D18-B5E9-0F2A8C6D1E74}");
			int msiType = 0;
			Assert.True(_host.DataLayer.ExecuteInTransaction(uow =>
			{
				// The result on the old package is fixable, so only old has fixes. The group has
				// them through old ("fixes: True False True").
				var test = new ASTest(uow) { TestType = (TestType)3, TestName = "Snapshot check", TestStatus = 1 };
				new ASTestResult(uow) { TestID = test, PkgRowID_ = uow.GetObjectByKey<ASCMPackage>(old), IsFixable = 1, ResultMessage = "fixable" };
				// The eptOSC flag is what puts this package among GetSnapshots' rows.
				uow.GetObjectByKey<ASCMPackage>(snapshot).Flags = PackageType.eptOSC;
				uow.CommitChanges();
				// The Oid of the MSI plug-in's supported-type row, which
				// CreateDistributionConnection takes as the connection's type.
				msiType = uow.FindObject<ASCMSupportedPackageTypes>(new BinaryOperator("PluginID", new global::MsiPlugin.MsiPlugin().Initialize().ID)).Oid;
				return true;
			}));

			// IDs 998 and 999 name no rows. They give the "missing", False and empty answers
			// asserted below.
			string output = _host.Pwsh(string.Join("\n",
				"$conn = $afi.Connection",
				"$group = $afi.ResolveGroupPath('Demo\\Tree')",
				"'root: ' + $afi.GetApplicationRootID() + ' subscriber: ' + $afi.IsSubscriberCatalog() + ' missing group: ' + $afi.ResolveGroupPath('Demo\\None')",
				"$app = $afi.GetItems($group) | Where-Object { -not $_.IsPackage -and $_.Name -eq 'Tree App' }",
				"'application: ' + $afi.GetApplicationByID($app.Member).Name + ', missing: ' + ($null -eq $afi.GetApplicationByID(999))",
				"'packages: ' + (($afi.GetItems($app.Member) | Where-Object IsPackage | ForEach-Object PkgRowID_) -join ',')",
				"'fixes: ' + $afi.DoesPackageHaveFixes($conn, " + old + ") + ' ' + $afi.DoesPackageHaveFixes($conn, " + current + ") + ' ' + $afi.DoesGroupHaveFixes($conn, $group)",
				"'adjusted: ' + $afi.AdjustPackageDataForNewVersion(" + current + ", " + old + ") + ' ' + $afi.AdjustPackageDataForNewVersion(998, 999)",
				"'after: ' + (($afi.GetItems($app.Member) | Where-Object IsPackage | ForEach-Object PkgRowID_) -join ',') + ' fixes ' + $afi.DoesPackageHaveFixes($conn, " + current + ")",
				"'deployable: ' + $afi.IsPackageDeployable($conn, " + current + ") + ' ' + $afi.IsGroupDeployable($conn, $group) + ' ' + $afi.IsPackageDeployable($conn, 999)",
				"'snapshots: ' + (($afi.GetSnapshots() | ForEach-Object RowID) -join ',') + ' tests ' + @($afi.GetSnapshotTests(" + snapshot + ")).Count + ' ' + @($afi.GetSnapshotTests(" + current + ")).Count",
				"$auth = [AdminStudio.ApplicationFramework.SharedObjects.AuthenticationDetail]::new(); $auth.UseWindowsAuthentication = $true",
				"'connection: ' + $afi.CreateDistributionConnection('Tree SCCM', " + msiType + ", 'sccm.example', 'S01', '/tmp', $auth, $auth) + ' ' + ($afi.GetConnectionNamesByPluginId([guid]'D0CC83B7-2B04-438f-8F8F-0C57D6B3AB1B') -join ',') + ' ' + $afi.IsSysConnectionDefined([guid]::NewGuid())",
				"function Probe($server) { $d = [AdminStudio.ApplicationFramework.SharedObjects.NonPluginTestConnectionData]::new(); $d.Server = $server; $r = $afi.NonPluginTestConnection($d)[0].Receipt",
				"  while ($r.State -le [AdminStudio.ApplicationFramework.SharedObjects.TransactionState]::Running) { Start-Sleep -Milliseconds 200; $r = [AdminStudio.Services.Client.ApplicationFrameworkInterface]::PollReceipt($r) }",
				"  \"probe ${server}: \" + $r.State + ' ' + $r.Messages[-1].Text }",
				"Probe '127.0.0.1," + _host.SqlPort + "'",
				"Probe '127.0.0.1:1'",
				"try { Probe '' } catch { 'probe none: ' + $_.Exception.InnerException.Message }"));

			// ResolveGroupPath answers -1 for a group that does not exist.
			Assert.Contains("root: 1 subscriber: False missing group: -1", output);
			Assert.Contains("application: Tree App, missing: True", output);
			Assert.Contains("packages: " + old + "," + current, output);
			Assert.Contains("fixes: True False True", output);
			// Adjusting from old to current succeeds; the pair of unknown IDs gives False.
			Assert.Contains("adjusted: True False", output);
			// After the adjustment only current is left in the application, and it holds the fixes
			// old had.
			Assert.Contains("after: " + current + " fixes True", output);
			// Package 999 does not exist, so it is not deployable.
			Assert.Contains("deployable: True True False", output);
			// The snapshot has the catalog's operating system tests, ours among them; a package none.
			Assert.Matches("snapshots: " + snapshot + " tests [1-9][0-9]* 0\\n", output);
			// The new connection is found again by its plug-in's ID. A fresh Guid has no
			// connection defined.
			Assert.Contains("connection: True Tree SCCM False", output);
			Assert.Contains("probe 127.0.0.1," + _host.SqlPort + ": Succeeded Connected to 127.0.0.1 port " + _host.SqlPort, output);
			Assert.Contains("probe 127.0.0.1:1: Error No connection to 127.0.0.1 port 1", output);
			// An empty server makes the call itself throw. PowerShell wraps that exception, hence
			// InnerException.
			Assert.Contains("probe none: NonPluginTestConnection : The connection test names no server.", output);
		}

		[Fact]
		public void VendorIdentifiersOfTheCatalogsApplicationsComeFromTheGateway()
		{
			int first = Import("Gateway App", "4.2", "Demo\\Vendor", "{2E7F1A93-6C4B-4D05-9A38-B1F0C7E2D546}");
			int second = Import("Other App", "1.0", "Demo\\Vendor", "{8D3A6B10-F52E-4C97-B7A4-19E6D0C3F825}");
			// start.sh writes the gateway's port into the run folder. SetFSGConnection answers
			// with the text "True".
			string gateway = "http://127.0.0.1:" + File.ReadAllText(Path.Combine(_host.RunFolder, "gateway.port")).Trim();
			// The catalog's gateway connection, as Set-ASFSGConnection stores it.
			Assert.Equal("True", new ApplicationInterface(_host.Connection.NoProviderConnectionString).SetFSGConnection(gateway, "token", "https://fnms.example"));

			string output = _host.Pwsh(string.Join("\n",
				"$r = $afi.DoExtractFID()[0].Receipt",
				"while ($r.State -le [AdminStudio.ApplicationFramework.SharedObjects.TransactionState]::Running) { Start-Sleep -Milliseconds 200; $r = [AdminStudio.Services.Client.ApplicationFrameworkInterface]::PollReceipt($r) }",
				"'sync: ' + $r.State",
				"$r.Messages | ForEach-Object Text"));

			Assert.Contains("sync: Succeeded", output);
			string[] fids = new string[2];
			Assert.True(_host.DataLayer.ExecuteInTransaction(uow =>
			{
				fids[0] = uow.GetObjectByKey<ASCMPackage>(first).ParentApplications.Single().GetPropertyObject<string>("FID");
				fids[1] = uow.GetObjectByKey<ASCMPackage>(second).ParentApplications.Single().GetPropertyObject<string>("FID");
				return true;
			}));
			// Each application's FID is the gateway's URL, then /applications/ and 16 hexadecimal
			// digits.
			Assert.Matches("^" + gateway + "/applications/[0-9a-f]{16}$", fids[0]);
			Assert.Matches("^" + gateway + "/applications/[0-9a-f]{16}$", fids[1]);
			Assert.NotEqual(fids[0], fids[1]);
			// The sync's messages name each application with its new ID.
			Assert.Contains("Welrotec ID of 'Gateway App': " + fids[0], output);
		}

		[Fact]
		public void FeaturesOfAStoreLinkPackageAreUpdatedByTheDeepLinkPlugin()
		{
			// The store page the link names answers here, as the feature update checks before it
			// asks the plug-in.
			var store = new HttpListener();
			// The listener answers 200 to every request until Close stops it in the finally block.
			int port = SqlServerFixture.FreePort();
			store.Prefixes.Add("http://127.0.0.1:" + port + "/");
			store.Start();
			Task.Run(() => { while (store.IsListening) { HttpListenerContext page = store.GetContext(); page.Response.StatusCode = 200; page.Response.Close(); } });
			Guid plugin = new Guid("{DF96E69E-FF8B-4A78-8E87-AAA8F27DA621}");
			int package = Import(plugin, new PluginImport("http://127.0.0.1:" + port + "/store/apps/details?id=com.demo.notes", false) { ProductName = "Demo Notes", ProductVersion = "1.0", GroupPath = "Demo\\Mobile" });

			// This test-process controller loads the plug-ins. It must be stopped even when an
			// assertion fails.
			var controller = new AFController();
			try
			{
				Assert.Contains(controller.LoadedPlugins, loaded => loaded.ID == plugin);
				var update = new UpdatePackageFeaturesEventArgs(_host.Connection, new List<Guid> { plugin });
				EventNexus.Raise(null, update);
				Receipt receipt = update.ClientRequest.Single().Receipt;
				// The receipt is polled at most 150 times, 200 ms apart (30 s). Each round
				// reassigns the receipt, so the assertion sees the last state.
				for (int i = 0; i < 150 && (receipt = AFController.Manager.FindReceipt(receipt.ReceiptID)).State <= TransactionState.Running; i++)
					Thread.Sleep(200);
				// This job ends in Completed, not Succeeded.
				Assert.Equal(TransactionState.Completed, receipt.State);
			}
			finally
			{
				controller.StopController();
				store.Close();
			}

			// Single: the update must leave exactly one feature row for the package.
			Dictionary<string, object> feature = _host.DataLayer.LoadApplicationFeatureData(package).Single();
			Assert.Equal("Supported Platform", feature["FeatureDefinitionName"]);
			Assert.Equal("Android", feature["Platform"]);
		}

		/// <summary>
		/// Starts the request the transaction manager queued as the controller starts it once the
		/// plug-in's licence check has passed, with the loaded plug-in chosen; its final receipt.
		/// </summary>
		static Receipt RunBehindLicence(IClientRequest request, Func<ITask, AvailablePlugins, bool> chosen)
		{
			IClientAFInterface client = BehindLicence.Take(request);
			Receipt receipt = client.Request.Receipt;
			// CreateTask and StartLongRunningTask are private and are reached by name. Renaming
			// either breaks this helper.
			var task = (ITask)typeof(AFController).GetMethod("CreateTask", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { client, receipt });
			// Single throws unless exactly one loaded plug-in satisfies the chooser.
			AvailablePlugins plugin = BehindLicence.Controller.AvailablePlugins.Single(x => chosen(task, x));
			typeof(AFController).GetMethod("StartLongRunningTask", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(BehindLicence.Controller, new object[] { task, plugin.GetInstance(BehindLicence.Controller), plugin, receipt });
			return BehindLicence.WaitFor(receipt);
		}

		[Fact]
		public void PluginViewsComeFromThePluginTheRequestNames()
		{
			const string conversion = "302c1e0a-5fe3-48cb-949f-4aed851cb716";
			string output = _host.Pwsh(string.Join("\n",
				"foreach ($id in '" + conversion + "', 'D0CC83B7-2B04-438f-8F8F-0C57D6B3AB1B') {",
				"  $r = $afi.GetPluginOptionsView($id)[0].Receipt",
				"  while ($r.State -le [AdminStudio.ApplicationFramework.SharedObjects.TransactionState]::Running) { Start-Sleep -Milliseconds 200; $r = [AdminStudio.Services.Client.ApplicationFrameworkInterface]::PollReceipt($r) }",
				"  \"options ${id}: \" + $r.State + ' ' + ($r.Messages | ForEach-Object Text)",
				"  \"custom view ${id}: \" + ($null -eq $afi.GetCustomView($id)) }"));
			// In the host the request stops at the licence check. The "\r\n" is part of the
			// message text.
			Assert.Contains("options " + conversion + ": Error \r\nYour license doesn't support the OpenPluginUI request", output);
			// For this ID the error has no message text, so the line ends right after "Error ".
			Assert.Contains("options D0CC83B7-2B04-438f-8F8F-0C57D6B3AB1B: Error \n", output);
			Assert.Contains("custom view " + conversion + ": True", output);

			// Behind the licence the plug-in the request names sends its options page.
			Assert.NotNull(BehindLicence.Controller);
			IClientRequest request = EventNexus.UniversalEventNotification<PluginOptionsEventArgs, string>(_host.Connection, conversion).ClientRequest.Single();
			// The plug-in is chosen by the request's ID and by the interface the task asks for.
			Receipt receipt = RunBehindLicence(request, (task, plugin) => plugin.ID == new Guid(conversion) && plugin.SupportsInterface(task.GetActionSupportedInterface()));
			Assert.Equal(TransactionState.Succeeded, receipt.State);
			Assert.Contains(receipt.Messages, message => message.Type == TransactionMessageType.Data && message.Text.Contains("<Name>OutputPath</Name>"));
		}

		[Fact]
		public void ApplicationDetailsAreWhatAStoreLinkTells()
		{
			const string apple = "https://apps.apple.com/us/app/demo-notes/id1234567890";
			string output = _host.Pwsh(string.Join("\n",
				"foreach ($url in '" + apple + "', 'https://example.com/demo-notes') {",
				"  $r = $afi.GetApplicationInformation($url)[0].Receipt",
				"  while ($r.State -le [AdminStudio.ApplicationFramework.SharedObjects.TransactionState]::Running) { Start-Sleep -Milliseconds 200; $r = [AdminStudio.Services.Client.ApplicationFrameworkInterface]::PollReceipt($r) }",
				"  \"details ${url}: \" + $r.State + ' ' + ($r.Messages | ForEach-Object Text) }"));
			Assert.Contains("details " + apple + ": Error \r\nYour license doesn't support the GetApplicationInformation request", output);
			// A link no plug-in takes ends in Error with no message text.
			Assert.Contains("details https://example.com/demo-notes: Error \n", output);

			// Behind the licence the plug-in that takes the link answers from the link.
			Assert.NotNull(BehindLicence.Controller);
			foreach (string url in new[] { apple, "https://play.google.com/store/apps/details?id=com.demo.notes" })
			{
				IClientRequest request = EventNexus.UniversalEventNotification<ApplicationInformationEventArgs, string>(_host.Connection, url).ClientRequest.Single();
				// The plug-in is the one the task supports and whose ValidateTarget accepts the
				// link. Exactly one must.
				Receipt receipt = RunBehindLicence(request, (task, plugin) => task.SupportedPlugin(plugin) && plugin.GetInstance(BehindLicence.Controller).ValidateTarget(url));
				Assert.Equal(TransactionState.Succeeded, receipt.State);
				XElement details = XElement.Parse(receipt.Messages.Single(message => message.Type == TransactionMessageType.Data).Text);
				// The Play Store link yields an empty name, hence the trailing space.
				Assert.Equal(url == apple ? "iOS 1234567890 demo notes" : "Android com.demo.notes ", details.Element("Platform").Value + " " + details.Element("Id").Value + " " + details.Element("Name").Value);
			}
		}
	}
}
