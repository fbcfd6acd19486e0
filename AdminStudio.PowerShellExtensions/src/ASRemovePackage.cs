/*
 * Remove-ASPackage deletes a catalog package by ID, using the inherited BaseASRemove worker-thread
 * flow and supplying only its display name and DeleteType.Package.
 */
using System.Management.Automation;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Remove, "ASPackage")]
    public class ASRemovePackage : BaseASRemove
    {
        #region Framework Methods

        protected override string GetScriptDisplayName()
        {
            return "Remove-ASPackage";
        }

        #endregion

        #region BaseASRemove Implementations

        public override DeleteType GetDeleteType()
        {
            // Read by the base DeleteItem to tell what the ID refers to.
            return DeleteType.Package;
        }

        #endregion
    }
}
