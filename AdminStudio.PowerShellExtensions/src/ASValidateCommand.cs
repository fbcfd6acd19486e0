/*
 * Implements Test-ASPackage by fixing the shared test engine to the Test operation. It writes an
 * initial Validating progress record, then leaves the run and its output to the base
 * ProcessRecord.
 */
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsDiagnostic.Test, "ASPackage")]
    public class ASValidateCommand : ASTestEngineCommon
    {
        protected override TestOperation Operation
        {
            get { return TestOperation.Test; }
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            return base.EnsureMinimumParametersPassed();
        }

        protected override string GetScriptDisplayName()
        {
            return "ASPackage";
        }

        protected override void ProcessRecord()
        {
            // Written before the base call, so it appears ahead of the worker's Testing messages.
            WriteProgress(new ProgressRecord(0, GetScriptDisplayName(), "Validating the Package"));
            base.ProcessRecord();
        }
    }
}
