/*
 * Writes the options of one plugin as the string returned by
 * ApplicationInterface.ASGetPluginOptions. The plugin id is taken as a string and must not be
 * blank. BeginProcessing imports the two helper assemblies from the product's Common folder. Each
 * record strips the provider prefix from the stored connection string and writes a literal "Null"
 * reply as an empty string.
 */
using System;
using System.Management.Automation;
using System.IO;

using AdminStudio.Platform.Core;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASPluginOptions")]
    public class ASGetPluginOptions : BaseCmdLet
    {
        [Parameter(Position = 0, Mandatory = true)]
        public string PluginId { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // Load required DLL
            string productLocation = RegistryHelper.GetProductLocation();
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript(@"Import-Module -Name '" + Path.Combine(productLocation, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Null, empty and all-whitespace ids are rejected, because the id is a string and not
            // a number.
            if (String.IsNullOrWhiteSpace(PluginId))
            {
                RaiseErrorAndStop("Parameter 'PluginId' is required to get Plugin Options.", "Source_PluginId_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASGetPluginOptions";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // This removes as many leading characters as STR_PROVIDER has before the query.
            string connectionString = Settings.ConnectionString.Substring(STR_PROVIDER.Length);

            ApplicationInterface aplicationInterface = new ApplicationInterface(connectionString);

            string pluginOptions = aplicationInterface.ASGetPluginOptions(PluginId);

            // A "Null" reply, compared without regard to case, becomes an empty string.
            WriteObject(pluginOptions.Equals("Null", StringComparison.OrdinalIgnoreCase) ? String.Empty : pluginOptions);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
