/*
 * Exports the XML of one SCCM application to a file. The connection named by ConnectionName is
 * looked up in the database, its stored password is decrypted, and an SCCM extension object is
 * built from those credentials. The code then connects, reads the scope id, fetches the
 * application XML under the "ScopeId_"-prefixed scope and writes it to FilePath. Each failed step
 * writes a non-terminating error and returns, so later pipeline input is still processed.
 */
using System;
using System.IO;
using System.Management.Automation;

using AdminStudio.Platform.Core;
using AdminStudio.PlatformCore.Core;
using PluginInfo;
using AdminStudio.SCCM.Extension;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsCommon.Get, "ASSCCMXML")]
    public class ASGetSCCMXML : BaseCmdLet
    {
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Connection Name corresponding to the distribution connection stored in the database", Mandatory = true)]
        public string ConnectionName { set; get; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "SCCM Application ID")]
        public string SCCMApplicationID { get; set; }

        [Parameter(Position = 2, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "File Path")]
        public string FilePath { get; set; }

        protected override bool EnsureMinimumParametersPassed()
        {
            // This returns true when at least one of the three values is non-empty. All three
            // parameters are Mandatory, so PowerShell already requires each one to be bound.
            return !string.IsNullOrEmpty(ConnectionName) || !string.IsNullOrEmpty(SCCMApplicationID) || !string.IsNullOrEmpty(FilePath);
        }

        protected override string GetScriptDisplayName()
        {
            return "ASSCCMXML";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            #region CmdLet logic

            try
            {
                ApplicationInterface aplicationInterface = new ApplicationInterface(ManagedConnectionString);

                // A null result means no stored connection has that name; the error is written and
                // this record is skipped.
                SCCM.Model.SysConnectionInfo sourceAccount = aplicationInterface.GetConnectionInfoFromConnectionName(ConnectionName);

                if (sourceAccount == null)
                {
                    WriteError(new ErrorRecord(new Exception("Invalid ConnectionName. Please provide a valid ConnectionName"), "Error", ErrorCategory.InvalidData, null));
                    return;
                }

                // Only the stored password is decrypted; the name, server, user name, object and
                // share directory are passed as stored.
                SCCMExtension sccmObject = new SCCMExtension(SCCMExtensionInterface.GetSccmExtensionBase(
                       new DeploymentCredentials(sourceAccount.Name, sourceAccount.Server,
                       sourceAccount.Username, new GeneralUtilities("").DecryptString(sourceAccount.Password),
                       sourceAccount.Object, sourceAccount.ShareDirectory, null)));

                // A successful Connect must come first, because the scope id and the XML are both
                // read through this same connected object.
                if (!sccmObject.Connect())
                {
                    WriteError(new ErrorRecord(new Exception("Unable to connect the  the SCCM server. Please check the connection."), "Error", ErrorCategory.InvalidData, null));
                    return;
                }

                string scopeid = sccmObject.GetSCCMScopeID();

                // Only an empty string counts as a failure here.
                if (scopeid == string.Empty)
                {
                    WriteError(new ErrorRecord(new Exception("Unable to retrieve scopeId"), "Error", ErrorCategory.InvalidData, null));
                    return;
                }

                // The scope is prefixed before the lookup, so a scope id of "ABC" is passed on as
                // "ScopeId_ABC".
                scopeid = "ScopeId_" + scopeid;
                string modelname = string.Empty;
                // The modelname out value is filled by the call but not read afterwards.
                string scopeXmlText = sccmObject.GetApplicationXML(SCCMApplicationID, scopeid, false, out modelname);

                if (scopeXmlText == string.Empty)
                {
                    WriteError(new ErrorRecord(new Exception("Error while fetching XML. Please check logs."), "Error", ErrorCategory.WriteError, null));
                    return;
                }
                // File.WriteAllText creates the file or overwrites an existing one, writing UTF-8
                // without a byte order mark.
                File.WriteAllText(FilePath, scopeXmlText);
                WriteObject(string.Format("Successfully created the {0} file", FilePath));
            }
            catch (Exception ex)
            {
                // Only ex.Message is kept, so the error record carries neither the original
                // exception type nor its stack trace.
                WriteError(new ErrorRecord(new Exception(string.Format("Error while fetching XML. {0}", ex.Message)), "Error", ErrorCategory.WriteError, null));
            }

            #endregion
        }
    }
}
