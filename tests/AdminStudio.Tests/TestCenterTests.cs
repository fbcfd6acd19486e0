/*
 * A class fixture builds the "TestCenter" catalog, imports two MSI packages into its "Apps" group
 * and records a 64-bit program for the first. The tests then drive the client through pwsh scripts
 * and check the printed lines and the catalog rows. Because xunit makes one fixture for the whole
 * class, every test shares the same catalog and packages. Rows inserted or changed by one test
 * stay there for the others, and the tests may run in any order.
 */
using System;
using System.IO;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace AdminStudio.Tests
{
	/// <summary>
	/// The host started, with catalog "TestCenter" built behind the licence and two MSI packages
	/// imported into it: "Orders App", whose folder holds a 64-bit program (recorded as the upgrade
	/// path records a package's programs), and "Billing App".
	/// </summary>
	public sealed class TestCenterFixture : IDisposable
	{
		/// <summary>
		/// The order matters: the catalog needs the host, the imports need the catalog, and the
		/// program must be on disk before ImportPEData is called.
		/// </summary>
		public TestCenterFixture()
		{
			Host = new HostFixture();
			Connection = BehindLicence.BuildCatalog(Host, "TestCenter");
			Orders = Import("Orders App", "{6F9A3C2E-1D4B-4E8A-9C7F-2B5D8E1A4C36}", out OrdersMsi);
			Billing = Import("Billing App", "{7A9A3C2E-1D4B-4E8A-9C7F-2B5D8E1A4C37}", out string billingMsi);
			// The MSI of "Orders App" lies in packages/Orders, so the program goes to
			// packages/Orders/Orders App/app.exe, a folder named like the package.
			Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(OrdersMsi), "Orders App"));
			File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(OrdersMsi), "Orders App", "app.exe"), Program64());
			// The package id is cast to uint for the importer, whose result is required to be 1.
			Assert.Equal(1, PEImporter.ImportPEData((uint)Orders, OrdersMsi, Connection.ConnectionString));
		}

		public HostFixture Host { get; }

		public FNConnectionInfo Connection { get; }

		public int Orders { get; }

		/// <summary>
		/// This is a field rather than a property because the constructor fills it as an out
		/// argument, which C# allows only for variables and fields.
		/// </summary>
		public readonly string OrdersMsi;

		public int Billing { get; }

		/// <summary>Runs the script in pwsh with $afi a client on catalog "TestCenter" and Wait a receipt poller.</summary>
		public string Pwsh(string script)
		{
			// The lines are joined with newlines after a prelude that points $afi at TestCenter by
			// replacing 'Demo' in $cs. Wait polls the receipt every 200 ms, up to 300 times (about
			// one minute), while its state is Running or lower. It prints each message as
			// "message: [Type] Text" and ends with "state: X", the text the tests search for.
			return Host.Pwsh(string.Join("\n",
				"$afiType = [AdminStudio.Services.Client.ApplicationFrameworkInterface]",
				"$afi = $afiType::new($cs.Replace('Demo', 'TestCenter'))",
				"function Wait($r) { for ($i = 0; $i -lt 300 -and $r.State -le [AdminStudio.ApplicationFramework.SharedObjects.TransactionState]::Running; $i++) { Start-Sleep -Milliseconds 200; $r = $afiType::PollReceipt($r); $r.Messages | ForEach-Object { 'message: [' + $_.Type + '] ' + $_.Text } }; 'state: ' + $r.State }",
				script));
		}

		/// <summary>A package as the MSI plug-in imports it, with the feature and disk tables an installation needs.</summary>
		int Import(string name, string productCode, out string msi)
		{
			// The folder is named by the first word of the package name, so "Billing App" goes to
			// packages/Billing.
			string folder = Directory.CreateDirectory(Path.Combine(Host.RunFolder, "packages", name.Split(' ')[0])).FullName;
			msi = PluginTests.BuildMsi(folder, name + ".msi", name, "1.0.0", productCode);
			// Each IDT text has a row of column names, a row of column types, and a row holding
			// the table name and its key, followed by the data. Here feature "Complete" is at
			// level 1 under INSTALLDIR, it owns component "Main", and there is one disk whose
			// LastSequence is 1.
			File.WriteAllText(Path.Combine(folder, "Feature.idt"), "Feature\tFeature_Parent\tTitle\tDescription\tDisplay\tLevel\tDirectory_\tAttributes\r\ns38\tS38\tL64\tL255\tI2\ti2\tS72\ti2\r\nFeature\tFeature\r\nComplete\t\tComplete\t\t1\t1\tINSTALLDIR\t0\r\n");
			File.WriteAllText(Path.Combine(folder, "FeatureComponents.idt"), "Feature_\tComponent_\r\ns38\ts72\r\nFeatureComponents\tFeature_\tComponent_\r\nComplete\tMain\r\n");
			File.WriteAllText(Path.Combine(folder, "Media.idt"), "DiskId\tLastSequence\tDiskPrompt\tCabinet\tVolumeLabel\tSource\r\ni2\ti2\tL64\tS255\tS32\tS72\r\nMedia\tDiskId\r\n1\t1\t\t\t\t\r\n");
			// msibuild -i imports each table into the package. Feature comes before
			// FeatureComponents, which refers to it.
			foreach (string table in new[] { "Feature", "FeatureComponents", "Media" })
				PluginTests.Run("msibuild", string.Format("\"{0}\" -i \"{1}\"", msi, Path.Combine(folder, table + ".idt")));
			// The group "Apps" is what the conflict test later names as 'TestCenter\Apps'.
			int id = BehindLicence.Import(Connection, msi, "Apps").PackageID;
			Assert.True(id > 0);
			return id;
		}

		/// <summary>A 64-bit executable image (PE32+ header, no sections).</summary>
		static byte[] Program64()
		{
			// The image is 0x400 zeroed bytes, so every field not written below stays zero.
			var image = new byte[0x400];
			var writer = new BinaryWriter(new MemoryStream(image));
			writer.Write((ushort)0x5A4D);
			// The value at offset 0x3C is the offset of the header, 0x40, so the header follows
			// straight after this pointer.
			writer.Seek(0x3C, SeekOrigin.Begin);
			writer.Write(0x40);
			writer.Seek(0x40, SeekOrigin.Begin);
			writer.Write(0x00004550);
			writer.Write((ushort)0x8664);
			// The 14 zero bytes leave the section count and the fields up to the optional-header
			// size at zero, which is why the image has no sections.
			writer.Write(new byte[14]);
			writer.Write((ushort)0xF0);
			writer.Write((ushort)0x0022);
			writer.Write((ushort)0x20B);
			return image;
		}

		public void Dispose()
		{
			Host.Dispose();
		}
	}

	/// <summary>
	/// All tests share one TestCenterFixture through IClassFixture.
	/// </summary>
	public class TestCenterTests : IClassFixture<TestCenterFixture>
	{
		readonly TestCenterFixture _fixture;

		public TestCenterTests(TestCenterFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// Runs the SQL on the fixture's catalog connection and returns its single value.
		/// </summary>
		object Scalar(string sql)
		{
			return BehindLicence.Scalar(_fixture.Connection, sql);
		}

		[Fact]
		public void TestRunIsSavedAndTheSummariesCountIt()
		{
			// The group code is read by SQL in C# and written into the script text before pwsh
			// runs. Only the receipt of the first result from DoTest is waited on.
			string output = _fixture.Pwsh(string.Join("\n",
				"Wait $afi.DoTest(" + _fixture.Orders + ", $false)[0].Receipt",
				"$afi.GetTestResults(" + _fixture.Orders + ") | Where-Object Severity -eq Error | ForEach-Object { 'error: ' + $_.TestType + ' ' + $_.TestIdExternal + ' ' + $_.Issue }",
				"$afi.GetDeploymentTypeTestSummary(" + _fixture.Orders + ") | ForEach-Object { 'summary: ' + $_.CategoryName + ' ran ' + $_.TotalExecuted + ' errors ' + $_.TotalErrors }",
				"$afi.GetApplicationTestSummary(" + Scalar("select ParentGroupCode from cstblGroupPackages where PkgRowID_ = " + _fixture.Orders) + ") | ForEach-Object { 'group: ' + $_.Name + ' ' + $_.TestType + ' issues ' + $_.Issues }"));

			Assert.Contains("state: Succeeded", output);
			// The catalog's own check: the 64-bit program can't run on the 32-bit systems.
			Assert.Contains("error: ttW170332 AC1060 app.exe is a 64-bit program, which cannot run on 10.0D32_1703", output);
			Assert.DoesNotContain("error: ttW170364", output);
			// Each of the two categories ran 3 tests, and only the 32-bit one counted an error.
			Assert.Contains("summary: Windows 10 1703 32-bit ran 3 errors 1", output);
			Assert.Contains("summary: Windows 10 1703 64-bit ran 3 errors 0", output);
			Assert.Contains("group: Orders App 64 issues 1", output);
		}

		[Fact]
		public void FixRunIsRecordedAndLeavesWhatItCouldNotFix()
		{
			// Tests run first, then fixes. The "tested" count is only printed, never asserted.
			string output = _fixture.Pwsh(string.Join("\n",
				// What Test-ASPackage and then Resolve-ASPackage call.
				"Wait $afi.DoTest(" + _fixture.Orders + ", $false)[0].Receipt",
				"'tested: ' + $afi.GetTestResults(" + _fixture.Orders + ").Count",
				"Wait $afi.DoFixes(" + _fixture.Orders + ", $false)[0].Receipt",
				"$afi.GetTestResults(" + _fixture.Orders + ") | Where-Object Severity -eq Error | ForEach-Object { 'error: ' + $_.TestIdExternal }"));

			// This checks that neither Wait ended with state Error.
			Assert.DoesNotContain("state: Error", output);
			Assert.Contains("] Run Fixes - Complete.", output);
			// The fix history is expected to record a full run for the package.
			Assert.Equal(1, Convert.ToInt32(Scalar("select max(FullRun) from ASFixesHistory where PkgRowID_ = " + _fixture.Orders)));
			// The 64-bit program is still there after the fixes, so AC1060 is still reported.
			Assert.Contains("error: AC1060", output);
		}

		[Fact]
		public void DetailsOfATestComeFromTheCatalogByItsId()
		{
			string output = _fixture.Pwsh(string.Join("\n",
				"Wait $afi.GetTestPluginInformation('1060')[0].Receipt"));

			// The details come back as a message of type Data whose text is XML starting at
			// <root>.
			Assert.Contains("message: [Data] <root>", output);
			Assert.Contains("<TestId>1060</TestId>", output);
			Assert.Contains("<RuleDescriptionText>The programs of the package are checked for 64-bit programs, which a 32-bit system cannot run (Windows 10 1703 32-bit).</RuleDescriptionText>", output);
		}

		[Fact]
		public void MobileTestsOfACategoryWithNoFeatureSetAreListed()
		{
			// One mobile category, named by its feature set's vendor code, and a test in a category without one.
			int category = Convert.ToInt32(Scalar("insert into ASTestCategory (Name, CategoryInternalId) values ('Android', 'AND');" +
				" insert into ASCMFeatureSet (SetType, VendorCode) values (2, 'AND');" +
				" insert into ASTestCategory (Name, CategoryInternalId) values ('Store rules', 'STR'); select cast(scope_identity() as int)"));
			Scalar("insert into ASTest (TestIdInternal, TestName, ParentCategory) values ('STR01', 'Store rule', " + category + ")");

			string output = _fixture.Pwsh("$afi.GetMobileTestsByParentCategoryID(" + category + ") | ForEach-Object { 'test: ' + $_.TestIdInternal + ' [' + $_.VendorCode + ']' }");
			// No feature set has the vendor code 'STR', so the test is listed with an empty vendor
			// code.
			Assert.Contains("test: STR01 []", output);
		}

		[Fact]
		public void TestTurnedOffReadsBackOff()
		{
			// Reads of '0259' come before and after the call that passes $false as the second
			// argument. The test expects True, then False, while an unknown id reads False. The
			// last call passes $true as the third argument, and its result is discarded.
			string output = _fixture.Pwsh(string.Join("\n",
				"'before: ' + $afi.GetSetTestState('0259', $true, $false)",
				"'set: ' + $afi.GetSetTestState('0259', $false, $false)",
				"'after: ' + $afi.GetSetTestState('0259', $true, $false)",
				"'unknown: ' + $afi.GetSetTestState('XX99', $true, $false)",
				"[void]$afi.GetSetTestState('0259', $false, $true)"));

			Assert.Contains("before: True", output);
			Assert.Contains("set: True", output);
			Assert.Contains("after: False", output);
			Assert.Contains("unknown: False", output);
		}

		[Fact]
		public void ConflictCheckKeepsWhatComesBackForThePackagePair()
		{
			// Test-ASConflicts' own worker, behind its licence check.
			string output = _fixture.Pwsh("Set-ASConfigPlatform -ConnectionString ('PROVIDER=SQLNCLI11;' + $cs.Replace('Demo', 'TestCenter')) -Group 'TestCenter\\Apps'\n" + CatalogJobTests.CmdletPrelude + string.Join("\n",
				"$cmd = [AdminStudio.PowerShellExtensions.ASConflictsCommand]::new()",
				"$base.GetProperty('Settings', $flags).SetValue($cmd, $settings)",
				"$cmd.PackageId = " + _fixture.Orders + "; $cmd.TargetPackageIDs = @('" + _fixture.Billing + "')",
				"$work = [Delegate]::CreateDelegate([ComponentModel.DoWorkEventHandler], $cmd, $cmd.GetType().GetMethod('RunConflictTests', $flags))",
				"$base.GetMethod('LaunchWorkerThread', $flags).Invoke($cmd, @($work))",
				"while ($base.GetField('_worker', $flags).GetValue($cmd).IsBusy) { Start-Sleep -Milliseconds 200 }",
				"$base.GetField('_progressItems', $flags).GetValue($cmd) | ForEach-Object { 'event: ' + $_.Message }"));

			Assert.Contains("event: Conflict analysis of package " + _fixture.Orders + " against [" + _fixture.Billing + "]", output);
			Assert.Contains("event: Testing Ended", output);
			// Both tables must hold exactly 3 rows for the package, so rows from an earlier
			// conflict run on this shared catalog would change the counts.
			Assert.Equal(3, Convert.ToInt32(Scalar("select count(*) from cstblConflictResults where PkgRowID_ = " + _fixture.Orders + " and TargetProductName = 'Billing App'")));
			Assert.Equal(3, Convert.ToInt32(Scalar("select count(*) from cstblConflictACE where PkgRowID_ = " + _fixture.Orders)));
		}

		[Fact]
		public void SoftwareTagIsMadeWithTheOptionsAndItsPropertiesSet()
		{
			// The shared folder start.sh gives the host, as an installer would.
			string ini = Path.Combine(HostFixture.Root, "AdminStudioHost", "bin", "Debug", "Shared", "Shared AdminStudio.ini");
			// The ini turns tag creation on and gives the creator's name and reg id. It is deleted
			// right after the script, before any assert can fail.
			File.WriteAllText(ini, "[Software ID Tag Settings]\r\nEnableTagCreation=1\r\nTagCreatorName=Packaging Team\r\nTagCreatorRegID=regid.2026-01.org.example\r\n");
			// The five identity keys are set to null, entitlement to 1 and the software creator's
			// name to a value. The stored row must show the ini values together with these.
			string output = _fixture.Pwsh(string.Join("\n",
				"'created: ' + $afi.CreateSoftwareTag(" + _fixture.Orders + ")",
				"$p = [Collections.Generic.Dictionary[string,object]]::new()",
				"'TagCreatorName', 'TagCreatorRegId', 'SoftwareCreatorRegId', 'SoftwareLicensorName', 'SoftwareLicensorRegId' | ForEach-Object { $p[$_] = $null }",
				"$p['RequireSoftwareEntitlement'] = 1; $p['SoftwareCreatorName'] = 'Orders Software Ltd'",
				"'set: ' + $afi.SetSoftwareTagProperties(" + _fixture.Orders + ", $p)"));
			File.Delete(ini);

			Assert.Contains("created: True", output);
			Assert.Contains("set: True", output);
			// The tag row is looked up by RowId equal to the package id, and its Package column
			// must hold the same id.
			Assert.Equal("Packaging Team|regid.2026-01.org.example|Orders Software Ltd|True|" + _fixture.Orders,
				Scalar("select TagCreatorName + '|' + TagCreatorRegId + '|' + SwCreatorName + '|' + CASE WHEN SwEntitlementRequired = 1 THEN 'True' ELSE 'False' END + '|' + CAST(Package AS nvarchar(10)) from cstblSoftwareTags where RowId = " + _fixture.Orders));

			// The transform recorded for the package gives a copy the tag file and its identity.
			string transform = (string)Scalar("select TransformFile from cstblTransformFile where PkgRowID_ = " + _fixture.Orders);
			// The transform is applied to a copy, so the fixture's MSI stays unchanged for other
			// tests.
			string copy = Path.Combine(_fixture.Host.RunFolder, "tagged.msi");
			File.Copy(_fixture.OrdersMsi, copy, true);
			using (var database = new Database(copy, DatabaseOpenMode.Direct))
			{
				database.ApplyTransform(transform);
				Assert.Equal("regid.2026-01.org.example", database.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = 'SWIDTAG_REGID'"));
				// The FileName value is short name|long name, and the long name is the reg id, an
				// underscore and the package's product code without braces.
				Assert.Equal("SWIDTAG.XML|regid.2026-01.org.example_6F9A3C2E-1D4B-4E8A-9C7F-2B5D8E1A4C36.swidtag",
					database.ExecuteScalar("SELECT `FileName` FROM `File` WHERE `Component_` = 'SwidTag'"));
				Assert.Equal("Complete", database.ExecuteScalar("SELECT `Feature_` FROM `FeatureComponents` WHERE `Component_` = 'SwidTag'"));
			}
			// The tag file itself is written beside the package's MSI.
			Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(_fixture.OrdersMsi), "regid.2026-01.org.example_6F9A3C2E-1D4B-4E8A-9C7F-2B5D8E1A4C36.swidtag")));
		}
	}
}
