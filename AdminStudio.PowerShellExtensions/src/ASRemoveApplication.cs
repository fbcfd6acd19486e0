/*
 * Remove-ASApplication deletes one catalog application by ID through the BaseASRemove flow: the
 * base ProcessRecord starts DeleteItem on a worker thread, pumps messages, then writes
 * LastMessage. This class supplies the display name, DeleteType.Application and its own
 * DeleteItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management.Automation;

using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Remove, "ASApplication")]
    public class ASRemoveApplication : BaseASRemove
    {
        #region Framework Methods

        protected override string GetScriptDisplayName()
        {
            return "Remove-ASApplication";
        }

        #endregion

        #region BaseASRemove Implementations

        public override DeleteType GetDeleteType()
        {
            return DeleteType.Application;
        }

        protected override void DeleteItem(object sender, DoWorkEventArgs e)
        {
            try
            {
                // e.Argument carries the cmdlet; the connection string is read from that object,
                // while the ID and the delete type come from this instance.
                ASRemoveApplication workerCmdlet = (ASRemoveApplication)e.Argument;
                ApplicationFrameworkInterface apfxInterface = new ApplicationFrameworkInterface(workerCmdlet.ManagedConnectionString);

                DeleteResults results = apfxInterface.DeleteItem(GetDeleteType(), ID, null);

                // The description of the result enum becomes LastMessage, which the base writes
                // once pumping ends.
                LastMessage = string.Format("{0}", results.GetEnumDescription());
            }
            catch (Exception ex)
            {
                // When any errors occur the progressitemStorage will have relevant data for the UI to consume and do its management. This is just a string that get logged at the end.
                _progressItems.Enqueue(new ProgressItem(string.Format("Error executing {0}", GetScriptDisplayName()), ex));

                // Rethrown after queuing, so the worker still ends in failure.
                throw;
            }
        }

        #endregion
    }
}
