/*
 * Looks up one catalog package by ID with the managed connection string and writes it to the
 * pipeline as a PlatformPackage.
 */
namespace AdminStudio.PowerShellExtensions
{
    using AdminStudio.Platform.Core;
    using System.Management.Automation;

    [Cmdlet(VerbsCommon.Get, "ASPackage")]
    public class ASGetPackageCommand : BaseCmdLet
    {
        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "ID of the Package in Application Catalog", Mandatory = true)]
        public int PackageId { set; get; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override string GetScriptDisplayName()
        {
            return "ASGetPackage";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Negative IDs are rejected; 0 and any positive ID are passed to the lookup.
            if (this.PackageId < 0)
            {
                RaiseErrorAndStop("Source PackageId is needed to obtain the requested package.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override void ProcessRecord()
        {
            // No worker thread is used here; the object is built and written on the pipeline
            // thread.
            PlatformPackage pkg = new PlatformPackage(PackageId, ManagedConnectionString);

            WriteObject(pkg);
        }
    }
}
