/*
 * Maps the cssysConnectionInfo table, where each row is a named connection. A row holds a server,
 * an authentication mode, credentials, an object string, an optional flag, and a second set of
 * share directory credentials. Passwords are kept as stored, and the two Decrypted properties turn
 * them into plain text on every read through GeneralUtilities. It derives from XPLiteObject with a
 * database-generated RowID key, keeps names unique through the IX_Name index, and links to
 * SysConnectionPlugin rows through cssysConnectionPlugins.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Xpo;
    using AdminStudio.Utilities.Provider;
    using System;

    [Persistent("cssysConnectionInfo")]
    public class SysConnectionInfo : XPLiteObject
    {
        private int fRowID;
        private string fName;
        private string fServer;
        private int fServerAuthentication;
        private string fUsername;
        private string fPassword;
        private string fObject;
        private bool fOptional;
        private string fShareDirectory;
        private int fShareServerAuthentication;
        private string fShareUsername;
        private string fSharePassword;

        /// <summary>
        /// Decrypts on each read with a new GeneralUtilities instance and caches nothing. The
        /// property has no setter, so XPO does not map it to a column. To change the share
        /// password, set SharePassword to text in the form DecryptString accepts.
        /// </summary>
        public string DecryptedSharePassword
        {
            get
            {
                GeneralUtilities generalUtilities = new GeneralUtilities("");
                return generalUtilities.DecryptString(this.SharePassword);
            }
        }

        public string DecryptedPassword
        {
            get
            {
                // The row named "WelrotecBus" is stored in a different encrypted format and must go
                // through DecryptString2. The name comparison ignores case, so renaming that row
                // switches it to the other decryptor.
                if (string.Compare(this.Name, "WelrotecBus", true) == 0)
                {
                    return GeneralUtilities.DecryptString2(this.Password);
                }
                // Every other name, including null, reaches this line, because string.Compare
                // returns nonzero for null without throwing. Such rows use the same instance
                // DecryptString that DecryptedSharePassword uses.
                GeneralUtilities generalUtilities = new GeneralUtilities("");
                return generalUtilities.DecryptString(this.Password);
            }
        }

        public SysConnectionInfo() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public SysConnectionInfo(Session session) : base(session)
        {
        }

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
        /// The unique IX_Name index makes the database reject a second row with the same name when
        /// it is saved, and Size(50) caps names at 50 characters. DecryptedPassword picks its
        /// decryptor from this value, so changing a name can change how its password is read.
        /// </summary>
        [Indexed(Name="IX_Name", Unique=true), Size(50)]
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

        [Size(0xff)]
        public string Server
        {
            get
            {
                return this.fServer;
            }
            set
            {
                base.SetPropertyValue<string>("Server", ref this.fServer, value);
            }
        }

        /// <summary>
        /// Authentication modes are raw integers with no enum or check. SysConnectionInfoForUI
        /// carries ServerAuthentication as a bool instead, and this class does not convert between
        /// the two.
        /// </summary>
        public int ServerAuthentication
        {
            get
            {
                return this.fServerAuthentication;
            }
            set
            {
                base.SetPropertyValue<int>("ServerAuthentication", ref this.fServerAuthentication, value);
            }
        }

        public string Username
        {
            get
            {
                return this.fUsername;
            }
            set
            {
                base.SetPropertyValue<string>("Username", ref this.fUsername, value);
            }
        }

        public string Password
        {
            get
            {
                return this.fPassword;
            }
            set
            {
                base.SetPropertyValue<string>("Password", ref this.fPassword, value);
            }
        }

        [Size(0xff)]
        public string Object
        {
            get
            {
                return this.fObject;
            }
            set
            {
                base.SetPropertyValue<string>("Object", ref this.fObject, value);
            }
        }

        public bool Optional
        {
            get
            {
                return this.fOptional;
            }
            set
            {
                base.SetPropertyValue<bool>("Optional", ref this.fOptional, value);
            }
        }

        /// <summary>
        /// Size(-1) gives ShareDirectory an unlimited-length column, while Server and Object are
        /// capped at 255 characters.
        /// </summary>
        [Size(-1)]
        public string ShareDirectory
        {
            get
            {
                return this.fShareDirectory;
            }
            set
            {
                base.SetPropertyValue<string>("ShareDirectory", ref this.fShareDirectory, value);
            }
        }

        public int ShareServerAuthentication
        {
            get
            {
                return this.fShareServerAuthentication;
            }
            set
            {
                base.SetPropertyValue<int>("ShareServerAuthentication", ref this.fShareServerAuthentication, value);
            }
        }

        public string ShareUsername
        {
            get
            {
                return this.fShareUsername;
            }
            set
            {
                base.SetPropertyValue<string>("ShareUsername", ref this.fShareUsername, value);
            }
        }

        public string SharePassword
        {
            get
            {
                return this.fSharePassword;
            }
            set
            {
                base.SetPropertyValue<string>("SharePassword", ref this.fSharePassword, value);
            }
        }

        /// <summary>
        /// XPO pairs this collection with the reference on SysConnectionPlugin that carries exactly
        /// this association name, including its trailing 1. Setting that reference on a plugin adds
        /// the plugin here.
        /// </summary>
        [Association("cssysConnectionPluginReferencescssysConnectionInfo1")]
        public XPCollection<SysConnectionPlugin> cssysConnectionPlugins
        {
            get
            {
                return base.GetCollection<SysConnectionPlugin>("cssysConnectionPlugins");
            }
        }
    }
}
