/*
 * Cmdlet that lists the application deployment information stored for one distribution connection.
 * It looks the connection up by ConnectionName through an ApplicationFrameworkInterface on the
 * managed connection string.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;

using AdminStudio.PowerShellExtensions.Core;
using AdminStudio.Services.Client;
using AdminStudio.ApplicationFramework.SharedObjects;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASApplicationDeploymentSummary")]
    public class ASApplicationDeploymentSummary : BaseCmdLet
    {
        #region Parameters

        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true, HelpMessage = "Connection name.")]
        public String ConnectionName { get; set; }

        #endregion

        protected override string GetScriptDisplayName()
        {
            return "ASApplicationDeploymentSummary";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            ApplicationFrameworkInterface AFI = new ApplicationFrameworkInterface(this.ManagedConnectionString);
            WriteProgress(new ProgressRecord(0, GetScriptDisplayName(), "Getting Application Deployment summary."));            

            List<ApplicationDeploymentInfo> appDeploymentSummary = AFI.GetApplicationDeploymentInfo(ConnectionName);

            // WriteObject without the enumerate flag sends the whole List as one pipeline object,
            // not one object per application.
            WriteObject(appDeploymentSummary);
        }

        /// <summary>
        /// No checks here, because ConnectionName is mandatory and binding supplies it before
        /// ProcessRecord runs.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }
    }
}
