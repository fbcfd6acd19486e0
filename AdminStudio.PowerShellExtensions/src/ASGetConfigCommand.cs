/*
 * Get-ASConfigPlatform reads back values from the platform settings file that Set-ASConfigPlatform
 * writes. BeginProcessing only opens an existing file and throws a terminating error naming the
 * missing path instead of creating one; ProcessRecord then writes one pipeline object for each
 * switch given. Build flags come out as 1 or 0, the same values Set-ASConfigPlatform accepts, so
 * output can be passed back to it unchanged.
 */
using System;
using System.Management.Automation;

using AdminStudio.ApplicationFramework.Shared;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.Platform.Core;
using AdminStudio.Platform.Exceptions;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASConfigPlatform",
        SupportsShouldProcess = true)]
    public class ASGetConfigCommand : Cmdlet
    {
        #region Protected Members

        /// <summary>
        /// Shares its type's name, so PlatformSettings.CheckSettingsFile in BeginProcessing
        /// resolves to the type's static method and the reads in ProcessRecord resolve to this
        /// property.
        /// </summary>
        PlatformSettings PlatformSettings { get; set; }

        #endregion

        #region Parameters

        /// <summary>
        /// Each parameter is a switch: its presence selects a value to output, and it takes no
        /// argument.
        /// </summary>
        [Parameter(Mandatory = false, HelpMessage = "Connection string for Application Catalog")]
        public SwitchParameter ConnectionString { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Group to import packages into. The Group should exist in the Application Catalog")]
        public SwitchParameter Group { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "AAC Settings file to use for Conversion processes")]
        public SwitchParameter AACSettingsFile { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Output folder under which all output will be collected")]
        public SwitchParameter OutputPath { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Hard time-out (in minutes) for the package installation")]
        public SwitchParameter HardTimeout { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Soft time-out (in minutes) for the package installation")]
        public SwitchParameter SoftTimeout { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Build Microsoft App-V pacakges (*.sft). [1|0]")]
        public SwitchParameter BuildAppV { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Build Citrix XenApp profiles (*.profile). [1|0]")]
        public SwitchParameter BuildXenApp { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Build Msix packages (*.msix). [1|0]")]
        public SwitchParameter BuildMsix { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Build VMWare ThinApp pacakges (*.exe). [1|0]")]
        public SwitchParameter BuildThinApp { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Build MSI pacakges (*.msi). [1|0]")]
        public SwitchParameter BuildMSI { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Host name portion of the server location for App-V packages")]
        public SwitchParameter AppVServerHost { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Port number portion of the server location for App-V packages")]
        public SwitchParameter AppVServerPort { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Protocol portion of the server location for App-V packages")]
        public SwitchParameter AppVServerProtocol { get; set; }

        #endregion

        #region Framework Methods

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            string settingsFilePath;

            // Unlike Set-ASConfigPlatform, nothing is created here; a missing file ends the
            // command.
            if (PlatformSettings.CheckSettingsFile(out settingsFilePath))
            {
                PlatformSettings = new PlatformSettings(settingsFilePath);
            }
            else
            {
                // The message points the user to Set-ASConfigPlatform, the command in this module
                // that creates the file.
                ErrorRecord errorRecord = new ErrorRecord(new BaseException($"Settings file not found at: {settingsFilePath}. " +
                    $"Please configure Platform by using Set-ASConfigPlatform command."), "Failed_To_Find_Settings", ErrorCategory.ResourceUnavailable, null);

                StopProcessing();

                ThrowTerminatingError(errorRecord);
            }
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Output order follows the order of these checks, not the order the switches were
            // typed, so -OutputPath -Group writes the group name first. With no switches, only the
            // progress record is produced.
            if (ConnectionString)
            {
                // The connection string is read through GetConnectionString, while every other
                // value here comes from a property.
                WriteObject(PlatformSettings.GetConnectionString());
            }

            if (Group)
            {
                WriteObject(PlatformSettings.GroupName);
            }

            if (AACSettingsFile)
            {
                WriteObject(PlatformSettings.AACProjectFile);
            }

            if (HardTimeout)
            {
                WriteObject(PlatformSettings.HardTimeout);
            }

            if (SoftTimeout)
            {
                WriteObject(PlatformSettings.SoftTimeout);
            }

            if (OutputPath)
            {
                WriteObject(PlatformSettings.OutputPath);
            }

            if (BuildAppV)
            {
                // HasFlag tests the AppV bit in the OutputTech flags and Convert.ToInt16 turns the
                // bool into 1 or 0; with AppV and MSI set, -BuildAppV -BuildXenApp writes 1 then
                // 0.
                WriteObject(Convert.ToInt16(PlatformSettings.OutputTech.HasFlag(enOutputTech.AppV)));
            }

            if (BuildXenApp)
            {
                WriteObject(Convert.ToInt16(PlatformSettings.OutputTech.HasFlag(enOutputTech.XenApp)));
            }

            if (BuildMsix)
            {
                WriteObject(Convert.ToInt16(PlatformSettings.OutputTech.HasFlag(enOutputTech.Msix)));
            }

            if (BuildThinApp)
            {
                WriteObject(Convert.ToInt16(PlatformSettings.OutputTech.HasFlag(enOutputTech.ThinApp)));
            }

            if (BuildMSI)
            {
                WriteObject(Convert.ToInt16(PlatformSettings.OutputTech.HasFlag(enOutputTech.MSI)));
            }

            if (AppVServerHost)
            {
                // Host, port and protocol are written as stored, as three separate objects when
                // all three switches are given.
                WriteObject(PlatformSettings.AppVServerHost);
            }

            if (AppVServerPort)
            {
                WriteObject(PlatformSettings.AppVServerPort);
            }

            if (AppVServerProtocol)
            {
                WriteObject(PlatformSettings.AppVServerProtocol);
            }

            // Same progress text as the Set command, written even though this command only reads.
            WriteProgress(new ProgressRecord(0, "ASConfig", "Configuration complete"));
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        #endregion
    }
}
