using System;
using System.Management.Automation;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Gets Keywords List.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "ASKeywords")]
    public class ASGetKeyword : BaseCmdLet
    {
        #region Override Methods

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASGetKeyword";
        }

        /// <summary>
        /// Ensures the minimum parameters passed.
        /// </summary>
        /// <returns></returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // Start Progress Bar
            WriteProgress(new ProgressRecord(0, this.GetScriptDisplayName(), "Getting AS Keywords List"));
            // The keyword list is written as the single string that GetKeywords returns.
            string result = new ApplicationInterface(ManagedConnectionString).GetKeywords();
            WriteObject(result);
        }

        /// <summary>
        /// Ends the processing.
        /// </summary>
        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        #endregion
    }
}
