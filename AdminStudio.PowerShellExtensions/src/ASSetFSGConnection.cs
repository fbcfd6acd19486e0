using System;
using System.IO;
using System.Management.Automation;
using AdminStudio.Utilities;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Sets FSG connection.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASFSGConnection")]
    public class ASSetFSGConnection : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the Gateway Host Name.
        /// </summary>
        /// <value>
        /// The Gateway Host Name.
        /// </value>
        [Parameter(Position = 0, Mandatory = true)]
        public string GatewayHostName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Access Token.
        /// </summary>
        /// <value>
        /// The Access Token.
        /// </value>
        [Parameter(Position = 1, Mandatory = false)]
        public string AccessToken
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the FNMS_URL.
        /// </summary>
        /// <value>
        /// The FNMS_URL.
        /// </value>
        [Parameter(Position = 2, Mandatory = true)]
        public string FNMS_URL
        {
            get;
            set;
        }


        #endregion

        #region Override Methods

        /// <summary>
        /// Begins the processing.
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            string prodLocation = RegistryHelper.GetProductLocation();
            InvokeCommand.InvokeScript("Import-Module -Name '" + System.IO.Path.Combine(prodLocation, @"Common\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript("Import-Module -Name '" + System.IO.Path.Combine(prodLocation, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        /// <summary>
        /// Ensures the minimum parameters passed.
        /// </summary>
        /// <returns></returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            // GatewayHostName and FNMS_URL are required. AccessToken is optional and may reach
            // SetFSGConnection as null.
            if (string.IsNullOrWhiteSpace(GatewayHostName))
            {
                RaiseErrorAndStop("Source GatewayHostName is required to set FSG connection.", "Source_GatewayHostName_Missing", ErrorCategory.InvalidArgument);
            }
            if (string.IsNullOrWhiteSpace(FNMS_URL))
            {
                RaiseErrorAndStop("Source FNMS_URL is required to set FSG connection.", "Source_FNMS_URL_Missing", ErrorCategory.InvalidArgument);
            }
            
            return true;
        }

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASSetFSGConnection";
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The STR_PROVIDER prefix is removed from the settings connection string.
            string connectionString = this.Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            // AccessToken is passed without any check because its parameter is not mandatory.
            string receipt = new ApplicationInterface(connectionString).SetFSGConnection(this.GatewayHostName, this.AccessToken, this.FNMS_URL);
            // A "Null" receipt in any casing becomes an empty string in the output.
            WriteObject(receipt.Equals("Null", StringComparison.OrdinalIgnoreCase) ? string.Empty : receipt);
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
