/*
 * Assesses a Windows Installer package for a virtual desktop by reading its tables. Initialize
 * must run first: it stores the package and reporter, clears any earlier result and says whether
 * Run may go ahead. Run opens the .msi read-only, sets five yes/no findings on a VDAResults, then
 * posts a summary to the transaction and logs that it finished. GetTestResults wraps whatever Run
 * stored in _result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using AdminStudio.ApplicationFramework.SharedObjects.Interfaces;
using AdminStudio.Logger;
using AdminStudio.Utilities.TestCenter;
using Microsoft.Deployment.WindowsInstaller;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.TestEngine.Engine
{
    /// <summary>
    /// Virtual desktop assessment of a Windows Installer package: reads the package's tables for what
    /// keeps an application from running on a shared virtual desktop (shell extensions, DCOM servers,
    /// services it installs or controls, device drivers).
    /// </summary>
    public class DesktopAssessment
    {
        private ITestable _package;
        private Reporter _reporter;
        private VDAResults _result;

        /// <summary>False, and nothing to run, unless the package is a Windows Installer file on disk.</summary>
        public bool Initialize(ITestable package, Reporter reporter)
        {
            _package = package;
            _reporter = reporter;
            // Cleared so that after re-initializing, GetTestResults gives null until Run succeeds
            // rather than the previous package's findings.
            _result = null;
            string path = package?.ObjectPathOrUrl;
            return !string.IsNullOrEmpty(path) && File.Exists(path) && string.Equals(Path.GetExtension(path), ".msi", StringComparison.OrdinalIgnoreCase);
        }

        public void Run()
        {
            using (var database = new Database(_package.ObjectPathOrUrl, DatabaseOpenMode.ReadOnly))
            {
                // Knowing which tables exist lets the column helper return an empty list for a
                // missing table, so a package with no ServiceInstall table simply reads as false.
                var tables = new HashSet<string>(database.ExecuteStringQuery("SELECT `Name` FROM `_Tables`"), StringComparer.Ordinal);
                Func<string, string, IList<string>> column = (table, name) =>
                    tables.Contains(table) ? database.ExecuteStringQuery(string.Format("SELECT `{0}` FROM `{1}`", name, table)) : new List<string>();

                // Windows Installer file names may hold "short|long" forms, so the text after the
                // last '|' is checked. For example, "DRV~1.SYS|driver.sys" gives "driver.sys",
                // which counts as a driver.
                _result = new VDAResults
                {
                    HasShellExtensions = column("Registry", "Key").Any(key => key.IndexOf(@"\shellex", StringComparison.OrdinalIgnoreCase) >= 0
                                                                           || key.IndexOf(@"\Shell Extensions\Approved", StringComparison.OrdinalIgnoreCase) >= 0),
                    ProvidesDcomServices = column("AppId", "AppId").Any(),
                    InstallsWindowServices = column("ServiceInstall", "ServiceInstall").Any(),
                    UsesWindowsServices = column("ServiceControl", "ServiceControl").Any(),
                    InstallsDeviceDrivers = column("MsiDriverPackages", "Component").Any()
                                            || column("File", "FileName").Any(name => name.Split('|').Last().EndsWith(".sys", StringComparison.OrdinalIgnoreCase))
                };
            }
            // Sent through the Reporter, which raises it as a provider message for this
            // transaction's receipt.
            _reporter.ReportMessage(string.Format("Virtual desktop assessment: shell extensions {0}, DCOM services {1}, installs services {2}, controls services {3}, device drivers {4}.",
                _result.HasShellExtensions, _result.ProvidesDcomServices, _result.InstallsWindowServices, _result.UsesWindowsServices, _result.InstallsDeviceDrivers), TransactionMessageType.Info);
            Logging.logger.DebugFormat("VDA of {0} done", _package.ObjectPathOrUrl);
        }

        /// <summary>The assessment of the last Run, or null before one.</summary>
        public TestCenterResults GetTestResults()
        {
            return _result == null ? null : new TestCenterResults { VDAResult = _result };
        }
    }
}
