/*
 * Persists named templates, each with its own integer TemplateID alongside the XPO-generated Oid,
 * and a name of up to 200 characters.
 */
namespace AdminStudio.SCCM.Model
{
    using AdminStudio.Utilities;
    using DevExpress.Xpo;
    using System;

    [Serializable, DisconnectedObject]
    public class ASTemplates : XPObject
    {
        private int fTemplateID;
        private string fName;

        public ASTemplates(Session session) : base(session)
        {
        }

        public ASTemplates() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// TemplateID is a plain integer, not a key. It is neither generated nor checked for
        /// uniqueness here, and it is 0 until assigned.
        /// </summary>
        public int TemplateID
        {
            get
            {
                return this.fTemplateID;
            }
            set
            {
                base.SetPropertyValue<int>("TemplateID", ref this.fTemplateID, value);
            }
        }

        [Size(200)]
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
    }
}
