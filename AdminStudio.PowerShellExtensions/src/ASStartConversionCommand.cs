/*
 * Implements the Start-ASConversion cmdlet, which hands an AAC project file to
 * ApplicationConverter and runs a conversion from it. Parameter validation only checks that the
 * settings path exists on disk. ProcessRecord picks the output folder from the OutputPath
 * parameter, or else from Settings.OutputPath. It then builds an output technology flag set from
 * the five Build* switches, falling back to Settings.OutputTech when no switch is given. The
 * chosen path and technologies are pushed into the converter before ConvertUsingAACFile starts the
 * conversion.
 */
using System.IO;
using System.Management.Automation;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsLifecycle.Start, "ASConversion")]
    public class ASStartConversionCommand : BaseCmdLet
    {
        #region Fields
        /// <summary>
        /// Backing stores for the Build* switches; each defaults to false, so an omitted switch
        /// adds nothing to the output technology set.
        /// </summary>
        private bool _buildAppV = false;
        private bool _buildXenApp = false;
        private bool _buildMsix = false;
        private bool _buildThinApp = false;
        private bool _buildMSI = false;
        #endregion Fields

        #region Parameters
        /// <summary>
        /// Path to the AAC project file; it is given both to the ApplicationConverter constructor
        /// and to ConvertUsingAACFile.
        /// </summary>
        [Parameter(Mandatory = true, HelpMessage = "The AAC project file to use for Conversion.")]
        public string AACSettings { get; set; }

        [Parameter(HelpMessage = "Specify platform to use for automated repackaging; e.g. 600Sx64, 501, or 502S")]
        public string VMPlatform { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Output folder under which all output will be collected")]
        public string OutputPath { get; set; }

        [Parameter(HelpMessage = "Specify this switch to build App-V packages")]
        public SwitchParameter BuildAppV
        {
            get { return _buildAppV; }
            set { _buildAppV = value; }
        }

        [Parameter(HelpMessage = "Specify this switch to build Citrix XenApp profiles")]
        public SwitchParameter BuildXenApp
        {
            get { return _buildXenApp; }
            set { _buildXenApp = value; }
        }

        [Parameter(HelpMessage = "Specify this switch to build _buildMsix Workspace _buildMsix packages")]
        public SwitchParameter BuildMsix
        {
            get { return _buildMsix; }
            set { _buildMsix = value; }
        }

        [Parameter(HelpMessage = "Specify this switch to build VMWare ThinApp packages")]
        public SwitchParameter BuildThinApp
        {
            get { return _buildThinApp; }
            set { _buildThinApp = value; }
        }

        [Parameter(HelpMessage = "Specify this switch to build MSI packages")]
        public SwitchParameter BuildMSI
        {
            get { return _buildMSI; }
            set { _buildMSI = value; }
        }
        #endregion

        /// <summary>
        /// Returns false when no AAC path was bound; when a path is bound but no file exists there,
        /// RaiseErrorAndStop is called with ResourceUnavailable.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            if (AACSettings == null)
            {
                return false;
            }

            // file not found
            if (!File.Exists(AACSettings))
            {
                RaiseErrorAndStop("AAC settings file not found.", "AAC_Settings_not_found", ErrorCategory.ResourceUnavailable);
            }

            return true;
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override string GetScriptDisplayName()
        {
            return "ASStartConversion";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            string outputPath = string.Empty;
            // An explicit OutputPath parameter wins over Settings.OutputPath, even when it is an
            // empty string, in which case SetOutputPath is skipped below.
            if (OutputPath != null)
            {
                outputPath = OutputPath;
            }
            else
            {
                outputPath = Settings.OutputPath;
            }

            //
            // Compute output tech options from Cmdlet
            //
            enOutputTech outputTech = enOutputTech.None;
            // Records whether any Build* switch was given. The flags are OR-ed so that several
            // switches combine; for example, -BuildAppV -BuildMSI yields AppV | MSIPackage.
            bool bOutputOverride = false;
            if (BuildAppV)
            {
                bOutputOverride = true;
                outputTech |= enOutputTech.AppV;
            }

            if (BuildXenApp)
            {
                bOutputOverride = true;
                outputTech |= enOutputTech.XenApp;
            }

            if (BuildMsix)
            {
                bOutputOverride = true;
                outputTech |= enOutputTech.Msix;
            }

            if (BuildThinApp)
            {
                bOutputOverride = true;
                outputTech |= enOutputTech.ThinApp;
            }

            if (BuildMSI)
            {
                bOutputOverride = true;
                outputTech |= enOutputTech.MSIPackage;
            }

            // if cmdlet params are not set, use the ones from aacsettings
            if (!bOutputOverride)
            {
                // Settings.OutputTech replaces the value only when it names at least one
                // technology; otherwise outputTech stays None and SetOutputTechOptions is not
                // called.
                if (Settings.OutputTech != enOutputTech.None)
                {
                    outputTech = Settings.OutputTech;
                }
            }

            // The converter is built from the AAC file, and the output technology and path are
            // applied on top of it before conversion starts.
            ApplicationConverter _converter = new ApplicationConverter(AACSettings);

            if (outputTech != enOutputTech.None)
            {
                _converter.SetOutputTechOptions(outputTech);
            }         

            // An empty path means neither the parameter nor the settings supplied one, so
            // SetOutputPath is not called.
            if (outputPath.Length > 0)
            {
                _converter.SetOutputPath(outputPath);
            }

            if (outputTech != enOutputTech.None)
            {
                _converter.SetOutputTechOptions(outputTech);
            }

            _converter.ConvertUsingAACFile(AACSettings, false);
        }
    }
}
