/*
 * Lists the plugins known to the product. A progress record is shown, ApplicationInterface is
 * built from ManagedConnectionString, and each plugin entry returned is written to the pipeline as
 * its own object, not as one collection.
 */
using System.Management.Automation;

using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASPlugins")]
    public class ASGetPlugins : BaseCmdLet
    {
        protected override string GetScriptDisplayName()
        {
            return "ASGetPlugins";
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            return true;
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            WriteProgress(new ProgressRecord(0, GetScriptDisplayName(), "Getting Plugin List"));

            ApplicationInterface aplicationInterface = new ApplicationInterface(ManagedConnectionString);
            var pluginInfos = aplicationInterface.GetPlugins();

            // Writing entries one by one lets later pipeline commands receive each plugin
            // separately.
            pluginInfos.ForEach(x => WriteObject(x));
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }
    }
}
