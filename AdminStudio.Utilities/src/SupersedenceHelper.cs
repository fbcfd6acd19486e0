namespace AdminStudio.Utilities
{
	public class SupersedenceHelper
	{
		/// <summary>
		/// The DB Id for the record that this supersedence is based on
		/// This will be -1 when there is no supersedence in the database for this record
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// The Id of the package that this package supersedes
		/// </summary>
		public int SupersededPackage { get; set; }

		public string ApplicationID { get; set; }
		public string ApplicationScopeID { get; set; }
		public string SupersedenceID { get; set; }
		public string SupersedenceScopeID { get; set; }

		public bool Uninstall { get; set;  }

		/// <summary>
		/// Where the supersedence information came from.  This is done to know from where in the UI
		/// we should read the supersedence information, so that the user could edit
		/// and we can show the correct row as modified in the grid
		/// This is also to know where in the UI to write back to when we save
		/// </summary>
		public PackageSource Source { get; set; }
	}
}
