using System.Management.Automation;
using AdminStudio.Services.Client;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using System.Management.Automation.Runspaces;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Sets options properties command.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASOptionProperty")]
    public class ASSetOption : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the type of the option.
        /// </summary>
        /// <value>
        /// The type of the option.
        /// </value>
        [Parameter(Position = 0, Mandatory = true)]
        public OptionType OptionType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value>
        /// The name of the property.
        /// </value>
        [Parameter(Position = 1, Mandatory = true)]
        public string PropertyName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        /// <value>
        /// The property value.
        /// </value>
        [Parameter(Position = 2, Mandatory = true)]
        public string PropertyValue
        {
            get;
            set;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Ensures the minimum parameters passed.
        /// </summary>
        /// <returns></returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            // No checks are made here, so PowerShell's mandatory binding is the only guard on
            // these parameters.
            return true;
        }

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASSetOptionProperty";
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            // This uses ManagedConnectionString, so no provider prefix has to be stripped.
            // OptionType is bound by PowerShell from the enum's member names.
            bool result = new ApplicationInterface(this.ManagedConnectionString).SetASOptionsProperty(OptionType, PropertyName, PropertyValue);
            WriteObject(result);
        }

        #endregion
    }
}
