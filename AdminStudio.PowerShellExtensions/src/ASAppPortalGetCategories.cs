/*
 * Cmdlet that reads the App Portal category list through an ApplicationInterface built on the
 * managed connection string. It shows a progress record, then writes the returned string to the
 * pipeline as one object.
 */
using System.Management.Automation;

using AdminStudio.PowerShellExtensions.Core;

using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASAppPortalCategories")]
    public class ASAppPortalGetCategories : BaseCmdLet
    {

        protected override string GetScriptDisplayName()
        {
            return "ASAppPortalCategories";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // A null, empty or whitespace-only connection string is rejected before any call to
            // the portal interface is made.
            if (string.IsNullOrWhiteSpace(this.ManagedConnectionString))
            {
                RaiseErrorAndStop("A valid connection string not found", "Connection_String_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            WriteProgress(new ProgressRecord(0, "Fetching App Portal Categories", GetScriptDisplayName()));


            string result = new ApplicationInterface(ManagedConnectionString).GetCategories();

            WriteObject(result);

        }
    }
}
