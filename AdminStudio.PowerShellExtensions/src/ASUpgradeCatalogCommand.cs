/*
 * Implements Set-ASCatalog as an upgrade run of the catalog command. BuildCatalog, run with the
 * cmdlet as its argument, sends a catalog build request flagged as an upgrade with the inherited
 * ScriptPath. It then requests status updates and waits for completion. Any failure is queued as a
 * progress item and rethrown.
 */
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Services.Client;
using System;
using System.ComponentModel;
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Set, "ASCatalog")]
    public class ASUpgradeCatalogCommand : ASCatalogCommon
    {
        /// <summary>
        /// No parameter is required, so the check passes unconditionally.
        /// </summary>
        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        protected override void BuildCatalog(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The connection string is read from the cmdlet instance passed as the worker
                // argument.
                var applicationFrameworkInterface = new ApplicationFrameworkInterface(((ASUpgradeCatalogCommand)e.Argument).ManagedConnectionString);

                ICatalogBuilderData catalogBuilderData = new CatalogBuilderData
                {
                    IsUpgrade = true,
                    ScriptPath = ScriptPath
                };

                var clientRequests = applicationFrameworkInterface.BuildCatalog(catalogBuilderData);
                RequestStatusUpdates(clientRequests);
                
                WaitForRequestToComplete();
            }
            catch (Exception exc)
            {
                _progressItems.Enqueue(new ProgressItem("Error executing catalog upgrade ", exc));
                throw;
            }
        }
    }
}
