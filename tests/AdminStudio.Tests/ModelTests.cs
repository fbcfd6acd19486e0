/*
 * Checks that a detection clause's ToString summary follows its DetectionType: the file-system
 * clause joins path and name, the Windows Installer clause names its product code, and the
 * registry clause joins hive, key and value, each ending in Exists when only existence is checked.
 */
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using Xunit;

namespace AdminStudio.Tests
{
	public class ModelTests
	{
		[Fact]
		public void DetectionClauseSummaryFollowsItsKind()
		{
			var file = new ASCMDetectionClause { DetectionType = DetectionTypes.FileSystem, FileSystemPath = @"C:\Apps", FileSystemName = "a.exe", CheckForExistenceOnly = true };
			Assert.Equal(@"C:\Apps\a.exe Exists", file.ToString());

			var msi = new ASCMDetectionClause { DetectionType = DetectionTypes.WindowsInstaller, MsiProductCode = "{11111111-2222-3333-4444-555555555555}", CheckForExistenceOnly = true };
			Assert.Equal("MSI ProductCode {11111111-2222-3333-4444-555555555555} Exists", msi.ToString());

			// The hive goes in through ToSCCMHive and comes back out in the summary as
			// LocalMachine.
			var registry = new ASCMDetectionClause { DetectionType = DetectionTypes.Registry, RegistryHive = ASCMDetectionClause.ToSCCMHive(Microsoft.Win32.RegistryHive.LocalMachine), RegistryKey = @"Software\Demo", RegistryValue = "Version", CheckForExistenceOnly = true };
			Assert.Equal(@"LocalMachine\Software\Demo\Version Exists", registry.ToString());
		}
	}
}
