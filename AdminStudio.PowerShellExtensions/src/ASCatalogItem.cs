/*
 * Cmdlet that fetches one catalog item by ID as a group, application or package record.
 * ValidateSet limits ItemType to the three constants. ProcessRecord compares ItemType
 * case-insensitively to choose which ApplicationFrameworkInterface getter to call.
 */
using AdminStudio.PowerShellExtensions.Core;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.Services.Client;
using System;
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASCatalogItem")]
    public class ASCatalogItem : BaseCmdLet
    {

        #region Script Arguments

        /// <summary>
        /// Item ID
        /// </summary>
        [Parameter(Position = 0, Mandatory = true,
        HelpMessage = "The ID of the item to Get.")]
        public Int32 ItemId { get; set; }

        /// <summary>
        /// These constants feed both ValidateSet and the comparisons in ProcessRecord, so changing
        /// one changes the accepted input and the dispatch together.
        /// </summary>
        private const string TYPE_GRP = "Group";
        private const string TYPE_APP = "Application";
        private const string TYPE_PKG = "Package";

        /// <summary>
        /// Item Type (TYPE_GRP, TYPE_APP, or TYPE_PKG)
        /// </summary>
        [ValidateSet(TYPE_GRP, TYPE_APP, TYPE_PKG, IgnoreCase=true)]
        [Parameter(Position = 1, Mandatory = true, HelpMessage = "Item type to retrieve. Valid types are: Group,Application,Package")]
        public string ItemType { get; set; }

        #endregion
        #region Overrides

        /// <summary>
        /// Name of the script.
        /// </summary>
        protected override string GetScriptDisplayName()
        {
            // VerbsCommon.Get is the string "Get", so this yields "Get-ASCatalogItem".
            return VerbsCommon.Get + "-ASCatalogItem";
        }

        /// <summary>
        /// Ensures the minimum required parameters have been passed.
        /// </summary>
        /// <returns>Boolean value determining if the required parameters were passed.</returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            // Zero and negative IDs are refused; 0 is also the value an unassigned Int32 holds.
            if (ItemId <= 0)
                return false;
            return true;
        }
        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            var framework = new ApplicationFrameworkInterface(this.ManagedConnectionString);

            // CurrentCultureIgnoreCase matches the IgnoreCase setting on ValidateSet, so "group"
            // or "GROUP" both select this branch.
            if (ItemType.Equals(TYPE_GRP, StringComparison.CurrentCultureIgnoreCase))
            {
                System.Collections.Generic.List<ASCMGroupsDisconnected> result = framework.GetGroup(ItemId);
                // The true flag enumerates the list, writing each group as its own pipeline
                // object.
                WriteObject(result, true);
            }
            else if (ItemType.Equals(TYPE_APP, StringComparison.CurrentCultureIgnoreCase))
            {
                System.Collections.Generic.List<ASCMGroupsDisconnected> result = framework.GetApplication(ItemId);
                // Without the enumerate flag, the application list is written as a single object,
                // unlike the group and package branches.
                WriteObject(result);
            }
            else if (ItemType.Equals(TYPE_PKG, StringComparison.CurrentCultureIgnoreCase))
            {
                System.Collections.Generic.List<ASCMPackageDisconnected> result = framework.GetPackage(ItemId);
                WriteObject(result, true);
            }
        }
        #endregion
    }
}
