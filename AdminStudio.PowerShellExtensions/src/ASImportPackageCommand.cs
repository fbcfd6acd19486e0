/*
 * Imports a package file or web URL into the catalog, or re-imports over an existing package, as
 * the Invoke-ASImportPackage cmdlet. ProcessRecord checks the path, runs ImportPackage on a worker
 * thread, and then reads LastReceipt and LastMessage to decide what to write. ImportPackage
 * chooses between re-import and new import, submits the requests through
 * ApplicationFrameworkInterface and waits for them. Any failure is queued as a ProgressItem before
 * being rethrown. The group path comes from Group or Settings.GroupName through
 * NormalizeGroupPath.
 */
namespace AdminStudio.PowerShellExtensions
{
    using AdminStudio.ApplicationFramework.SharedObjects;
    using AdminStudio.Logger;
    using AdminStudio.Platform.Helpers;
    using AdminStudio.Services.Client;
    using AdminStudio.Utilities;
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Management.Automation;

    [Cmdlet(VerbsLifecycle.Invoke, "ASImportPackage")]
    public class ASImportPackageCommand : BaseCmdLet
    {
        #region Parameters

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Path to a Package")]
        public string PackagePath { set; get; }

        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Group in which the Package belongs")]
        public string Group { set; get; }

        [Parameter(Position = 2, HelpMessage = "List of Transforms to apply during the import process.Comma separated, full paths.")]
        public string[] Transforms { set; get; }

        [Parameter(Position = 3, HelpMessage = "List of Patches to apply during the import process. Comma separated, full paths.")]
        public string[] Patches { set; get; }

        [Parameter(Position = 4, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Install Command Line")]
        public string InstallCommandLine { set; get; }

        [Parameter(Position = 5, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Specify the PackageId which needs be re-imported. If specified, a re-import will be executed")]
        public int ExistingPackageId { set; get; }
        
        #endregion


        /// <summary>
        /// Recomputed on every read, so a change to Group or Settings.GroupName is picked up
        /// without caching.
        /// </summary>
        private string GroupPath
        {
            get
            {
                return NormalizeGroupPath();
            }
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            if (string.IsNullOrWhiteSpace(PackagePath))
                return false;

            // .sft files need the virtualization pack license; the extension match ignores case,
            // so "App.SFT" is checked too.
            if (Path.GetExtension(PackagePath).Equals(".sft", StringComparison.OrdinalIgnoreCase) && !AdminStudioLicense.HasVirtualizationPack())
                return false;

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASImport";
        }

        protected override void ProcessRecord()
        {
            // invoke the -Verbose & -Debug flags and set values accordingly
            base.ProcessRecord();
            if (string.IsNullOrEmpty(PackagePath))
            {
                this.WriteError(new ErrorRecord(new Exception(string.Format("File [{0}] not found.", PackagePath)), "Missing.Arguments", ErrorCategory.InvalidArgument, null));
                return;
            }

            try
            {
                // .xpf files are turned away with a message instead of an error.
                if (!PackagePath.path_ext().EqualsIgnoreCase(".xpf"))
                {
                    // Web URLs show in full in the progress line, while file paths show only the
                    // file name, e.g. "C:\Pkgs\app.msi" shows "app.msi".
                    this.WriteProgress(WebAppHelper.IsWebUrl(PackagePath) ? new ProgressRecord(0, "Begin ASImport", PackagePath) : new ProgressRecord(0, "Begin ASImport", Path.GetFileName(PackagePath)));
                    this.LaunchWorkerThread(new DoWorkEventHandler(ImportPackage));

                    // It's easy to starve the main thread stuck in C#.
                    // Rather periodically allow some processes to be worked on.
                    PumpMessagesAndWait(150);

                    // These values are read only after the wait, once the worker has filled them;
                    // a PackageID above 0 means the import produced a catalog entry.
                    if (LastReceipt != null && LastReceipt.PackageID > 0)
                    {
                        // No need to Print PackageBlueprint Msi identification status
                        if (PackagePath.path_ext().EqualsIgnoreCase(".msu"))
                        {
                            WriteObject("Import Successful");
                        }
                        else
                        {
                            // The package is reloaded from the catalog, so the pipeline gets the
                            // stored record rather than just the ID.
                            PackageHelper package = PackageHelper.GetPackage(LastReceipt.PackageID, ManagedConnectionString);
                            WriteObject(package);
                        }
                    }
                    else
                    {
                        // When there is no receipt or no package ID, the last status text is
                        // written as the result.
                        WriteObject(LastMessage);
                    }
                }
                else
                {
                    WriteObject("Unsupported Deployment Type.");
                }
            }
            catch (Exception e)
            {
                // The error is written and then rethrown, so the command also stops with the
                // original exception.
                WriteError(new ErrorRecord(e, "-1", ErrorCategory.InvalidOperation, null));
                throw;
            }
        }

        // Method to start the deployment process in a separate thread. To avoid writing to host directly
        private void ImportPackage(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Expects the worker argument to be this command; any other object makes the cast
                // throw into the catch below.
                ASImportPackageCommand par = (ASImportPackageCommand)e.Argument;
                ApplicationFrameworkInterface afwService = new ApplicationFrameworkInterface(par.ManagedConnectionString);
                IEnumerable<ClientRequest> requests = null;

                // Any ID above 0 switches to re-import; 0, the default when the parameter is
                // omitted, means a new import.
                if (ExistingPackageId > 0)
                {
                    // This is a Re-import, so pass in an existing packageID
                    requests = afwService.DoReimport(par.PackagePath, GroupPath, ExistingPackageId, Transforms, Patches, InstallCommandLine, null, false);
                }
                else
                {
                    // An import with new PackageID
                    requests = afwService.DoImportPackageFromFile(par.PackagePath, par.PackagePath.EndsWith(".msu", StringComparison.OrdinalIgnoreCase) ? "" : GroupPath, Transforms, Patches, InstallCommandLine, true, (Hashtable)null);
                }
                // Status updates are registered before waiting, so progress from these requests is
                // collected.
                this.RequestStatusUpdates(requests);

                // blocks until request finishes and data has been loaded from transaction log.
                this.WaitForRequestToComplete();
            }
            catch (Exception ex)
            {
                // Queued before rethrowing so the error text reaches the main thread as a progress
                // item.
                _progressItems.Enqueue(new ProgressItem("Error executing import ", ex));
                throw;
            }
        }

        /// <summary>
        /// Normalize the group path.
        /// </summary>
        /// <returns></returns>
        private string NormalizeGroupPath()
        {
            try
            {
                // An empty Group falls back to the configured group name. The part up to the first
                // backslash is then dropped, e.g. "Product\Apps\Office" gives "Apps\Office", and a
                // name without a backslash gives an empty string.
                string groupPath = string.IsNullOrEmpty(Group) ? Settings.GroupName : Group;
                // First remove the product name if there is any.
                return groupPath.IndexOf('\\') == -1 ? string.Empty : groupPath.Remove(0, groupPath.IndexOf('\\') + 1);
            }
            catch (Exception ex)
            {
                // A failure here, such as a null configured group name making IndexOf throw, is
                // logged and yields an empty group path rather than stopping the import.
                Logging.logger.Error(ex.Message);
                return string.Empty;
            }
        }
    }
}
