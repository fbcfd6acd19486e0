namespace AdminStudio.ApplicationFramework.SharedObjects
{
	public class NewCatalogItem : Interfaces.INewCatalogItem
	{
		public NewCatalogItem(string name, int parent, string description, string comments)
		{
			Name = name;
			Parent = parent;
			Description = description;
			Comments = comments;
		}

		public string Name { get; private set; }

		public int Parent { get; private set; }

		public string Description { get; private set; }

		public string Comments { get; private set; }
	}

	/// <summary>
	/// Ask for an App-V 4 package to be upgraded to App-V 5 and imported again.
	/// </summary>
	public class AppVUpgradeInformation
	{
		public int PackageId { get; set; }

		/// <summary>Comments the upgraded package is recorded with; none keeps its own.</summary>
		public string Comments { get; set; }
	}

	/// <summary>
	/// What a detection method of an installer looks for.
	/// </summary>
	public enum InPackageDetectionType
	{
		File = 0,
		Folder,
		Registry,
		MsiProductCode,
		MsiComponentCode
	}
}
