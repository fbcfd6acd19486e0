/*
 * Tests the package-feed path from sync through search to download against a feed service run as a
 * separate process on a loopback port. Each test instance makes a temporary feed folder, starts
 * the service on a free port, writes its URL to the registry where the feed client reads it, and
 * waits for the port to open before any test runs. Dispose reverses that. Msi builds MSI files
 * with chosen Property values into the served folder, Sync pulls the whole feed into the shared
 * catalog, and the tests then query and download through ApplicationInterface and the feed
 * downloader.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.Platform.Core;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider.Reg;
using WelrotecIntegration.SVM;
using Xunit;

namespace AdminStudio.Tests
{
	/// <summary>
	/// The package-feed task's work behind its licence calls (which refuse here), on a feed folder
	/// served by the feed stand-in: the feed read through the feed client and saved by the data
	/// layer, then searched and downloaded as the cmdlets do.
	/// </summary>
	public class PackageFeedTests : IClassFixture<CatalogFixture>, IDisposable
	{
		/// <summary>
		/// One fixture serves every test in this class, so all of them write to the same catalog
		/// server.
		/// </summary>
		readonly CatalogFixture _catalog;
		/// <summary>
		/// xUnit constructs the class anew for each test, so each test gets its own feed folder.
		/// </summary>
		readonly string _feed = Path.Combine(Path.GetTempPath(), "PackageFeedTests." + Guid.NewGuid().ToString("N"));
		readonly Process _service;

		public PackageFeedTests(CatalogFixture catalog)
		{
			_catalog = catalog;
			Directory.CreateDirectory(Path.Combine(_feed, "served"));
			int port = SqlServerFixture.FreePort();
			string service = Path.Combine(catalog.Server.Root, "stubs", "PackageFeedService", "bin", "Debug", "PackageFeedService.exe");
			// The service takes the port and the served folder as its two arguments and publishes
			// the files in that folder.
			_service = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", service, port, Path.Combine(_feed, "served"))) { UseShellExecute = false });
			// This must be written before any Sync, because the feed client builds its request
			// URIs from this value.
			RegHelper.regMachineSftISASxx.SetValue("PackageFeedServiceUrl", string.Format("http://127.0.0.1:{0}/", port));
			// Without this wait the first Sync could reach the port before the service listens;
			// WaitForPort gives up after about a hundred failed tries, 100 ms apart.
			SqlServerFixture.WaitForPort(port);
		}

		public void Dispose()
		{
			// The process is stopped and waited for before the folder is deleted, so no served
			// file is still open during deletion.
			_service.Kill();
			_service.WaitForExit();
			Directory.Delete(_feed, true);
		}

		/// <summary>
		/// The fixture's string always starts with exactly this prefix, so cutting its length
		/// leaves a string that begins at Data Source.
		/// </summary>
		string ConnectionString => _catalog.Server.ConnectionString("Demo").Substring("PROVIDER=SQLNCLI11;".Length);

		/// <summary>An MSI in the served feed folder with the given Property table values.</summary>
		void Msi(string fileName, string product, string vendor, string version)
		{
			// The table file sits beside the served folder rather than in it, so the feed never
			// publishes it.
			string msi = Path.Combine(_feed, "served", fileName), idt = Path.Combine(_feed, "Property.idt");
			File.WriteAllText(idt, string.Join("\r\n", "Property\tValue", "s72\tl0", "Property\tProperty",
				"ProductName\t" + product, "Manufacturer\t" + vendor, "ProductVersion\t" + version, "ProductLanguage\t1033") + "\r\n");
			// Deleting first means the rebuild of viewer.msi in the first test starts from no
			// earlier file.
			File.Delete(msi);
			// The two msibuild runs go in order: the first creates the file with product, vendor
			// and a new GUID, which the tripled braces print inside one pair of braces; the second
			// imports the Property table.
			foreach (string arguments in new[] { string.Format("\"{0}\" -s \"{1}\" \"{2}\" \"Intel;1033\" \"{{{3}}}\"", msi, product, vendor, Guid.NewGuid()), string.Format("\"{0}\" -i \"{1}\"", msi, idt) })
				PluginTests.Run("msibuild", arguments);
		}

		/// <summary>What NonPluginPackageFeedTask does for a whole sync once the licence has answered.</summary>
		bool Sync()
		{
			Uri uri = new PackageFeedUriBuilder(0, (int)PackageFeedRequestType.SyncCatalogDownload).BuildUri();
			// RunSync blocks until the async fetch finishes, so Sync returns only after the whole
			// feed is read.
			var response = JsonConverter.Deserialize<PackageFeedResponse>(AsyncExecutor.RunSync(() => PackageFeedDataSyncService.GetPackageFeedDataAsync(uri, 2)));
			// The && skips saving when the response reports failure, and Sync fails if either step
			// fails.
			return response.Success && new CatalogDataLayer(_catalog.Connection, new Guid(), true).SavePackageFeedData(response);
		}

		[Fact]
		public void SyncedFeedIsFoundByProductNameAndVendor()
		{
			Msi("viewer.msi", "Photo Viewer", "Pixel Corp", "4.2.0");
			Msi("zip.msi", "Zip Tool", "Archive Labs", "1.0");
			// Any last sync date from an earlier run is removed, so this test's first sync starts
			// with no recorded date.
			if (RegHelper.regMachineSftISASxx.GetValue("Package Feed Last Sync Date") != null)
				RegHelper.regMachineSftISASxx.DeleteValue("Package Feed Last Sync Date");
			var search = new ApplicationInterface(ConnectionString);

			// The first sync inserts every entry; a later one updates the entries it already has.
			Assert.True(Sync());
			// The same file name with a new version forces the second sync to update an existing
			// entry rather than add one.
			Msi("viewer.msi", "Photo Viewer", "Pixel Corp", "4.3.0");
			Assert.True(Sync());

			// "viewer" matches "Photo Viewer", and a null criterion puts no limit on its column;
			// Single proves the two syncs left one entry.
			ASPackageFeedViewModel viewer = Assert.Single(search.GetPackageFeedData(new FilterCriteria("ProductName", "viewer"), new FilterCriteria("Manufacturer", null)));
			Assert.Equal(new[] { "Pixel Corp", "4.3.0" }, new[] { viewer.Manufacturer, viewer.Version });
			Assert.Equal("Zip Tool", Assert.Single(search.GetPackageFeedData(new FilterCriteria("ProductName", null), new FilterCriteria("Manufacturer", "Archive"))).ProductName);
			// Both criteria must hold, and no entry has this name and this vendor together.
			Assert.Empty(search.GetPackageFeedData(new FilterCriteria("ProductName", "viewer"), new FilterCriteria("Manufacturer", "Archive")));
		}

		[Fact]
		public void DownloadGoesToTheCatalogsDownloadPath()
		{
			Msi("reader.msi", "Doc Reader", "Pixel Corp", "2.0");
			Assert.True(Sync());
			long id = new ApplicationInterface(ConnectionString).GetPackageFeedData(new FilterCriteria("ProductName", "Doc Reader"), new FilterCriteria("Manufacturer", null)).Single().PackageFeedId;
			var dataLayer = new CatalogDataLayer(_catalog.Connection);
			Assert.True(dataLayer.DoesPackageFeedIdExists(id));
			// The check matches the exact id, so the next id is reported as absent.
			Assert.False(dataLayer.DoesPackageFeedIdExists(id + 1));

			// Without the option the download cmdlet gets the empty path it reports as not valid.
			Assert.Equal(string.Empty, ApplicationInterface.GetPackageFeedDownloadPath(ConnectionString, id));
			Assert.True(new ApplicationInterface(ConnectionString).SetASOptionsProperty(OptionType.PackageFeedOptions, "PackageFeedDownloadPath", Path.Combine(_feed, "downloads")));
			string folder = ApplicationInterface.GetPackageFeedDownloadPath(ConnectionString, id);
			// The download folder is the option's folder with the feed id appended, e.g.
			// downloads\5 for id 5.
			Assert.Equal(Path.Combine(_feed, "downloads", id.ToString()), folder);

			Uri uri = new PackageFeedUriBuilder(id, (int)PackageFeedRequestType.DownloadCatalog).GetDownloadUrl();
			// The empty lambda drops the downloader's progress messages.
			string file = AsyncExecutor.RunSync(() => new PackageFeedFileDownLoader(message => { }).DownloadAsync(uri, folder, "reader.msi", new CancellationTokenSource(), null, null));
			// Comparing bytes shows the served file arrived unchanged.
			Assert.Equal(File.ReadAllBytes(Path.Combine(_feed, "served", "reader.msi")), File.ReadAllBytes(file));
		}
	}
}
