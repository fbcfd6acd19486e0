/*
 * Persists three strings, Enum, Value and PackageType. Enum and Value share their names with the
 * columns of ASCMPropertyValueEnum, so a row can name one enumeration choice together with a
 * package type.
 */
using DevExpress.Xpo;
using System;

namespace AdminStudio.SCCM.Model
{
    public class ASCMPropertyValueEnumExclusion : XPObject
    {
        string fEnum;
        string fValue;
        string fPackageType;   

        public ASCMPropertyValueEnumExclusion(Session session)
            : base(session)
        {
        }

        public ASCMPropertyValueEnumExclusion()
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

        /// <summary>
        /// Held as free text, unlike the PackageType values that ASCMPropertyValue compares against
        /// package flags.
        /// </summary>
        public string PackageType
        {
            get
            {
                return fPackageType;
            }
            set
            {
                SetPropertyValue("PackageType", ref fPackageType, value);
            }
        }
    }
}
