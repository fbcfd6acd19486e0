/*
 * Add-ASKeywords cmdlet: it checks one keyword string, then passes it unchanged to
 * ApplicationInterface.AddKeywords over the managed connection and writes that call's boolean
 * result to the pipeline. EnsureMinimumParametersPassed rejects blank input and any single quote
 * before ProcessRecord reaches the catalog.
 */
using System;
using System.Management.Automation;

using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Adds keywords to the Application Catalog.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "ASKeywords")]
    public class ASAddKeyword : BaseCmdLet
    {
        #region Properties

        /// <summary>
        /// Get or set the NewKeywords.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true,
           HelpMessage = "List of new Keywords")]
        public string NewKeywords { get; set; }

        #endregion

        #region Overrides

        protected override string GetScriptDisplayName()
        {
            return "ASAddKeyword";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Null, empty and whitespace-only values such as "   " are refused here; this test
            // comes before the quote check, which calls Contains on the string.
            if (string.IsNullOrWhiteSpace(this.NewKeywords))
            {
                RaiseErrorAndStop("A valid string not found", "Empty values not accepted", ErrorCategory.InvalidArgument);
            }

            // Any apostrophe anywhere in the text is refused, so "O'Brien" fails while "Office,
            // Tools" passes as typed.
            if (NewKeywords.Contains("'"))
            {
                RaiseErrorAndStop("A valid string not found", "Single Quote not allowed", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        #endregion

        #region CmdLet Methods

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            WriteProgress(new ProgressRecord(0, GetScriptDisplayName(), "Adding Keywords to the Catalog"));

            ApplicationInterface appxInterface = new ApplicationInterface(this.ManagedConnectionString);           
            bool results = appxInterface.AddKeywords(NewKeywords);
           
            // The boolean from AddKeywords is written as is; no error record goes with a false
            // result.
            WriteObject(results);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        #endregion
    }    
}
