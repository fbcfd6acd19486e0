/*
 * Wraps PowerShell hosting. Local scripts each run in a fresh runspace, their output is flattened
 * to text, and failures come back as extra result entries instead of exceptions. Remote work goes
 * through a WinRM runspace pool; if opening the pool fails, the server is added to the local
 * TrustedHosts list and the open is tried again. The execution-policy check builds on RunScript,
 * and GetDynamicValue reads a single member from a PSObject.
 */
using AdminStudio.Logger;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;

namespace AdminStudio.Utilities
{
    public class PowerShellHelper
    {
        private const string POWERSHELLKEYLOCATION = @"Software\Microsoft\PowerShell\3\PowerShellEngine";
        private const string POWERSHELLKEYVALUENAME = "PowerShellVersion";
        private const int MINIMUMPOWERSHELLVERSIONNEEDED = 3;

        public static bool IsMinimumPowerShellVersionAvailable()
        {
            var powerShellRegKey = Registry.LocalMachine.OpenSubKey(POWERSHELLKEYLOCATION);

            if (powerShellRegKey != null)
            {
                RegistryValueKind powerShellRegKeyValueType = powerShellRegKey.GetValueKind(POWERSHELLKEYVALUENAME);
                // Only string-typed values are parsed. For example, "5.1" parses to 5.1, which
                // meets the minimum of 3, while a DWORD value or unparsable text leads to false.
                if (powerShellRegKeyValueType == RegistryValueKind.String || powerShellRegKeyValueType == RegistryValueKind.ExpandString)
                {
                    float powerShellVersion;
                    if (float.TryParse(powerShellRegKey.GetValue(POWERSHELLKEYVALUENAME).ToString(), out powerShellVersion))
                    {
                        if (powerShellVersion >= MINIMUMPOWERSHELLVERSIONNEEDED)
                            return true;
                    }
                }

                powerShellRegKey.Close();
            }

            return false;
        }

        public static string RunScriptAndReturnString(string script)
        {
            Collection<PSObject> results = RunScript(script);

            StringBuilder sb = new StringBuilder();
            foreach (PSObject obj in results)
                sb.AppendLine(obj.ToString());

            return sb.ToString();
        }

        public static Collection<PSObject> RunScript(string script)
        {
            Collection<PSObject> results = new Collection<PSObject>();

            try
            {
                using (var runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();

                    using (var pipeline = PowerShell.Create())
                    {
                        pipeline.Runspace = runspace;
                        pipeline.Commands.AddScript(script);
                        // Out-String turns whatever the script emits into formatted text, so
                        // callers get what a console would show rather than live objects.
                        pipeline.Commands.AddCommand("Out-String");

                        results = pipeline.Invoke();

                        if (pipeline.HadErrors)
                        {
                            // Errors do not throw here; they are appended after any normal output
                            // as one more result that wraps the collection of error records.
                            results.Add(new PSObject(pipeline.Streams.Error.ReadAll()));
                        }
                    }
                }
            }
            catch (CommandNotFoundException cmdException)
            {
                // Exceptions are likewise folded into the results as message text, so callers must
                // inspect the output to detect a failure.
                results.Add(new PSObject("Command Not Found. " + cmdException.Message));
            }
            catch (Exception ex)
            {
                Logging.logger.DebugFormat("Error while trying to run PowerShell script - {0}. {1}", script, ex.Message);
                results.Add(new PSObject(ex.Message));
            }

            return results;
        }

        public static bool VerifyExecutionPolicy()
        {
            var results = RunScript("Get-ExecutionPolicy");

            // Out-String output ends with a newline, hence StartsWith rather than equality; for
            // example, "RemoteSigned\r\n" passes.
            if (results[0].ToString().StartsWith("RemoteSigned", StringComparison.OrdinalIgnoreCase) || results[0].ToString().StartsWith("Unrestricted", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else
            {
                // Sets RemoteSigned only for the Process scope, leaving machine and user settings
                // untouched, then reads the policy back to confirm the change took.
                results = RunScript("Set-ExecutionPolicy -ExecutionPolicy RemoteSigned -Force -Scope Process");

                results = RunScript("Get-ExecutionPolicy");

                if (!results[0].ToString().StartsWith("RemoteSigned", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public static void CreateRunspacePool(PowerShell powershell, string server, ref string reportMessage, string userName = "", string pwd = "")
        {
            // Connects over plain HTTP on WinRM's default port, 5985.
            Uri uri = new Uri(string.Format("http://{0}:5985/wsman", server));
            PSCredential credential;

            // With no user name, the pool uses PSCredential.Empty and
            // NegotiateWithImplicitCredential, which authenticates as the current user; otherwise
            // the given name and password go through Negotiate.
            if (string.IsNullOrEmpty(userName))
                credential = PSCredential.Empty;
            else
                credential = new PSCredential(userName, ConvertToSecureString(pwd));


            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(uri, "http://schemas.microsoft.com/powershell/Microsoft.PowerShell", credential)
            {
                AuthenticationMechanism = string.IsNullOrEmpty(userName) ? AuthenticationMechanism.NegotiateWithImplicitCredential : AuthenticationMechanism.Negotiate
            };

            try
            {
                powershell.RunspacePool = RunspaceFactory.CreateRunspacePool(1, 20, connectionInfo);
                powershell.RunspacePool.Open();
            }
            catch (Exception ex)
            {

                // A retry happens only when the server was newly added. If the second open also
                // fails, the recursive call finds the server already trusted, AddToTrustedHostList
                // returns false and the error is rethrown, so there is at most one retry.
                if (AddToTrustedHostList(server, ref reportMessage))
                {
                    reportMessage = string.Format("{0}{1}Retrying...", reportMessage, Environment.NewLine);
                    CreateRunspacePool(powershell, server, ref reportMessage, userName, pwd);
                }
                else
                {
                    Logging.logger.Error(ex.Message);
                    // Callers receive a plain Exception that carries only the original message.
                    throw new Exception(ex.Message);
                }
            }
        }

        private static bool AddToTrustedHostList(string server, ref string reportMessage)
        {
            var powerShell = PowerShell.Create();

            try
            {
                // Run the script.
                powerShell.Commands.AddScript("Start-Service winrm");
                // WinRM must be running before the wsman drive can be read or written.
                powerShell.Invoke();

                powerShell.Commands.AddScript("Get-item wsman:\\localhost\\Client\\TrustedHosts");
                var result = powerShell.Invoke();

                var trustedHosts = result.First().Members
                    .First(x => x.Name.Equals("Value"))
                    .Value.ToString();

                // Entries are compared exactly after splitting on commas, so "hostA,hostB"
                // contains "hostB"; a server that is already present returns false, and the caller
                // then does not retry.
                if (!trustedHosts.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Contains(server))
                {
                    string script;
                    reportMessage = "=>Server is not added to trusted hosts...";
                    reportMessage = string.Format("{0}{1}Adding Server to trusted hosts : {2}", reportMessage, Environment.NewLine, server);

                    var finalTrustedHosts = string.IsNullOrEmpty(trustedHosts) ? server : string.Format("{0},{1}", trustedHosts, server);


                    // Doubled braces emit literal braces from string.Format, and single quotes are
                    // doubled because the value sits inside a single-quoted PowerShell string;
                    // "hostA,hostB" becomes winrm s winrm/config/client
                    // '@{TrustedHosts="hostA,hostB"}'.
                    script = string.Format("winrm s winrm/config/client '@{{TrustedHosts={0}}}'", string.Format("\"{0}\"", finalTrustedHosts.Replace("'", "''")));

                    powerShell.Commands.Clear();
                    powerShell.Commands.AddScript(script);
                    powerShell.Invoke();

                    powerShell.Commands.Clear();
                    powerShell.Commands.AddScript("Get-item wsman:\\localhost\\Client\\TrustedHosts");
                    // Success is judged by reading the list back and checking that the server now
                    // appears in it.
                    var updated = powerShell.Invoke();
                    return updated.First().Members
                        .First(x => x.Name.Equals("Value"))
                        .Value.ToString()
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Contains(server);
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                // Overwrites reportMessage rather than appending to it, and logs the text of the
                // first command queued on this instance.
                reportMessage = string.Format("{0}Failed to add server to trusted host List: {1}", Environment.NewLine, ex.Message);
                Logging.logger.DebugFormat("Error while trying to run PowerShell script - {0}. {1}",  powerShell.Commands.Commands[0].CommandText, ex.Message);
                return false;
            }
            finally
            {
                powerShell.Dispose();
            }
        }

        public static SecureString ConvertToSecureString(string plainText)
        {
            SecureString result = new SecureString();

            // plainText must not be null; an empty string gives an empty, read-only SecureString.
            foreach (char c in plainText) result.AppendChar(c);

            result.MakeReadOnly();
            return result;
        }

        public static object GetDynamicValue(PSObject pObject, string propertyName)
        {
            try
            {
                // Returns the member's value as a string. It returns null when no member matches,
                // because First then throws and the catch logs it; it also returns null when the
                // value is null, because ToString then throws.
                return pObject.Members.First(x => x.Name.EqualsIgnoreCase(propertyName)).Value.ToString();
            }
            catch (Exception ex)
            {
                Logging.logger.ErrorFormat("Error getting dynamic value for the Property {0} => {1}", propertyName, ex.Message);
                return null;
            }
        }
    }
}
