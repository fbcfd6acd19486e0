using System;
using System.Collections.Generic;
using System.Management.Automation;
using AdminStudio.Services.Client;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Gets Package Test Summary
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "ASPackageTestSummary")]
    public class ASGetPackageTestSummary : BaseCmdLet
    {
        #region Override Methods

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASPackageTestSummary";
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
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            ApplicationFrameworkInterface applicationFramework = new ApplicationFrameworkInterface(this.ManagedConnectionString);

            // Start Progress Bar
            WriteProgress(new ProgressRecord(0, this.GetScriptDisplayName(), "Getting the Test Summary."));

            // The list is written as one object, so the pipeline receives the list rather than its
            // items one by one.
            List<ASPackageTestSummaryDisconnected> summaryList = applicationFramework.GetDeploymentTypeTestSummary(PackageId);
            WriteObject(summaryList);
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Gets or sets the package identifier.
        /// </summary>
        /// <value>
        /// The package identifier.
        /// </value>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Id of the package to get test summary for.")]
        public int PackageId
        {
            get;
            set;
        }
        #endregion
    }
}
