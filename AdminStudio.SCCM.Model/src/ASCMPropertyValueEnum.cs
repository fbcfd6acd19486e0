/*
 * Stores one choice for an enumerated property: Enum holds the property name, Value the stored
 * text and DisplayText the text shown for it, and DisplayOrder is an integer saved with the row.
 * ASCMPropertyValue loads the rows whose Enum equals its property name and translates between
 * Value and DisplayText in both directions.
 */
using DevExpress.Xpo;
using System;

namespace AdminStudio.SCCM.Model
{
    public class ASCMPropertyValueEnum : XPObject
    {
        string fEnum;
        string fValue;
        string fDisplayText;
        int fDisplayOrder;        

        public ASCMPropertyValueEnum(Session session)
            : base(session)
        {
        }

        public ASCMPropertyValueEnum()
            : base(Session.DefaultSession)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        public string Enum
        {
            get
            {
                return fEnum;
            }
            set
            {
                SetPropertyValue("Enum", ref fEnum, value);
            }
        }

        public string Value
        {
            get
            {
                return fValue;
            }
            set
            {
                SetPropertyValue("Value", ref fValue, value);
            }
        }

        public string DisplayText
        {
            get
            {
                return fDisplayText;
            }
            set
            {
                SetPropertyValue("DisplayText", ref fDisplayText, value);
            }
        }

        /// <summary>
        /// ASCMPropertyValue does not read DisplayOrder; its lookups take rows in collection order.
        /// </summary>
        public int DisplayOrder
        {
            get
            {
                return fDisplayOrder;
            }
            set
            {
                SetPropertyValue("DisplayOrder", ref fDisplayOrder, value);
            }
        }
    }
}
