using System;
using System.ComponentModel;
using System.Management.Automation;
using AdminStudio.PackageEditor;
using AdminStudio.PowerShellExtensions.ProxyLibrary;
using AdminStudio.Platform.Core;
using AdminStudio.Services.Client;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.Shared.Enumerations;

using AdminStudio.Utilities;
using System.Collections.Generic;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// This command will be used to wrap a specified source package as an EXE or PowerShell script using the template defined with in options. The wrapped package will be stored with in output directory.
    /// </summary>
    [Cmdlet(VerbsLifecycle.Invoke, "ASWrapPackage", SupportsShouldProcess = true)]
    public class ASWrapPackageCommand : BaseCmdLet
    {
        /// <summary>
        /// Gets or sets the PackageID of the package to which PowerShell wrapping needs to be run.
        /// </summary>
        /// <value>The package id.</value>
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "RowID of the Package on which PowerShell wrapping needs to be run.", Mandatory = true)]
        public int PackageID { get; set; }

        /// <summary>
        /// Gets or sets the Output Location path where the Packages to be wrapped are stored.
        /// </summary>
        /// <value>The Output Location path.</value>
        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Path to a folder, where packages to be wrapped are stored")]
        public string OutputLocation { get; set; }

        /// <summary>
        /// Gets or sets the WrapType<see cref="WrapType"/>.
        /// </summary>
        /// <value>Defines type of wrapping of the package either .Exe or .ps1</value>
        [Parameter(Position = 2, HelpMessage = "Wrapping type option", Mandatory = true) ]
        [ValidateSet("Ps1", "Exe")]
        public string WrapType { get; set; }

        /// <summary>
        /// Set only by ValidateAndSetAPIParameters; it is read on the worker thread, so validation
        /// must run first.
        /// </summary>
        private string TemplateLocation;

        protected override string GetScriptDisplayName()
        {
            return "ASWrapPackage";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
              try
              {
                  WriteProgress(new ProgressRecord(0, "Begin PowerShell wrapping of package", GetScriptDisplayName()));

                  if (!ValidateAndSetAPIParameters())
                  {
                    return;
                  }

                  LaunchWorkerThread(PowerShellWrapPackage);
                  PumpMessagesAndWait(150);

                  if (LastReceipt != null && LastReceipt.State == TransactionState.Failed)
                  {
                      WriteError(new ErrorRecord(new Exception(LastMessage), "-1", ErrorCategory.InvalidResult, null));
                  }
                  else if (!string.IsNullOrEmpty(LastMessage))
                  {
                      WriteObject(LastMessage);
                  }
              }
              catch (Exception ex)
              {
                  WriteError(new ErrorRecord(ex, "-1", ErrorCategory.InvalidOperation, null));
                  throw;
              }
        }

        /// <summary>
        /// This method is used to Post the request to server for wrapping the package. It also monitors for the updates related to request from database and displays it on console view.
        /// </summary>
        /// <param name="sender">Reference to sender</param>
        /// <param name="e">Reference to event arguments</param>
        private void PowerShellWrapPackage(object sender, DoWorkEventArgs e)
        {
            // The worker argument is expected to be this cmdlet instance, supplied by
            // LaunchWorkerThread.
            ASWrapPackageCommand sendingThisClass = (ASWrapPackageCommand)e.Argument;

            try
            {
                ApplicationFrameworkInterface applicationFrameworkInterface = new ApplicationFrameworkInterface(sendingThisClass.ManagedConnectionString);                            
                IWrapData wrapData = new WrapData
                {
                    SourcePackageId = sendingThisClass.PackageID,
                    TargetPath      = OutputLocation,
                    TemplatePath    = TemplateLocation,
                    TargetType      = GeneralUtilities.GetEnumFromString<TargetType>(WrapType, TargetType.Ps1_Silent)
                };


                List<IClientRequest> messages = applicationFrameworkInterface.WrapPackage(sendingThisClass.ManagedConnectionString, wrapData);
                RequestStatusUpdates(messages);

                WaitForRequestToComplete();
            }
            catch (Exception ex)
            {
                // The failure is queued as a progress item so the pumping thread can show it, and
                // is then rethrown.
                sendingThisClass._progressItems.Enqueue(new ProgressItem("Error executing wrapping", ex));
                throw;
            }
        }

        /// <summary>
        /// This method used to validate intermediate build paths.
        /// </summary>
        private bool ValidateAndSetAPIParameters()
        {
            ApplicationInterface applicationInterface = new ApplicationInterface(ManagedConnectionString);

            // get the options from SettingInfo for location.
            Dictionary<string, string> apiOptionsDictionary = applicationInterface.GetASOptionsEntries();
            GeneralUtilities _generalUtilities = new GeneralUtilities(string.Empty);
            const string INSTALLLOCATION = "[InstallLocation]";
            string AppendStringPath = string.Empty;
            string TemplateStringPath = string.Empty;
            string ProductLocation = _generalUtilities.GetSharedLocation();
            

            // depending on the target type we will choose the
            // correct template file.
            AppendStringPath    = string.Equals(WrapType, TargetType.Ps1.ToString(), StringComparison.OrdinalIgnoreCase) ? "PSOutputLocation" : "EXEOutputLocation";
            TemplateStringPath  = string.Equals(WrapType, TargetType.Ps1.ToString(), StringComparison.OrdinalIgnoreCase) ? "PSTemplateLocation" : "EXETemplateLocation";

            //only if the targetlocation parameter is not set. get from options.
            if (string.IsNullOrEmpty(OutputLocation)) 
            {
                     // An explicit OutputLocation wins. Otherwise the option value is used, with
                     // "[InstallLocation]" replaced by the shared product location. A missing
                     // option key throws KeyNotFoundException.
                     OutputLocation = apiOptionsDictionary[AppendStringPath].Replace(INSTALLLOCATION, ProductLocation);
            }

            // The template path always comes from options and cannot be overridden by a parameter.
            TemplateLocation = apiOptionsDictionary[TemplateStringPath].Replace(INSTALLLOCATION, ProductLocation);


            string errorMessage;
            // A package that cannot be wrapped is reported as output rather than as an error, and
            // the cmdlet returns without launching the worker.
            if (!applicationInterface.CanPackageBeWrapped(PackageID, out errorMessage))
            {
                WriteObject(errorMessage);
                return false;
            }

            return true;
        }
    }
}
