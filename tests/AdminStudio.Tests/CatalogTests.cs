/*
 * Builds one "Demo" catalog through the same CatalogAFInterface and CatalogTask path the program
 * uses, on a SQL Server fixture, and xUnit shares that fixture with every test in CatalogTests.
 * The tests check the build and a second build as an upgrade, the data layer's keyword and
 * persistence rules, and the PowerShell cmdlets, which run in a separate pwsh process against the
 * same catalog. All tests write to this one catalog.
 */
using System.Linq;
using AdminStudio.ApplicationFramework.Controller.Tasks;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Xunit;

namespace AdminStudio.Tests
{
	/// <summary>A catalog built by the project's own construction path on the SQL Server stand-in.</summary>
	public sealed class CatalogFixture : System.IDisposable
	{
		/// <summary>
		/// CreateTransaction runs before client.Receipt is handed to the task. The build result is
		/// stored, not asserted, so a failed build shows in the test that checks it rather than as
		/// a fixture error.
		/// </summary>
		public CatalogFixture()
		{
			Server = new SqlServerFixture();
			Connection = new FNConnectionInfo(Server.ConnectionString("Demo"));
			var client = new CatalogAFInterface(RequestType.CatalogConstruction, Connection, new CatalogBuilderData { CatalogName = "Demo" });
			client.CreateTransaction();
			Result = new CatalogTask(client, client.Receipt).BuildCatalog(client);
		}

		public SqlServerFixture Server { get; }

		public FNConnectionInfo Connection { get; }

		public CatalogConstructionResults Result { get; }

		public void Dispose()
		{
			Server.Dispose();
		}
	}

	public class CatalogTests : IClassFixture<CatalogFixture>
	{
		readonly CatalogFixture _catalog;

		public CatalogTests(CatalogFixture catalog)
		{
			_catalog = catalog;
		}

		[Fact]
		public void NewCatalogIsBuiltAndReportsItsSchema()
		{
			Assert.Equal(CatalogConstructionResults.Success, _catalog.Result);
			var dataLayer = new CatalogDataLayer(_catalog.Connection);
			Assert.True(dataLayer.DoesCatalogExist("Demo"));
			Assert.False(string.IsNullOrEmpty(dataLayer.GetCatalogInformation().SchemaVersion));

			// Building the same catalog again with IsUpgrade set must also report Success.
			var upgrade = new CatalogAFInterface(RequestType.CatalogConstruction, _catalog.Connection, new CatalogBuilderData { CatalogName = "Demo", IsUpgrade = true });
			upgrade.CreateTransaction();
			Assert.Equal(CatalogConstructionResults.Success, new CatalogTask(upgrade, upgrade.Receipt).BuildCatalog(upgrade));
		}

		[Fact]
		public void KeywordsAreAddedOnceAndReadBack()
		{
			var dataLayer = new CatalogDataLayer(_catalog.Connection);
			Assert.True(dataLayer.CreateKeyword("Office"));
			// This name differs from the last one only in case and must be refused, so the
			// duplicate check has to ignore case.
			Assert.False(dataLayer.CreateKeyword("office"));
			Assert.Contains(dataLayer.GetKeywords(), keyword => keyword.Keyword == "Office");
		}

		[Fact]
		public void PersistenceRulesTheDataLayerRestsOn()
		{
			var dataLayer = new CatalogDataLayer(_catalog.Connection);

			// A value holding a quote reaches the server as a parameter, not as SQL text.
			Assert.True(dataLayer.CreateKeyword("O'Brien"));
			Assert.Equal(1, dataLayer.Execute<int>(uow => uow.FindObject<ASKeywords>(new BinaryOperator("Keyword", "O'Brien")) != null ? 1 : 0));

			// A deleted object is hidden from queries while its row stays, marked as deleted.
			Assert.True(dataLayer.ExecuteInTransaction(uow =>
			{
				uow.FindObject<ASKeywords>(new BinaryOperator("Keyword", "O'Brien")).Delete();
				return true;
			}));
			Assert.Equal(0, dataLayer.Execute<int>(uow => uow.FindObject<ASKeywords>(new BinaryOperator("Keyword", "O'Brien")) != null ? 1 : 0));
			// Raw SQL sees rows the object layer hides, so the quote is doubled by hand here; a
			// set GCRecord is how XPO's deferred deletion marks a removed row.
			Assert.Equal(1, dataLayer.Execute<int>(uow => (int)uow.ExecuteScalar("SELECT COUNT(*) FROM ASKeywords WHERE Keyword = 'O''Brien' AND GCRecord IS NOT NULL")));

			// An association loads the children that refer to their parent.
			Assert.True(dataLayer.ExecuteInTransaction(uow =>
			{
				// Relies on the catalog build having created a property named FID; the count of 2
				// below also needs it to start with no values.
				var property = uow.FindObject<ASCMProperty>(new BinaryOperator("Name", "FID"));
				new ASCMPropertyValue(uow) { Property = property, Value = "1" }.Save();
				new ASCMPropertyValue(uow) { Property = property, Value = "2" }.Save();
				return true;
			}));
			Assert.Equal(2, dataLayer.Execute<int>(uow => uow.FindObject<ASCMProperty>(new BinaryOperator("Name", "FID")).PropertyValues.Count));
		}

		/// <summary>Runs a script in pwsh with the cmdlet module imported, and returns what it printed.</summary>
		string RunCmdlets(string script)
		{
			string module = System.IO.Path.Combine(_catalog.Server.Root, "AdminStudio.PowerShellExtensions", "bin", "Debug", "AdminStudio.PowerShellExtensions.dll");
			string command = string.Format("Import-Module '{0}'; {1}", module, script);
			// -EncodedCommand takes the script as base64 of UTF-16LE text, which Encoding.Unicode
			// gives, so the quotes and path in the script need no escaping on the command line.
			var info = new System.Diagnostics.ProcessStartInfo("/opt/pwsh/pwsh", "-NoProfile -NonInteractive -EncodedCommand " + System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(command)))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			using (var pwsh = System.Diagnostics.Process.Start(info))
			{
				// Standard error is appended, so cmdlet errors such as the licence message are
				// visible to the asserts.
				string output = pwsh.StandardOutput.ReadToEnd() + pwsh.StandardError.ReadToEnd();
				pwsh.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void ConfigurationCmdletsKeepTheCatalogSettings()
		{
			string connection = _catalog.Server.ConnectionString("Demo");
			string output = RunCmdlets(string.Format("Set-ASConfigPlatform -ConnectionString '{0}' -Group 'Demo\\Apps'; Get-ASConfigPlatform -ConnectionString -Group", connection));
			Assert.Contains(connection, output);
			Assert.Contains("Demo\\Apps", output);

			Assert.Contains("is not licensed", RunCmdlets("Get-ASPlugins"));
		}

		[Fact]
		public void ApplicationOfAPackageIsFoundByItsId()
		{
			var dataLayer = new CatalogDataLayer(_catalog.Connection);
			int root = dataLayer.GetApplicationRootID();
			int packageId = 0;
			Assert.True(dataLayer.ExecuteInTransaction(uow =>
			{
				var package = new ASCMPackage(uow) { ProductName = "Demo App" };
				package.Save();
				// The package is committed first so that RowID, read next, holds the key the
				// database assigned; the group link row needs that key.
				uow.CommitChanges();
				packageId = package.RowID;
				new ASCMGroupPackages(uow) { ParentGroupCode = root, PkgRowID_ = packageId }.Save();
				return true;
			}));

			string output = RunCmdlets(string.Format("Set-ASConfigPlatform -ConnectionString '{0}'; Get-ASApplicationID -PackageId {1}; Get-ASApplicationID -PackageId 999999", _catalog.Server.ConnectionString("Demo"), packageId));
			// Lines are split on '\n' and trimmed, so a trailing '\r' doesn't matter; the linked
			// package must give the application root's ID and the unknown ID 999999 must give -1.
			Assert.Equal(new[] { root.ToString(), "-1" }, output.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim()).Take(2).ToArray());
		}
	}
}
