using AdminStudio.Utilities;
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// <para type="synopsis">Executes Test Engine with the configured options on a package in the target Application Catalog</para>
    /// <para type="description">Tests a package using Conflicts/Tests Engine in AMC and installs the package in a sandboxed environment to auto resolve issues and generate a resolved package</para>
    /// </summary>
    /// <example>
    ///   <code> ASResolvePackage -PackageId 202 -UseTestOptions </code>
    ///   <para>Run Test options with the given policy from the Test Options on package 202.</para>
    /// </example>
    /// <example>
    ///   <code> ASResolvePackage -PackageId 202 -Rules "8BF09C66-9B03-4C14-BB62-F13E0E059945,8BF09C66-9B03-4C14-BB62-F13E0E059941" -Fix</code>
    ///   <para>Run Tests with the given rule GUIDs on package 202, and generate a resolved package.</para>
    /// </example>
    [Cmdlet(VerbsDiagnostic.Resolve, "ASPackage")]
    public class ASResolvePackage : ASTestEngineCommon
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // We are using Resolve option in PowerShell. Check for license for this option.
            if (!AdminStudioLicense.HasAppCompatBatchTesting())
            {
                _minimumArgsPresent = false;
                RaiseErrorAndStop("Using AdminStudio Platform PowerShell extensions is not licensed for batch processing.", "Ent_License_Misson", ErrorCategory.PermissionDenied);
            }
        }

        protected override string GetScriptDisplayName()
        {
            return "ASResolvePackage";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            return base.EnsureMinimumParametersPassed();
        }

        protected override void ProcessRecord()
        {
            this.WriteProgress(new ProgressRecord(0, GetScriptDisplayName(), "Resolving fixable errors in Package"));

            base.ProcessRecord();
        }

        /// <summary>
        /// Fix is the only part that differs from the shared test-engine cmdlet.
        /// </summary>
        protected override TestOperation Operation
        {
            get { return TestOperation.Fix; }
        }
    }
}
