/*
 * Registers a distribution connection in the product database from values given on the command
 * line. Each parameter can be bound by position, from the pipeline, by property name or from
 * remaining arguments. The credential rules for the distribution system and the publish share are
 * checked first. ProcessRecord then turns a missing site code and share path into empty strings,
 * wraps each set of credentials in an AuthenticationDetail and passes everything to the framework
 * client in one call. A false result becomes an exception that goes through the same catch as
 * thrown failures, and nothing is written to the pipeline on success.
 */
using System;
using System.Management.Automation;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.New, "ASDistributionConnection")]
    public class ASDistributionConnection : BaseCmdLet
    {
        #region HelpMessage

        /// <summary>
        /// Attribute arguments must be compile-time constants, so these help texts are const fields
        /// that the Parameter attributes below can refer to.
        /// </summary>
        private const string DistributionConnectionNameHelpMessage = "Name for the distribution connection";
        private const string DistributionConnectionPluginHelpMessage = "Plugin with which the distribution is associated";
        private const string DistributionServerAddressHelpMessage = "Distribution server address";
        private const string DistributionSiteCodeHelpMessage = "SCCM Specific site code";
        private const string DistributionWindowsAuthenticationHelpMessage = "Indicates whether the distribution connection should use windows authentication";
        private const string DistributionUserHelpMessage = "Distribution user name (if not windows authentication)";
        private const string DistributionPasswordHelpMessage = "Distribution password (if not windows authentication)";

        private const string SharePathGroupHelpMessage = "Path to which packages are published";
        private const string ShareWindowsAuthenticationHelpMessage = "Indicates whether the share path should use windows authentication or a custom user name and password";
        private const string ShareUserNameHelpMessage = "Share path user name (if not windows authentication)";
        private const string SharePasswordHelpMessage = "Share path password (if not windows authentication)";

        #endregion

        #region Parameters

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = DistributionConnectionNameHelpMessage)]
        public string Name { get; set; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = DistributionConnectionPluginHelpMessage)]
        public int PluginID { get; set; }

        [Parameter(Position = 2, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = DistributionServerAddressHelpMessage)]
        public string ServerAddress { get; set; }

        [Parameter(Position = 3, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = DistributionSiteCodeHelpMessage)]
        public string SiteCode { get; set; }

        /// <summary>
        /// This bool is mandatory, so the caller must supply $true or $false explicitly; the choice
        /// decides whether the distribution user and password are checked.
        /// </summary>
        [Parameter(Position = 4, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = DistributionWindowsAuthenticationHelpMessage)]
        public bool DistributionWindowsAuthentication { get; set; }

        [Parameter(Position = 5, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = DistributionUserHelpMessage)]
        public string DistributionUser { get; set; }

        [Parameter(Position = 6, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = DistributionPasswordHelpMessage)]
        public string DistributionPassword { get; set; }

        [Parameter(Position = 7, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = SharePathGroupHelpMessage)]
        public string SharePath { get; set; }

        /// <summary>
        /// This bool is optional and is false when omitted, so the share credential check below
        /// applies by default.
        /// </summary>
        [Parameter(Position = 8, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = ShareWindowsAuthenticationHelpMessage)]
        public bool ShareWindowsAuthentication { get; set; }

        [Parameter(Position = 9, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = ShareUserNameHelpMessage)]
        public string ShareUserName { get; set; }

        [Parameter(Position = 10, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, ValueFromRemainingArguments = true, HelpMessage = SharePasswordHelpMessage)]
        public string SharePassword { get; set; }

        #endregion

        protected override string GetScriptDisplayName()
        {
            return "ASCreateDistributionConnection";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // The check fails only when Windows authentication is off and both the user and the
            // password are empty, so supplying either one is enough. For example, $false with user
            // "svc" and no password passes, but $false with neither value is rejected.
            if ((!DistributionWindowsAuthentication) && (string.IsNullOrEmpty(DistributionUser)) && (string.IsNullOrEmpty(DistributionPassword)))
                RaiseErrorAndStop("Distribution system credentials not specified when windows authentication is not being used", "-1", ErrorCategory.InvalidArgument);

            // This rule differs from the distribution rule: it fails only when a share user name
            // is given without a password. Omitting both values passes, and so does any input with
            // ShareWindowsAuthentication set to $true.
            if ((!ShareWindowsAuthentication) && (!string.IsNullOrEmpty(ShareUserName)) && (string.IsNullOrEmpty(SharePassword)))
                RaiseErrorAndStop("Publish share password not specified when windows authentication is not being used and share user name specified", "-1", ErrorCategory.InvalidArgument);

            return true;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The caption comes from GetScriptDisplayName, so it reads "Begin
            // ASCreateDistributionConnection" rather than the cmdlet name
            // New-ASDistributionConnection.
            WriteProgress(new ProgressRecord(0, string.Format("Begin {0}", GetScriptDisplayName()), "Setting connection information"));

            try
            {
                ApplicationFrameworkInterface interfaceFramework = new ApplicationFrameworkInterface(this.ManagedConnectionString);

                // SiteCode and SharePath reach the client as empty strings when they are not
                // supplied, never as null. The user and password values inside each
                // AuthenticationDetail are passed as given and may be null.
                bool result = interfaceFramework.CreateDistributionConnection(Name,
                    this.PluginID, this.ServerAddress,
                    this.SiteCode ?? string.Empty,
                    string.IsNullOrEmpty(this.SharePath) ? "" : this.SharePath,
                    new AuthenticationDetail(this.DistributionWindowsAuthentication, this.DistributionUser, this.DistributionPassword),
                    new AuthenticationDetail(this.ShareWindowsAuthentication, this.ShareUserName, this.SharePassword));

                // A false result is turned into an exception so that the catch reports it through
                // RaiseErrorAndStop with InvalidOperation, just like an exception thrown by the
                // client.
                if (!result)
                    throw new InvalidOperationException("Unable to create distribution connection - please check credentials and server addresses and try again");
            }
            catch (Exception exception)
            {
                RaiseErrorAndStop(exception.ToString(), "-1", ErrorCategory.InvalidOperation);
            }
        }
    }
}
