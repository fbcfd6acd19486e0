/*
 * Persists single keyword strings, one per row, as XPObject instances with an XPO-generated Oid
 * key.
 */
namespace AdminStudio.SCCM.Model
{
    using AdminStudio.Utilities;
    using DevExpress.Xpo;
    using System;

    [Serializable, DisconnectedObject]
    public class ASKeywords : XPObject
    {
        private string fKeyword;

        public ASKeywords(Session session) : base(session)
        {
        }

        public ASKeywords() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Size(250) caps the column at 250 characters. The setter does not trim longer values.
        /// </summary>
        [Size(250)]
        public string Keyword
        {
            get
            {
                return this.fKeyword;
            }
            set
            {
                base.SetPropertyValue<string>("Keyword", ref this.fKeyword, value);
            }
        }
    }
}
