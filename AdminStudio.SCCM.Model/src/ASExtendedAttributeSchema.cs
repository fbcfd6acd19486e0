/*
 * Maps the cssysExtendedAttributeSchema table, where each row describes one kind of extended
 * attribute. A row holds a name, an integer type code, a default value, file filter and default
 * extension strings, and caption and help text. Like ASExtendedAttributeData, it derives from
 * XPLiteObject and uses a database-generated RowID key. It declares no association to the data
 * rows.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;
    using System;

    [Persistent("cssysExtendedAttributeSchema")]
    public class ASExtendedAttributeSchema : XPLiteObject
    {
        private int fRowID;
        private int fType;
        private string fName;
        private string fDefaultValue;
        private string fFileFilter;
        private string fDefaultFileExtension;
        private string fCaption;
        private string fHelpText;

        public ASExtendedAttributeSchema() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASExtendedAttributeSchema(Session session) : base(session)
        {
        }

        /// <summary>
        /// XPO calls AfterConstruction only for newly created objects, not for rows loaded from the
        /// database, so per-object defaults belong here. This override only calls the base.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        [Key(true)]
        public int RowID
        {
            get
            {
                return this.fRowID;
            }
            set
            {
                base.SetPropertyValue<int>("RowID", ref this.fRowID, value);
            }
        }

        /// <summary>
        /// Type is a raw integer with no enum or range check. Values are stored as given, and a new
        /// object holds 0 until it is set.
        /// </summary>
        public int Type
        {
            get
            {
                return this.fType;
            }
            set
            {
                base.SetPropertyValue<int>("Type", ref this.fType, value);
            }
        }

        public string Name
        {
            get
            {
                return this.fName;
            }
            set
            {
                base.SetPropertyValue<string>("Name", ref this.fName, value);
            }
        }

        /// <summary>
        /// None of the string columns here has a Size attribute, so each gets the XPO default
        /// length of 100 characters.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                return this.fDefaultValue;
            }
            set
            {
                base.SetPropertyValue<string>("DefaultValue", ref this.fDefaultValue, value);
            }
        }

        public string FileFilter
        {
            get
            {
                return this.fFileFilter;
            }
            set
            {
                base.SetPropertyValue<string>("FileFilter", ref this.fFileFilter, value);
            }
        }

        public string DefaultFileExtension
        {
            get
            {
                return this.fDefaultFileExtension;
            }
            set
            {
                base.SetPropertyValue<string>("DefaultFileExtension", ref this.fDefaultFileExtension, value);
            }
        }

        public string Caption
        {
            get
            {
                return this.fCaption;
            }
            set
            {
                base.SetPropertyValue<string>("Caption", ref this.fCaption, value);
            }
        }

        public string HelpText
        {
            get
            {
                return this.fHelpText;
            }
            set
            {
                base.SetPropertyValue<string>("HelpText", ref this.fHelpText, value);
            }
        }
    }
}
