/*
 * Defines the persisted test record that XPO maps to a table, with length-limited text columns,
 * enum-typed type and fix fields, a parent category link, and collections of results and
 * suppressions. Every property setter goes through SetPropertyValue, so XPO tracks changes until
 * Save writes them. GetRuleCount counts tests of one type through a session. GetColumnMappings
 * gives the column order that raw query results must follow to fill these properties. The explicit
 * IASTest.Oid lets code working through the interface read and set the key.
 */
using System.Diagnostics.CodeAnalysis;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using Newtonsoft.Json;

using AdminStudio.Utilities;
using AdminStudio.Utilities.TestCenter;
using AdminStudio.TestCenter;

namespace AdminStudio
{
	namespace TestCenter
	{
		[DisconnectedObject]
		public class ASTest : XPObject, IASTest
		{
			/// <summary>
			/// Builds the criterion TestType = (int)testType, so the enum is compared by its
			/// integer value. Reading Count makes XPO load the matching objects, and the using
			/// block disposes the collection once the count is taken; with three matching rows, the
			/// result is 3.
			/// </summary>
			public static int GetRuleCount(Session session, TestType testType)
			{
				using (XPCollection<ASTest> thisTestCollection = new XPCollection<ASTest>(session, new BinaryOperator("TestType", (int)testType)))
				{
					return thisTestCollection.Count;
				}
			}

			/// <summary>
			/// Calls XPO Save. In a plain session this writes at once; in a UnitOfWork the write
			/// waits for the commit.
			/// </summary>
			public void SaveTest()
			{
				Save();
			}

			#region Properties

			TestType fTestType;
		    public TestType TestType
			{
				get { return fTestType; }
				// SetPropertyValue stores the value in the backing field and raises change
				// notification, marking the object modified only when the value actually differs.
				set { SetPropertyValue<TestType>("TestType", ref fTestType, value); }
			}

			string fTestIdInternal;
			/// <summary>
			/// Size limits the mapped column to 8 characters; the same attribute gives the lengths
			/// on the other string properties below.
			/// </summary>
			[Size(8)]
			public string TestIdInternal
			{
				get { return fTestIdInternal; }
				set { SetPropertyValue<string>("TestIdInternal", ref fTestIdInternal, value); }
			}

			string fTestIdExternal;
			[Size(8)]
			public string TestIdExternal
			{
				get { return fTestIdExternal; }
				set { SetPropertyValue<string>("TestIdExternal", ref fTestIdExternal, value); }
			}

			string fTestName;
			[Size(255)]
			public string TestName
			{
				get { return fTestName; }
				set { SetPropertyValue<string>("TestName", ref fTestName, value); }
			}

			string fTestBriefDescription;
			[Size(1024)]
			public string TestBriefDescription
			{
				get { return fTestBriefDescription; }
				set { SetPropertyValue<string>("TestBriefDescription", ref fTestBriefDescription, value); }
			}

			string fTestDescription;
			[Size(1024)]
			public string TestDescription
			{
				get { return fTestDescription; }
				set { SetPropertyValue<string>("TestDescription", ref fTestDescription, value); }
			}

			string fTestSource;
			[Size(32)]
			public string TestSource
			{
				get { return fTestSource; }
				set { SetPropertyValue<string>("TestSource", ref fTestSource, value); }
			}

			int fTestStatus;
			public int TestStatus
			{
				get { return fTestStatus; }
				set { SetPropertyValue<int>("TestStatus", ref fTestStatus, value); }
			}

			string fTestFailureMessage;
			[Size(1024)]
			public string TestFailureMessage
			{
				get { return fTestFailureMessage; }
				set { SetPropertyValue<string>("TestFailureMessage", ref fTestFailureMessage, value); }
			}

			string fTestHelpURL;
			[Size(255)]
			public string TestHelpURL
			{
				get { return fTestHelpURL; }
				set { SetPropertyValue<string>("TestHelpURL", ref fTestHelpURL, value); }
			}

			int fTestETR;
			public int TestETR
			{
				get { return fTestETR; }
				set { SetPropertyValue<int>("TestETR", ref fTestETR, value); }
			}

			FixType fAvailableFixes;
			public FixType AvailableFixes
			{
				get { return fAvailableFixes; }
				set { SetPropertyValue<FixType>("AvailableFixes", ref fAvailableFixes, value); }
			}

			FixType fDefaultFix;
		    public FixType DefaultFix
			{
				get { return fDefaultFix; }
				set { SetPropertyValue<FixType>("DefaultFix", ref fDefaultFix, value); }
			}

			ASTestCategory fParentCategory = null;
		    /// <summary>
		    /// Shares its association name with ASTestCategory.ASTests, so setting this property
		    /// places the test in that category's ASTests collection, and XPO keeps both sides in
		    /// step.
		    /// </summary>
		    [Association(@"ASTestReferencesASTestCategory")]
		    public ASTestCategory ParentCategory
			{
				get { return fParentCategory; }
				set { SetPropertyValue<ASTestCategory>("ParentCategory", ref fParentCategory, value); }
			}

			int fIsBestPracticeACE;
			public int IsBestPracticeACE
			{
				get { return fIsBestPracticeACE; }
				set { SetPropertyValue<int>("IsBestPracticeACE", ref fIsBestPracticeACE, value); }
			}

			int fComplianceLevelId;
			public int ComplianceLevelId
			{
				get { return fComplianceLevelId; }
				set { SetPropertyValue<int>("ComplianceLevelId", ref fComplianceLevelId, value); }
			}

			/// <summary>
			/// GetCollection returns the XPO-managed collection for this association, made up of
			/// the result rows whose reference points back to this test.
			/// </summary>
			[Association(@"ASTestResultReferencesASTest", typeof(ASTestResult))]
		    public XPCollection<ASTestResult> ASTestResults
			{
				get
				{
					return GetCollection<ASTestResult>("ASTestResults");
				}
			}

			[Association(@"ASTestSupressionReferencesASTest", typeof(ASTestSupression))]
		    public XPCollection<ASTestSupression> ASTestSupressions
			{
				get
				{
					return GetCollection<ASTestSupression>("ASTestSupressions");
				}
			}

			int IASTest.Oid
			{
				get
				{
					return base.Oid;
				}

				set
				{
					base.Oid = value;
				}
			}

			#endregion

			#region Constructor

			public ASTest(Session session)
				: base(session)
			{
			}

			public ASTest()
				: base(Session.DefaultSession)
			{
			}

			public override void AfterConstruction()
			{
				base.AfterConstruction();
			}

			#endregion

			#region GetColumnMappings

			/// <summary>
			/// Each item maps a column ordinal in a query result to the member it fills. A query
			/// must return its columns in exactly this order, 0 to 15, with Oid last;
			/// ASMobileTest.GetColumnMappingsEx repeats this list and appends ParentCategoryId.
			/// </summary>
			public static LoadDataMemberOrderItem[] GetColumnMappings()
			{
					return new LoadDataMemberOrderItem[] 
					{ 
					new LoadDataMemberOrderItem(0, @"TestType"), 
					new LoadDataMemberOrderItem(1, @"TestIdInternal"), 
					new LoadDataMemberOrderItem(2, @"TestIdExternal"), 
					new LoadDataMemberOrderItem(3, @"TestName"), 
					new LoadDataMemberOrderItem(4, @"TestBriefDescription"), 
					new LoadDataMemberOrderItem(5, @"TestDescription"), 
					new LoadDataMemberOrderItem(6, @"TestSource"), 
					new LoadDataMemberOrderItem(7, @"TestStatus"), 
					new LoadDataMemberOrderItem(8, @"TestFailureMessage"), 
					new LoadDataMemberOrderItem(9, @"TestHelpURL"), 
					new LoadDataMemberOrderItem(10, @"TestETR"), 
					new LoadDataMemberOrderItem(11, @"AvailableFixes"), 
					new LoadDataMemberOrderItem(12, @"DefaultFix"), 
					new LoadDataMemberOrderItem(13, @"IsBestPracticeACE"), 
					new LoadDataMemberOrderItem(14, @"ComplianceLevelId"), 
					new LoadDataMemberOrderItem(15, @"Oid"),
					};
			}

			#endregion
		}
	}
}
