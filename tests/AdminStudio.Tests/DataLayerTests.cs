using AdminStudio.ApplicationFramework.DataAccessLayer;
using Xunit;

namespace AdminStudio.Tests
{
	public class DataLayerTests
	{
		[Fact]
		public void CatalogScriptIsSplitIntoBatchesAndSubscriberSeedsAreRaised()
		{
			const string script = "CREATE TABLE [T] ([RowID] int IDENTITY(0000000001,1))\r\nGO\r\nINSERT INTO [T] DEFAULT VALUES\ngo";

			var batches = CatalogDataLayer.ParseSqlCommandsString(script, false);
			Assert.Equal(2, batches.Count);
			Assert.Contains("IDENTITY(0000000001,1)", batches[0]);
			Assert.Contains("INSERT INTO [T]", batches[1]);

			// GO splits batches in either case and after either line ending. With the subscriber
			// flag, the identity seed 0000000001 is raised to 1000000000.
			var subscriber = CatalogDataLayer.ParseSqlCommandsString(script, true);
			Assert.Contains("IDENTITY(1000000000,1)", subscriber[0]);
		}
	}
}
