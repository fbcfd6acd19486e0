/*
 * Runs cmdlet workers and catalog calls end to end against the catalog that HostFixture hosts,
 * sending PowerShell scripts through _host.Pwsh and then checking the database through the data
 * layer. Cmdlets are built directly and their non-public members are reached by reflection.
 * CmdletPrelude defines the $flags, $base and $settings variables that Remove and the inline
 * scripts use, so the prelude must come before them in a script. A worker is started through
 * LaunchWorkerThread and polled until its BackgroundWorker is no longer busy; then LastMessage is
 * printed with a prefix the assertions search for with Contains, so one script can check several
 * cases.
 */
using System;
using System.Linq;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using Xunit;

namespace AdminStudio.Tests
{
	/// <summary>Catalog jobs of the cmdlets, run behind their licence check against the started host.</summary>
	public class CatalogJobTests : IClassFixture<HostFixture>
	{
		readonly HostFixture _host;

		public CatalogJobTests(HostFixture host)
		{
			_host = host;
		}

		/// <summary>
		/// A user group under the application root holding one application with two packages, written
		/// through the model as an import writes them; returns the group, application and package ids.
		/// </summary>
		int[] AddApplication(string groupName)
		{
			// The user group is created through AddFolder under the root, and the application
			// group is then placed inside that user group rather than the root.
			int root = _host.DataLayer.GetApplicationRootID();
			int group = _host.DataLayer.AddFolder(new NewCatalogItem(groupName, root, "", "")).RowID;
			// The array is replaced inside the lambda, so all four entries stay 0 unless the
			// lambda finishes.
			int[] ids = new int[4];
			Assert.True(_host.DataLayer.ExecuteInTransaction(uow =>
			{
				var applicationGroup = new ASCMGroups(uow) { GroupName = groupName + " App" };
				applicationGroup.SetGroupAsApplication();
				var packages = new[] { new ASCMPackage(uow) { ProductName = "First" }, new ASCMPackage(uow) { ProductName = "Second" } };
				// The flush gives the application group and packages the RowIDs that the
				// membership rows below need.
				uow.FlushChanges();
				new ASCMGroupPackages(uow) { ParentGroupCode = group, PkgRowID_ = 0, MemberGroupCode = applicationGroup.RowID };
				new ASCMApplication(uow) { Group_ = applicationGroup, Name = groupName + " App", Version = 1 };
				foreach (ASCMPackage package in packages)
				{
					new ASCMGroupPackages(uow) { ParentGroupCode = applicationGroup.RowID, PkgRowID_ = package.RowID, MemberGroupCode = -1 };
				}
				// Order is fixed: [0] user group, [1] application group, [2] first package, [3]
				// second package. The tests index into it.
				ids = new[] { group, applicationGroup.RowID, packages[0].RowID, packages[1].RowID };
				return true;
			}));
			return ids;
		}

		/// <summary>Pwsh lines that run a Remove-AS* cmdlet's own worker, as its ProcessRecord does, and print its message.</summary>
		static string Remove(string cmdlet, int id)
		{
			// The trailing empty string adds a final newline, so several Remove scripts can be
			// concatenated and still stay on separate lines.
			return string.Join("\n",
				"$cmd = [AdminStudio.PowerShellExtensions." + cmdlet + "]::new(); $cmd.ID = " + id,
				"$base.GetProperty('Settings', $flags).SetValue($cmd, $settings)",
				"$base.GetMethod('LaunchWorkerThread', $flags).Invoke($cmd, @([Delegate]::CreateDelegate([ComponentModel.DoWorkEventHandler], $cmd, $cmd.GetType().GetMethod('DeleteItem', $flags))))",
				"while ($base.GetField('_worker', $flags).GetValue($cmd).IsBusy) { Start-Sleep -Milliseconds 100 }",
				"'" + cmdlet + " " + id + ": ' + $base.GetProperty('LastMessage', $flags).GetValue($cmd)",
				"");
		}

		/// <summary>
		/// $flags reaches non-public instance members. CheckSettingsFile fills $path by reference
		/// before the settings object is built from it.
		/// </summary>
		internal const string CmdletPrelude = "$flags = [Reflection.BindingFlags]'NonPublic,Public,Instance'\n$base = [AdminStudio.PowerShellExtensions.BaseCmdLet]\n$path = $null; [void][AdminStudio.Platform.Core.PlatformSettings]::CheckSettingsFile([ref]$path)\n$settings = [AdminStudio.Platform.Core.PlatformSettings]::new($path)\n";

		[Fact]
		public void RemoveCmdletsFindTheParentAndLeaveProtectedGroupsAlone()
		{
			int[] first = AddApplication("Tools");
			int[] second = AddApplication("Games");
			int[] third = AddApplication("Docs");
			// Ensures that none of the new groups is group 4, which the last removal expects to
			// find protected.
			Assert.True(first[0] > 4);

			// Steps: the first package twice, the first application, the whole second user group,
			// both packages of the third application, then group 4.
			string output = _host.Pwsh(CmdletPrelude
				+ Remove("ASRemovePackage", first[2])
				+ Remove("ASRemovePackage", first[2])
				+ Remove("ASRemoveApplication", first[1])
				+ Remove("ASRemoveGroup", second[0])
				+ Remove("ASRemovePackage", third[2])
				+ Remove("ASRemovePackage", third[3])
				+ Remove("ASRemoveGroup", 4));
			Assert.Contains("ASRemovePackage " + first[2] + ": The item was removed.", output);
			// Removing an id that is already gone returns this message instead of the success
			// message.
			Assert.Contains("ASRemovePackage " + first[2] + ": Test Center could not be searched for the item.", output);
			Assert.Contains("ASRemoveApplication " + first[1] + ": The item was removed.", output);
			Assert.Contains("ASRemoveGroup " + second[0] + ": The item was removed.", output);
			Assert.Contains("ASRemovePackage " + third[3] + ": The item was removed.", output);
			Assert.Contains("ASRemoveGroup 4: The item is protected by Test Center.", output);

			// The applications went with their packages, their groups and the groups' memberships;
			// the user group that held one stays.
			Assert.Equal(0, _host.DataLayer.Execute<int>(uow => uow.FindObject<ASCMPackage>(new BinaryOperator("RowID", first[3])) == null ? 0 : 1));
			Assert.Equal(0, _host.DataLayer.Execute<int>(uow => uow.FindObject<ASCMPackage>(new BinaryOperator("RowID", third[3])) == null ? 0 : 1));
			// For each application group, its membership rows (as parent or member) plus 1 if the
			// group still exists must add up to 0. The third counts, although only its two
			// packages were removed.
			Assert.Equal(new[] { 0, 0, 0 }, new[] { first[1], second[1], third[1] }.Select(group => _host.DataLayer.Execute<int>(uow =>
				uow.Query<ASCMGroupPackages>().Count(x => x.ParentGroupCode == group || x.MemberGroupCode == group) + (uow.FindObject<ASCMGroups>(new BinaryOperator("RowID", group)) == null ? 0 : 1))));
			// The first user group outlives the only application it held, while the second user
			// group was removed with everything in it.
			Assert.NotNull(_host.DataLayer.GetOneGroup(first[0]));
			Assert.Null(_host.DataLayer.GetOneGroup(second[0]));
			Assert.Equal(0, _host.DataLayer.Execute<int>(uow => uow.FindObject<ASCMPackage>(new BinaryOperator("RowID", second[2])) == null ? 0 : 1));
		}

		[Fact]
		public void SuppressionLevelInAnyCasingStillNeedsItsRulesOrCategory()
		{
			// Set-ASTestSuppression's parameter check, which BeginProcessing runs behind the licence check.
			string output = _host.Pwsh(CmdletPrelude + string.Join("\n",
				"foreach ($level in 'rule', 'CATEGORY') {",
				"  $cmd = [AdminStudio.PowerShellExtensions.ASSetTestSuppression]::new(); $cmd.PackageId = 5; $cmd.Level = $level",
				"  try { $level + ': ' + $cmd.GetType().GetMethod('EnsureMinimumParametersPassed', $flags).Invoke($cmd, @()) } catch { $level + ': ' + $_.Exception.InnerException.Message } }"));
			Assert.Contains("rule: Parameter 'Rules' is required for Test Suppression.", output);
			Assert.Contains("CATEGORY: Parameter 'CategoryName' is required for Test Suppression.", output);
		}

		[Fact]
		public void ExtendedAttributeDefinedInTheRecordedFileIsSet()
		{
			int package = AddApplication("Attributed")[2];
			string file = System.IO.Path.Combine(_host.RunFolder, "EA_Default.xml");
			// Tier lists its allowed values separated by ";", while Owner has no Type or
			// DefaultValue.
			System.IO.File.WriteAllText(file, "<ExtendedAttributes><Attribute Name='Tier' Type='2' DefaultValue='Gold;Silver' Caption='Support tier' /><Attribute Name='Owner' /></ExtendedAttributes>");
			// The same provider prefix is cut by length here, so the host's connection string must
			// begin with it as well.
			var catalog = new AdminStudio.Utilities.Provider.Catalog.CatalogHelper(_host.ConnectionString.Substring("PROVIDER=SQLNCLI11;".Length));
			Assert.True(catalog.SetExtendedAttributesDataFile(file));
			Assert.Equal(file, catalog.ExtendedAttributesDataFile);

			string output = _host.Pwsh(string.Join("\n",
				"$ai = [AdminStudio.Platform.Core.ApplicationInterface]::new($cs)",
				"'gold: ' + $ai.SetExtendedAttribute(" + package + ", 'Tier', 'gold')",
				"'bronze: ' + $ai.SetExtendedAttribute(" + package + ", 'Tier', 'Bronze')",
				"'owner: ' + $ai.SetExtendedAttribute(" + package + ", 'Owner', 'Ops')",
				"'unknown: ' + $ai.SetExtendedAttribute(" + package + ", 'Colour', 'Red')"));
			Assert.Contains("gold: True", output);
			// "Bronze" is not among Tier's listed values and is refused, while "gold" is accepted
			// despite its casing.
			Assert.Contains("bronze: False", output);
			Assert.Contains("owner: True", output);
			// An attribute the file does not define is refused.
			Assert.Contains("unknown: False", output);
			// The stored value keeps the caller's casing, "gold", not the defined "Gold".
			Assert.Equal("gold", _host.DataLayer.Execute<string>(uow => uow.FindObject<ASExtendedAttributeData>(new BinaryOperator("PkgRowID_", package) & new BinaryOperator("Name_", "Tier")).DataField));
		}

		[Fact]
		public void NewCatalogTakesItsScriptsFolderAndRepositoryAndPackagesAreCheckedOutAndIn()
		{
			string repository = System.IO.Path.Combine(_host.RunFolder, "repository");
			// The empty scripts folder makes the "Broken" catalog fail, because Upgrade.xml is
			// missing.
			string noScripts = System.IO.Path.Combine(_host.RunFolder, "noscripts");
			System.IO.Directory.CreateDirectory(repository);
			System.IO.Directory.CreateDirectory(noScripts);
			// The repository parameters are set only when a repository path is passed; the
			// password goes in as a SecureString.
			string newCatalog = string.Join("\n",
				"function New-Catalog($name, $scripts, $repository) {",
				"  $cmd = [AdminStudio.PowerShellExtensions.ASCreateCatalogCommand]::new(); $cmd.CatalogName = $name; $cmd.ScriptPath = $scripts",
				"  if ($repository) { $cmd.UseSoftwareRepository = $true; $cmd.SoftwareRepositoryUser = 'builder'; $cmd.SoftwareRepositoryPassword = ConvertTo-SecureString 'p4ss' -AsPlainText -Force; $cmd.SoftwareRepositoryPath = $repository }",
				"  $base.GetProperty('Settings', $flags).SetValue($cmd, $settings)",
				"  $base.GetMethod('LaunchWorkerThread', $flags).Invoke($cmd, @([Delegate]::CreateDelegate([ComponentModel.DoWorkEventHandler], $cmd, $cmd.GetType().GetMethod('BuildCatalog', $flags))))",
				"  while ($base.GetField('_worker', $flags).GetValue($cmd).IsBusy) { Start-Sleep -Milliseconds 200 }",
				"  $base.GetProperty('LastMessage', $flags).GetValue($cmd) }",
				"New-Catalog Broken '" + noScripts + "' $null",
				"New-Catalog Shop $null '" + repository + "'",
				"");
			string output = _host.Pwsh(CmdletPrelude + newCatalog);
			Assert.Contains("Creation of catalog \"Broken\" Failed : The Upgrade.xml file could not be found", output);
			Assert.Contains("Creation of catalog \"Shop\" Succeeded", output);

			// An MSI imported into the new catalog goes into its repository.
			var shop = new FNConnectionInfo(_host.ConnectionString.Replace("Demo", "Shop"));
			string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_host.RunFolder, "shop")).FullName;
			Assert.NotNull(BehindLicence.Controller);
			int package = BehindLicence.Import(shop, PluginTests.BuildMsi(folder, "writer.msi", "Writer", "1.0.0", "{1F9A3C2E-1D4B-4E8A-9C7F-2B5D8E1A4C36}"), "Apps").PackageID;
			// The imported file lands at repository\Packages\<package id>\writer.msi.
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(repository, "Packages", package.ToString(), "writer.msi")));

			// Set-ASSoftwareRepositoryState's request on the new catalog, then the host's check-in.
			string state = "[AdminStudio.PowerShellExtensions.ASSetSoftwareRepositoryState+SoftwareRepositoryState]";
			// Set-ASConfigPlatform runs ahead of the prelude, so the settings the prelude builds
			// are created after the platform points at Shop.
			output = _host.Pwsh("Set-ASConfigPlatform -ConnectionString '" + _host.ConnectionString.Replace("Demo", "Shop") + "'\n" + CmdletPrelude + string.Join("\n",
				"$cmd = [AdminStudio.PowerShellExtensions.ASSetSoftwareRepositoryState]::new(); $cmd.PackageId = " + package,
				"$base.GetProperty('Settings', $flags).SetValue($cmd, $settings)",
				"$request = $cmd.GetType().GetMethod('ProcessRequest', $flags)",
				"$cmd.State = " + state + "::CheckOut; 'checkout: ' + $request.Invoke($cmd, $null)",
				"$cmd.State = " + state + "::UndoCheckOut; $cmd.DeleteLocal = $true; 'undo: ' + $request.Invoke($cmd, $null)",
				"$cmd.State = " + state + "::CheckOut; 'again: ' + $request.Invoke($cmd, $null)",
				"$shop = [AdminStudio.Services.Client.ApplicationFrameworkInterface]::new($cs.Replace('Demo', 'Shop'))",
				"'checkin: ' + $shop.CheckInRepository(" + package + ")",
				"'second checkin: ' + $shop.CheckInRepository(" + package + ")",
				"'no repository: ' + $afi.CheckOutRepository(" + package + ", '', 'me')"));
			Assert.Contains("checkout: 0", output);
			Assert.Contains("undo: 0", output);
			Assert.Contains("again: 0", output);
			Assert.Contains("checkin: 0", output);
			Assert.Contains("second checkin: 1", output);
			Assert.Contains("no repository: 1", output);
		}
	}
}
