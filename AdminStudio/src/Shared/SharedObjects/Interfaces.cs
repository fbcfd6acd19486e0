using System.Collections.Generic;
using AdminStudio.TestCenter;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.SharedObjects.Interfaces
{
	/// <summary>
	/// A catalog package as the test engine sees it: where its file is, which tests to run on
	/// it, and whether a test needs running again.
	/// </summary>
	public interface ITestable
	{
		/// <summary>
		/// Catalog id of the package.
		/// </summary>
		int UniqueId { get; }

		/// <summary>
		/// The package file, or the address of a web package.
		/// </summary>
		string ObjectPathOrUrl { get; }

		Dictionary<TestType, List<IASTest>> TestsToRun { get; }

		/// <summary>
		/// The fixable failures of the package's last run, which a fix run applies.
		/// </summary>
		Dictionary<TestType, List<IASTest>> TestsToFix { get; }

		/// <summary>
		/// False, with the reason, when the package cannot be tested (for example its file is
		/// missing).
		/// </summary>
		bool IsInitialized(out string failureMessage);

		/// <summary>
		/// Whether results of this kind of test may have changed since the last run.
		/// </summary>
		bool NeedsTesting(TestType testType);

		bool CanBeSuiteTested();
	}

	/// <summary>
	/// A group to add to the catalog tree.
	/// </summary>
	public interface INewCatalogItem
	{
		string Name { get; }

		/// <summary>
		/// Catalog id of the parent group.
		/// </summary>
		int Parent { get; }

		string Description { get; }

		string Comments { get; }
	}
}
