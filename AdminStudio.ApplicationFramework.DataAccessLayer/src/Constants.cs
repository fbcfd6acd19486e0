namespace AdminStudio.ApplicationFramework.DataAccessLayer.Constants
{
	/// <summary>
	/// Import property names shared with the plugins.
	/// </summary>
	public static class CommonPropertyStrings
	{
		/// <summary>
		/// The group row id of the application an import belongs to.
		/// </summary>
		public const string STR_GROUP_ID = "GroupID";
	}

	/// <summary>
	/// Plugin ids the data layer addresses directly.
	/// </summary>
	public static class GuidItems
	{
		/// <summary>
		/// The plugin that publishes a converted package back into the catalog. It is not among
		/// the plugins of this tree.
		/// </summary>
		public const string ApplicationPublisher = "6A3F2C1E-5B7D-4E8A-9C0F-1D2E3F4A5B6C";
	}
}
