using Xunit;

namespace AdminStudio.Tests
{
	public class HostTests : IClassFixture<HostFixture>
	{
		readonly HostFixture _host;

		public HostTests(HostFixture host)
		{
			_host = host;
		}

		[Fact]
		public void ClientBuildsACatalogThroughTheStartedHost()
		{
			// The banner names the host's fixed net.tcp port 8082.
			Assert.Contains("AdminStudioHost on net.tcp://localhost:8082", _host.Started);
			// A second start.sh run must find the host running and must not start another.
			Assert.Contains("AdminStudioHost already running", _host.Run("bash", "start.sh"));

			// PingServer is private and static, so it is reached by reflection. The build targets
			// catalog JobCatalog on the same server.
			string output = _host.Pwsh(string.Join("\n",
				"$afiType = [AdminStudio.Services.Client.ApplicationFrameworkInterface]",
				"'ping: ' + $afiType.GetMethod('PingServer', [Reflection.BindingFlags]'NonPublic,Static').Invoke($null, $null)",
				"$afi = $afiType::new($cs.Replace('Demo', 'JobCatalog'))",
				"$data = [AdminStudio.ApplicationFramework.SharedObjects.CatalogBuilderData]::new()",
				"$data.CatalogName = 'JobCatalog'",
				"$receipt = $afi.BuildCatalog($data)[0].Receipt",
				"for ($i = 0; $i -lt 240 -and $receipt.State -le [AdminStudio.ApplicationFramework.SharedObjects.TransactionState]::Running; $i++) { Start-Sleep -Milliseconds 500; $receipt = $afiType::PollReceipt($receipt) }",
				"'final: ' + $receipt.State",
				"$info = $afi.GetCatalogInformation()",
				"'schema: ' + $info.SchemaVersion",
				"'released: ' + $afiType::ReleaseRequest($receipt)",
				"New-ASCatalog -CatalogName Other"));
			// The build is polled at most 240 times, 500 ms apart (2 minutes).
			Assert.Contains("ping: True", output);
			Assert.Contains("final: Succeeded", output);
			Assert.Contains("schema: 14.0.1", output);
			Assert.Contains("released: True", output);
			// New-ASCatalog is refused at its licence check.
			Assert.Contains("is not licensed", output);
		}

		[Fact]
		public void ClosingMessageOfATaskIsWhatTheCmdletWrites()
		{
			// Set-ASCatalog's own worker and status loop, run behind its licence check.
			string output = _host.Pwsh(CatalogJobTests.CmdletPrelude + string.Join("\n",
				"$cmd = [AdminStudio.PowerShellExtensions.ASUpgradeCatalogCommand]::new()",
				"$base.GetProperty('Settings', $flags).SetValue($cmd, $settings)",
				"$work = [Delegate]::CreateDelegate([ComponentModel.DoWorkEventHandler], $cmd, $cmd.GetType().GetMethod('BuildCatalog', $flags))",
				"$base.GetMethod('LaunchWorkerThread', $flags).Invoke($cmd, @($work))",
				"while ($base.GetField('_worker', $flags).GetValue($cmd).IsBusy) { Start-Sleep -Milliseconds 200 }",
				"'written: ' + $base.GetProperty('LastMessage', $flags).GetValue($cmd)"));
			// The script's $base, $flags and $settings come from CmdletPrelude. LastMessage is
			// read only once the worker is no longer busy.
			Assert.Contains("written: Upgrade of catalog \"Demo\" Succeeded", output);
		}

		[Fact]
		public void RegistryValuesStartShWroteAreReadInPwsh()
		{
			// BaseCmdLet.BeginProcessing's statements after its licence check, and the shared folder
			// that Invoke-ASWrapPackage puts in place of [InstallLocation].
			string output = _host.Pwsh(string.Join("\n",
				"'product: ' + [AdminStudio.Utilities.RegistryHelper]::GetProductLocation()",
				"'dev: ' + [AdminStudio.Utilities.Provider.GeneralUtilities].GetMethod('IsDevOrBuildEnvironment').Invoke($null, $null)",
				"'shared: ' + [AdminStudio.Utilities.Provider.GeneralUtilities]::new('').GetSharedLocation()"));
			string product = System.IO.Path.Combine(HostFixture.Root, "AdminStudioHost", "bin", "Debug");
			// The trailing "\n" makes the whole printed path match, not just a prefix of it.
			Assert.Contains("product: " + product + "\n", output);
			Assert.Contains("dev: False", output);
			// The shared folder is Shared under the product location.
			Assert.Contains("shared: " + System.IO.Path.Combine(product, "Shared") + "\n", output);
		}

		[Fact]
		public void HostFaultReachesTheCallerWithItsReason()
		{
			string output = _host.Pwsh(string.Join("\n",
				"$afi = [AdminStudio.Services.Client.ApplicationFrameworkInterface]::new($cs.Replace('Demo', 'Missing'))",
				"try { $afi.GetPackage(1) } catch { 'fault: ' + $_.Exception.InnerException.Message }"));
			// The fault's message starts with the operation's name, then the server's reason.
			Assert.Contains("fault: GetPackage : Cannot open database \"Missing\"", output);
		}
	}
}
