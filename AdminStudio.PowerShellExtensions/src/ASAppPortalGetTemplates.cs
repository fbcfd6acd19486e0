using System.Management.Automation;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Gets App Portal Template.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "ASAppPortalTemplates")]
    public class ASAppPortalGetTemplates : BaseCmdLet
    {
        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASAppPortalTemplates";
        }

        /// <summary>
        /// Ensures the minimum parameters passed.
        /// </summary>
        /// <returns></returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            // The command stops when no managed connection string is configured.
            if (string.IsNullOrWhiteSpace(ManagedConnectionString))
            {
                RaiseErrorAndStop("A valid connection string not found", "Connection_String_Missing", ErrorCategory.InvalidArgument);
            }
            return true;
        }

        /// <summary>
        /// Begins the processing.
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The activity and status text here are in the opposite order from the other commands.
            WriteProgress(new ProgressRecord(0, "Fetching App Portal Templates", GetScriptDisplayName()));

            // The templates are written as the single string that GetTemplates returns.
            string result = new ApplicationInterface(ManagedConnectionString).GetTemplates();
            WriteObject(result);
        }

        /// <summary>
        /// Ends the processing.
        /// </summary>
        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
