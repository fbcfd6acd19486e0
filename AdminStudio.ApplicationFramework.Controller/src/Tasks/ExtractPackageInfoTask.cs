/*
 * Asks a plugin for extra application details. The task reads a tuple of key/flag pairs and import
 * data from Client.TaskData. It then passes two steps to ExecuteSequence: first a unique ID match,
 * then a feature extraction on the same import data. The step results are not read after the
 * sequence, and the task returns true whenever the sequence returns.
 */
using System;
using System.Collections.Generic;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class ExtractPackageInfoTask : BaseTask
    {
        public ExtractPackageInfoTask(SharedObjects.IClientAFInterface client, SharedObjects.Receipt receipt)
                                : base(client, receipt)
        {
        }

        private sealed class PackageInfoExtractionResult
        {
            public bool PackageExtracted { get; private set; }
            public IImportData ImportData { get; private set; }

            public PackageInfoExtractionResult(IImportData data, bool extracted = false)
            {
                ImportData = data;
                PackageExtracted = extracted;
            }
        }

        /// <summary>
        /// Always ready, so no precondition check blocks this task.
        /// </summary>
        public override bool ReadyTask()
        {
            return true;
        }

        public override bool IsPluginType()
        {
            return true;
        }

        public override void RecordHistory(string Text)
        {
            //No messages to display, silent recording.
        }
        /// <summary>
        /// Applicable if plugin is of type ISupportDeepLinkExtraInfo
        /// </summary>
        public override Type GetActionSupportedInterface()
        {
            return typeof(ISupportDeepLinkExtraInfo);
        }

        public override AFActionType GetTaskType()
        {
            return AFActionType.ExtractApplication;
        }

        protected override bool ExecuteTasks(bool threadSafe = false, BasePlugin pluginInstance = null)
        {
            // The as-cast gives null when TaskData holds any other type.
            var requestData = Client.TaskData as Tuple<IEnumerable<KeyValuePair<string, bool>>, IImportData>;

            // Stores the match outcome as PackageExtracted with no import data; this step uses
            // pluginInstance as ISupportUniqueIdExtraction.
            PackageInfoExtractionResult DeepLinkFinished(PackageInfoExtractionResult x)
            {
                var uniqueIdMatch = ((ISupportUniqueIdExtraction)pluginInstance).FindUniqueIdMatch(requestData.Item1, requestData.Item2);
                return new PackageInfoExtractionResult(null, uniqueIdMatch);
            }

            // Ignores the previous state and returns a new one holding the extracted data, with
            // the flag left false.
            PackageInfoExtractionResult ExtractAppFeatures(PackageInfoExtractionResult x)
            {
                var extractedunkownInfo = ((ISupportDeepLinkExtraInfo)pluginInstance).ExtractApplicationFeatures(requestData.Item2);
                return new PackageInfoExtractionResult(extractedunkownInfo);
            }

            ExecuteSequence<PackageInfoExtractionResult>(DeepLinkFinished, ExtractAppFeatures);           
            return true;
        }       

        public override string TaskName
        {
            get { return "Extraction of Application Feature"; }
        }
    }
}
