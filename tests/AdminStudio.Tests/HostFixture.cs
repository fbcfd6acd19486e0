using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using AdminStudio.ApplicationFramework.Controller.Tasks;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;

namespace AdminStudio.Tests
{
	/// <summary>
	/// The product as a user starts it: start.sh (SQL Server stand-in and host) in a run folder of
	/// its own, with catalog "Demo" built by the catalog task. Scripts run in pwsh with the cmdlet
	/// module imported and the catalog's settings written, $cs holding the connection string the
	/// cmdlets pass to the client and $afi a client on it.
	/// </summary>
	public sealed class HostFixture : IDisposable
	{
		public HostFixture()
		{
			RunFolder = Path.Combine(Path.GetTempPath(), "adminstudio-" + Guid.NewGuid().ToString("N"));
			SqlPort = SqlServerFixture.FreePort();
			Started = Run("bash", "start.sh");
			ConnectionString = string.Format("PROVIDER=SQLNCLI11;Data Source=127.0.0.1,{0};Initial Catalog=Demo;User ID=sa;Password=x", SqlPort);
			Connection = new FNConnectionInfo(ConnectionString);
			var client = new CatalogAFInterface(RequestType.CatalogConstruction, Connection, new CatalogBuilderData { CatalogName = "Demo" });
			client.CreateTransaction();
			new CatalogTask(client, client.Receipt).BuildCatalog(client);
		}

		public string RunFolder { get; }

		public int SqlPort { get; }

		/// <summary>What start.sh printed.</summary>
		public string Started { get; }

		/// <summary>Catalog "Demo" as the settings file keeps it.</summary>
		public string ConnectionString { get; }

		public FNConnectionInfo Connection { get; }

		public CatalogDataLayer DataLayer => new CatalogDataLayer(Connection);

		public static string Root => SqlServerFixture.FindRoot();

		/// <summary>Runs the script in pwsh as described above; returns what it printed.</summary>
		public string Pwsh(string script)
		{
			string prelude = string.Join("\n",
				"Import-Module ./AdminStudio.PowerShellExtensions/bin/Debug/AdminStudio.PowerShellExtensions.dll",
				"Set-ASConfigPlatform -ConnectionString '" + ConnectionString + "' -Group 'Demo\\Apps'",
				"$cs = '" + ConnectionString.Substring("PROVIDER=SQLNCLI11;".Length) + "'",
				"$afi = [AdminStudio.Services.Client.ApplicationFrameworkInterface]::new($cs)",
				"");
			return Run("/opt/pwsh/pwsh", "-NoProfile -NonInteractive -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(prelude + script)));
		}

		/// <summary>Runs a program from the project's root with this run folder and SQL port.</summary>
		public string Run(string program, string arguments)
		{
			var info = new ProcessStartInfo(program, arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = Root
			};
			info.EnvironmentVariables["ADMINSTUDIO_RUN"] = RunFolder;
			info.EnvironmentVariables["ADMINSTUDIO_SQL_PORT"] = SqlPort.ToString();
			using (var process = Process.Start(info))
			{
				var error = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output + error.Result;
			}
		}

		public void Dispose()
		{
			Run("bash", "start.sh stop");
			Directory.Delete(RunFolder, true);
		}
	}
}
