/*
 * Represents a mobile test that is held in memory and loads its feature definitions on demand. A
 * caller passes a unit of work to PopulateDataFromDB, which fills MobileFeatureDefinitions by
 * calling a stored procedure with the inherited Oid as its parameter. Later calls keep the list
 * already loaded. GetColumnMappingsEx extends the base ordinal mapping with ParentCategoryId, so
 * query results can also fill that plain integer property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using AdminStudio.SCCM.Model.MobileTestingDataModelCode;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio
{
	namespace TestCenter
	{
		[DisconnectedObject]
		[Serializable]
		[NonPersistent]
		public class ASMobileTest : ASTest
		{
			#region Constructors

			public ASMobileTest(Session session)
				: base(session)
			{
			}

			public ASMobileTest()
				: base(Session.DefaultSession)
			{
			}

			#endregion

			#region Properties

			public List<ASCMFeatureDefinition> MobileFeatureDefinitions { get; set; }

			public string VendorCode { get; set; }

			public int ParentCategoryId { get; set; }

			#endregion

			#region GetColumnMappings

			/// <summary>
			/// Pairs each result-set column ordinal with a member name. Ordinals 0 to 15 match
			/// ASTest.GetColumnMappings, and ordinal 16 fills ParentCategoryId, so a query must
			/// return that column seventeenth.
			/// </summary>
			public static LoadDataMemberOrderItem[] GetColumnMappingsEx()
			{
				return new LoadDataMemberOrderItem[]
				{
					new LoadDataMemberOrderItem(0, "TestType"), 
					new LoadDataMemberOrderItem(1, "TestIdInternal"), 
					new LoadDataMemberOrderItem(2, "TestIdExternal"), 
					new LoadDataMemberOrderItem(3, "TestName"), 
					new LoadDataMemberOrderItem(4, "TestBriefDescription"), 
					new LoadDataMemberOrderItem(5, "TestDescription"), 
					new LoadDataMemberOrderItem(6, "TestSource"), 
					new LoadDataMemberOrderItem(7, "TestStatus"), 
					new LoadDataMemberOrderItem(8, "TestFailureMessage"), 
					new LoadDataMemberOrderItem(9, "TestHelpURL"), 
					new LoadDataMemberOrderItem(10, "TestETR"), 
					new LoadDataMemberOrderItem(11, "AvailableFixes"), 
					new LoadDataMemberOrderItem(12, "DefaultFix"), 
					new LoadDataMemberOrderItem(13, "IsBestPracticeACE"), 
					new LoadDataMemberOrderItem(14, "ComplianceLevelId"), 
					new LoadDataMemberOrderItem(15, "Oid"), 
                    new LoadDataMemberOrderItem(16, "ParentCategoryId"), 
				};
			}

			#endregion

			#region PopulateDataFromDB

			public void PopulateDataFromDB(UnitOfWork uow)
			{
				PopulateTestMasterFeatureDefinitions(uow);
			}

			#endregion

			#region PopulateTestMasterFeatureDefinitions

			protected void PopulateTestMasterFeatureDefinitions(UnitOfWork uow)
			{
				// With the next check, this stops a null uow from ever reaching the query: with no
				// list it returns here, and with a list it returns below.
				if (uow == null && MobileFeatureDefinitions == null)
				{
					return;
				}

				// The list acts as a cache. Once it is set, even to an empty list, no further
				// query runs, so a reload needs MobileFeatureDefinitions set back to null first.
				if (MobileFeatureDefinitions != null)
				{
					return;
				}

				// Getting Mobile Device Master features 
				var results = uow.GetObjectsFromSproc<ASCMFeatureDefinition>("assp_MobileGetMasterFeatureDefinitionsByTestID", new OperandValue(base.Oid));
				// ToList enumerates the procedure's results once into a list, so later reads use
				// that stored list.
				MobileFeatureDefinitions = results.ToList();
			}

			#endregion
		}
	}
}
