/*
 * Remove-ASGroup deletes a catalog group by ID, using the inherited BaseASRemove worker-thread
 * flow and supplying only its display name and DeleteType.Group.
 */
using System.Management.Automation;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Remove, "ASGroup")]
    public class ASRemoveGroup : BaseASRemove
    {
        #region Framework Methods

        protected override string GetScriptDisplayName()
        {
            return "Remove-ASGroup";
        }

        #endregion

        #region BaseASRemove Implementations

        public override DeleteType GetDeleteType()
        {
            // Read by the base DeleteItem to tell what the ID refers to.
            return DeleteType.Group;
        }

        #endregion
    }
}
