/*
 * Defines the persisted package-feed record and a plain view model for its descriptive fields.
 * ASPackageFeed is an XPObject with an XPO Oid plus its own PackageFeedId, product details, a
 * VirusTotal score, an integer status, and created and modified dates. ASPackageFeedViewModel
 * carries only the id and six text fields, leaving out the score, status and dates. HasNoRecords
 * reports whether any feed record can be found.
 */
namespace AdminStudio.SCCM.Model
{
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using AdminStudio.Utilities;
    using System;

    /// <summary>
    /// Holds no XPO state and is not tied to a session, so it stays usable after the session is
    /// gone. Nothing in this file copies values between it and ASPackageFeed.
    /// </summary>
    public class ASPackageFeedViewModel
    {
        public long PackageFeedId { get; set; }
        public string ProductName { get;  set; }
        public string Manufacturer { get;  set; }
        public string Version { get;  set; }
        public string Type { get;  set; }
        public string Language { get;  set; }
        public string Platform { get;  set; }
    }

    public class ASPackageFeed : XPObject
    {
        /// <summary>
        /// PackageFeedId is separate from the Oid that XPObject supplies. This class neither
        /// generates it nor makes it unique, so it holds whatever value the creating code assigns.
        /// </summary>
        private long fPackageFeedId;
        private string fProductName;
        private string fManufacturer;
        private string fVersion;
        private string fType;
        private string fLanguage;
        private string fPlatform;
        private int fVirusTotalScore;
        private int fStatus;
        private DateTime fCreatedDate;
        private DateTime fModifiedDate;

        public ASPackageFeed() : base(DevExpress.Xpo.Session.DefaultSession)
        {
        }

        public ASPackageFeed(Session session) : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// FindObject with null criteria asks for any ASPackageFeed, and IsNull on the result
        /// decides the answer. A null session returns false rather than true, so callers cannot
        /// read false as proof that records exist.
        /// </summary>
        public static bool HasNoRecords(Session session)
        {
            return session != null && session.FindObject<ASPackageFeed>((CriteriaOperator)null).IsNull();
        }

        [ExplicitLoading]
        public long PackageFeedId
        {
            get
            {
                return this.fPackageFeedId;
            }
            set
            {
                base.SetPropertyValue<long>("PackageFeedId", ref this.fPackageFeedId, value);
            }
        }

        /// <summary>
        /// Size(0xff) limits ProductName and Manufacturer to 255 characters. The other text columns
        /// use the XPO default length.
        /// </summary>
        [ExplicitLoading, Size(0xff)]
        public string ProductName
        {
            get
            {
                return this.fProductName;
            }
            set
            {
                base.SetPropertyValue<string>("ProductName", ref this.fProductName, value);
            }
        }

        [ExplicitLoading, Size(0xff)]
        public string Manufacturer
        {
            get
            {
                return this.fManufacturer;
            }
            set
            {
                base.SetPropertyValue<string>("Manufacturer", ref this.fManufacturer, value);
            }
        }

        [ExplicitLoading]
        public string Version
        {
            get
            {
                return this.fVersion;
            }
            set
            {
                base.SetPropertyValue<string>("Version", ref this.fVersion, value);
            }
        }

        [ExplicitLoading]
        public string Type
        {
            get
            {
                return this.fType;
            }
            set
            {
                base.SetPropertyValue<string>("Type", ref this.fType, value);
            }
        }

        [ExplicitLoading]
        public string Language
        {
            get
            {
                return this.fLanguage;
            }
            set
            {
                base.SetPropertyValue<string>("Language", ref this.fLanguage, value);
            }
        }

        [ExplicitLoading]
        public string Platform
        {
            get
            {
                return this.fPlatform;
            }
            set
            {
                base.SetPropertyValue<string>("Platform", ref this.fPlatform, value);
            }
        }

        /// <summary>
        /// VirusTotalScore and Status are raw integers with no range check or enum. A new object
        /// holds 0 in each until it is set.
        /// </summary>
        [ExplicitLoading]
        public int VirusTotalScore
        {
            get
            {
                return this.fVirusTotalScore;
            }
            set
            {
                base.SetPropertyValue<int>("VirusTotalScore", ref this.fVirusTotalScore, value);
            }
        }

        [ExplicitLoading]
        public int Status
        {
            get
            {
                return this.fStatus;
            }
            set
            {
                base.SetPropertyValue<int>("Status", ref this.fStatus, value);
            }
        }

        /// <summary>
        /// Neither date is filled by this class on create or save. Until assigned, each holds
        /// DateTime.MinValue.
        /// </summary>
        [ExplicitLoading]
        public DateTime CreatedDate
        {
            get
            {
                return this.fCreatedDate;
            }
            set
            {
                base.SetPropertyValue<DateTime>("CreatedDate", ref this.fCreatedDate, value);
            }
        }

        [ExplicitLoading]
        public DateTime ModifiedDate
        {
            get
            {
                return this.fModifiedDate;
            }
            set
            {
                base.SetPropertyValue<DateTime>("ModifiedDate", ref this.fModifiedDate, value);
            }
        }
    }
}
