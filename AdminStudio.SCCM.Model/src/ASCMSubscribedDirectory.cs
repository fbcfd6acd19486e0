namespace AdminStudio.SCCM.Model
{
    using System;
    using DevExpress.Xpo;
    using System.Linq;
	using System.Collections.Generic;
	using AdminStudio.Utilities;

	/// <summary>
	/// Represents "cstblSubscribedDirectory" table
	/// </summary>
	[Persistent("cstblSubscribedDirectory")]
	public class ASCMSubscribedDirectory : XPLiteObject
	{
		/// <summary>
		/// Gets all subscribed directory with Status set to true.
		/// </summary>
		public IEnumerable<ASCMSubscribedDirectory> GetSubscribedDirectory()
		{
			// Runs against this object's session; newest rows by RowID come first and inactive
			// rows are skipped.
			return new XPQuery<ASCMSubscribedDirectory>(Session).Where(dirs => dirs.Status == true).OrderByDescending(dirs => dirs.RowID);
		}

		public ASCMSubscribedDirectory() : base(Session.DefaultSession) { }

		public ASCMSubscribedDirectory(Session session) : base(session) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		[Key(true)]
		public int RowID
		{
			get { return fRowID; }
			set { SetPropertyValue<int>(nameof(RowID), ref fRowID, value); }
		}
		private int fRowID;

		/// <summary>
		/// Represents "Directory" of "cstblSubscribedDirectory".
		/// </summary>
		[Size(255)]
		public string Directory
		{
			get { return fDirectory; }
			set { SetPropertyValue<string>(nameof(Directory), ref fDirectory, value); }
		}
		private string fDirectory;

		/// <summary>
		/// Represents "Flags" of "cstblSubscribedDirectory".
		/// </summary>
		public int Flags
		{
			get { return fFlags; }
			set { SetPropertyValue<int>(nameof(Flags), ref fFlags, value); }
		}
		private int fFlags;

		/// <summary>
		/// Represents "NextOccurance" of "cstblSubscribedDirectory".
		/// </summary>
		public DateTime NextOccurance
		{
			get { return fNextOccurance; }
			set { SetPropertyValue<DateTime>(nameof(NextOccurance), ref fNextOccurance, value); }
		}
		private DateTime fNextOccurance;

		/// <summary>
		/// Represents "Interval" of "cstblSubscribedDirectory".
		/// </summary>
		public int Interval
		{
			get { return fInterval; }
			set { SetPropertyValue<int>(nameof(Interval), ref fInterval, value); }
		}
		private int fInterval;

		/// <summary>
		/// Represents "GroupRowID_" of "cstblSubscribedDirectory".
		/// </summary>
		public int GroupRowID_
		{
			get { return fGroupRowID_; }
			set { SetPropertyValue<int>(nameof(GroupRowID_), ref fGroupRowID_, value); }
		}
		private int fGroupRowID_;

		
		/// <summary>
		/// Gets or sets the share username.
		/// </summary>
		/// <value>The share username.</value>
		[Persistent("ShareUserName")]
		public string ShareUsername
		{
			get { return fShareUsername; }
			set { SetPropertyValue<string>(nameof(ShareUsername), ref fShareUsername, value); }
		}
		private string fShareUsername;

		/// <summary>
		/// Gets or sets the share password.
		/// </summary>
		/// <value>The share password.</value>
		public string SharePassword
		{
			get { return fSharePassword; }
			set { SetPropertyValue<string>(nameof(SharePassword), ref fSharePassword, value); }
		}
		private string fSharePassword;

		/// <summary>
		/// Gets or sets the watcher extensions.
		/// </summary>
		/// <value>The watcher extensions.</value>
		[Size(150)]
		public string WatcherExtensions
		{
			get { return fWatcherExtensions; }
			set { SetPropertyValue<string>(nameof(WatcherExtensions), ref fWatcherExtensions, value); }
		}
		private string fWatcherExtensions;
		
		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
		public bool Status
		{
			get { return fStatus; }
			set { SetPropertyValue<bool>(nameof(Status), ref fStatus, value); }
		}
		private bool fStatus;

		/// <summary>
		/// Gets or sets the group path.
		/// </summary>
		/// <value>The group path.</value>
		[Size(255)]
		public string GroupPath
		{
			get { return fGroupPath; }
			set { SetPropertyValue<string>(nameof(GroupPath), ref fGroupPath, value); }
		}
		private string fGroupPath;

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[Indexed(Name = "UIndex_Name", Unique = true), Size(70)]
		public string Name
		{
			get { return fName; }
			set { SetPropertyValue<string>(nameof(Name), ref fName, value); }
		}
		private string fName;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is sub group required.
		/// </summary>
		/// <value><c>true</c> if this instance is sub group required; otherwise, <c>false</c>.</value>
		public bool IsSubGroupRequired
		{
			get { return fIsSubGroupRequired; }
			set { SetPropertyValue<bool>(nameof(IsSubGroupRequired), ref fIsSubGroupRequired, value); }
		}
		private bool fIsSubGroupRequired;

		/// <summary>
		/// Represents "ASAutoImportRequestReferencesASCMSubscribedDirectory" association mapping
		/// </summary>
		[Association("ASAutoImportRequestReferencesASCMSubscribedDirectory")]
		public XPCollection<ASAutoImportRequest> ASAutoImportRequests
		{
			get { return GetCollection<ASAutoImportRequest>(nameof(ASAutoImportRequests)); }
		}
	}
}
