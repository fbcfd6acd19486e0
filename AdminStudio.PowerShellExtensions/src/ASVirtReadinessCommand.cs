/*
 * Implements Get-ASVirtualReadiness, which computes a virtualization readiness value for a package
 * file through VirtualizationHelper and writes it as a long. With a positive PackageId, the
 * connection string and id are passed as well, which the parameter help ties to updating the
 * catalog. Otherwise only the path is used.
 */
using AdminStudio.Platform.Core;
using System;
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASVirtualReadiness")]
    public class ASVirtReadinessCommand : BaseCmdLet
    {
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Path to a Package", Mandatory = true)]
        public string PackagePath { get; set; }

        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Package Id. If this is specified, the results are updated in the catalog.", Mandatory = false)]
        public int PackageId { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override string GetScriptDisplayName()
        {
            return "ASVirtualReadiness";
        }

        /// <summary>
        /// Returns false for a null or empty path instead of raising an error.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            if (string.IsNullOrEmpty(PackagePath))
            {
                return false;
            }

            return true;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            WriteProgress(new ProgressRecord(0, "ASVirtualReadiness", "Getting Virtual Readiness"));

            VirtualizationHelper virtualReadiness = new VirtualizationHelper();
            // Starts at -1; one of the two calls below always replaces it.
            long result = -1;
            // Zero, the value when the parameter is omitted, or a negative id selects the
            // path-only overload.
            if (PackageId > 0)
            {
                result = virtualReadiness.GetVirtualizationReadiness(PackagePath, String.Empty, ConnectionString, PackageId);
            }
            else
            {
                result = virtualReadiness.GetVirtualizationReadiness(PackagePath, String.Empty);
            }

            // Reports the numeric result in the progress status as well as in the output.
            WriteProgress(new ProgressRecord(0, "ASVirtualReadiness", "Virtual Readiness is " + result));
            
            // The second argument asks for enumeration, but a long is not a collection, so it is
            // written as a single object.
            WriteObject(result, true);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
