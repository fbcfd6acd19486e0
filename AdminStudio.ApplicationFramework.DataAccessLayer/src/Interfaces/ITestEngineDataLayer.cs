/*
 * Declares the data access contract for test-running code. It reads test definitions, configured
 * ICEs, test sets, results, packages and mobile test data, and it writes test results, fix
 * results, fix history and test state. Because it extends IASDataLayer, implementers also provide
 * the plain, transactional and nested-transaction execution helpers. Several members return extra
 * values through out parameters alongside their bool or enum result.
 */
using System;
using System.Collections.Generic;

using AdminStudio.Utilities;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.SCCM.Model.MobileTestingDataModelCode;
using AdminStudio.TestCenter;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.SharedObjects.Interfaces;
using AdminStudio.Utilities.TestCenter;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces
{
	public interface ITestEngineDataLayer : IASDataLayer
	{
		List<string> GetICEsConfiguredToRun();

		List<IASTest> GetAllTestsByType(TestType TestType, bool SelectedTestsOnly);

		CustomTest GetCustomTestByInternalId(string TestIdInternal);

		List<IASTest> GetFixableAppCompatFailures(int PackageId, bool FixableOnly);

		ICollection<ASTestCenterResultDisconnected> GetTestResults(TestType TestType, int PackageId);

		ASCMPackage GetPackage(int PackageId);

		ASTestSet GetTestSetByName(string TestSetName);

		/// <summary>
		/// Returns a bool and hands back the local directory through an out parameter, so callers
		/// must pass an out argument for LocalDirectory even when they only need the bool (a
		/// discard works).
		/// </summary>
		bool IsCheckedOut(int PackageId, out string LocalDirectory);

		bool UsingRepository();

		bool SaveTestResults(ITestable Package, int PackageRowId, TestCenterResults Results, UserOptionsBase options);

		bool SaveFixResults(int PackageRowId, int ParentPackageRowId, TestCenterResults FixResults, StatType StatType);

		/// <summary>
		/// Both trailing parameters are plain bools, so argument order matters: IsGetOperation
		/// comes before TestStateOn, and swapping them still compiles.
		/// </summary>
		bool GetSetTestState(string TestIdInternal, bool IsGetOperation, bool TestStateOn);

		List<ASTestProcedureDisconnected> GetTestProcedures();

		List<ASTestComplianceDisconnected> GetTestComplianceLevels();

		bool SetActiveComplianceLevel(int newLevel);

		/// <summary>
		/// SaveTestsState is overloaded on element type, with ASTestDisconnected here and
		/// ASMobileTestDisconnected below. Overload resolution picks the version by the static type
		/// of the sequence passed.
		/// </summary>
		bool SaveTestsState(IEnumerable<ASTestDisconnected> tests);

		bool SaveTestsState(IEnumerable<ASMobileTestDisconnected> tests);

		bool ResetTestsState(bool state);

		IEnumerable<ASTestDisconnected> GetComplianceLevelTests(int level);

		IEnumerable<ASMobileTestDisconnected> GetMobileTestsByParentCategoryID(int id);

		ICollection<ASCMMobileDevice> GetMobileDevices(int id);

		ICollection<ASCMMobileOperatingSystem> GetMobileOperatingSystems(int id);

		ICollection<ASCMMobileEnterprisePolicy> GetMobileEnterprisePolicies(int id);

		ICollection<ASCMMobileTestCategory> GetMobileTestCategories();

		List<string> GetTestIDInternalsByOID(List<string> LstOIDs);

		string GetTestIdExternal(string TestIdInternal);

		/// <summary>
		/// Returns one KeyValuePair, pairing a TestMessageTypeEnum key with a list of strings as
		/// its value.
		/// </summary>
		KeyValuePair<TestMessageTypeEnum, List<string>> GetTestResultsFromSProc(int PackageId, string TestIdInternal, string OsVersion);

		/// <summary>
		/// LastFixTransform comes back through an out parameter next to the returned LastFixState.
		/// SaveFixesHistory below takes the same two pieces, a transform name and a LastFixState,
		/// for a package row.
		/// </summary>
		LastFixState GetLastFixState(int PackageRowId, out string LastFixTransform);

		void SaveFixesHistory(int PackageRowId, string FixTransformName, LastFixState fixState);

		IEnumerable<ASPackageTestSummaryDisconnected> GetPackageTestSummary(int PackageRowId);

		bool IsFSGConfigured();

		/// <summary>
		/// Reports registration as a bool and returns the URL, user name and password through three
		/// out parameters.
		/// </summary>
		bool IsVDARegistered(out string VDAUrl, out string VDAUsername, out string VDAPassword);

		bool SaveVDAResults(int PackageId, TestCenterResults results);

		string GetSignature(TestType TestType, int PackageId);

		bool TestStatsExist(TestType TestType, int PackageId);

		DateTime GetLastRunUTC(int PackageId, TestType TestType);

		TestSummaryItem GetTestDetails(string TestDetailsXml);

		string GetTestDetailsFromCatalog(string TestId);

		bool GetShouldRunAceBestPractices(UserOptions options);

		bool CheckoutPackage(int packageId);

		void RevertCheckout(int packageId);

		/// <summary>
		/// Gets the virtualizationreadiness.
		/// </summary>
		/// <param name="id">The id.</param>
		int GetVirtualizationReadiness(int id);


		/// <summary>
		/// Gets the child packages.
		/// </summary>
		/// <param name="packageId">The package id.</param>
		List<SuitePackage> GetChildPackages(int packageId);

		/// <summary>
		/// Gets the ASCMP ackage data.
		/// </summary>
		/// <param name="packageID">The package id.</param>
		/// <param name="storageName">Name of the storage.</param>
		/// <param name="entityKey">The entity key.</param>
		string GetASCMPackageData(int packageID, string storageName, string entityKey);

		/// <summary>
		/// Determines whether the package is a child of a containing package
		/// </summary>
		/// <param name="parentPackageID">the parent of the package you are checking</param>
		/// <returns>true if the package is a child or false if it is not</returns>
		bool IsWrappedPackage (int parentPackageID);




	}
}
