/*
 * Checks, through a plugin, that an import package's support files are valid. ReadyTask admits
 * only single files or web addresses whose type is recognised. ExecuteTasks then hands the
 * receipt's file, progress and custom data to a plugin implementing ISupportSupportFileValidation
 * and reports success or failure. No history is recorded.
 */
using System;
using System.Collections.Concurrent;

using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Logger;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class ValidateSupportFilesTask : BaseTask
    {
        public ValidateSupportFilesTask(IClientAFInterface client, Receipt receipt) : base(client, receipt) { }

        public override bool ReadyTask()
        {
            // A directory receipt is never ready; a file is ready when IsPackageSupported accepts
            // its name.
            return !Receipt.IsDirectory() && IsPackageSupported(Receipt.FileName);
        }

        public override bool IsPluginType() => true;

        public override void RecordHistory(string Text)
        {
            // Currently no history for this task.
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.ValidateSupportFiles;
        }

        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportSupportFileValidation);
        }

        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            // A plugin without the validation interface fails the task at once rather than
            // throwing on the cast below.
            if (!(pluginInstance is ISupportSupportFileValidation))
                return false;

            Func<string, string> doValidate = x =>
                    ((ISupportSupportFileValidation)pluginInstance).ValidateSupportFiles(new ImportActionData(Receipt.FileName, Receipt.ReceiptID, Receipt.CancelTokenSource.Token,
                        Receipt.Progress, Receipt.CustomData));

            // Success means the sequence returned a non-empty string; null or empty from the
            // plugin counts as failure.
            bool result = !string.IsNullOrEmpty(this.ExecuteSequence(doValidate));

            ReportMessage($"Validating package support files {(result ? "Succeeded" : "Failed")}");

            return result;
        }

        private static bool IsPackageSupported(string packageName)
        {
            if (!IsWebSite(packageName))
            {
                // For "setup.msi" the extension is ".msi", trimmed to "msi" before lookup; a name
                // with no extension is rejected.
                string extension = System.IO.Path.GetExtension(packageName).TrimStart('.');  // Remove the '.'

                if (string.IsNullOrEmpty(extension)) return false;

                int type = (int)Utilities.Provider.GeneralUtilities.GetPackageTypeFromDescription(extension);
                // A negative value from the type lookup means the extension matches no known
                // package type.
                return type >= 0;
            }

            return true;
        }

        private static bool IsWebSite(string name)
        {
            // Only absolute http or https addresses count; relative paths and other schemes fall
            // through to the extension check.
            return Uri.TryCreate(name, UriKind.Absolute, out Uri potentialUri) &&
                (potentialUri.Scheme == Uri.UriSchemeHttp || potentialUri.Scheme == Uri.UriSchemeHttps);
        }

        public override string TaskName => "Validate Import Package's Support Files";
    }
}
