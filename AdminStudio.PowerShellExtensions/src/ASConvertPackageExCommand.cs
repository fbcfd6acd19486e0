/*
 * Cmdlet that converts one catalog package into another deployment type through AAC.
 * EnsureMinimumParametersPassed checks the ID and stores the package's file extension in
 * PkgExtension, which GetTargetInfo needs, so validation must run before conversion. ProcessRecord
 * starts ConvertPackage on a worker thread and pumps messages until it finishes. The worker finds
 * a conversion target matching the package extension and the requested TargetType, submits a
 * conversion request and waits for it. A Failed final receipt turns LastMessage into an error
 * record; otherwise LastMessage is written as output.
 */
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.PowerShellExtensions.Core;
using AdminStudio.Services.Client;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using TransactionState = AdminStudio.ApplicationFramework.SharedObjects.TransactionState;

using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsLifecycle.Invoke, "ASConvertPackageEx")]
    public class ASConvertPackageExCommand : BaseCmdLet
    {
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true, HelpMessage = "Specifies the Package ID in the catalog for conversion.")]
        public Int32 PackageId { get; set; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true, HelpMessage = "Specifies the TargetType to which the package has to be upgraded")]
        public TargetType TargetType { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "AAC Settings/Project file to use during conversion. If not supplied, the settings file from Platform Settings will be used.")]
        public String AACSettings { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Command line to use during the conversion. This is normally used to perform an unattended installation for when AAC spins up a virtual machine to repackage the package.")]
        public String CommandLine { get; set; }

        /// <summary>
        /// Set only during validation. If it were left empty, GetTargetInfo would match no
        /// conversion source.
        /// </summary>
        private String PkgExtension { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override bool EnsureMinimumParametersPassed()
        {            
            if (this.PackageId <= 0)
            {
                this.RaiseErrorAndStop("Source PackageId is needed for Conversion.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            var framework = new ApplicationInterface(this.ManagedConnectionString);
            // The extension lookup also serves as an existence check: a null or empty result is
            // treated as an invalid package.
            this.PkgExtension = framework.GetPackageExtension(this.PackageId);

            if (string.IsNullOrEmpty(this.PkgExtension))
            {                
                this.RaiseErrorAndStop("Invalid Package.  Please provide a valid package for Conversion.", "Source_Package_Missing", ErrorCategory.InvalidData);
            }            

            return true;
        }

        protected override String GetScriptDisplayName()
        {
            return "ASConvertPackageEx";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            try
            {
                WriteProgress(new ProgressRecord(0, "Begin ", GetScriptDisplayName()));
                
                LaunchWorkerThread(ConvertPackage);

                PumpMessagesAndWait(150);

                // LastReceipt may be null. Only an explicit Failed state is reported as an error;
                // any other state writes LastMessage as normal output.
                if (LastReceipt != null && LastReceipt.State == TransactionState.Failed)
                {
                    WriteError(new ErrorRecord(new Exception(LastMessage), "-1", ErrorCategory.InvalidResult, null));
                }
                else
                {
                    WriteObject(this.LastMessage);                    
                }

            }
            catch (Exception exc)
            {
                WriteError(new ErrorRecord(exc, "-1", ErrorCategory.InvalidOperation, null));
                throw;
            }
        }

        private void ConvertPackage(object sender, DoWorkEventArgs e)
        {
            // The worker argument is cast to this command type. Its values supply the connection,
            // target type, settings file and command line.
            ASConvertPackageExCommand command = ((ASConvertPackageExCommand)e.Argument);

            try
            {
                var framework = new ApplicationFrameworkInterface(command.ManagedConnectionString);
                var targetInfo = this.GetTargetInfo(framework, command.TargetType);

                if (targetInfo == null)
                {
                    this.RaiseErrorAndStop("Invalid Target Type.  Please provide a valid target type for Conversion.", "Taget_Type_Error", ErrorCategory.InvalidData);
                }

                // AACSettings falls back to the platform project file when omitted; CommandLine
                // may stay null.
                List<IClientRequest> requests = framework.DoConvertPackage(new AACDeploymentTypeConversionRequest(command.PackageId, targetInfo) { AACSettings = command.AACSettings ?? command.Settings.AACProjectFile, CommandLine = command.CommandLine });
                // Status updates for the returned requests are requested before the worker blocks
                // until they complete.
                RequestStatusUpdates(requests);
                WaitForRequestToComplete();

            }
            catch (Exception exc)
            {                
                // The failure is queued on the command's _progressItems together with its
                // exception, then rethrown.
                command._progressItems.Enqueue(new ProgressItem("Error executing conversion", exc));
                throw;
            }
        }
        /// <summary>
        /// Walks every supported plugin and every conversion whose Source.Extension equals
        /// PkgExtension under ordinal, case-sensitive string equality. It returns the first target
        /// of the requested type, copied into a new ConversionTargetInfo, or null when none match.
        /// For example, a package extension ".msi" matches a source of ".msi" but not ".MSI".
        /// </summary>
        private ConversionTargetInfo GetTargetInfo(ApplicationFrameworkInterface framework, TargetType tType)
        {
            foreach (SupportedConversionPlugin plugin in framework.GetPackageConversionPluginsSupported())
            {
                foreach (IConversionInfo convInfo in plugin.ConversionInfoList)
                {
                    if (convInfo.Source.Extension == this.PkgExtension)
                    {
                        foreach (IConversionTargetInfo targetInfo in convInfo.TargetInfoList)
                        {
                            if (targetInfo.TargetType == tType)
                            {
                                return new ConversionTargetInfo(targetInfo.Extension, targetInfo.Name, targetInfo.Description, targetInfo.AssociatedPluginID, targetInfo.TargetType);
                            }
                        }
                    }

                }
            }

            return null;
        }
    }
}
