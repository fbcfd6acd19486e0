/*
 * Set-ASConfigPlatform writes chosen values into the platform settings file. BeginProcessing opens
 * the existing file or, when none is found, creates one through Encode and checks again, throwing
 * a terminating error if it still cannot be found. ProcessRecord then passes each supplied
 * parameter to its matching setter on the shared PlatformSettings field. Omitted parameters stay
 * null and leave their stored values alone, so one call can change a single setting.
 */
using System;
using System.Management.Automation;

using AdminStudio.ApplicationFramework.Shared;
using AdminStudio.Logger;
using AdminStudio.Platform.Core;
using AdminStudio.Platform.Exceptions;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Configures the AdminStudio Platform tooling.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASConfigPlatform",
        SupportsShouldProcess = true)]
    public class ASConfigCommand : Cmdlet
    {
        #region Protected Members

        /// <summary>
        /// The field has the same name as its type, so PlatformSettings.CheckSettingsFile below
        /// binds to the static method on the type while the setter calls bind to this instance.
        /// </summary>
        PlatformSettings PlatformSettings;

        /// <summary>
        /// True when BeginProcessing had to create the settings file in this run, false when one
        /// already existed.
        /// </summary>
        bool _createdSettings;

        #endregion

        #region Properties

        [Parameter(Mandatory = false, HelpMessage = "Connection string for Application Catalog")]
        public string ConnectionString { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Group to import packages into. The Group should exist in the Application Catalog")]
        public string Group { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "AAC Settings file to use for Conversion processes")]
        public string AACSettingsFile { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Output folder under which all output will be collected")]
        public string OutputPath { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Hard time-out (in minutes) for the package installation")]
        public string HardTimeout { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Soft time-out (in minutes) for the package installation")]
        public string SoftTimeout { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Build Microsoft App-V pacakges (*.sft). [1|0]")]
        public string BuildAppV { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Build Citrix XenApp profiles (*.profile). [1|0]")]
        public string BuildXenApp { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Build Msix packages (*.msix). [1|0]")]
        public string BuildMsix { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Build VMWare ThinApp pacakges (*.exe). [1|0]")]
        public string BuildThinApp { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Build MSI pacakges (*.msi). [1|0]")]
        public string BuildMSI { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Host name portion of the server location for App-V packages")]
        public string AppVServerHost { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Port number portion of the server location for App-V packages")]
        public string AppVServerPort { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Protocol portion of the server location for App-V packages")]
        public string AppVServerProtocol { get; set; }

        #endregion

        #region Framework Methods

        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // Runs before any settings work, so the Config usage event is logged even when
            // settings creation fails later on.
            Instrumentation.LogCEIP(Instrumentation.Category.Config, Instrumentation.Category.Config.ToString(), "1", false);

            string settingsFilePath;

            if (!PlatformSettings.CheckSettingsFile(out settingsFilePath))
            {
                WriteVerbose($"Settings file not found at: {settingsFilePath}. Creating now.");

                // A new PlatformSettings is built on the missing path and Encode is called on it;
                // the second CheckSettingsFile confirms the file now exists before any setter
                // runs.
                PlatformSettings = new PlatformSettings(settingsFilePath);

                PlatformSettings.Encode();

                if (!PlatformSettings.CheckSettingsFile(out settingsFilePath))
                {
                    ErrorRecord errorRecord = new ErrorRecord(new BaseException("Platform Settings not found."),
                      "Failed_To_Create_Settings", ErrorCategory.ResourceUnavailable, null);

                    StopProcessing();

                    // ProcessRecord does not run after this, so no values are written.
                    ThrowTerminatingError(errorRecord);
                }

                _createdSettings = true;
            }
            else
            {
                PlatformSettings = new PlatformSettings(settingsFilePath);
                _createdSettings = false;
            }
        }

        /// <summary>
        /// Setters run in this fixed order whatever the order of arguments on the command line.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Only null means "not given": an empty string passed as -ConnectionString "" is not
            // null and still reaches the setter.
            if (ConnectionString != null)
            {
                PlatformSettings.SetConnectionString(ConnectionString);
            }

            if (Group != null)
            {
                PlatformSettings.SetTargetGroup(Group);
            }

            if (AACSettingsFile != null)
            {
                PlatformSettings.SetAACProjectFile(AACSettingsFile);
            }

            // Timeouts are handed on as strings; they are not parsed or range-checked here.
            if (HardTimeout != null)
            {
                PlatformSettings.SetHardTimeout(HardTimeout);
            }

            if (SoftTimeout != null)
            {
                PlatformSettings.SetSoftTimeout(SoftTimeout);
            }

            if (OutputPath != null)
            {
                PlatformSettings.SetOutputPath(OutputPath);
            }

            // Build flags accept exactly "1" or "0" through ordinal, case-sensitive Equals; any
            // other value, such as "true", "yes" or " 1", changes nothing and raises no error.
            if (BuildAppV != null)
            {
                if (BuildAppV.Equals("1"))
                {
                    PlatformSettings.SetBuildAppV(true);
                }
                else if (BuildAppV.Equals("0"))
                {
                    PlatformSettings.SetBuildAppV(false);
                }
            }

            // The XenApp parameter is stored through SetBuildCitrix.
            if (BuildXenApp != null)
            {
                if (BuildXenApp.Equals("1"))
                {
                    PlatformSettings.SetBuildCitrix(true);
                }
                else if (BuildXenApp.Equals("0"))
                {
                    PlatformSettings.SetBuildCitrix(false);
                }
            }

            if (BuildMsix != null)
            {
                if (BuildMsix.Equals("1"))
                {
                    PlatformSettings.SetBuildMsix(true);
                }
                else if (BuildMsix.Equals("0"))
                {
                    PlatformSettings.SetBuildMsix(false);
                }
            }

            if (BuildThinApp != null)
            {
                if (BuildThinApp.Equals("1"))
                {
                    PlatformSettings.SetBuildThinApp(true);
                }
                else if (BuildThinApp.Equals("0"))
                {
                    PlatformSettings.SetBuildThinApp(false);
                }
            }

            if (BuildMSI != null)
            {
                if (BuildMSI.Equals("1"))
                {
                    PlatformSettings.SetBuildMSI(true);
                }
                else if (BuildMSI.Equals("0"))
                {
                    PlatformSettings.SetBuildMSI(false);
                }
            }

            // App-V host, port and protocol are stored as three separate strings; the port is not
            // checked to be numeric.
            if (AppVServerHost != null)
            {
                PlatformSettings.SetAppVServerHost(AppVServerHost);
            }

            if (AppVServerPort != null)
            {
                PlatformSettings.SetAppVServerPort(AppVServerPort);
            }

            if (AppVServerProtocol != null)
            {
                PlatformSettings.SetAppVServerProtocol(AppVServerProtocol);
            }

            // Written even when no parameter was supplied and nothing changed.
            WriteProgress(new ProgressRecord(0, "ASConfig", "Configuration complete"));
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        #endregion
    }
}
