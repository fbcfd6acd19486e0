/*
 * Persistent record of one application group's publication through one connection plugin. It holds
 * the external application and scope IDs, the publish date, a revision and a custom ID.
 * GetApplicationDeploymentByConnection resolves the plugin for a connection name and finds the
 * record for a group and that plugin. ASCMApplication uses it to read its IDs per connection.
 */
using System;
using DevExpress.Xpo;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;

namespace AdminStudio.SCCM.Model
{
	public class ASCMApplicationDeployment : XPObject
	{
		public static ASCMApplicationDeployment GetApplicationDeploymentByConnection(Session session, int groupID, string connectionName)
		{
			// Group_ is compared with the raw group ID, which matches the stored key column.
			// FindObject returns null when no record matches.
			return session.FindObject<ASCMApplicationDeployment>(new BinaryOperator("Group_", groupID) & new BinaryOperator("ConnectionPluginID", SysConnectionPlugin.GetConnectionByPlugin(session, connectionName)));
		}

		public ASCMApplicationDeployment() : base(Session.DefaultSession) { }
		public ASCMApplicationDeployment(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }

		/// <summary>
		/// The unique index spans Group_ and ConnectionPluginID together, so a group can have at
		/// most one record per plugin.
		/// </summary>
		[Indexed("ConnectionPluginID", Name="IX_ApplicationDeployment_Unique", Unique=true)]
		[Association("ASCMApplicationDeploymentReferencesASCMGroups")]
		public ASCMGroups Group_
		{
			get { return _Group_; }
			set { SetPropertyValue<ASCMGroups>("Group_", ref _Group_, value); }
		}
		private ASCMGroups _Group_;
		public SysConnectionPlugin ConnectionPluginID
		{
			get { return _ConnectionPluginID; }
			set { SetPropertyValue<SysConnectionPlugin>("ConnectionPluginID", ref _ConnectionPluginID, value); }
		}
		private SysConnectionPlugin _ConnectionPluginID;
		[Size(255)]
		public string ApplicationID
		{
			get { return _ApplicationID; }
			set { SetPropertyValue<string>("ApplicationID", ref _ApplicationID, value); }
		}
		private string _ApplicationID;
		[Size(255)]
		public string ScopeID
		{
			get { return _ScopeID; }
			set { SetPropertyValue<string>("ScopeID", ref _ScopeID, value); }
		}
		private string _ScopeID;
		public DateTime PublishDate
		{
			get { return _PublishDate; }
			set { SetPropertyValue<DateTime>("PublishDate", ref _PublishDate, value); }
		}
		private DateTime _PublishDate;
		public int Revision
		{
			get { return _Revision; }
			set { SetPropertyValue<int>("Revision", ref _Revision, value); }
		}
		private int _Revision;
		public string CustomID
		{
			get { return _CustomID; }
			set { SetPropertyValue<string>("CustomID", ref _CustomID, value); }
		}
		private string _CustomID;
	}
}
