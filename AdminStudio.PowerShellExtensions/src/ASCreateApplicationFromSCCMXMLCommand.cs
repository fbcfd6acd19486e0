/*
 * Cmdlet that publishes an application described in an SCCM XML file to the server of a named
 * distribution connection. It validates the path and target group name, reads the XML, resolves
 * the stored connection, connects, finds or creates the target folder and reads the scope ID. An
 * application that already exists is republished under SCCMApplicationID when that is given, and
 * refused otherwise. A new application gets GUID-based names for itself and its first deployment
 * type before publishing. The rewritten XML is saved back over XMLPath before publishing, and the
 * resulting ID or names are written as output.
 */
using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;

using AdminStudio.PlatformCore.Core;
using AdminStudio.PowerShellExtensions.Core;
using AdminStudio.SCCM.Extension;

namespace AdminStudio.PowerShellExtensions
{
    [Cmdlet(VerbsLifecycle.Invoke, "ASCreateApplicationFromSCCMXML")]
    public class ASCreateApplicationFromSCCMXMLCommand : BaseCmdLet
    {
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true,
         ValueFromPipelineByPropertyName = true, HelpMessage = "Connection Name corresponding to the distribution connection stored in the database")]
        public String ConnectionName { get; set; }

        [Parameter(Position = 2, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Target Group")]
        public String TargetGroup { get; set; }

        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true, HelpMessage = "Path to SCCM XML")]
        public String XMLPath { get; set; }

        [Parameter(Position = 3, Mandatory = false, ValueFromPipeline = true,
            ValueFromPipelineByPropertyName = true, HelpMessage = "Application ID")]
        public String SCCMApplicationID { get; set; }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Only a blank XMLPath fails validation; whether the file exists is found out when it
            // is read.
            return !string.IsNullOrWhiteSpace(XMLPath);
        }

        protected override string GetScriptDisplayName()
        {
            return "ASCreateApplicationFromSCCMXML";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            if (string.IsNullOrEmpty(XMLPath))
            {
                WriteError(new ErrorRecord(new Exception(string.Format("File [{0}] not found.", XMLPath)), "Missing.Arguments", ErrorCategory.InvalidArgument, null));
                return;
            }

            // Characters refused in a folder name. If any of them appears in TargetGroup, the
            // record ends with a non-terminating error before the server is contacted.
            string[] invalidCharacters = { "*", "|", ":", "/", "?", ">", "<", @"\\" };

            // The Contains method group is an ordinal, case-sensitive substring test, applied to
            // each entry until one matches.
            if (TargetGroup != null && (invalidCharacters.Any(TargetGroup.Contains)))
            {
                WriteError(new ErrorRecord(new ArgumentException(@"Folder name cannot contain these special characters *|:/?><\\ ", nameof(TargetGroup)), "-1", ErrorCategory.InvalidArgument, null));
                return;
            }

            try
            {
                string xml = File.ReadAllText(XMLPath);

                // The connection is looked up by name in the catalog; null means no connection of
                // that name exists.
                AdminStudio.SCCM.Model.SysConnectionInfo connectionDetails = new AdminStudio.Platform.Core.ApplicationInterface(ManagedConnectionString).GetConnectionInfoFromConnectionName(ConnectionName);
                if (connectionDetails == null)
                {
                    WriteError(new ErrorRecord(new Exception("Invalid ConnectionName. Please provide a valid ConnectionName"), "Error", ErrorCategory.InvalidData, null));
                    return;
                }

                // The stored password is decrypted before the deployment credentials for the SCCM
                // extension are built.
                SCCMExtension sccmExtension = new SCCMExtension(SCCMExtensionInterface.GetSccmExtensionBase(new PluginInfo.DeploymentCredentials(connectionDetails.Name, connectionDetails.Server, connectionDetails.Username, new Utilities.Provider.GeneralUtilities("").DecryptString(connectionDetails.Password), connectionDetails.Object,connectionDetails.ShareDirectory, null)));

                //Connect to the server
                if (!sccmExtension.Connect())
                {
                    WriteError(new ErrorRecord(new Exception("Unable to connect the  the SCCM server. Please check the connection."), "Error", ErrorCategory.InvalidData, null));
                    return;
                }

                string installPath;
                // Without TargetGroup, the application goes under a folder named Applications;
                // GetTargetGroupId returns that folder's ID.
                string groupToCreate = !string.IsNullOrEmpty(TargetGroup) ? TargetGroup : "Applications";
                int targetGroupId = SCCMExtensionInterface.GetTargetGroupId(sccmExtension, groupToCreate, out installPath);
                
                string scopeID = sccmExtension.GetSCCMScopeID();
                if (scopeID == string.Empty)
                {
                    WriteError(new ErrorRecord(new Exception("Unable to retrieve scopeId"), "Error", ErrorCategory.InvalidData, null));
                    return;
                }
                // The prefixed form, for example "ABC" becoming "ScopeId_ABC", is used in the
                // existence check and in the publish path below.
                scopeID = "ScopeId_" + scopeID;


                Application application = SccmSerializer.DeserializeFromString(xml, true);
                string applicationName = application.Name;

                // Existence is checked by SCCMApplicationID when one is given, otherwise by the
                // name read from the XML.
                if (SCCMExtensionInterface.ExistInSCCM("Application", string.IsNullOrEmpty(SCCMApplicationID) ? applicationName : SCCMApplicationID, scopeID, sccmExtension))
                {
                    if(string.IsNullOrEmpty(SCCMApplicationID))
                    {
                        WriteError(new ErrorRecord(new Exception($"Please delete the existing Application {applicationName} from SCCM"), "Error", ErrorCategory.WriteError, null));
                        return;
                    }

                    string resultXML;
                    // The existing application's XML comes back in resultXML and is passed to
                    // RePublishApplication together with the edited XML.
                    sccmExtension.GetApplicationXML(SCCMApplicationID, scopeID, true, out resultXML);
                    // Plain text replacement changes every occurrence of the application name
                    // anywhere in the XML. For example, name "Viewer" also turns "ViewerTools"
                    // into the ID followed by "Tools".
                    xml = xml.Replace(applicationName, SCCMApplicationID);
                    WriteToFile(xml);
                    if (sccmExtension.RePublishApplication(xml, resultXML))
                        WriteObject(SCCMApplicationID);
                    else
                        WriteError(new ErrorRecord(new Exception("Error while publishing. Please check logs."), "Error", ErrorCategory.WriteError, null));

                }
                else
                {
                    string applicationNewName = "Application_" + Guid.NewGuid();
                    // Indexing [0] requires at least one deployment type; only the first one is
                    // renamed.
                    string deploymentTypeName = application.DeploymentTypes[0].Name;
                    string newDeploymentTypeName = "DeploymentType_" + Guid.NewGuid();

                    xml = xml.Replace(applicationName, applicationNewName).Replace(deploymentTypeName, newDeploymentTypeName);
                    WriteToFile(xml);

                    // Publishes under the path scopeID/applicationNewName in the target folder. On
                    // success it outputs both new names joined by ';', as in
                    // Application_<guid>;DeploymentType_<guid>.
                    if (sccmExtension.PublishApplication(xml, targetGroupId, string.Format("{0}/{1}", scopeID, applicationNewName)))  
                        WriteObject(String.Concat(applicationNewName, ';', newDeploymentTypeName));
                    else
                        WriteError(new ErrorRecord(new Exception("Error while publishing. Please check logs."), "Error", ErrorCategory.WriteError, null));
                }
            }
            catch (Exception er)
            {
                // Only the message is kept in the written record; the original exception is then
                // rethrown and ends the command.
                WriteError(new ErrorRecord(new Exception(er.Message), "Error", ErrorCategory.WriteError, null));
                throw;
            }
        }

        /// <summary>
        /// Overwrites the file at XMLPath (append false), so after a run the input file holds the
        /// renamed content.
        /// </summary>
        private void WriteToFile(string xml)
        {
            using (StreamWriter writer = new StreamWriter(XMLPath, false))
                writer.Write(xml);
        }
    }
}
