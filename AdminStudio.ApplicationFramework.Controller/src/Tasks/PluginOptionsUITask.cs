/*
 * Asks a plug-in for its options view as a string. The single step runs through the base class's
 * ExecuteSequence, and RunTask then marks the receipt succeeded or failed from the returned
 * boolean.
 */
using System;
using PluginInfo;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.Shared.Classes;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    public class PluginOptionsUITask : BaseTask
    {
        public PluginOptionsUITask(IClientAFInterface client, Receipt receipt) : base(client, receipt)
        {

        }

        protected override bool ExecuteTasks(bool threadSafe, BasePlugin pluginInstance)
        {
            // The step ignores its input and passes the receipt's ID, cancel token and progress on
            // to the plug-in.
            Func<string, string> action =
                (x) =>
                { return (pluginInstance as PluginInfo.ISupportPluginOptions).GetPluginOptionsView(new BaseActionData(Receipt.ReceiptID, Receipt.CancelTokenSource.Token, Receipt.Progress)); };
            
            var ret = this.ExecuteSequence<string>(action);
            // ExecuteSequence yields null on cancellation before the step starts or on an
            // AggregateException, so both count as failure.
            return (ret != null);
            
        }

        /// <summary>
        /// True makes RunTask reject a null plug-in instance.
        /// </summary>
        public override bool IsPluginType(){ return true; }

        public override bool ReadyTask(){ return true; }

        /// <summary>
        /// SupportedPlugin requires this interface together with the PluginOptions action type.
        /// </summary>
        public override Type GetActionSupportedInterface()
        {
            return typeof(PluginInfo.ISupportPluginOptions);
        }

        protected override string GetTaskSucceededMessage()
        {
            return string.Format("Plugin Options XML: {0} Complete", TaskName);
        }

        public override void RecordHistory(string Text){ }

        public override AFActionType GetTaskType(){ return AFActionType.PluginOptions; } 


    }
}
