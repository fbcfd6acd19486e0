using System;
using System.Collections.Generic;
using System.Management.Automation;
using AdminStudio.Services.Client;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Gets various Test Summaries for an application or package ID
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "ASTestSummary")]
    public class ASGetTestSummaryCommand : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the application id.
        /// </summary>
        /// <value>
        /// The application id.
        /// </value>
        [Parameter(ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Application ID for which to retrieve test details")]
        public int ApplicationID
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the package id.
        /// </summary>
        /// <value>
        /// The package id.
        /// </value>
        [Parameter(ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Package ID for which to retrieve test details")]
        public int PackageID
        {
            get;
            set;
        }
        #endregion

        #region overrides

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASTestSummaryCommand";
        }

        /// <summary>
        /// Ensures the minimum parameters passed.
        /// </summary>
        /// <returns></returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            // At least one id must be non-zero. Zero counts as not given, because both ints
            // default to it. Ids piped in are bound only per record, so they are not checked here.
            if (PackageID == 0 && ApplicationID == 0 && !MyInvocation.ExpectingInput)
            {
                RaiseErrorAndStop("Specify a package or application id to retrieve test details", "No_ID_Provided", ErrorCategory.InvalidArgument);
                return false;
            }

            if (string.IsNullOrEmpty(ManagedConnectionString))
            {
                RaiseErrorAndStop("No connection string provided", "No_Connection_String", ErrorCategory.InvalidArgument);
                return false; 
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
        /// Processes each record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var app = new ApplicationFrameworkInterface(ManagedConnectionString);

            WriteProgress(new ProgressRecord(0, this.GetScriptDisplayName(), "Getting the Test Summary."));

            // The summary runs in ProcessRecord, so it uses the values bound for each record,
            // including values that arrive from the pipeline.
            if (PackageID != 0)
            {
                // get DT test summary and return list
                WriteSummaryResults<ASPackageTestSummaryDisconnected>(() =>
                    {
                        // When both ids are given, PackageID takes precedence and ApplicationID is
                        // ignored.
                        return app.GetDeploymentTypeTestSummary(PackageID);
                    }
                );
            }
            else if (ApplicationID != 0)
            {
                // get application test summary and return list
                WriteSummaryResults<ASGroupTestSummaryDisconnected>(() =>
                    {
                        return app.GetApplicationTestSummary(ApplicationID);
                    }
                );
            }
        }
        #endregion

        /// <summary>
        /// Writes details from a test list retrieved by the provided method
        /// </summary>
        /// <typeparam name="TSummaryList">Type the provided function operates against</typeparam>
        /// <param name="getSummaryType">Function to call to retrieve test summaries</param>
        private void WriteSummaryResults<TSummaryList>(Func<List<TSummaryList>> getSummaryType)
        {
            // The retrieval delegate runs here, and its list is written as one object.
            var results = getSummaryType.Invoke();
            WriteObject(results);
        }
    }
}
