using DevExpress.Xpo;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Handles the the selecting of the definition for the setting type for the ASApplication
    /// </summary>
    public class ASCMSettingTypeDefinition : XPObject
    {
        // Fields...
        SettingType fSettingType;
        /// <summary>
        /// DisplayName is the text shown for the SettingType value when a setting type is picked.
        /// </summary>
        string fDisplayName;

        #region SettingType
        /// <summary>
        /// Gets or sets the type of the setting.
        /// </summary>
        /// <value>The type of the setting.</value>
        public SettingType SettingType 
        { 
            get
            {
                return fSettingType;
            }
            set
            {
                SetPropertyValue("SettingType", ref fSettingType, value);
            }
        }
        #endregion

        #region DisplayName
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName 
        { 
            get
            {
                return fDisplayName;
            }
            set
            {
                SetPropertyValue("DisplayName", ref fDisplayName, value);
            }
        }
        #endregion

        /// <summary>
        /// Pairs one setting type with the name shown for it. No uniqueness of either field is
        /// enforced here.
        /// </summary>
        public ASCMSettingTypeDefinition(Session session)
            : base(session)
        { }

        // This constructor is used when an object is loaded from a persistent storage.
        // Do not place any code here.
        public ASCMSettingTypeDefinition()
            : base(DevExpress.Xpo.Session.DefaultSession)
        { }

        public override void AfterConstruction() 
        {
            base.AfterConstruction();
        }

    }
}
