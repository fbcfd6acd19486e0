/*
 * Creates a software tag for one Application Catalog package and reports the outcome to the
 * pipeline. The package id is checked to be positive, a progress record is shown, and the
 * framework client is called with the managed connection string. A false result is turned into an
 * exception, so it is reported the same way as a failure the client throws.
 */
using System;
using System.Management.Automation;

using AdminStudio.Services.Client;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.New, "ASCreateSoftwareTag")]
    public class ASCreateSoftwareTag : BaseCmdLet
    {
        #region Parameters

        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "ID of the Package in Application Catalog", Mandatory = true)]
        public Int32 PackageId { get; set; }

        #endregion

        protected override string GetScriptDisplayName()
        {
            return "ASCreateSoftwareTag";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Zero and negative ids are both rejected here, so an id of 0 never reaches the
            // framework client.
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Package id is not specified", "-1", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            #region CmdLet logic

            //To start the progress bar
            WriteProgress(new ProgressRecord(0, string.Format("Begin {0}", GetScriptDisplayName()), 
            "Creating software tag for the package."));

            try
            {
                ApplicationFrameworkInterface interfaceFramework = new ApplicationFrameworkInterface(this.ManagedConnectionString);
                
                bool result = interfaceFramework.CreateSoftwareTag(PackageId);

                // The false result is thrown as an InvalidOperationException so that the catch
                // below handles it like any exception from the client.
                if (!result)
                    throw new InvalidOperationException("Unable to create software tag. The package might not be a valid package. - please check the logs for more information.");

                WriteObject("Software tag successfully created.");
            }
            catch (Exception exception)
            {
                // exception.ToString() carries the exception type, message and stack trace, not
                // only the message text.
                RaiseErrorAndStop(exception.ToString(), "-1", ErrorCategory.InvalidOperation);
            }

            #endregion
        }
    }
}
