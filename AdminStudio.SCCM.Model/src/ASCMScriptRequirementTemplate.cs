using DevExpress.Xpo;
using System.Linq;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Requirement template based on a script.
    /// </summary>
    public class ASCMScriptRequirementTemplate : ASCMCustomRequirementTemplate
    {
        // Fields...
        ScriptType fScriptType;
        string fScriptContent;
        bool fRunScriptUsingLoggedOnUserCredentials;
        /// <summary>
        /// The misspelling in this name is also used as the persisted property name and as the
        /// target property name, so renaming it changes the stored column.
        /// </summary>
        bool fUse32BitScripringOn64BitDevice;

        #region Methods

        /// <summary>
        /// Creates the template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns></returns>
        public static CustomRequirementCondition CreateTemplate(ASCMCustomRequirementTemplate template)
        {
            // The cast throws if the template is not a script template.
            ASCMScriptRequirementTemplate templateSave = (ASCMScriptRequirementTemplate)template;

            // The data type comes from the first metadata entry, so the template needs at least
            // one metadata row, or the indexer throws.
            ScriptRequirementTemplate condition = new ScriptRequirementTemplate
            {
                ScriptType = templateSave.ScriptType,
                ScriptContent = templateSave.ScriptContent,
                RunScriptUsingLoggedOnUserCredentials = templateSave.RunScriptUsingLoggedOnUserCredentials,
                Use32BitScripringOn64BitDevice = templateSave.Use32BitScripringOn64BitDevice,
                LogicalName = templateSave.LogicalName,
                DataType = template.CustomRequirementTemplateMetaData[0].DataType
            };

            return condition;
        }
        #endregion

        //BEGIN Persistent Properties//

        #region ScriptType
        /// <summary>
        /// Gets or sets the type of the script.
        /// </summary>
        /// <value>The type of the script.</value>
        public ScriptType ScriptType 
        { 
            get
            {
                return fScriptType;
            }
            set
            {
                SetPropertyValue("ScriptType", ref fScriptType, value);
            }
        }
        #endregion

        #region ScriptContent
        /// <summary>
        /// Gets or sets the content of the script.
        /// </summary>
        /// <value>The content of the script.</value>
        [Size(SizeAttribute.Unlimited)]
        public string ScriptContent 
        { 
            get
            {
                return fScriptContent;
            }
            set
            {
                SetPropertyValue("ScriptContent", ref fScriptContent, value);
            }
        }
        #endregion

        #region RunScriptUsingLoggedOnUserCredentials
        /// <summary>
        /// Gets or sets a value indicating whether [run script using logged on user credentials].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [run script using logged on user credentials]; otherwise, <c>false</c>.
        /// </value>
        public bool RunScriptUsingLoggedOnUserCredentials 
        { 
            get
            {
                return fRunScriptUsingLoggedOnUserCredentials;
            }
            set
            {
                SetPropertyValue("RunScriptUsingLoggedOnUserCredentials", ref fRunScriptUsingLoggedOnUserCredentials, value);
            }
        }
        #endregion

        #region Use32BitScripringOn64BitDevice
        /// <summary>
        /// Gets or sets a value indicating whether [use32 bit scripring on64 bit device].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use32 bit scripring on64 bit device]; otherwise, <c>false</c>.
        /// </value>
        public bool Use32BitScripringOn64BitDevice 
        { 
            get
            {
                return fUse32BitScripringOn64BitDevice;
            }
            set
            {
                SetPropertyValue("Use32BitScripringOn64BitDevice", ref fUse32BitScripringOn64BitDevice, value);
            }
        }
        #endregion

        //END Persistent Properties//
        public ASCMScriptRequirementTemplate(Session session)
            : base(session)
        { }

        // This constructor is used when an object is loaded from a persistent storage.
        // Do not place any code here.
        public ASCMScriptRequirementTemplate()
            : base(DevExpress.Xpo.Session.DefaultSession)
        { }

        public override void AfterConstruction() 
        {
            base.AfterConstruction();
        }

    }
}
