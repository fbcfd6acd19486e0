using AdminStudio.Services.Client;
using AdminStudio.Utilities;
using System;
using System.IO;
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// <para type="synopsis">Applies the Test Suppression on selected rules or Test category to a specific package.</para>
    /// <para type="description">Adds the selected rules to TestSuppression_tbl table in AppCatalog.</para>
    /// </summary>
    /// <example>
    ///   <code>Set-ASTestSuppression -PackageId 123 -Level Category -CategoryName "Security and Data Protection"</code>
    ///   <para> Add all the rules of Security and Data Protection to TestSuppresison_tbl for the package 123</para>
    /// </example>
    /// <example>
    ///   <code>Set-ASTestSuppression -PackageId 169 -Level Rule -Rules "{C1B695A3-23DD-43EF-A199-ED92BD9C4B51}","{C1B695A3-23DD-43EF-A199-ED92BD9C4B44}","{C1B695A3-23DD-43EF-A199-ED92BD9C4B33}"</code>
    ///   <para> Add the given list of rules to TestSuppresison_tbl for the package 169</para>
    /// </example>
    [Cmdlet(VerbsCommon.Set, "ASTestSuppression")]
    public class ASSetTestSuppression : BaseCmdLet
    {
        #region Parameters

        [Parameter(Position = 0, Mandatory = true)]
        public int PackageId
        {
            get;
            set;
        }

        [Parameter(Position = 1, Mandatory = true)]
        [ValidateSet("Rule", "Category")]
        public string Level
        {
            get;
            set;
        }

        /// <summary>
        /// Rules and CategoryName share position 2. Name them explicitly when both are passed.
        /// </summary>
        [Parameter(Position = 2, Mandatory = false)]
        public string Rules
        {
            get;
            set;
        }

        [Parameter(Position = 3, Mandatory = false)]
        public string CategoryName
        {
            get;
            set;
        }

        #endregion Parameters

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            string appStudioProduct = RegistryHelper.GetProductLocation();
            // The product's own assemblies are imported into the session before processing. The
            // path comes from the product location in the registry.
            InvokeCommand.InvokeScript("Import-Module -Name '" + Path.Combine(appStudioProduct, @"Common\AdminStudio.SCCM.Model.dll") + "'");
            InvokeCommand.InvokeScript("Import-Module -Name '" + Path.Combine(appStudioProduct, @"Common\AdminStudio.Utilities.dll") + "'");
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Unlike the other cmdlets here, zero is rejected as well as negative values.
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is required for Test Suppression.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }
            if (string.IsNullOrEmpty(Level))
            {
                RaiseErrorAndStop("Parameter 'Level' is required for Test Suppression.", "Source_Level_Missing", ErrorCategory.InvalidArgument);
            }
            // ValidateSet accepts the level in any casing and passes it on as typed, so the
            // comparison ignores case.
            if (Level.Trim().EqualsIgnoreCase("Rule") && string.IsNullOrEmpty(Rules))
            {
                RaiseErrorAndStop("Parameter 'Rules' is required for Test Suppression.", "Source_Rules_Missing", ErrorCategory.InvalidArgument);
            }
            if (Level.Trim().EqualsIgnoreCase("Category") && string.IsNullOrEmpty(CategoryName))
            {
                RaiseErrorAndStop("Parameter 'CategoryName' is required for Test Suppression.", "Source_CategoryName_Missing", ErrorCategory.InvalidArgument);
            }

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASSetTestSuppression";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // The provider prefix, as long as STR_PROVIDER, is cut off the settings connection
            // string before use. The connection string must start with that prefix.
            string result = new AdminStudio.Platform.Core.ApplicationInterface(Settings.ConnectionString.Substring(STR_PROVIDER.Length)).SetASTestSuppression(PackageId, Level, Rules, CategoryName);

            // The service returns the text "Null" (in any case) when it has no result, and that is
            // written out as an empty string.
            if (result.Equals("Null", StringComparison.OrdinalIgnoreCase))
            {
                WriteObject(string.Empty);
            }
            else
            {
                WriteObject(result);
            }
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
