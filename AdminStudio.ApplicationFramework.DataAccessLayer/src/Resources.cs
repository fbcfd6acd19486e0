namespace AdminStudio.ChangeByDesign.DataLayer.Properties
{
	/// <summary>
	/// Texts the data layer shows for the state of a wrapper property.
	/// </summary>
	public static class Resources
	{
		/// <summary>
		/// No package of the catalog has the property yet, so the wrapper's default applies.
		/// </summary>
		public const string Default = "Default";

		/// <summary>
		/// Packages of the catalog hold the property, so synchronizing with them is proposed.
		/// </summary>
		public const string SynchronizationProposed = "Synchronization Proposed";
	}
}
