using System.Management.Automation;
using AdminStudio.Platform.Core;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Sets Extended Attributes Properties
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "ASExtendedAttribute")]
    public class ASSetExtendedAttributes : BaseCmdLet
    {
        #region Parameters

        /// <summary>
        /// Gets or sets the package identifier.
        /// </summary>
        /// <value>
        /// The package identifier.
        /// </value>
        [Parameter(Position = 0, Mandatory = true)]
        public int PackageId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        /// <value>
        /// The name of the attribute.
        /// </value>
        [Parameter(Position = 1, Mandatory = true)]
        public string AttributeName
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the attribute value.
        /// </summary>
        /// <value>
        /// The attribute value.
        /// </value>
        [Parameter(Position = 2, Mandatory = true)]
        public string AttributeValue
        {
            get;
            set;
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// Begins the processing.
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        /// <summary>
        /// Gets the name of the script display.
        /// </summary>
        /// <returns></returns>
        protected override string GetScriptDisplayName()
        {
            return "ASSetExtendedAttributes";
        }


        /// <summary>
        /// Ensures the minimum parameters passed.
        /// </summary>
        /// <returns></returns>
        protected override bool EnsureMinimumParametersPassed()
        {
            // The package id must be positive, because an unbound int stays at zero.
            if (this.PackageId <= 0)
            {
                RaiseErrorAndStop("Source PackageId is needed to set attributes.", "Source_PackageId_Missing", ErrorCategory.InvalidArgument);
            }
            
            if (string.IsNullOrWhiteSpace(this.AttributeName))
            {
                RaiseErrorAndStop("AttributeName is needed to set attributes.", "Source_AttributeName_Missing", ErrorCategory.InvalidArgument);
            }
            
            // Unlike the distribution property command, an empty or whitespace value is rejected,
            // so this command cannot clear an attribute.
            if (string.IsNullOrWhiteSpace(this.AttributeValue))
            {
                RaiseErrorAndStop("AttributeValue is needed to set properties.", "Source_AttributeValue_Missing", ErrorCategory.InvalidArgument);
            }
            
            return true;
        }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            bool result = false;
            // The STR_PROVIDER prefix is removed from the settings connection string before it is
            // used.
            string connectionString = this.Settings.ConnectionString.Substring(STR_PROVIDER.Length);;
            // The boolean from SetExtendedAttribute goes to the pipeline unchanged.
            result = new ApplicationInterface(connectionString).SetExtendedAttribute(this.PackageId, this.AttributeName, this.AttributeValue);
            WriteObject(result);
        }

        /// <summary>
        /// Ends the processing.
        /// </summary>
        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        #endregion
    }
}
