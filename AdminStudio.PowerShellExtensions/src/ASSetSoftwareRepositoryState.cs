using System;
using System.Management.Automation;
using AdminStudio.Services.Client;


namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Checks out package from bypassing allowing the package editing.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASSoftwareRepositoryState")]
    public class ASSetSoftwareRepositoryState : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the package identifier.
        /// </summary>
        /// <value>
        /// The package identifier.
        /// </value>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Id of the package")]
        public int PackageId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the state of the software repository.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        [Parameter(Position = 2, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Software repository state")]
        public SoftwareRepositoryState State
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [delete local].
        /// </summary>
        /// <value>
        /// <c>true</c> if [delete local]; otherwise, <c>false</c>.
        /// </value>
        [Parameter(Position = 3, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Delete local.")]
        public bool DeleteLocal
        {
            get;
            set;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASSetSoftwareRepositoryState";
        }

        /// <summary>
        /// Ensures the minimum parameters passed.
        /// </summary>
        /// <returns></returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            // PackageId must be positive. Zero is what an unbound int leaves behind.
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("PackageId parameter can not be empty.", "PackageId Missing", ErrorCategory.InvalidArgument);
            }
            return true;
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            WriteProgress(new ProgressRecord(0, this.GetType().ToString(), "Processing request..."));
            WriteObject(ProcessRequest());

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <returns></returns>
        private long ProcessRequest()
        {
            // One broker is created per record, and the switch below picks the repository
            // operation by State.
            ApplicationFrameworkInterface broker = new ApplicationFrameworkInterface(ManagedConnectionString);

            switch (State)
            {
                case SoftwareRepositoryState.CheckOut:
                    // The check-out is recorded under the Windows user name of the process that
                    // runs the command.
                    return broker.CheckOutRepository(PackageId, "", Environment.UserName);
                case SoftwareRepositoryState.UndoCheckOut:
                    // DeleteLocal defaults to false when omitted and is used only by the undo
                    // branch.
                    return broker.UndoCheckOutRepository(PackageId, "", DeleteLocal);
                // A State outside the enum's two members returns -1 without calling the broker.
                default: return -1;
            }
        }

        #endregion

        /// <summary>
        /// Software Repository States.
        /// </summary>
        public enum SoftwareRepositoryState
        {
            /// <summary>
            /// Checks out a package repository.
            /// </summary>
            CheckOut,
            /// <summary>
            /// Undo or cancels a check out.
            /// </summary>
            UndoCheckOut
        }
    }
}
