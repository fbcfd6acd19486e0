using System.ComponentModel;

namespace AdminStudio.Utilities
{
	/// <summary>
	/// Put this attribute on the TestProperties class for a test and it will be 
	/// used to populate a description and list of supported products for that test
	/// </summary>
	public class TestDescriptionAttribute : DescriptionAttribute
	{
		public string OperationgSystemValue { get; set; }

		public TestCategory Category { get; set; }

		public TestPlatform Platform { get; set; }

		/// <summary>
		/// -1 is the default when the constructor without a display order is used.
		/// </summary>
		public int DisplayOrder { get; set; } = -1;

		/// <summary>
		/// The description is written to DescriptionValue, so the inherited Description property
		/// returns it.
		/// </summary>
		public TestDescriptionAttribute( string description, TestCategory category, TestPlatform platform, string operatingsystem ) : base()
		{
			base.DescriptionValue = description;
			this.OperationgSystemValue = operatingsystem;
			this.Category = category;
			this.Platform = platform;
		}

		public TestDescriptionAttribute( string description, TestCategory category, TestPlatform platform, string operatingsystem, int displayOrder ) : base()
		{
			base.DescriptionValue = description;
			this.OperationgSystemValue = operatingsystem;
			this.Category = category;
			this.Platform = platform;
			this.DisplayOrder = displayOrder;
		}
	}
}
