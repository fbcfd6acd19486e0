using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace AdminStudio.Tests
{
	public class HostTests
	{
		static string Run(string program, string arguments, string runFolder, int sqlPort)
		{
			var info = new ProcessStartInfo(program, arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = Root
			};
			info.EnvironmentVariables["ADMINSTUDIO_RUN"] = runFolder;
			info.EnvironmentVariables["ADMINSTUDIO_SQL_PORT"] = sqlPort.ToString();
			using (var process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		static string Root
		{
			get
			{
				var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
				while (!File.Exists(Path.Combine(folder.FullName, "AdminStudio.slnx")))
					folder = folder.Parent;
				return folder.FullName;
			}
		}

		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void ClientBuildsACatalogThroughTheStartedHost()
		{
			string runFolder = Path.Combine(Path.GetTempPath(), "adminstudio-" + Guid.NewGuid().ToString("N"));
			int sqlPort = FreePort();
			try
			{
				string started = Run("bash", "start.sh", runFolder, sqlPort);
				Assert.Contains("AdminStudioHost on net.tcp://localhost:8082", started);
				Assert.Contains("AdminStudioHost already running", Run("bash", "start.sh", runFolder, sqlPort));

				string script = string.Join("\n",
					"Import-Module ./003_AdminStudioPowerShellExtensions/bin/Debug/AdminStudio.PowerShellExtensions.dll",
					"$afiType = [AdminStudio.Services.Client.ApplicationFrameworkInterface]",
					"'ping: ' + $afiType.GetMethod('PingServer', [Reflection.BindingFlags]'NonPublic,Static').Invoke($null, $null)",
					"$afi = $afiType::new('PROVIDER=SQLNCLI11;Data Source=127.0.0.1," + sqlPort + ";Initial Catalog=JobCatalog;User ID=sa;Password=x')",
					"$data = [AdminStudio.ApplicationFramework.SharedObjects.CatalogBuilderData]::new()",
					"$data.CatalogName = 'JobCatalog'",
					"$receipt = $afi.BuildCatalog($data)[0].Receipt",
					"for ($i = 0; $i -lt 240 -and $receipt.State -le [AdminStudio.ApplicationFramework.SharedObjects.TransactionState]::Running; $i++) { Start-Sleep -Milliseconds 500; $receipt = $afiType::PollReceipt($receipt) }",
					"'final: ' + $receipt.State",
					"$info = $afi.GetCatalogInformation()",
					"'schema: ' + $info.SchemaVersion",
					"'released: ' + $afiType::ReleaseRequest($receipt)",
					"New-ASCatalog -CatalogName Other");
				string output = Run("/opt/pwsh/pwsh", "-NoProfile -NonInteractive -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(script)), runFolder, sqlPort);
				Assert.Contains("ping: True", output);
				Assert.Contains("final: Succeeded", output);
				Assert.Contains("schema: 14.0.1", output);
				Assert.Contains("released: True", output);
				Assert.Contains("is not licensed", output);
			}
			finally
			{
				Run("bash", "start.sh stop", runFolder, sqlPort);
				Directory.Delete(runFolder, true);
			}
		}

	}
}
