/*
 * Looks up the Java summary of one package by its ID and writes the result to the pipeline. The
 * connection string comes from the base class's platform settings, with its provider prefix
 * removed.
 */
using System.Management.Automation;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASPackageJavaSummary")]
    public class ASGetPackageJavaSummary : BaseCmdLet
    {
        /// <summary>
        /// The ID of the package.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Id of the package to get test summary for.")]
        public int PackageId { get; set; }

        protected override string GetScriptDisplayName()
        {
            return nameof(ASGetPackageJavaSummary);
        }

        /// <summary>
        /// Returns true without checking, since PackageId is declared mandatory for parameter
        /// binding.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            WriteProgress(new ProgressRecord(0, GetScriptDisplayName(), "Getting package java summary"));
            var appInterface = new ApplicationInterface(ManagedConnectionString);
            WriteObject(appInterface.GetPackageJavaSummary(PackageId));
        }

        /// <summary>
        /// Adds nothing beyond the base, which releases any held receipt and disposes the worker.
        /// </summary>
        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
