/*
 * Adds one package file to an AAC project so it can be repackaged or converted later.
 * EnsureMinimumParametersPassed checks that PackagePath names an existing file rather than a
 * folder. When AACSettings is omitted, it also checks that the project file from Settings exists.
 * ProcessRecord picks the project file, which is the caller's AACSettings if that file exists and
 * Settings.AACProjectFile otherwise. It builds an ApplicationConverter on that file, applies each
 * optional setting that was supplied and calls AddPackage. The message AddPackage returns through
 * its ref argument becomes pipeline output on success, or the text of an error record on failure.
 */
using System;
using System.IO;
using System.Management.Automation;

using AdminStudio.PowerShellExtensions.Core;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Add, "ASPackageForConversion")]
    public class ASAddPackageForConversionCommand : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Mandatory and bound from the pipeline, so each piped path, or each object with a
        /// PackagePath property, runs ProcessRecord once with that value.
        /// </summary>
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Path to a Package", Mandatory = true)]
        public String PackagePath { get; set; }

        /// <summary>
        /// Optional project file. A path that does not exist is not rejected here; ProcessRecord
        /// replaces it with Settings.AACProjectFile.
        /// </summary>
        [Parameter(Position = 2, HelpMessage = "AAC project file to use, if not supplied, copy of the file specified in Platform Settings will be used.")]
        public string AACSettings { get; set; }

        /// <summary>
        /// Backed by _cleanPackages; ProcessRecord passes its value straight to AddPackage as the
        /// second argument.
        /// </summary>
        [Parameter(HelpMessage = "Specify this switch the first time you add a package, so that references to any Packages in the AAC project will be removed.")]
        public SwitchParameter CleanProjectFile
        {
            get { return _cleanPackages; }
            set { _cleanPackages = value; }
        }
        private bool _cleanPackages;

        [Parameter(HelpMessage = "Command line parameters used to silently install this package. This is used when repackaging the package.")]
        public String CommandLine { get; set; }

        /// <summary>
        /// Kept as text and parsed in ProcessRecord. "30" sets a 30-minute hard timeout. A value
        /// Int32.TryParse rejects, such as "30m", leaves the converter's timeout unset and raises
        /// no error.
        /// </summary>
        [Parameter(HelpMessage = "Hard time-out (in minutes) for the package installation.")]
        public String HardTimeOut { get; set; }

        [Parameter(HelpMessage = "Soft time-out (in minutes) for the package installation.")]
        public String SoftTimeout { get; set; }

        /// <summary>
        /// Passed to the converter only when the array is non-null and has at least one element.
        /// </summary>
        [Parameter(HelpMessage = "List of Transforms to use during repackaging. Comma Separated.")]
        public String[] Transforms { get; set; }

        /// <summary>
        /// When present, ProcessRecord sets enRepackagingStrategy.SingleStepDirect on the
        /// converter; when absent, no strategy is set.
        /// </summary>
        [Parameter(HelpMessage = "Specify if you want to use Snapshot installation technology to repackage the package.")]
        public SwitchParameter UseSingleStepSnapshot
        {
            get { return _useSingleStepSnapshot; }
            set { _useSingleStepSnapshot = value; }
        }
        private bool _useSingleStepSnapshot;

        [Parameter(HelpMessage = "Specify if this package (mostly .exe) is Compressed, so the entire folder tree including this .exe will be copied for repackaging. Default is Compressed=FALSE for .EXE files.")]
        public SwitchParameter IsCompressed
        {
            get { return _isCompressed; }
            set { _isCompressed = value; }
        }
        private bool _isCompressed;

        #endregion

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override String GetScriptDisplayName()
        {
            return "ASPackageForConversion";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // A null PackagePath returns false without an error record; the other failed checks
            // below go through RaiseErrorAndStop instead.
            if (null == PackagePath)
                return false;

            if (false == File.Exists(PackagePath))
                RaiseErrorAndStop(String.Format("Could not find the spcified file [{0}].", PackagePath), "Ivalid_Package_File", ErrorCategory.InvalidArgument);

            // Masks the Directory bit out of the file attributes, so a folder path gets its own
            // message pointing to the folder command.
            if ((File.GetAttributes(PackagePath) & FileAttributes.Directory) == FileAttributes.Directory)
                RaiseErrorAndStop(String.Format("Specified path is a Folder [{0}]. Invoke-ASConvertFolder should be used for bulk folder conversion.", PackagePath), "Ivalid_Package_File", ErrorCategory.InvalidArgument);

            // The Settings project file is required here only when no AACSettings is given; a
            // supplied AACSettings path is checked in ProcessRecord instead.
            if (AACSettings == null && false == File.Exists(Settings.AACProjectFile))
                RaiseErrorAndStop("Could not find a valid AAC Settings file.", "Missing_AACX_File", ErrorCategory.ResourceUnavailable);

            return true;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // customSet records whether the caller's AACSettings file was found, which decides
            // whether the Settings fallback below is used.
            bool customSet = false;
            String projectSettingsToUse = String.Empty;

            if (AACSettings != null && File.Exists(AACSettings))
            {
                projectSettingsToUse = AACSettings;
                customSet = true;
            }

            if (!customSet)
                projectSettingsToUse = Settings.AACProjectFile;

            // One existence check covers both choices. A Settings fallback that was never
            // validated, because AACSettings was given but missing, is still reported here.
            if (false == File.Exists(projectSettingsToUse))
                RaiseErrorAndStop("AAC settings file not found.", "AAC_Settings_not_found", ErrorCategory.ResourceUnavailable);

            //Create Converter
            ApplicationConverter converter = new ApplicationConverter(projectSettingsToUse);

            #region Optional project settings.

            // set command line, if supplied
            if (null != CommandLine)
                converter.SetCommandLine(CommandLine);
            
            // A null or non-numeric SoftTimeout leaves the soft timeout unset. Any value
            // Int32.TryParse accepts, zero and negatives included, reaches the converter.
            int softTimeoutMinutes;
            if(SoftTimeout != null && Int32.TryParse(SoftTimeout,out softTimeoutMinutes))
                converter.SetSoftTimeout(softTimeoutMinutes);

            int hardTimeoutMinutes;
            if (HardTimeOut != null && Int32.TryParse(HardTimeOut, out hardTimeoutMinutes))
                converter.SetHardTimeout(hardTimeoutMinutes);

            if (_useSingleStepSnapshot)
                converter.SetRepackagingStrategy(enRepackagingStrategy.SingleStepDirect);

            if (IsCompressed)
                converter.SetIsCompressed();

            // now add transforms
            if (null != Transforms && Transforms.Length > 0)
            {
                var transformList = new System.Collections.Generic.List<String>();
                // Enumerable.ToList copies the Transforms array into the list handed to
                // SetTransformsList.
                transformList = System.Linq.Enumerable.ToList(Transforms);
                converter.SetTransformsList(transformList);
            }

            #endregion
            // Filled by AddPackage through the ref argument; it starts empty, so a call that sets
            // nothing outputs an empty string.
            string errMessage = String.Empty;

            // The message is written as output when AddPackage succeeds; a failure is reported as an error.
            if (converter.AddPackage(PackagePath, CleanProjectFile, ref errMessage))
            {
                WriteObject(errMessage);
            }
            else
            {
                // WriteError is non-terminating and uses PackagePath as the target object, so
                // later piped paths are still processed.
                WriteError(new ErrorRecord(new Exception(String.Format("Could not add the package [{0}]. {1}", PackagePath, errMessage)), "Add_Package_Failed", ErrorCategory.InvalidOperation, PackagePath));
            }
        }
    }
}
