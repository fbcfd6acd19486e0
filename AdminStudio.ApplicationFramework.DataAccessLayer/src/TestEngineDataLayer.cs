/*
 * Reads and writes test-center data through XPO units of work supplied by the inherited Execute
 * and ExecuteInTransaction helpers. The data covers the test catalog, per-package test and
 * conflict results, fix results, run statistics, fix history and virtualization blockers. Saving a
 * test run follows a fixed order: delete the package's old results for the types being rerun,
 * insert the new result rows, append one ASTestRunStats row per test type, then call
 * sp_UpdatePackageTestState; saving fixes follows the same order. Numeric TestIdInternal values
 * are zero-padded to four digits before most catalog lookups. Other members wrap repository
 * checkout, mobile and compliance stored procedures, and the suite package tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.ApplicationFramework.SharedObjects.Interfaces;
using AdminStudio.ESB.Integration;
using AdminStudio.Logger;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.SCCM.Model.MobileTestingDataModelCode;
using AdminStudio.TestCenter;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using AdminStudio.Utilities.TestCenter;
using AdminStudio.Wrappers;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using PluginInfo;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// Most members open their own unit of work through Execute, so one call never sees another
	/// call's pending changes. Private helpers that take a UnitOfWork parameter work inside the
	/// caller's unit of work instead.
	/// </summary>
	public sealed class TestEngineDataLayer : DataLayerBase, ITestEngineDataLayer
	{
		#region Constructor

		/// <summary>
		/// Hands the connection info and the addConnectionEvent flag to DataLayerBase; this class
		/// keeps no state of its own.
		/// </summary>
		public TestEngineDataLayer(IFNConnectionInfo ConnectionInfo, bool addConnectionEvent = true)
			: base(ConnectionInfo, addConnectionEvent)
		{
		}

		#endregion

		#region ITestEngineDataLayer Members

		/// <summary>
		/// Returns the names of ICE-type catalog tests whose TestStatus is 1. Duplicate names are
		/// not removed.
		/// </summary>
		public List<string> GetICEsConfiguredToRun()
		{
			return Execute(delegate(UnitOfWork session)
			{
				return (from tests in new XPQuery<ASTest>(session)
						where tests.TestType == TestType.ttICE &&
						tests.TestStatus == 1
						select tests.TestName).ToList();
			});
		}

		/// <summary>
		/// When selectedTestsOnly is false, the status condition collapses to true, so every test
		/// of the type is returned whatever its status.
		/// </summary>
		public List<IASTest> GetAllTestsByType(TestType testType, bool selectedTestsOnly)
		{
			return Execute(delegate(UnitOfWork session)
			{
				return (from tests in new XPQuery<ASTest>(session)
						where tests.TestType == testType &&
						(selectedTestsOnly ? tests.TestStatus == 1 : true)  // If selectedTestsOnly, then only return the test if it's enabled.
						select tests).ToList<IASTest>();
			});
		}

		/// <summary>
		/// Builds a composite test from ASCustomTests rows whose TestGroupID equals the given ID.
		/// Each row holds a sub-test ID and an Operator. Returns null when no row matches.
		/// Otherwise the group's own catalog test and one sub-rule per row are loaded, each through
		/// a separate GetTestbyInternalId call, so three rows cost four more queries.
		/// </summary>
		public CustomTest GetCustomTestByInternalId(string testIdInternal)
		{
			SelectedData sproc = null;

			Execute(delegate(UnitOfWork session)
			{
				// The ID is passed as a query parameter, and a null ID is sent as an empty string.
				string sSQL = "select TestIDInternal, Operator from ASCustomTests where TestGroupID = @testGroupId";
				sproc = session.ExecuteQuery(sSQL, new[] { "@testGroupId" }, new object[] { testIdInternal ?? string.Empty });

				return true;
			});

			CustomTest customTest = null;

			// Only the first result set is read; the select returns exactly one.
			if (sproc != null &&
				sproc.ResultSet[0].Rows.Count() > 0)
			{
				customTest = new CustomTest
				{
					Test = GetTestbyInternalId(testIdInternal),
					SubRules = new List<Tuple<IASTest, Operator>>()
				};

				foreach (SelectStatementResultRow row in sproc.ResultSet[0].Rows)
				{
					// Values[0] and Values[1] follow the column order of the select above:
					// TestIDInternal, then Operator.
					customTest.SubRules.Add(new Tuple<IASTest, Operator>(GetTestbyInternalId((string)row.Values[0]), (Operator)row.Values[1]));
				}
			}

			return customTest;
		}

		/// <summary>
		/// Matches TestIdInternal exactly, with no zero padding. First() throws when no catalog
		/// test has the ID.
		/// </summary>
		private IASTest GetTestbyInternalId(string testIdInternal)
		{
			return Execute(delegate(UnitOfWork session)
			{
				return (from tests in new XPQuery<ASTest>(session)
						where tests.TestIdInternal == testIdInternal
						select tests).First() as IASTest;
			});
		}

		/// <summary>
		/// Matches by turning each test's Oid into a string, so the list must hold plain decimal
		/// text such as "42". Entries matching no test are dropped, and the output follows query
		/// order, not input order.
		/// </summary>
		public List<string> GetTestIDInternalsByOID(List<string> testOid)
		{
			return Execute(delegate(UnitOfWork session)
			{
				return (from test in new XPQuery<ASTest>(session)
						where testOid.Contains(test.Oid.ToString())
						select test.TestIdInternal).ToList();
			});
		}

		/// <summary>
		///		Determines if a package is currently checked out to the Software Repository.
		/// </summary>
		public bool IsCheckedOut(int packageId, out string localDirectory)
		{
			// An unknown package key yields an empty string, which the return below turns into
			// false. Otherwise the package's local checked-out path is passed out.
			localDirectory = Execute(delegate(UnitOfWork session)
			{
				ASCMPackage package = session.GetObjectByKey<ASCMPackage>(packageId);
				if (package == null)
					return string.Empty;

				return package.GetLocalCheckedoutPath();
			});

			return (!string.IsNullOrEmpty(localDirectory));
		}

		/// <summary>
		///		Determines if Software Repository is installed and running.
		/// </summary>
		public bool UsingRepository()
		{
			// The wrapper is built from the ADO connection string and disposed as soon as the
			// enabled flag is read.
			using (SoftwareRepositoryWrapper softwareRepositoryWrapper = new SoftwareRepositoryWrapper(Connection.ADOConnectionString))
			{
				return softwareRepositoryWrapper.IsSoftwareRepositoryEnabled();
			}
		}

		/// <summary>
		///		Gets test center fixes results
		/// </summary>
		public TestCenterResults GetFixResults(int packageId, IEnumerable<FixResultObject> fixes)
		{
			TestCenterResults results = new TestCenterResults();
			// For each fix, loads the package's ASFixResult rows and keeps only those whose TestID
			// is an Oid of any catalog test sharing the fix test's name (see GetTestIDs). The
			// first remaining row copies its message and severity onto the fix object. Fixes with
			// no stored row are left out of the returned results. GetTestIDs opens its own unit of
			// work for every fix.
			Execute(delegate(UnitOfWork uow)
			{
				foreach (FixResultObject obj in fixes)
				{
					// The criteria selects the package's rows; the Filter set next narrows that
					// loaded set further.
					XPCollection<ASFixResult> xPCollection = new XPCollection<ASFixResult>(uow, new BinaryOperator("PkgRowID_", packageId));
					// An unknown internal ID gives an empty ID list, so no fix result matches.
					xPCollection.Filter = new InOperator("TestID", (GetTestIDs(obj.TestId.ToString()) ?? Enumerable.Empty<int>()).ToArray());
					if (xPCollection.Count > 0)
					{
						// When several rows match, whichever XPO lists first supplies the message
						// and severity.
						ASFixResult fixResult = xPCollection.First();
						obj.Message = fixResult.FixMessage;
						obj.sev = fixResult.Severity;
						results.AddFixResult(fixResult.TestType, obj);
					}
				}
				return true;
			});
			return results;
		}

		/// <summary>
		/// Old results are deleted first, new rows are inserted in one transactional delegate, then
		/// virtualization blockers, run stats and the package test state are updated. Returns the
		/// transaction's result.
		/// </summary>
		public bool SaveTestResults(ITestable package, int packageId, TestCenterResults testResults, UserOptionsBase options)
		{
			// This runs in separate units of work, so old rows are already gone if the insert
			// delegate later fails.
			DeleteResultsForPackage(package, packageId, options);

			bool retVal = ExecuteInTransaction(delegate(UnitOfWork uow)
			{
				foreach (var result in testResults.DictResults)
				{
					foreach (ResultObject r in result.Value)
					{
						ASTest test;
						int outID;
						string ruleID;

						// Numeric IDs are padded with {0:0000}: "58" becomes 58, then "0058". A
						// non-numeric string ignores the format, so "ABC" stays "ABC".
						if (int.TryParse(r.TestIdInternal, out outID))				
							ruleID = string.Format("{0:0000}", outID);
						else
							ruleID = string.Format("{0:0000}", r.TestIdInternal);

						// Conflict results go to ASConflictACE and ASConflictResults, which are
						// keyed by the raw TestIdInternal name and the padded ACERule. All other
						// results become ASTestResult rows linked to the ASTest found by the
						// padded ID.
						if (r.ConflictTest)
						{
							// This lookup uses the raw ID, while the non-conflict branch uses the
							// padded ruleID.
							test = uow.FindObject<ASTest>(new BinaryOperator("TestIdInternal", r.TestIdInternal));
							string testDescription = string.Empty;
							string category = string.Empty;

							if (test != null)
							{
								testDescription = test.TestBriefDescription ?? string.Empty;
								category = test.TestSource ?? string.Empty;
							}
							                    
                            // An ACE catalog row is created only when none exists for this package
                            // and name. Several results for one rule therefore add several
                            // ASConflictResults rows under a single ASConflictACE.
                            if (uow.FindObject<ASConflictACE>(new BinaryOperator("PkgRowID_", packageId) & new BinaryOperator("Name", r.TestIdInternal)).IsNull())
                            {
                                new ASConflictACE(uow)
                                {
                                    PkgRowID_ = packageId,
                                    Name = r.TestIdInternal,
                                    Description = testDescription,
                                    Category = category
                                };
                            }
                            
                            // State is severity plus one, and GetTotals counts conflict errors and
                            // warnings by that same State = severity + 1 rule. The two must change
                            // together.
                            new ASConflictResults(uow)
                            {
								PkgRowID_ = packageId,
								SourceRowID_ = 0,
								UpdateValue = string.Empty,
								CARDQuery = string.Empty,
								ACERule = ruleID,
								CARDRule = string.Empty,
								DisplayString = r.Message,
								ResolveString = string.Empty,
								TableName = string.Empty,
								Category = (int)r.sev,  
								State = (int)r.sev + 1, // SCCM compatible severe level. 1 - error, 2 - warning
								TargetProductName = string.Empty,
								Flags = 0
							};
						}
						else
						{
							// A padded ID with no catalog match leaves test null, and the result
							// row is written with no linked test.
							test = uow.FindObject<ASTest>(new BinaryOperator("TestIdInternal", ruleID));

							// Unlike the conflict tables, PkgRowID_ here is the package object
							// loaded by key, not the raw integer.
							new ASTestResult(uow)
							{
								PkgRowID_ = uow.GetObjectByKey<ASCMPackage>(packageId),
								TestID = test,
								ResultSeverity = r.sev,
								ResultMessage = r.Message,
								ResultTestType = result.Key,
								IsFixable = r.IsFixable
							};
						}

						// This is basically flushing the context to free up memory.
						uow.FlushChanges();
					}

					// Save Test Results to the DB
					uow.CommitChanges();
				}

				return true;
			});

			// Blockers are saved whether or not the insert delegate returned true.
			if (testResults.VirtBlockers.Count > 0)
			{
				SaveVirtReadinessblocker(packageId, testResults.VirtBlockers);
			}

			if (retVal)
			{
				// AddTestRunStats returns true on every path, so retVal stays true. The stored
				// procedure's outcome is not checked.
				retVal = AddTestRunStats(packageId, testResults, StatType.TestRun);

				Execute(delegate(UnitOfWork session)
				{
					session.ExecuteSproc("sp_UpdatePackageTestState", new OperandValue(packageId));

					return true;
				});
			}
			return retVal;
		}

		/// <summary>
		/// Fix rows are stored under packageId. Resolved test results are removed, TotalRan is read
		/// and run stats are written under parentPackageId. The test-state procedure runs for
		/// packageId.
		/// </summary>
		public bool SaveFixResults(int packageId, int parentPackageId, TestCenterResults testCenterResults, StatType statType)
		{
			// An adhoc (selective) fix run keeps the fix results already stored for the package, while other stat
			// types replace them.
			if (statType != StatType.AdhocFixRun)
			{
				DeleteFixResultsForPacakge(packageId);
			}

			bool retVal = ExecuteInTransaction(delegate(UnitOfWork uow)
			{
				foreach (var fixResult in testCenterResults.DictFixes)
				{
					TestType testType = fixResult.Key;
					// Before the fix rows are written, the parent's ASTestResult rows for every
					// test this type fixed are deleted. GetTestID turns each fix's ID into a
					// catalog Oid, or into -1 when unknown.
					List<FixResultObject> fixResults = fixResult.Value;

					//Remove PackageTestResults based on FixResult entries.
					RemoveResolvedResults(uow, parentPackageId, fixResults.Select(tr => GetTestID(tr.TestId)).ToList());

					#region Get Total Ran for that test type.
					int totalTestRan = 0;

					// Reads TotalRan from the parent's most recent StatType 0 stats row for this
					// test type. {0} and {1} each appear twice and are filled by string.Format.
					const string sProc = "SELECT TotalRan FROM [ASTestRunStats] S WHERE PkgRowID_ = {0} and TestType = {1} AND S.LastRunUTC = (SELECT MAX(LastRunUTC) from [ASTestRunStats] WHERE PkgRowID_ = {0} and TestType = {1} and StatType = 0)";

					string sql = string.Format(sProc, parentPackageId, (int) testType);
					SelectedData sproc = uow.ExecuteQuery(sql);
					if (sproc != null && sproc.ResultSet[0].Rows.Count() > 0)
					{
						// DictTotalRans must already hold an entry for every test type in
						// DictFixes, because the indexer throws on a missing key. AddTestRunStats
						// later writes this TotalRan into the new stats row.
						totalTestRan = (Int32)sproc.ResultSet[0].Rows[0].Values[0];
						testCenterResults.DictTotalRans[testType].TotalRan = totalTestRan;
					}
					#endregion

					// Each fix row resolves its TestID through GetTestID, which opens another unit
					// of work per fix.
					foreach (FixResultObject fix in fixResults)
					{
						new ASFixResult(uow)
						{
							PkgRowID_ = packageId,
							TestID = GetTestID(fix.TestId),
							Severity = fix.sev,
							FixMessage = fix.Message,
							TestType = testType,
							FixMethod = fix.fixType
						};

						// This is flushing the context to free up memory.
						uow.FlushChanges();
					}

					// Save Results to the DB
					uow.CommitChanges();
				}

				return true;
			});

			if (retVal)
			{
				// && short-circuits, so the procedure runs only when AddTestRunStats returns true;
				// on every shown path it does.
				retVal = AddTestRunStats(parentPackageId, testCenterResults, statType) && Execute(delegate(UnitOfWork session)
				{
					session.ExecuteSproc("sp_UpdatePackageTestState", new OperandValue(packageId));

					return true;
				});
			}

			return retVal;
		}

		/// <summary>
		/// Handles two cases. A package with no suite children has its existing property row
		/// updated with the first blocker value. A suite package gets its own and its descendants'
		/// blocker data merged: the blocker bits are ORed together, the parent's old rows are
		/// cleared, the children's blocker and stats rows are re-pointed to the parent, a fresh
		/// property row is inserted, and duplicate stats are folded together.
		/// </summary>
		public void SaveVirtReadinessblocker(int packageId, List<long> virtBlocker)
		{
			Execute(delegate(UnitOfWork uow)
			{
				// The package must exist; its suite collection is read on the next line.
				ASCMPackage packageObj = uow.FindObject<ASCMPackage>(new BinaryOperator("RowID", packageId));

				if (packageObj.ASCMSuitePackagesCollection.Count == 0)
				{
					string sql = "UPDATE cstblPackageProperties SET VirtualizationBlockers = {0} WHERE PkgRowID_ = {1}";
					// virtBlocker must be non-empty for First(); SaveTestResults calls this only
					// when Count > 0. An UPDATE with no matching property row changes nothing and
					// returns false.
					sql = string.Format(sql, virtBlocker.First(), packageId);

					int retVal = uow.ExecuteNonQuery(sql);

					uow.CommitChanges();

					return retVal > 0;
				}
				else
				{
					// The values are ORed as bit flags: 0x1, 0x4 and 0x4 give 0x5.
					long totalVirtBlockers = 0;
					foreach (long virtValue in virtBlocker)
					{
						totalVirtBlockers = totalVirtBlockers | virtValue;
					}

					// The parent's stats for the listed types are deleted before the children's
					// stats are moved onto it. After the move, any duplicates per type come only
					// from children, and UpdateResultCount merges them.
					const string cleanDBBlockers = @"DELETE FROM cstblPackageVirtBlockers WHERE PkgRowID_ = {0}; DELETE FROM cstblPackageProperties WHERE PkgRowID_ = {0}; DELETE FROM ASTestRunStats WHERE PkgRowID_ = {0} AND TestType In ({1})";
					
					// These six test type codes must match the list in UpdateResultCount.
					var firstPackageTestTypes = string.Format("{0},{1},{2},{3},{4},{5}", 11, 21, 14, 12, 38, 13);

					string sql = cleanDBBlockers;
					sql = string.Format(sql, packageId, firstPackageTestTypes);
					uow.ExecuteNonQuery(sql);

					// Direct children come from the collection; GetChildPackages adds each child's
					// descendants in its own unit of work. For children 7 and 9, where 9 has child
					// 12, the list is 7, 9, 12.
					List<int> suiteChild = new List<int>();
					suiteChild.AddRange(packageObj.ASCMSuitePackagesCollection.Select(x => Convert.ToInt32(x.PkgRowID_)));

					// Get all nested suite packages.
					foreach (ASCMSuitePackages package in packageObj.ASCMSuitePackagesCollection)
					{
						suiteChild.AddRange(GetChildPackages(Convert.ToInt32(package.PkgRowID_)).Select(x => x.PackageId));
					}

					const string sSQL = @"UPDATE cstblPackageVirtBlockers SET PkgRowID_ = {0} WHERE PkgRowID_ in ({1}); UPDATE ASTestRunStats set PkgRowID_ = {0} WHERE PkgRowID_ in ({1})";
					// The list is joined into the IN clause, for example "7,9,12".
					sql = string.Format(sSQL, packageId, string.Join(",", suiteChild));
					uow.ExecuteNonQuery(sql);

					const string insertVirtBlockerValues = "INSERT INTO cstblPackageProperties(PkgRowID_,PackageCode,ProductCode, ProductVersion, UpgradeCode,ProductName,VirtualizationBlockers) Values (@pkgRowId,@packageCode,@productCode,@productVersion,@upgradeCode,@productName,@virtBlockers)";
					// The new property row copies the package's identity fields; null fields are
					// stored as empty strings.
					uow.ExecuteNonQuery(insertVirtBlockerValues,
						new[] { "@pkgRowId", "@packageCode", "@productCode", "@productVersion", "@upgradeCode", "@productName", "@virtBlockers" },
						new object[] { packageId, packageObj.PackageCode ?? string.Empty, packageObj.ProductCode ?? string.Empty, packageObj.ProductVersion ?? string.Empty, packageObj.UpgradeCode ?? string.Empty, packageObj.ProductName ?? string.Empty, totalVirtBlockers });

					// Runs in the caller's unit of work, before the commit below, so the merge
					// lands in the same commit.
					UpdateResultCount(uow, packageId);

					uow.CommitChanges();

					return true;
				}
			});
		}

		/// <summary>
		/// For each of the six listed test types that has more than one stats row for the package,
		/// keeps the row with the latest LastRunUTC. The other rows' errors and warnings are added
		/// into it, and those rows are deleted. TotalRan and the fixed counts are not summed. The
		/// caller must commit.
		/// </summary>
		void UpdateResultCount(UnitOfWork uow, int packageId)
		{
			var runStats = new XPCollection<ASTestRunStats>(uow,
				new BinaryOperator("PkgRowID_", packageId) & new InOperator("TestType", new[] { 11, 21, 14, 12, 38, 13 }));

			if (runStats != null)
			{
				//Remove existing record and update ASTestRunStats
				IEnumerable<IGrouping<TestType, ASTestRunStats>> duplicates = runStats.GroupBy(x => x.TestType).Where(x => x.Count() > 1);
				
				// Example: rows (2 errors, 1 warning, 10:00) and (3 errors, 0 warnings, 11:00)
				// become one 11:00 row with 5 errors and 1 warning.
				foreach (IGrouping<TestType, ASTestRunStats> duplicateGroup in duplicates)
				{
					// OrderBy is stable, so on equal timestamps the row listed later in the
					// collection is kept.
					ASTestRunStats latest = duplicateGroup.OrderBy(x => x.LastRunUTC).Last();

					foreach (ASTestRunStats result in duplicateGroup)
					{
						if (latest.Oid != result.Oid)
						{
							latest.TotalErrors += result.TotalErrors;
							latest.TotalWarnings += result.TotalWarnings;
							uow.Delete(result);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the catalog Oid for a test ID, or -1 when none matches. Numeric strings go
		/// through the int overload, which pads them.
		/// </summary>
		private int GetTestID(string internalTestId)
		{
			int internalTestIdInt;
			if (Int32.TryParse(internalTestId,out internalTestIdInt))
			{
				return GetTestID(internalTestIdInt);
			}
			else
			{
				// For a non-numeric string the {0:0000} format has no effect, so the ID is
				// searched as given.
				string ruleId = string.Format("{0:0000}", internalTestId);
				return Execute(delegate(UnitOfWork uow)
				{
					ASTest test = uow.FindObject<ASTest>(new BinaryOperator("TestIdInternal", ruleId));
					if (test != null)
					{
						return test.Oid;
					}
					return -1;
				});
			}
		}

		/// <summary>
		/// Finds the test with this exact internal ID, then returns the Oids of every catalog test
		/// sharing its TestName. Returns null when the ID is unknown; GetFixResults replaces that
		/// null with an empty list.
		/// </summary>
		private IEnumerable<int> GetTestIDs(string internalTestId)
		{
			IEnumerable<int> ids = null;

			Execute(delegate(UnitOfWork uow)
			{
				ASTest test = uow.FindObject<ASTest>(new BinaryOperator("TestIdInternal", internalTestId));
				if (test != null)
				{
					// Tests with the same name under different IDs all count, so a fix stored
					// under any of them is found.
					var xpColl = new XPCollection<ASTest>(uow, new BinaryOperator("TestName", test.TestName));
					ids = xpColl.Select(x => x.Oid).ToList();
					return true;
				}

				return false;
			});
			return ids;
		}
            

		/// <summary>
		/// Pads to at least four digits: 7 becomes "0007", and 12345 stays "12345".
		/// </summary>
		private int GetTestID(int internalTestId)
		{
			string ruleId = string.Format("{0:0000}", internalTestId);
			return Execute(delegate(UnitOfWork uow)
			{
				ASTest test = uow.FindObject<ASTest>(new BinaryOperator("TestIdInternal", ruleId));
				if (test != null)
				{
					return test.Oid;
				}
				return -1;
			});
		}

		/// <summary>
		/// Writes one stats row per DictTotalRans entry, each in its own Execute call and commit.
		/// Error and warning totals are counted from result rows already in the database, so this
		/// must run after the results are committed. Returns true in all cases.
		/// </summary>
		private bool AddTestRunStats(int packageRowId, TestCenterResults testResults, StatType statType)
		{
			// Now save the statistics
			Dictionary<TestType, RunStats> runStats = testResults.DictTotalRans;

			foreach (var kvp in runStats)
			{
				//Save Run Stats
				Logging.logger.Debug($"Saving Run Stats for [{kvp.Key}].");
				var stats = kvp.Value;
				Execute(delegate (UnitOfWork uow)
				{
					// LastRunUTC is the latest time for this type, and GetSignature, GetLastRunUTC
					// and UpdateResultCount each select by it.
					ASTestRunStats testRunStats = new ASTestRunStats(uow)
					{
						PkgRowID_ = uow.GetObjectByKey<ASCMPackage>(packageRowId),
						LastRunUTC = DateTime.UtcNow,
						TestType = kvp.Key,
						TotalRan = stats.TotalRan,
						TotalErrors = GetTotals(kvp.Key, Severity.Error, packageRowId, kvp.Value.IsConflictTest),
						TotalWarnings = GetTotals(kvp.Key, Severity.Warning, packageRowId, kvp.Value.IsConflictTest),
						UserId = Environment.UserName,
						SessionId = string.Empty,
						TestRunSignature = GenerateSignature(stats.TestsExecuted),
						StatType = statType,
						TotalAutoResolved = stats.TotalErrorsFixed + stats.TotalWarningsFixed,
						TotalErrorsFixed = stats.TotalErrorsFixed,
						TotalWarningsFixed = stats.TotalWarningsFixed
					};

					uow.CommitChanges();

					return true;
				});
			}

			return true;
		}

		/// <summary>
		/// Joins the executed test names with dots, for example "T1.T2", and passes that string to
		/// MD5Helper.GetMD5. The same tests in a different order give a different input.
		/// </summary>
		private static string GenerateSignature(List<string> TestsRun)
		{
			return MD5Helper.GetMD5(string.Join(".", TestsRun));
		}

		/// <summary>
		/// Counts saved results of one severity for the package. These counts feed the TotalErrors
		/// and TotalWarnings columns.
		/// </summary>
		private int GetTotals(TestType TestType, Severity Severity, int PackageRowId, bool isConflictTest)
		{
			if (isConflictTest)
			{
				// Conflict counts ignore TestType and use State = severity + 1, matching how
				// SaveTestResults writes State.
				return Execute(uow => new XPQuery<ASConflictResults>(uow).Count(results => results.PkgRowID_ == PackageRowId && results.State == (int)Severity + 1));
			}
			else
			{
				// Non-conflict counts include only rows of this test type and severity whose
				// IsFixable is nonzero.
				return Execute(uow => uow.Query<ASTestResult>().Count(results => results.PkgRowID_.RowID == PackageRowId && results.ResultTestType == TestType && results.ResultSeverity == Severity && results.IsFixable != 0));
			}

		}

		/// <summary>
		/// Removes all fix rows for the package before a non-adhoc fix save.
		/// </summary>
		private void DeleteFixResultsForPacakge(int PackageId)
		{
			Execute(uow =>
			{
				var resultsToDelete = new XPCollection<ASFixResult>(uow, new BinaryOperator("PkgRowID_", PackageId));
				if (resultsToDelete != null)
					uow.Delete(resultsToDelete);

				uow.CommitChanges();
				// Physically removes the objects XPO marked as deleted, so the next save starts
				// from an empty set.
				uow.PurgeDeletedObjects();
				return true;
			});
		}

		/// <summary>
		/// For each test type in the package's TestsToRun, clears the validation and conflict rows
		/// for the listed rule IDs, then all ASTestResult and stats rows of that type. Each type is
		/// cleared in its own unit of work. Afterwards, removes the package's stats for
		/// virtualization types that have at least one disabled catalog test.
		/// </summary>
		private void DeleteResultsForPackage(ITestable package, int packageId, UserOptionsBase options)
		{
			foreach (var testToRun in package.TestsToRun)
			{
				// With OptimizeTestRuns on, types the package says need no testing keep their old
				// results.
				if (!options.OptimizeTestRuns || package.NeedsTesting(testToRun.Key))
				{
					Execute(delegate (UnitOfWork uow)
					{
						string sql;
						if (testToRun.Value.Count > 0)
						{
							// Each ID is quoted and its single quotes doubled: IDs 0058 and O'X
							// give '0058','O''X'. A null ID becomes ''.
							string ruleConditions = string.Join(",", testToRun.Value.Select(p => string.Format("'{0}'", (p.TestIdInternal ?? string.Empty).Replace("'", "''"))));

							sql = string.Format("DELETE FROM [dbo].[cstblValidationResults] WHERE [PkgRowID_]={0} AND [ICERule] in({1})", packageId, ruleConditions);
							uow.ExecuteNonQuery(sql);

							sql = string.Format("DELETE FROM [dbo].[cstblConflictResults] WHERE [PkgRowID_]={0} AND [ACERule] in({1})", packageId, ruleConditions);
							uow.ExecuteNonQuery(sql);
						}

						// These two deletes run even when the rule list is empty, clearing the
						// whole type.
						sql = string.Format("DELETE FROM [dbo].[ASTestResult] WHERE [PkgRowID_]={0} AND [ResultTestType]={1}", packageId, (int)testToRun.Key);
						uow.ExecuteNonQuery(sql);

						sql = string.Format("DELETE FROM [dbo].[ASTestRunStats] WHERE [PkgRowID_]={0} AND [TestType]={1}", packageId, (int)testToRun.Key);
						uow.ExecuteNonQuery(sql);
						uow.CommitChanges();
						return true;
					});
				}
			}

			// Delete run stats of disabled virtualization test types
			string virtTestTypes = string.Join(",", TestTypeHelper.VirtualizationTypes().Select(p => (int)p));

			SelectedData enabledTests = null;
			Execute(delegate (UnitOfWork uow)
			{
				// The virtualization type codes are joined into the IN list, for example "31,32".
				string sql = $"DELETE FROM [dbo].[ASTestRunStats] WHERE [PkgRowID_]={packageId} AND [TestType] in (SELECT DISTINCT([TestType]) FROM [dbo].[ASTest] WHERE [TestStatus]=0 AND [TestType] in ({virtTestTypes}))";
				enabledTests = uow.ExecuteQuery(sql);
				uow.CommitChanges();
				return true;
			});
		}

		/// <summary>
		/// Deletes the package's test results whose TestID is in the list, inside the caller's unit
		/// of work, then commits. IDs [5, -1] produce "IN (5,-1)".
		/// </summary>
		private void RemoveResolvedResults(UnitOfWork uow, int packageRowId, List<int> resolvedTestIds)
		{
			uow.ExecuteNonQuery(
				$"DELETE FROM ASTestResult WHERE PkgRowID_={packageRowId} AND ASTestResult.TestID IN ({string.Join(",", resolvedTestIds)})");

			uow.CommitChanges();
		}

		/// <summary>
		/// Loads the package by key through the base-class helper.
		/// </summary>
		public ASCMPackage GetPackage(int PackageId)
		{
			return GetObjectByKey<ASCMPackage>(PackageId);
		}

		/// <summary>
		/// Returns null when no test set has the name.
		/// </summary>
		public ASTestSet GetTestSetByName(string testSetName)
		{
			return Execute(delegate(UnitOfWork session)
			{
				var testSet = session.FindObject<ASTestSet>(new BinaryOperator("Name", testSetName));
				if (testSet != null)
				{
					// The categories are loaded while the unit of work is still open.
					testSet.ASTestCategories.Load();
				}
				return testSet;
			});
		}

		/// <summary>
		/// Returns the rows of ASGetTestCenterResults for the package as disconnected objects; only
		/// packageId is passed to the procedure.
		/// </summary>
		public ICollection<ASTestCenterResultDisconnected>  GetTestResults(TestType testType, int packageId)
		{
			return Execute(delegate(UnitOfWork session)
			{
                var objects = session.GetObjectsFromSproc<ASTestCenterResultDisconnected>("ASGetTestCenterResults", new OperandValue(packageId));
				return objects;
			});
		}

		/// <summary>
		/// Serves both reads and writes. Any mode returns false for an unknown ID. In get mode, it
		/// returns whether TestStatus is nonzero. In set mode, it writes Enabled or Disabled,
		/// commits, and returns true.
		/// </summary>
		public bool GetSetTestState(string testIdInternal, bool doGetOperation, bool testStateOn)
		{
			return Execute(delegate(UnitOfWork session)
			{
				ASTest test = session.FindObject<ASTest>(new BinaryOperator("TestIdInternal", testIdInternal));

				if (test == null)
				{
					return false;
				}
				else if (doGetOperation)
				{
					return test != null && test.TestStatus != 0;
				}
				else
				{
					test.TestStatus = (testStateOn) ? (int)TestState.Enabled : (int)TestState.Disabled;
					session.CommitChanges();
				}

				return true;
			});
		}

		/// <summary>
		/// One UPDATE with no WHERE clause sets every catalog test to the chosen state.
		/// </summary>
		public bool ResetTestsState(bool state)
		{
			return Execute(delegate(UnitOfWork uow)
			{
				uow.ExecuteNonQuery(string.Format("update ASTest set TestStatus = {0} ", (state) ? (int)TestState.Enabled : (int)TestState.Disabled));
				return true;
			});
		}
		
		/// Should be used only for Mobile Tests.
		public bool SaveTestsState(IEnumerable<ASMobileTestDisconnected> tests)
		{
			// Issues one UPDATE per test by Oid and commits once at the end; an unknown Oid
			// changes no row.
			return Execute(delegate(UnitOfWork uow)
			{
				foreach (var test in tests)
				{
					UpdateTestStatusCommon(uow, test.TestStatus, test.Oid);
				}

				uow.CommitChanges();

				return true;
			});
		}
		
		/// <summary>
		/// Both ints are formatted straight into the statement, which runs in the caller's unit of
		/// work.
		/// </summary>
		static void UpdateTestStatusCommon(UnitOfWork uow, int status, int testID)
		{
			uow.ExecuteNonQuery(string.Format("update ASTest set TestStatus = {0} where Oid = {1}", status, testID));
		}

		/// <summary>
		///  Saves all Tests.
		/// </summary>
		public bool SaveTestsState(IEnumerable<ASTestDisconnected> tests)
		{
			// Same path as the mobile overload: one UPDATE per test by Oid, then a single commit.
			return Execute(delegate(UnitOfWork uow)
			{
				foreach (var test in tests)
				{
					UpdateTestStatusCommon(uow, test.TestStatus,test.Oid);
				}

				uow.CommitChanges();

				return true;
			});
		}

		/// <summary>
		/// Runs sp_getPackageAppCompatResults and passes fixableOnly with an IsFixable predicate to
		/// the two-argument Where before casting the rows to IASTest.
		/// </summary>
		public List<IASTest> GetFixableAppCompatFailures(int packageId, bool fixableOnly)
		{
			return Execute(delegate(UnitOfWork session)
			{
				return session.GetObjectsFromSproc<ASAppCompatResult>("sp_getPackageAppCompatResults", new OperandValue(packageId)).Where(fixableOnly,
																						test => test.IsFixable).Cast<IASTest>().ToList();
			});
		}

		/// <summary>
		/// retVal is set inside the delegate as a side effect, and the delegate's return becomes
		/// the transform name. With no history row, the method returns lfsNone and sets the out
		/// value to null.
		/// </summary>
		public LastFixState GetLastFixState(int packageId, out string lastFixTransform)
		{
			LastFixState retVal = LastFixState.lfsNone;
			lastFixTransform = Execute(delegate(UnitOfWork session)
			{
				// Finds the history row with the latest FixRunDateUTC among the package's rows
				// where FullRun >= 0. FullRun 1 is reported as lfsFull and 0 as lfsAdhoc.
				var criteria = CriteriaOperator.Parse("PkgRowID_=? AND FixRunDateUTC = [<ASFixesHistory>][PkgRowID_=? And FullRun>=0].Max(FixRunDateUTC)",
													packageId, packageId);

				ASFixesHistory result = session.FindObject<ASFixesHistory>(criteria);

				if (result != null)
				{
					if (result.FullRun > 0)
					{
						retVal = LastFixState.lfsFull;
					}
					else if (result.FullRun == 0)
					{
						retVal = LastFixState.lfsAdhoc;
					}

					return result.TransformName;
				}

				return null;
			});

			return retVal;

		}

		/// <summary>
		/// Appends a history row stamped with the current UTC time. Full sets FullRun to 1 and
		/// adhoc to 0, which GetLastFixState maps back. Other states leave FullRun at the object's
		/// default.
		/// </summary>
		public void SaveFixesHistory(int packageId, string fixTransformName, LastFixState fixState)
		{
			Execute(delegate(UnitOfWork session)
			{
				ASFixesHistory fixesHistory = new ASFixesHistory(session)
				{
					PkgRowID_ = packageId,
					TransformName = fixTransformName
				};
					

				if (fixState == LastFixState.lfsFull)
				{
					fixesHistory.FullRun = 1;
				}
				else if (fixState == LastFixState.lfsAdhoc)
				{
					fixesHistory.FullRun = 0;
				}

				fixesHistory.FixRunDateUTC = DateTime.UtcNow;
				fixesHistory.Save();

				session.CommitChanges();

				return true;
			});
		}

		/// <summary>
		/// Returns the rows of sp_GetPackageTestSummary for the package.
		/// </summary>
		public IEnumerable<ASPackageTestSummaryDisconnected> GetPackageTestSummary(int packageId)
		{
			return Execute(delegate(UnitOfWork session)
			{
				var objects = session.GetObjectsFromSproc<ASPackageTestSummaryDisconnected>("sp_GetPackageTestSummary", new OperandValue(packageId));
				return objects;
			});
		}

		/// <summary>
		/// The procedure returns all groups. Rows are filtered by ApplicationID in memory, and the
		/// Where runs lazily when the caller enumerates.
		/// </summary>
		public IEnumerable<ASGroupTestSummaryDisconnected> GetApplicationTestSummary(int applicationId)
		{
			return
				Execute(
					delegate (UnitOfWork session)
					{
						var objects = session.GetObjectsFromSproc<ASGroupTestSummaryDisconnected>("sp_getGroupSummary").Where(
							ts => ts.ApplicationID == applicationId);
						return objects;
					});
		}

		/// <summary>
		/// True when a SysConnectionInfo record exists under the name this method and
		/// IsVDARegistered both look up.
		/// </summary>
		public bool IsFSGConfigured()
		{
			return Execute(delegate(UnitOfWork session)
			{
				return session.FindObject<SysConnectionInfo>(new BinaryOperator("Name", "WelrotecBUS", BinaryOperatorType.Equal)) != null;
			});
		}

		/// <summary>
		/// Reads the gateway's server, user and decrypted password from that connection record,
		/// then asks the gateway whether VDA is available. Every path assigns all three out values.
		/// Missing configuration or any exception from the gateway yields empty strings and false.
		/// </summary>
		public bool IsVDARegistered(out string vdaUrl, out string vdaUserName, out string vdaPassword)
		{
			string userName = string.Empty;
			string password = string.Empty;
			string fsgUrl = string.Empty;
			bool ret;

			if (Execute(delegate(UnitOfWork session)
			{
				var cfg = session.FindObject<SysConnectionInfo>(new BinaryOperator("Name", "WelrotecBUS", BinaryOperatorType.Equal));
				if (cfg == null) return false;

				userName = cfg.Username;
				fsgUrl = cfg.Server;
				password = cfg.DecryptedPassword;
				return true;
			}))
			{
				// Catches every exception, so gateway errors are reported only as false.
				try
				{
					ret = WelrotecServiceGateway.IsVDAAvailable(fsgUrl, userName, password, out vdaUrl, out vdaUserName, out vdaPassword);
				}
				catch
				{
					vdaUrl = string.Empty;
					vdaUserName = string.Empty;
					vdaPassword = string.Empty;
					ret = false;
				}
			}
			else
			{
				vdaUrl = string.Empty;
				vdaUserName = string.Empty;
				vdaPassword = string.Empty;
				return false;
			}

			return ret;
		}

		/// <summary>
		/// Replaces the package's single VDA_PackageData row, deleting first and then inserting,
		/// with each flag stored as 1 or 0. Returns true when the insert affects a row.
		/// </summary>
		public bool SaveVDAResults(int PackageId, TestCenterResults results)
		{
			const string kInsert =
					"Insert INTO VDA_PackageData ([PkgRowID_],[HasShellExtensions],[ProvidesDcomServices],[InstallsWindowServices],[UsesWindowsServices],[InstallsDeviceDrivers]) VALUES({0},{1},{2},{3},{4},{5})";

			VDAResults vdaResults = results.VDAResult;

			// Without VDA results the method returns false before touching the database, so the
			// old row stays.
			if (vdaResults == null)
				return false;

			string strInsert = string.Format(kInsert, PackageId, vdaResults.HasShellExtensions ? 1 : 0, vdaResults.ProvidesDcomServices ? 1 : 0, vdaResults.InstallsWindowServices ? 1 : 0, vdaResults.UsesWindowsServices ? 1 : 0, vdaResults.InstallsDeviceDrivers ? 1 : 0);


			return Execute(delegate(UnitOfWork session)
					{
						session.ExecuteNonQuery("DELETE FROM VDA_PackageData WHERE PkgRowID_=" + PackageId);
						return session.ExecuteNonQuery(strInsert) > 0;
					});
		}

		/// <summary>
		/// Returns the TestRunSignature of the most recent stats row for the package and type.
		/// Returns an empty string when there is none, because the delegate then reports false.
		/// </summary>
		public string GetSignature(TestType TestType, int PackageId)
		{
			string strSQL = "SELECT TestRunSignature " +
							"FROM ASTestRunStats S " +
							"WHERE S.TestType = " + (int) TestType + " AND S.PkgRowID_=" + PackageId + " AND " +
							"LastRunUTC = " +
							"(SELECT MAX(LastRunUTC) FROM ASTestRunStats S1 WHERE S1.TestType = " + (int) TestType + " AND S1.PkgRowID_=" + PackageId + ")";
			
			string signature = null;
			if (Execute(delegate(UnitOfWork session)
						{
							// ExecuteScalar returns null when there are no stats, which leaves
							// the signature null.
							signature = session.ExecuteScalar(strSQL)?.ToString();
							return signature != null;
						}))
				return signature;

			return string.Empty;
		}

		/// <summary>
		/// True when any stats row exists for the package and type, whatever its StatType.
		/// </summary>
		public bool TestStatsExist(TestType TestType, int PackageId)
		{
			return Execute(
					delegate(UnitOfWork session)
					{
						var stats = session.FindObject<ASTestRunStats>(new BinaryOperator("PkgRowID_", PackageId) & new BinaryOperator("TestType", TestType));
						return stats != null;
					});
		}

		/// <summary>
		/// Returns the newest LastRunUTC for the package and type.
		/// </summary>
		public DateTime GetLastRunUTC(int PackageId, TestType TestType)
		{
			string SelectSQL = "SELECT Max(LastRunUTC) FROM ASTestRunStats S WHERE S.PkgRowID_ =" + PackageId + " AND S.TestType = " + (int) TestType;

			return Execute(delegate(UnitOfWork session)
					   {
						   // A null scalar result falls back to DateTime.MinValue.
						   return (DateTime) (session.ExecuteScalar(SelectSQL) ?? DateTime.MinValue);
					   });
		}

		/// <summary>
		/// Returns true without checking out when the repository is disabled or the package is
		/// already checked out. Otherwise the result of CheckOut is compared with the wrapper's
		/// success code.
		/// </summary>
		public bool CheckoutPackage(int packageId)
		{
			using (SoftwareRepositoryWrapper softwareRepositoryWrapper = new SoftwareRepositoryWrapper(Connection.ADOConnectionString))
			{
				if (softwareRepositoryWrapper.IsSoftwareRepositoryEnabled())
				{
					// The product name is read from the package in a separate unit of work while
					// the options are built.
					if (!softwareRepositoryWrapper.IsCheckedOut(packageId))
					{
						RepositoryCheckoutOptions options = new RepositoryCheckoutOptions
						{
							PackageRowId = packageId,
							RepositoryType = ManagedRepositoryType.SoftwareRepository,
							Transact = true,
							UserName = Connection.UserId,
							ProductName = Execute(uow => uow.GetObjectByKey<ASCMPackage>(packageId).ProductName)
						};

						return softwareRepositoryWrapper.CheckOut(options) == SoftwareRepositoryWrapper.GetSoftRepSuccess();
					}

					return true;
				}

				return true;
			}
		}

		/// <summary>
		/// Undoes a checkout only when the repository is enabled and the package is checked out;
		/// otherwise it does nothing.
		/// </summary>
		public void RevertCheckout(int packageId)
		{
			using (SoftwareRepositoryWrapper softwareRepositoryWrapper = new SoftwareRepositoryWrapper(Connection.ADOConnectionString))
			{
				if (softwareRepositoryWrapper.IsSoftwareRepositoryEnabled())
				{
					if (softwareRepositoryWrapper.IsCheckedOut(packageId))
					{
						softwareRepositoryWrapper.UndoCheckOut(packageId, true, false);
					}
				}
			}
		}

		/// <summary>
		/// Returns whatever Helpers.GetTestSummaryItem parses from the XML, including null.
		/// </summary>
		public TestSummaryItem GetTestDetails(string testDetailsXml)
		{
			TestSummaryItem item = Helpers.GetTestSummaryItem(testDetailsXml);
			if (item != null)
			{
				return item;
			}

			return null;
		}
		
		/// <summary>
		/// Returns null for a rule ID of zero or below, when the plugin folder does not exist, or
		/// when loading fails; a failure is logged with the ID and folder.
		/// </summary>
		RcAPI.RcRuleDefinition GetRule(int ruleId)
		{
			RcAPI.RcRuleDefinition rule = null;
			if (ruleId <= 0)
				return rule;

			// The folder is built as the product location, then Common, then ASCheckPlugins.
			string productDirectory = RegistryHelper.GetProductLocation();
			productDirectory = Path.Combine(productDirectory, "Common");
			productDirectory = Path.Combine(productDirectory, "ASCheckPlugins");

			if (!Directory.Exists(productDirectory))
				return rule;
			try
			{
				rule = RcAPI.RcRules.GetRule(ruleId, productDirectory);
			}
			catch (Exception ex)
			{
				Logging.logger.ErrorFormat("Failed to Load Rule. RuleId was {0}, Plugins folder was {1}", ruleId, productDirectory);
				Logging.logger.Error(ex);
			}
			return rule;
		}


		/// <summary>
		/// Null options mean run. A package that is missing or not initialized means skip.
		/// Otherwise it runs unless OptimizeTestRuns is on and neither ACE test type needs testing.
		/// </summary>
		public bool GetShouldRunAceBestPractices(UserOptions options)
		{
			if (options == null)
				return true;

			ITestable package = GetTestableObject(options.PackageID);
			string errorString;

			if (package == null || !package.IsInitialized(out errorString))
			{
				return false;
			}

			// Either the conflict type or the plain ACE type needing tests is enough.
			if (!options.OptimizeTestRuns || (package.NeedsTesting(TestType.ttACE_CONFLICTS) || package.NeedsTesting(TestType.ttACE)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds a new TestPackage on every call, bound to this data layer and its ADO connection
		/// string.
		/// </summary>
		public ITestable GetTestableObject(int packageId)
		{
			return new TestPackage(packageId, this)
			{
				ConnectionString = Connection.ADOConnectionString
			};
		}


		/// <summary>
		/// The package ID is formatted into the SQL, while the transform name goes in as a
		/// parameter; null is sent as an empty string.
		/// </summary>
		public void RemoveFixTransform(int packageRowId, string fixTransformName)
		{
			string TransfromFileDeleteQuery = string.Format("DELETE FROM cstblTransformFile  WHERE PkgRowID_ = {0} AND TransformFile = @transformFile", packageRowId);
			Execute(uow =>
			{
				uow.ExecuteQuery(TransfromFileDeleteQuery, new[] { "@transformFile" }, new object[] { fixTransformName ?? string.Empty });
				uow.CommitChanges();
				return true;
			});
		}

		/// <summary>
		/// Loads the mobile tests under a parent category, then fills each one's test data and
		/// vendor codes from the same unit of work.
		/// </summary>
		public IEnumerable<ASMobileTestDisconnected> GetMobileTestsByParentCategoryID(int id)
		{
            return Execute(delegate (UnitOfWork uow)
            {
                var mobileTests = uow.GetObjectsFromSproc<ASMobileTestDisconnected>(ASMobileTest.GetColumnMappingsEx(), "ASGetTestCenterMobileTestsByParentCategoryID", new OperandValue(id));
                // The categories are fetched once, in their own unit of work, and shared by every
                // test's vendor-code lookup.
                var categories = GetMobileTestCategories();

                // Now need to load the vendor code mappings.
                foreach (var mobileTest in mobileTests)
                {
                    mobileTest.PopulateTestDataFromDB(uow);
                    mobileTest.PopulateVendorCodeDataFromDB(uow, categories);
                }

                return mobileTests;
            });
        }        

		/// <summary>
		/// The procedure takes no arguments; each returned device then loads its own related data
		/// in the same unit of work.
		/// </summary>
		public ICollection<ASCMMobileDevice> GetMobileDevices(int id)
		{
			return Execute(delegate (UnitOfWork uow)
			{
				var mobileDevices = uow.GetObjectsFromSproc<ASCMMobileDevice>(ASCMMobileBase.GetColumnMappings(), "assp_MobileGetDevicesByID");

				// Now need to load the vendor code mappings.
				foreach (var mobileDevice in mobileDevices)
				{
					mobileDevice.PopulateDataFromDB( uow );
				}

				return mobileDevices;
			});
		}

		/// <summary>
		/// Maps the procedure's columns to mobile test categories through the class's column
		/// mappings.
		/// </summary>
		public ICollection<ASCMMobileTestCategory> GetMobileTestCategories()
		{
            return Execute(delegate (UnitOfWork uow)
            {
                return uow.GetObjectsFromSproc<ASCMMobileTestCategory>(ASCMMobileTestCategory.GetColumnMappings(), "assp_MobileGetTestCategories");
			});
		}

		/// <summary>
		/// Each operating system loads its related data in the same unit of work after the
		/// procedure returns.
		/// </summary>
		public ICollection<ASCMMobileOperatingSystem> GetMobileOperatingSystems(int id)
		{
			return Execute(delegate (UnitOfWork uow)
			{
				var objects = uow.GetObjectsFromSproc<ASCMMobileOperatingSystem>("assp_MobileGetOperatingSystems");

				// Now need to load the vendor code mappings.
				foreach (var obj in objects)
				{
					obj.PopulateDataFromDB( uow );
				}

				return objects;
			});
		}

		/// <summary>
		/// Loads enterprise policies through the procedure, then fills each one's related data in
		/// the same unit of work.
		/// </summary>
		public ICollection<ASCMMobileEnterprisePolicy> GetMobileEnterprisePolicies(int id)
		{
			return Execute(delegate (UnitOfWork uow)
			{
				var objects = uow.GetObjectsFromSproc<ASCMMobileEnterprisePolicy>(ASCMMobileEnterprisePolicy.GetColumnMappings(), "assp_MobileGetEnterprisePoliciesByID");

				// Now need to load the vendor code mappings.
				foreach (var obj in objects)
				{
					obj.PopulateDataFromDB( uow );
				}

				return objects;
			});
		}

		/// <summary>
		/// Returns the tests attached to one compliance level, mapped through ASTest's column
		/// mappings.
		/// </summary>
		public IEnumerable<ASTestDisconnected> GetComplianceLevelTests(int level)
		{
			return Execute(delegate(UnitOfWork uow)
			{
                return uow.GetObjectsFromSproc<ASTestDisconnected>(ASTest.GetColumnMappings(), "ASGetTestCenterComplianceLevelTests", new OperandValue(level));
			});
		}

		/// <summary>
		/// Materializes the compliance levels into a list before the unit of work is released.
		/// </summary>
		public List<ASTestComplianceDisconnected> GetTestComplianceLevels()
		{
			return Execute(delegate(UnitOfWork uow)
			{
				return uow.GetObjectsFromSproc<ASTestComplianceDisconnected>("ASGetTestCenterComplianceLevels").ToList();
			});
		}

		/// <summary>
		/// First clears Active on every level, then sets it on the level whose OID matches. An
		/// unknown OID leaves no level active.
		/// </summary>
		public bool SetActiveComplianceLevel(int newLevel)
		{
			return Execute(delegate(UnitOfWork uow)
			{
				uow.ExecuteNonQuery("update ASTestComplianceLevels set Active = 0");
				// This order keeps at most one level flagged for a given OID.
				uow.ExecuteNonQuery(string.Format("update ASTestComplianceLevels set Active = 1 where OID = {0}", newLevel));
				return true;
			});
		}

		/// <summary>
		/// Explicit interface implementation, so it is reachable only through ITestEngineDataLayer;
		/// it always asks for Windows procedures.
		/// </summary>
		List<ASTestProcedureDisconnected> ITestEngineDataLayer.GetTestProcedures()
		{
			return Execute(delegate (UnitOfWork uow)
			{
				return uow.GetObjectsFromSproc<ASTestProcedureDisconnected>(ASTestProcedure.GetColumnMappings(), "ASGetTestProcedures", new OperandValue((Int32)TestProcedureType.Windows)).ToList();
			});
		}

		/// <summary>
		/// Returns -1 when the package is unknown or has no path. Otherwise it returns the
		/// readiness value computed from the package file.
		/// </summary>
		public int GetVirtualizationReadiness(int id)
		{
			string packagePath = Execute(delegate(UnitOfWork session)
			{
				ASCMPackage package = session.GetObjectByKey<ASCMPackage>(id);

				if (package != null)
				{
					return package.GetPackagePath();
				}

				return null;
			});

			int readiness = -1;

			if (!string.IsNullOrEmpty(packagePath))
			{
				readiness = new AdminStudioSharedLib.VirtualizationReadinessClass().GetVirtualizationReadiness(packagePath, string.Empty, Connection.ConnectionString, id);
			}

			return readiness;
		}

		#endregion

		/// <summary>
		/// Returns enabled catalog tests of the listed conflict, upgrade, driver-signature and
		/// mobile types.
		/// </summary>
		public List<ASTestDisconnected> GetSelectedConflictTests()
		{
			return
				Execute(
					uow =>
					{
						using (var xpCollection = new XPCollection<ASTest>(uow,
							new BinaryOperator("TestStatus", 1) &
							(new BinaryOperator("TestType", TestType.ttACE_CONFLICTS) | 
								new BinaryOperator("TestType", TestType.ttACE) |
							    new BinaryOperator("TestType", TestType.ttUpgrade) |
								new BinaryOperator("TestType", TestType.ttAdvancedUpgrade) |
								new BinaryOperator("TestType", TestType.ttFusion) |
								new BinaryOperator("TestType", TestType.ttSuiteConflict) |
								new BinaryOperator("TestType", TestType.ttApplicationDepDriverSignature) |
								new BinaryOperator("TestType", TestType.ttPackageDepDriverSignature) |
								new BinaryOperator("TestType", TestType.ttMobileAndroid)
								)))
						{
							// The convert-and-reconstitute round trip turns the XPO objects into
							// disconnected copies before the collection is disposed.
							return DynamicConverter.Reconstitute<List<ASTestDisconnected>>(DynamicConverter.Convert(xpCollection.ToList(), false));
						}
					});
		}

		/// <summary>
		/// Returns null when no test has the exact internal ID.
		/// </summary>
		public string GetTestIdExternal(string TestIdInternal)
		{
			return Execute(delegate(UnitOfWork uow)
			{
				ASTest test = uow.FindObject<ASTest>(new BinaryOperator("TestIdInternal", TestIdInternal));
				if (test == null) return null;

				return test.TestIdExternal;
			});
		}

		/// <summary>
		/// Builds an XML description from the catalog test, with empty elements for fields the
		/// catalog does not hold. Returns an empty string for an unknown ID.
		/// </summary>
		public string GetTestDetailsFromCatalog(string TestId)
		{
			return Execute(uow =>
			{
				var test = uow.FindObject<ASTest>(new BinaryOperator("TestIdInternal", TestId));
				if (test == null) 
					return string.Empty;

				// The result looks like <root><TestId>id</TestId>… </root>, with the brief
				// description as RuleDescriptionText and the help URL as RuleMoreInfo.
				var testDetails = new XDocument(
					new XElement("root",
						new XElement("TestId", TestId),
						new XElement("RuleName", string.Empty),
						new XElement("RuleBackground", test.TestDescription),
						new XElement("RuleDescriptionText", test.TestBriefDescription),
						new XElement("RuleMoreInfo", test.TestHelpURL),
						new XElement("RuleResolutionText", string.Empty),
						new XElement("RuleErrorLevel", string.Empty),
						new XElement("RuleSubchecks", string.Empty)
						)
				);

				return testDetails.ToString();
			});
		}

		/// <summary>
		/// Picks a validation procedure from the test ID's suffix, runs it with the package ID and
		/// OS version, and collects one issue per row. IDs with no mapped suffix return a default
		/// pair whose list is null.
		/// </summary>
		public KeyValuePair<TestMessageTypeEnum, List<string>> GetTestResultsFromSProc(int PackageId, string TestIdInternal, string OsVersion)
		{
			var ResultDetail = new KeyValuePair<TestMessageTypeEnum, List<string>>();

			var sprocName = GetSProcForTestId(TestIdInternal);

			List<string> issues = new List<string>();
			// The Length check on the empty string from GetSProcForTestId is what decides that no
			// procedure exists.
			if (sprocName.Length > 0)
			{
				TestMessageTypeEnum severity = TestMessageTypeEnum.Info;
				return Execute(delegate(UnitOfWork UOW)
				{
					foreach (SelectStatementResultRow row in UOW.ExecuteSproc(sprocName, new OperandValue(PackageId), new OperandValue(OsVersion)).ResultSet[0].Rows)
					{
						// Severity starts as Info and switches to Error at the first row whose
						// first column is 1, then stays there. Rows (0,a), (1,b), (0,c) give Error
						// with [a, b, c]. The empty-string check keeps Convert from running on
						// blank values.
						severity = (severity == TestMessageTypeEnum.Info && !string.IsNullOrEmpty(row.Values[0].ToString()) && Convert.ToInt32(row.Values[0]) == 1) ?
									TestMessageTypeEnum.Error : severity;
						issues.Add(row.Values[1].ToString());
					}

					return new KeyValuePair<TestMessageTypeEnum, List<string>>(severity, issues);
				});
			}

			return ResultDetail;
		}

		/// <summary>
		/// Maps the last two characters to a procedure: "1058" gives the installer check, "0059"
		/// the driver check and "0060" the application check. Anything else gives an empty string.
		/// </summary>
		private string GetSProcForTestId(string TestIdInternal)
		{
			if (TestIdInternal.EndsWith("58"))
			{
				return "sp_assdb_ValidateInstaller";
			}
			else if (TestIdInternal.EndsWith("59"))
			{
				return "sp_assdb_ValidateDriver";
			}
			else if (TestIdInternal.EndsWith("60"))
			{
				return "sp_assdb_ValidateApplication";
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns every descendant of the package, gathered depth first in one unit of work.
		/// </summary>
		public List<SuitePackage> GetChildPackages(int packageId)
		{
			List<SuitePackage> packages = new List<SuitePackage>();
			return Execute(delegate(UnitOfWork uow)
			{
				AddChildPackages(packageId, uow, packages);
				return packages;

			});
		}

		/// <summary>
		/// Each child is added before its own children, so if A holds B and C, and B holds D, the
		/// list is B, D, C. Each entry records the ID of the parent it was found under.
		/// </summary>
		private static void AddChildPackages(int packageId, UnitOfWork uow, List<SuitePackage> packages)
		{
			var xPCollection = new XPCollection<ASCMSuitePackages>(uow, new BinaryOperator("ParentPkgRowID_", packageId));

			if (xPCollection.Count > 0)
			{
				foreach (ASCMSuitePackages package in xPCollection)
				{
					packages.Add(new SuitePackage(package.PackageName, package.ProductCode,
						package.ProductVersion, package.FileName, Convert.ToInt32(package.Oid), Convert.ToInt32(package.PkgRowID_), packageId));
					// The recursion steps into the child's package row ID, not the suite entry's
					// Oid.
					AddChildPackages(Convert.ToInt32(package.PkgRowID_), uow, packages);
				}
			}
		}

		/// <summary>
		/// Returns "Legacy Installer" unless a package data row matches all three keys, in which
		/// case its EntityValue is returned.
		/// </summary>
		public string GetASCMPackageData(int packageID, string storageName, string entityKey)
		{
			string exePackageType = "Legacy Installer";
		
			Execute(delegate(UnitOfWork session)
			{
				var ascmPackageData = session.FindObject<ASCMPackageData>(new BinaryOperator("EntityKey", entityKey) & new BinaryOperator("PkgRowID_", packageID) & new BinaryOperator("StorageName", storageName));
				if (ascmPackageData != null)
				{
					exePackageType = ascmPackageData.EntityValue;
				}
				return true;
			});
			return exePackageType;
		}

		/// <summary>
		/// When the given package is a suite child, its parent's type is checked; otherwise its own
		/// type is. Returns true only for EXE packages.
		/// </summary>
		public bool IsWrappedPackage(int parentPackageID)
		{
			PackageType packageType = PackageType.eptUnknown;

			Execute(delegate(UnitOfWork session)
			{
				int pkgRowId = 0;

				// A row ID above zero means a parent was found; otherwise the given ID is used
				// directly.
				var suitePackage = session.FindObject<ASCMSuitePackages>(new BinaryOperator("PkgRowID_", parentPackageID));
				if (suitePackage != null)
				{
					pkgRowId = suitePackage.ParentPkgRowID_.RowID;
				}

				var packageData = session.FindObject<ASCMPackage>(new BinaryOperator("RowID", (pkgRowId > 0) ? pkgRowId : parentPackageID));
				packageType = packageData.PkgType.ToPackageType();
				return true;
			});

			if (packageType != PackageType.eptEXE)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns null when no test matches; the ID is compared exactly, without padding.
		/// </summary>
		public IASTest GetASTestByTestIdInternal(string testIdInternal)
		{
			ASTest test = null;

			ExecuteInTransaction(delegate(UnitOfWork session)
			{		
				// The test is captured in the outer variable because the delegate itself returns
				// only a flag.
				test = session.FindObject<ASTest>(new BinaryOperator("TestIdInternal", testIdInternal));
				return true;
			});

			return test;
		}
	}
}
