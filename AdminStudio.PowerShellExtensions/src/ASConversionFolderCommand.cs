/*
 * Repackages the packages in a folder through ApplicationConverter as the Invoke-ASConvertFolder
 * cmdlet. ProcessRecord resolves each option in turn, preferring a command-line value and falling
 * back to Settings: first the AAC settings file, then the output folder and the output
 * technologies, then the optional timeouts, snapshot strategy, transforms and VM platform. All of
 * these are applied to a single converter before Convert runs. Converter messages are relayed as
 * verbose output through converter_On_ConverterMessage. The switch properties keep their values in
 * private bool fields, which ProcessRecord reads directly.
 */
using AdminStudio.ApplicationFramework.Shared;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.Platform.Core;
using System;
using System.IO;
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// <para type="synopsis">Converts a directory containing packages by doing an Automated Repackaging</para>
    /// <para type="description">The conversion can be based on a published template created by the desktop version, or custom options can be supplied.</para>
    /// </summary>
    /// <example>
    ///   <code> ASConversion -FolderPath "C:\PublishedPackages\Blueprints" </code>
    ///   <para>Convert all packages in the folder</para>
    /// </example>
    /// <example>
    ///   <code> ASConversion -FolderPath "C:\PublishedPackages\" -BuildAppV</code>
    ///   <para>Build App-V packages only for a folder that has packages.</para>
    /// </example>
    /// <example>
    ///   <code> ASConversion -FolderPath "C:\PublishedPackages\" -BuildThinApp </code>
    ///   <para>Build Thinapp packages only for a folder that has packages.</para>
    /// </example>
    [Cmdlet(VerbsLifecycle.Invoke, "ASConvertFolder")]
    public class ASConversionFolderCommand : BaseCmdLet
    {
        #region Parameters
        /// <summary>
        /// Backing store for FolderPath; the same value is checked with Directory.Exists and passed
        /// to Convert.
        /// </summary>
        private string _packageFolder;

        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Path to a folder, where packages to be converted are stored.", Mandatory = true)]
        public string FolderPath
        {
            get { return _packageFolder; }
            set { _packageFolder = value; }
        }

        [Parameter(Mandatory = false, HelpMessage = "AAC Settings/Project file to use during conversion. If not supplied, the settings file from Platform Settings will be used.")]
        public string AACSettings { set; get; }

        [Parameter(Mandatory = false, HelpMessage = "Output folder under which all output will be collected")]
        public string OutputPath { set; get; }

        /// <summary>
        /// Switch values are stored as bools through SwitchParameter's implicit conversion; each
        /// true flag adds one technology to the combined output flags in ProcessRecord.
        /// </summary>
        private bool _buildAppV;
        [Parameter(HelpMessage = "Specify this switch to build App-V packages")]
        public SwitchParameter BuildAppV
        {
            get { return _buildAppV; }
            set { _buildAppV = value; }
        }

        private bool _buildXenApp;
        [Parameter(HelpMessage = "Specify this switch to build Citrix XenApp profiles")]
        public SwitchParameter BuildXenApp
        {
            get { return _buildXenApp; }
            set { _buildXenApp = value; }
        }

        private bool _buildMsix;
        [Parameter(HelpMessage = "Specify this switch to build Msix packages")]
        public SwitchParameter BuildMsix
        {
            get { return _buildMsix; }
            set { _buildMsix = value; }
        }

        private bool _buildThinApp;
        [Parameter(HelpMessage = "Specify this switch to build VMWare ThinApp packages")]
        public SwitchParameter BuildThinApp
        {
            get { return _buildThinApp; }
            set { _buildThinApp = value; }
        }

        private bool _buildMSI;
        [Parameter(HelpMessage = "Specify this switch to build MSI packages")]
        public SwitchParameter BuildMSI
        {
            get { return _buildMSI; }
            set { _buildMSI = value; }
        }

        /// <summary>
        /// Taken as a string and parsed in ProcessRecord; a value that isn't a whole number is
        /// ignored rather than reported.
        /// </summary>
        [Parameter(HelpMessage = "Hard time-out (in minutes) for the package installation.")]
        public string HardTimeOut { set; get; }

        [Parameter(HelpMessage = "Soft time-out (in minutes) for the package installation.")]
        public string SoftTimeout { set; get; }

        private bool _useSingleStepSnapshot;
        [Parameter(HelpMessage = "Specify if you want to use Snapshot installation technology to repackage the package.")]
        public SwitchParameter UseSingleStepSnapshot
        {
            get { return _useSingleStepSnapshot; }
            set { _useSingleStepSnapshot = value; }
        }

        #endregion
        /// <summary>
        /// Backing field for ApplyTransforms; when set, the converter is told to use transforms
        /// lying in the same folder as the packages.
        /// </summary>
        private bool bApplyTransforms;

        [Parameter(Position = 2, HelpMessage = "If passed, Transforms found in same folder as the package will be used during Conversion process.")]
        public SwitchParameter ApplyTransforms
        {
            get { return bApplyTransforms; }
            set { bApplyTransforms = value; }
        }

        [Parameter(HelpMessage = "Specify platform to use for automated repackaging; e.g. 600Sx64, 501, or 502S")]
        public string VMPlatform { set; get; }
        
        protected override bool EnsureMinimumParametersPassed()
        {
            // Only a null, empty or whitespace-only folder path fails here; whether the folder
            // exists is checked later, in ProcessRecord.
            return !string.IsNullOrWhiteSpace(FolderPath);
        }

        protected override string GetScriptDisplayName()
        {
            return "ASConversion";
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // invoke the -Verbose & -Debug flags and set values accordingly
            base.ProcessRecord();
            WriteProgress(new ProgressRecord(0, "ASConversion", "Getting AAC settings file..."));

            // Pickup AAC Settings file, use provided value else use from settings
            bool bUseProvidedSetting = false;
            string AACSettingsFile = string.Empty;

            // A supplied path counts only if the file exists; a missing file falls back to
            // Settings.AACProjectFile instead of failing right away.
            if (AACSettings != null && File.Exists(AACSettings))
            {
                AACSettingsFile = AACSettings;
                bUseProvidedSetting = true;
            }

            if (!bUseProvidedSetting)
            {
                AACSettingsFile = Settings.AACProjectFile;
            }

            // Checked after the fallback, so this fires only when neither the supplied file nor
            // the configured file exists.
            if (!File.Exists(AACSettingsFile))
            {
                RaiseErrorAndStop("AAC settings file not found.", "AAC_Settings_not_found", ErrorCategory.ResourceUnavailable);
            }

            WriteProgress(new ProgressRecord(0, "ASConversion", "Using AAC settings file: '" + AACSettingsFile + "'"));

            string OutputFolder = string.Empty;

            // Pickup Output path from PlatfromSettings, use provided value, else use value from settings
            if (OutputPath != null)
            {
                // Any non-null value, even an empty string, wins over Settings.OutputPath.
                OutputFolder = OutputPath;
            }
            else
            {
                OutputFolder = Settings.OutputPath;
            }

            // Pickup tech parameter fromsettings; if not defined use value from settings
            enOutputTech enOTech = enOutputTech.None;
            bool bTechParamUsed = false;

            // Flags accumulate with |=, e.g. -BuildAppV -BuildMSI gives AppV | MSI; bTechParamUsed
            // records that at least one switch was given.
            if (_buildAppV)
            {
                bTechParamUsed = true;
                enOTech |= enOutputTech.AppV;
            }
            if (_buildXenApp)
            {
                bTechParamUsed = true;
                enOTech |= enOutputTech.XenApp;
            }
            if (_buildMsix)
            {
                bTechParamUsed = true;
                enOTech |= enOutputTech.Msix;
            }
            if (_buildThinApp)
            {
                bTechParamUsed = true;
                enOTech |= enOutputTech.ThinApp;
            }
            if (_buildMSI)
            {
                bTechParamUsed = true;
                enOTech |= enOutputTech.MSI;
            }
            // Settings.OutputTech replaces the value only when no switch was given and the
            // configured value is not None.
            if (!bTechParamUsed && Settings.OutputTech != enOutputTech.None)
            {
                enOTech = Settings.OutputTech;
            }

            // All parameters are picked; we do not need to provide any defaults for them in the power shell. (as order in the powershell is less crucial)
            ApplicationConverter converter = new ApplicationConverter(AACSettingsFile);
            // With no switch and no configured technology, SetOutputTechOptions is never called
            // and the converter keeps whatever it was constructed with.
            if (enOTech != enOutputTech.None)
            {
                converter.SetOutputTechOptions(enOTech);
            }

            converter.SetOutputPath(OutputFolder);

            int iSoftTimeout = 0;
            // A timeout is applied only when it parses, e.g. "30" sets 30, while "30m" or an
            // absent value leaves the converter unchanged.
            if (SoftTimeout != null && int.TryParse(SoftTimeout, out iSoftTimeout))
            {
                converter.SetSoftTimeout(iSoftTimeout);
            }

            int iHardTimeout = 0;
            if (HardTimeOut != null && int.TryParse(HardTimeOut, out iHardTimeout))
            {
                converter.SetHardTimeout(iHardTimeout);
            }

            // Only the single-step snapshot strategy can be chosen here; without the switch no
            // strategy is set.
            if (_useSingleStepSnapshot)
            {
                converter.SetRepackagingStrategy(enRepackagingStrategy.SingleStepSnapShot);
            }

            if (ApplyTransforms == true)
            {
                converter.ApplyTransforms(true);
            }

            // An empty VMPlatform string is treated like an absent one.
            if(VMPlatform != null && VMPlatform.Length > 0)
            {
                converter.SetVMPlatform(VMPlatform);
            }
            // Subscribed before Convert, so every message raised during conversion becomes verbose
            // output.
            converter.On_ConverterMessage += converter_On_ConverterMessage;

            // Convert runs only for an existing folder; the progress and result lines below are
            // written either way.
            if (Directory.Exists(FolderPath))
            {
                converter.Convert(FolderPath, false); 
            }

            WriteProgress(new ProgressRecord(0, "ASConversion", "Conversion done."));
            WriteObject("Bulk conversion for the Folder[" + FolderPath + "] done.", true);
        }

        /// <summary>
        /// Converter messages show only when verbose output is enabled for the command.
        /// </summary>
        void converter_On_ConverterMessage(string strMessage)
        {
            WriteVerbose(strMessage);
        }
    }
}
