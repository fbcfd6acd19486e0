/*
 * Wraps an MSI or EXE catalog package in a PowerShell deployment template and imports the result
 * as a new package. ExecuteTasks first validates the source package and the template. It then
 * copies the template and the package's setup files into a per-package target folder and fills the
 * placeholders in Deploy-Application.ps1 with package metadata and with command lines rebuilt from
 * the stored install and uninstall command lines. Last, it imports the script as a new package and
 * copies the app model data to it, and may start an auto test. The order matters: TargetPath is
 * rewritten before anything is copied, the script is edited only after the copy, and the import
 * must set WrappedPackageId before the app model copy and the auto test read it.
 */
using log4net;
using PluginInfo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.Logger;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider.MSI;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    /// <summary>
    /// A task that turns one catalog package, named by Receipt.WrapData.SourcePackageId, into a
    /// wrapped PowerShell package, and records the new package's id back on the receipt.
    /// </summary>
    public class PowershellWrapTask : NonPluginReadyTask
    {
        #region Placeholders

        /// <summary>
        /// Tokens searched for in the template script; INSTALLPACKAGE and UNINSTALLPACKAGE are also
        /// the values passed to the default-template check in ExecuteTasks.
        /// </summary>
        private const string INSTALLPACKAGE = "{InstallPackage}";
        /// <summary>
        /// Always mapped, to an empty string when the command line has no PATCH= switch, so the
        /// token disappears from the script.
        /// </summary>
        private const string INSTALLPATCH = "{InstallPatch}";
        /// <summary>
        /// Mapped only when an uninstall command is built; for an EXE with no stored uninstall
        /// command the token is left in the script for the user to edit.
        /// </summary>
        private const string UNINSTALLPACKAGE = "{UnInstallPackage}";
        private const string APPVENDOR = "{appVendor}";
        private const string APPNAME = "{appName}";
        private const string APPVERSION = "{appVersion}";
        private const string APPLANGUAGE = "{appLang}";
        /// <summary>
        /// Filled with the local date at generation time in dd/MM/yyyy form.
        /// </summary>
        private const string APPSCRIPTDATE = "{appScriptDate}";
        /// <summary>
        /// Filled with "X86" or "X64", from the catalog or from GetAndSetPackageArchitecture.
        /// </summary>
        private const string APPARCHICTECTURE = "{appArch}";
        //RegEx to split string not seperated by quote
        private const string REGEXSPLIT = "(?<=^[^\"]*(?:\"[^\"]*\"[^\"]*)*) (?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)";

        #endregion

        #region Constructor

        public PowershellWrapTask(IClientAFInterface client, Receipt receipt)
            : base(client, receipt) { }

        #endregion

        #region Overrides

        public override AFActionType GetTaskType()
        {
            return AFActionType.WrapPackageTask;
        }

        public override Type GetActionSupportedInterface()
        {
            return null;
        }

        public override void RecordHistory(string message)
        {
            // History is raised as a catalog Edited event on the client's connection.
            EventNexus.Raise(this, new CatalogHistoryEventArgs(Client.Connection, PackageHistoryAction.Edited, message));
        }

        protected override string GetTaskFailedMessage()
        {
            return string.Format("Failed to wrap Package \"{0}\". For more information see the logs.", this.Receipt.FileName);
        }

        protected override string GetTaskSucceededMessage()
        {
            return string.Format("Package \"{0}\" wrapped successfully.", this.Receipt.FileName);
        }

        public override string TaskName
        {
            get { return "Wrap Package"; }
        }

        //Dont Catch here, let excceptions bubble up to process digin. Thats how we display Failed with a message to user.
        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            ReportMessage("Validating the package.");
            var cdl = new CatalogDataLayer(Client.Connection);
            // The package may be null here; ValidatePackage rejects that case before any member is
            // used.
            var package = cdl.GetPackageByID(Receipt.WrapData.SourcePackageId);

            // Throws ArgumentException for a package that is not MSI or EXE, or that is itself a
            // wrapped package; the exception reaches the caller, which shows the failure.
            ValidatePackage(cdl, package);

            ReportMessage(string.Format("Wrapping started for {0}", Receipt.FileName));

            // Filled by reference from the template check below, so the exception message can name
            // the offending file.
            var orginalFileName = string.Empty;
            var templateValues = new string[] { INSTALLPACKAGE, UNINSTALLPACKAGE };
            // The template folder must pass the general script template check and the default
            // template check given the install and uninstall tokens; failing either throws.
            if (!PluginHelper.IsValidatePSScriptTemplate(Receipt.WrapData.TemplatePath) || !PluginHelper.IsValidDefaultPSScriptTemplate(Receipt.WrapData.TemplatePath, templateValues, ref orginalFileName))
                throw new ArgumentException(
                    string.Format("Package doesn't have a valid name or structure : {0}", orginalFileName));

            //Create the target path based on the file name and append the source packeg id as they have to be unique.
            Receipt.WrapData.TargetPath = System.IO.Path.Combine(Receipt.WrapData.TargetPath, System.IO.Path.GetFileNameWithoutExtension(package.InSoftwareRepository ? package.PackagePath : package.FileName)
                + "_" + Receipt.WrapData.SourcePackageId);

            //Copy the template from user(defined by a setting) to the target
            ReportMessage(string.Format("Copying the Template folder structure to {0}", Receipt.WrapData.TargetPath));
            // TargetPath on the receipt was just rewritten to a unique folder, e.g. base C:\Wrap,
            // file Setup.msi and source id 42 give C:\Wrap\Setup_42; every later step works under
            // that folder.
            FileOperationHelper.RecursiveCopy(Receipt.WrapData.TemplatePath, Receipt.WrapData.TargetPath, true);

            //Copy the Source Files from the package.
            ReportMessage(string.Format("Copying the Source files to {0}", Receipt.WrapData.TargetPath));
            // The setup files are copied from the package's repository folder, or the folder of
            // the receipt's file, into a "Files" subfolder; the generated commands point at files
            // there through "$dirFiles\".
            var setupFiles = cdl.GetSetupFiles(Receipt.WrapData.SourcePackageId);
            var targetFilesPath = System.IO.Path.Combine(Receipt.WrapData.TargetPath, "Files");
            var copied = FileOperationHelper.CopyFiles(Path.GetDirectoryName(package.InSoftwareRepository ? package.PackagePath : this.Receipt.FileName), targetFilesPath, setupFiles);
            // When the copy fails, the failure is only reported, and the method returns false
            // without touching the script.
            if (copied)
            {
                // The template must contain this file at its root; if it is missing,
                // File.GetAttributes throws before the try block in ReplacePowershellPlaceHolders,
                // so the exception propagates.
                var powershellFile = System.IO.Path.Combine(Receipt.WrapData.TargetPath, "Deploy-Application.ps1");
                //Replace the Powershell variables and generate the wrap package.
                bool isValueReplace = ReplacePowershellPlaceHolders(cdl, package, powershellFile, targetFilesPath);
                // False means script generation failed and was already reported and logged, so the
                // method returns false.
                if (isValueReplace)
                {
                    //Import the new Package and it appmodel data.
                    Func<bool, bool> ImportWrappedPackageCommand = (x) => ImportWrappedPackage(powershellFile);
                    // Both lambdas ignore their argument; the app model copy reads
                    // WrappedPackageId, which only ImportWrappedPackage sets, so the import must
                    // run first.
                    Func<bool, bool> CopyAppModalData = (x) => cdl.CopyAppModalDataToPackage(Receipt.WrapData.SourcePackageId, Receipt.WrapData.WrappedPackageId, targetFilesPath, ReportMessage);

                    // When the wrap was not started from an import, the script path is reported as
                    // a Data message.
                    if (!Receipt.WrapData.WrapOnImport)
                        ReportMessageWithType(powershellFile, TransactionMessageType.Data);

                    // Runs the import and then the app model copy, in that order.
                    var result = ExecuteSequence(ImportWrappedPackageCommand, CopyAppModalData);

                    //Kick-off an auto test after import of the Wrapped package.
                    if (result && GeneralUtilities.IsTestAfterImportIsEnabled() && !cdl.HasTestRun(Receipt.WrapData.WrappedPackageId))
                        KickOffAutoTest();

                    return result;
                }
            }
            else
                ReportMessage(string.Format("Error while copying the source files to {0}", Receipt.WrapData.TargetPath));

            return false;
        }

        //Validate the Package for the Wrapper caommand.
        private void ValidatePackage(CatalogDataLayer cdl, ASCMPackageDisconnected package)
        {
            // Accepts packages whose flags are MSI or EXE; later code compares Flags with ==
            // against each type.
            if (package == null || !package.Flags.In(PackageType.eptMSI,PackageType.eptEXE))
                throw new ArgumentException(string.Format("{0} cannot be wrapped. Only .msi and .exe packages can be wrapped", this.Receipt.FileName));

            // A package whose parent id differs from its own id was produced by an earlier wrap
            // and cannot be wrapped again.
            if (cdl.GetParentPackageID(Receipt.WrapData.SourcePackageId) != Receipt.WrapData.SourcePackageId)
                throw new ArgumentException(string.Format("{0} is already wrapped.", this.Receipt.FileName));
        }

        //Replace the Placeholders from the template with the correct package values.
        private bool ReplacePowershellPlaceHolders(CatalogDataLayer cdl, ASCMPackageDisconnected package, string ps1File, string targetFilesPath)
        {
            // Makes the script writable, builds the placeholder map, rewrites the script in one
            // pass, and sets the MSI log path in the toolkit config when the command line had one.
            ReportMessage("Generating the ps1 file.");
            // Get file attributes
            FileAttributes attributes = File.GetAttributes(ps1File);

            // Make file none read-only
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // Update attributes
                File.SetAttributes(ps1File, attributes & ~FileAttributes.ReadOnly);
            }

            // An empty stored architecture makes the method detect it from the package file and
            // save it for later runs.
            var architecture = cdl.GetPackageArchitecture(package.RowID);
            if (architecture.Length <= 0)
                architecture = GetAndSetPackageArchitecture(cdl, package);

            var powershellMappings = new Dictionary<string, string>
                {
                    {APPVENDOR, package.Manufacturer},
                    {APPNAME, package.ProductName},
                    {APPVERSION, package.ProductVersion},
                    {APPLANGUAGE, package.LanguageDisplayName},
                    {APPSCRIPTDATE, DateTime.Now.ToString("dd/MM/yyyy")},
                    {APPARCHICTECTURE, architecture}
                };

            // Failures inside this block are logged and turned into a false return; failures above
            // it, such as a missing script, propagate.
            try
            {
                // The result always holds "Install", "Patch" and "Log", and holds "Uninstall" only
                // when an uninstall command was built.
                var processedCmds =
                    ProcessAndResturnCmdLine(cdl, package, Path.GetFileName(package.FileName), targetFilesPath, ps1File);

                powershellMappings.Add(INSTALLPACKAGE, processedCmds["Install"]);
                powershellMappings.Add(INSTALLPATCH, processedCmds["Patch"]);

                string unistallCmd;
                // TryGetValue is needed because an EXE without an uninstall command has no
                // "Uninstall" entry.
                if (processedCmds.TryGetValue("Uninstall", out unistallCmd))
                    powershellMappings.Add(UNINSTALLPACKAGE, unistallCmd);

                var ps1Script = File.ReadAllText(ps1File);

                //Prepare the Powershell file to take the new values.
                ps1Script = Regex.Replace(ps1Script, INSTALLPACKAGE, INSTALLPACKAGE, RegexOptions.IgnoreCase);
                // Template authors may write these three tokens in any case; rewriting them
                // case-insensitively to the exact constants lets the case-sensitive pattern and
                // dictionary lookup below find them. The braces are literal here because they do
                // not form a valid quantifier. The app tokens are not normalized and must match
                // exactly.
                ps1Script = Regex.Replace(ps1Script, INSTALLPATCH, INSTALLPATCH, RegexOptions.IgnoreCase);
                ps1Script = Regex.Replace(ps1Script, UNINSTALLPACKAGE, UNINSTALLPACKAGE, RegexOptions.IgnoreCase);

                //Do the replacing
                Regex rx = new Regex(string.Join("|", powershellMappings.Keys.Select(key => Regex.Escape(key))));
                // A single pass over an alternation of every key means text inserted by one
                // replacement is never scanned again, even if it contains another token.
                string result = rx.Replace(ps1Script, x => powershellMappings[x.Value]);

                File.WriteAllText(ps1File, result);

                //Update the config file for log path if set.
                if (processedCmds["Log"].Length > 0)
                {
                    ReportMessage("Overwriting AppDeployToolkitConfig.xml for installion log.");
                    // The config file sits in the AppDeployToolkit folder next to the script;
                    // ProcessLogCommandline does nothing when the file does not exist.
                    ProcessLogCommandline(Path.Combine(Path.GetDirectoryName(ps1File) + "\\AppDeployToolkit", "AppDeployToolkitConfig.xml"), processedCmds["Log"]);
                }

                ReportMessage(string.Format("Generated {0} successfully.", ps1File));
                return true;
            }
            catch (Exception ex)
            {
                // The message goes to the user and the full exception to the log; the caller then
                // returns false without importing.
                ReportMessage("Failed to generate ps1 file. For more information see the logs.");
                Logging.logger.Error(string.Format("Failed to generate ps1 file: {0}", ex));
                return false;
            }
        }

        //Process all supporting files from the package and prepare the powerhell command line.
        private Dictionary<string, string> ProcessAndResturnCmdLine(CatalogDataLayer cdl, ASCMPackageDisconnected package, string fileName, string targetPath, string ps1File)
        {
            // Builds the install, patch, log and uninstall fragments from the stored command lines
            // and returns them keyed by name.
            var commandLineNCfgVaules = new Dictionary<string, string>();

            var installCmd = new StringBuilder();
            var patchCmd = new StringBuilder();
            var uninstallCmd = new StringBuilder();
            var logCmd = new StringBuilder();

            // Supporting file paths that start with this folder are mapped into the Files folder
            // by ResolveSupportingFiles.
            var sourcePath = System.IO.Path.GetDirectoryName(package.FileName);

            //Intalling
            string installCall = package.Flags == PackageType.eptEXE
                ? string.Format("Execute-Process -path \"$dirFiles\\{0}\"", fileName)
                : string.Format("Execute-MSI -Action Install  -path \"$dirFiles\\{0}\"", fileName);

            // For an MSI named Setup.msi this starts as Execute-MSI -Action Install  -path
            // "$dirFiles\Setup.msi"; RepairAndSetCommandLine then appends parameters, transforms,
            // the patch call and the log path.
            installCmd.Append(installCall);

            // The same patch and log builders are passed to the uninstall pass, but their text is
            // captured into the result right after this call, so anything the uninstall pass adds
            // to them is not returned.
            RepairAndSetCommandLine(package, installCmd, patchCmd, logCmd, cdl.GetCommandLineValue(Receipt.WrapData.SourcePackageId, "InstallCommandLine"), sourcePath, targetPath);

            commandLineNCfgVaules.Add("Install", installCmd.ToString());
            commandLineNCfgVaules.Add("Patch", patchCmd.ToString());
            commandLineNCfgVaules.Add("Log", logCmd.ToString());

            //Uninstaling
            if (package.Flags == PackageType.eptMSI)
                uninstallCmd.Append(string.Format("Execute-MSI -Action Uninstall -Path \"{0}\"", package.ProductCode));

            // The stored uninstall line supplies the parameters for an MSI and the executable path
            // plus arguments for an EXE.
            var unistallStr = cdl.GetCommandLineValue(Receipt.WrapData.SourcePackageId, "UninstallCommandLine");
            if (package.Flags == PackageType.eptEXE)
            {
                if (string.IsNullOrEmpty(unistallStr))
                {
                    ReportMessage(string.Format(
                        "Uninstall command is empty. Edit the script file {0} to add an uninstall command.", ps1File));
                    // Returns early without an "Uninstall" entry, so the uninstall token stays in
                    // the script.
                    return commandLineNCfgVaules;
                }
                // The executable path is appended to this by RepairAndSetCommandLine from the
                // first token of the uninstall line.
                uninstallCmd.Append("Execute-Process -Path ");
            }

            // The false argument selects the uninstall rules: strip "msiexec /x ProductCode" for
            // an MSI, or resolve and copy the quoted executable for an EXE.
            RepairAndSetCommandLine(package, uninstallCmd, patchCmd, logCmd, unistallStr, sourcePath, targetPath, false);
            commandLineNCfgVaules.Add("Uninstall", uninstallCmd.ToString());

            return commandLineNCfgVaules;
        }

        //Process the supporting file array.
        private void RepairAndSetCommandLine(ASCMPackageDisconnected package, StringBuilder returnCommandLine, StringBuilder patchCommandLine, StringBuilder logCommandLine, string commandLine, string sourcePath, string targetPath, bool isInstall = true)
        {
            // The parts are, in order, the remaining command text, the TRANSFORMS value, the PATCH
            // value and the /L log path; a non-empty log path is copied into the log builder at
            // the end for MSI packages only.
            var sanitizedParts = SanitizeCommandLineAndReturn(commandLine);

            // Example: msiexec /i "App.msi" /qn ALLUSERS=1, with App.msi as the original name,
            // leaves "/qn ALLUSERS=1". An EXE install strips the quoted original file name, and an
            // EXE uninstall starts from the raw line.
            var commandStr = package.Flags == PackageType.eptMSI
                             ? sanitizedParts[0].Replace(string.Format("msiexec /i \"{0}\"", package.OriginalMsiFileName), "").Trim()
                             : isInstall ? sanitizedParts[0].Replace(string.Format("\"{0}\"", package.OriginalMsiFileName), "").Trim() : commandLine;

            if (!isInstall)
            {
                // The product code is matched unquoted, exactly as "msiexec /x {code}".
                commandStr = package.Flags == PackageType.eptMSI
                            ? sanitizedParts[0].Replace(string.Format("msiexec /x {0}", package.ProductCode), "").Trim()
                            : commandStr;

                if (package.Flags == PackageType.eptEXE)
                {
                    // Uninstall for Exe installers requires a path to the files
                    // Exe could not detect the location if called from elsewhere.
                    var sptStructure = Regex.Split(commandLine, REGEXSPLIT);
                    // Only a first token that is quoted and ends in .exe is treated as the
                    // executable; otherwise the whole line stays as the parameters.
                    if (sptStructure[0].ToLower().EndsWithIgnoreCase(".exe\""))
                    {
                        // The executable is copied into the Files folder if needed, and its
                        // relative path is returned for the -Path argument.
                        var resolveSuppFiles = ResolveSupportingFiles(package, sptStructure[0].Trim(new[] { '\"' }), sourcePath, targetPath);
                        returnCommandLine.Append(string.Format("{0}", string.Join(";", resolveSuppFiles.Select(x => "\"$dirFiles\\" + x.Replace(package.FileName.path_dir(false, false), "") + "\""))));
                        sptStructure[0] = "";
                        commandStr = string.Join(" ", sptStructure).Trim();
                    }
                }
            }

            // No commands to add for Exe files
            if (package.Flags == PackageType.eptEXE && commandStr.Length <= 2)
                return;

            // An EXE whose remaining parameters are two characters or fewer has already returned
            // above, so Execute-Process gets no -Parameters; MSI commands always get them.
            returnCommandLine.Append(" -Parameters");

            //Always have a Quite build.
            commandStr = package.Flags == PackageType.eptMSI && !sanitizedParts[0].Contains("/q")
                ? ("/q " + commandStr).Trim()
                : commandStr;

            // The quiet check uses case-sensitive Contains on the original text, so "/qn" counts
            // and nothing is added, while "ALLUSERS=1" becomes "/q ALLUSERS=1". EXE parameters are
            // never changed. The whole string is wrapped in double quotes.
            returnCommandLine.Append(string.Format(" \"{0}\"", commandStr));

            //Check for other optional switches and add to the code.
            if (package.Flags != PackageType.eptMSI)
                return;

            //Transform
            if (sanitizedParts[1].Length > 0)
            {
                // Each semicolon-separated transform is copied into the Files folder if needed,
                // and the list is written as quoted "$dirFiles\" paths joined by semicolons.
                var resolveSuppFiles = ResolveSupportingFiles(package, sanitizedParts[1], sourcePath, targetPath);
                returnCommandLine.Append(string.Format(" -Transform {0}", string.Join(";", resolveSuppFiles.Select(x => "\"$dirFiles\\" + x.Replace(package.FileName.path_dir(false, false), "") + "\""))));
            }

            //Patch
            if (sanitizedParts[2].Length > 0)
            {
                // Patches go into a separate Execute-MSI -Action Patch call that replaces the
                // InstallPatch token, not into the install line.
                patchCommandLine.Append("Execute-MSI -Action Patch -Path");
                var resolveSuppFiles = ResolveSupportingFiles(package, sanitizedParts[2], sourcePath, targetPath);
                patchCommandLine.Append(string.Format(" {0}", string.Join(";", resolveSuppFiles.Select(x => "\"$dirFiles\\" + x.Replace(package.FileName.path_dir(false, false), "") + "\""))));
            }

            //Log
            if (sanitizedParts[3].Length > 0)
                logCommandLine.Append(sanitizedParts[3]);
        }

        //Parse through the command line and identify supporting files
        private List<string> SanitizeCommandLineAndReturn(string commandLine)
        {
            // Switches are recognized only at the start of a token, ignoring case; "/L" also
            // matches forms such as /L*v.
            var transformSwitch = "TRANSFORMS=";
            var patchSwith = "PATCH=";
            var logSwitch = "/L";

            var transform = string.Empty;
            var patch = string.Empty;
            var installString = string.Empty;
            var logString = string.Empty;

            // Splits on spaces outside double quotes, so "msiexec /i \"My App.msi\" /qn" gives
            // three tokens, and the quoted path with its space stays whole.
            var sptStructure = Regex.Split(commandLine, REGEXSPLIT);
            var currentValue = string.Empty;
            for (var i = 0; i < sptStructure.Length; i++)
            {
                currentValue = sptStructure[i];

                //ADD TRANSFORMS
                if (currentValue.StartsWith(transformSwitch, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Surrounding quotes are stripped; several TRANSFORMS= tokens are concatenated
                    // with no separator added.
                    transform += currentValue.Substring(transformSwitch.Length).Trim(new char[] { '\"' });
                    continue;
                }

                //ADD PATCH
                if (currentValue.StartsWith(patchSwith, StringComparison.InvariantCultureIgnoreCase))
                {
                    patch += currentValue.Substring(patchSwith.Length).Trim(new char[] { '\"' });
                    continue;
                }

                //ADD LOG PATH
                if (currentValue.StartsWith(logSwitch, StringComparison.InvariantCultureIgnoreCase))
                {
                    //move to next element as it has the path
                    logString = sptStructure[++i].Trim(new char[] { '\"' });
                    // The index was advanced past the path token, so continuing skips it.
                    continue;
                }

                //REST
                installString += " " + currentValue;
            }

            // Each remaining token was added with a leading space, so the install text starts with
            // a space unless it is empty; callers trim after their replacements.
            return new List<string> { installString, transform, patch, logString };
        }

        //Copy the supporting files from source to destination if any exists and return their position in the folder. 
        private List<string> ResolveSupportingFiles(ASCMPackageDisconnected package, string values, string sourcePath, string targetPath)
        {
            // Maps each supporting file into the Files folder, copies it there if it is missing,
            // and returns its path relative to that folder.
            var returnVaues = new List<string>();
            var newVaule = string.Empty;

            foreach (var value in values.Split(new char[] { ';' }))
            {
                // Items of five characters or fewer are dropped entirely, e.g. "a.mst", and
                // nothing is returned for them.
                if (value.Length > 5)
                {
                    //The path comming is the the sourcePath \file1.msi so first resolve the necessary folder structure.
                    if (value.StartsWith(sourcePath, StringComparison.InvariantCultureIgnoreCase))
                        newVaule = value.Replace(sourcePath, targetPath);
                    else if (Path.IsPathRooted(value))
                        newVaule = Path.Combine(targetPath, Path.GetFileName(value));
                    else
                        newVaule = Path.Combine(targetPath, value);

                    if (newVaule != string.Empty && !System.IO.File.Exists(newVaule))
                    {
                        // A relative value is looked up next to the package file, not in the
                        // current directory.
                        var actualSourcePath = System.IO.Path.IsPathRooted(value)
                           ? value : System.IO.Path.Combine(Path.GetDirectoryName(package.FileName), value);

                        // A missing source is skipped quietly; its target path is still returned
                        // and used in the script.
                        if (System.IO.File.Exists(actualSourcePath))
                            System.IO.File.Copy(actualSourcePath, newVaule);

                    }

                    // Stripping the target folder leaves, for the example above, "\sub\a.mst".
                    returnVaues.Add(newVaule.Replace(targetPath, ""));
                }
            }

            return returnVaues;
        }

        //Do the calculations and enable logs
        private void ProcessLogCommandline(string fileToWrite, string logPath)
        {
            if (!File.Exists(fileToWrite))
                return;

            //Open the xml config file.
            var doc = XElement.Load(fileToWrite);

            //Find the element we care about and update that alone.
            foreach (var element in doc.Descendants("MSI_Options"))
            {
                // Descendants matches MSI_Options by name with no namespace, while the child is
                // matched by local name only; only the first match is updated before the file is
                // saved and the method returns.
                var logPathElement = element.Elements().Where(x => x.Name.LocalName.Equals("MSI_LogPath")).FirstOrDefault();
                if (logPathElement != null)
                {
                    logPathElement.Value = logPath;
                    doc.Save(fileToWrite);
                    return;
                }
            }
        }

        //Call the Import Command and wait for response
        private bool ImportWrappedPackage(string file)
        {
            var importItems = new List<IImportItem>();
            var item = new ImportItem { Path = file };
            // The metadata marks the import as a wrapped package and links it to its source
            // package.
            item.Metadata.Add("IsWrappedPackage", true);
            item.Metadata.Add("SourcePackageId", Receipt.WrapData.SourcePackageId);
            importItems.Add(item);

            // Runs the import as a subtask and waits for it to finish.
            var result = this.InvokeSubTaskAndWait(new ImportEventArgs(Client.Connection, importItems), 150, true);

            if (result)
                Receipt.WrapData.WrappedPackageId = Receipt.ChildReceipts.First().PackageID;

            return result;
        }

        //get the architecture from the package file.
        private string GetAndSetPackageArchitecture(CatalogDataLayer cdl, ASCMPackageDisconnected package)
        {
            const string x86 = "X86";
            // X86 is the fallback for an EXE whose PE header is invalid or is not an executable
            // image, and for flags other than EXE or MSI.
            var architecture = x86;

            if (package.Flags == PackageType.eptEXE)
            {
                var peHeader = new PeHeaderReader(package.FileName);
                if (peHeader.IsPEHeaderValid && peHeader.IsExecutableImage)
                {
                    architecture = peHeader.Is64Bit ? "X64" : x86;
                }
            }
            else if (package.Flags == PackageType.eptMSI)
            {
                architecture = (MsiHelper.Is64Bit(package.FileName) ? "X64" : x86);
            }

            var csItemKeyValues = new Dictionary<string, object>() { { "Architecture", architecture } };
            ICustomStorage customStorage = new StorageSpecification("csPackageInfo",
                 new List<Dictionary<string, object>> { csItemKeyValues }, true);
            // Saves the detected value against the package row in the csPackageInfo custom
            // storage.
            cdl.AddCustomStorage(customStorage, package.RowID);

            return architecture;
        }

        //Create a Task for Package Test Execution
        private void KickOffAutoTest()
        {
            // A zero id means no wrapped package was recorded, so no test is started.
            if(Receipt.WrapData.WrappedPackageId>0)
            {
                var connection = Client.Connection;
                // The test is marked as an auto test and runs without dynamic analysis.
                var userOptions = new UserOptions {PackageID = Receipt.WrapData.WrappedPackageId, RunDynamicAnalysis = false, IsAutoTest = true};
                this.InvokeSubTaskAndWait(new TestEventArgs(connection, userOptions), 150, true);
            }            
        }
        #endregion
    }
}
