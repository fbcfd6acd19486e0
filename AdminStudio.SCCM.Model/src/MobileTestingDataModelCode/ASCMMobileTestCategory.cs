/*
 * Holds one mobile test category row, linked to a feature set and a vendor code, and filled from
 * stored procedure results by column position.
 */
using System;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    [Serializable]
    [NonPersistent]
    public class ASCMMobileTestCategory
    {
        #region Properties
        public int FeatureSetOID { get; set; }
        public string VendorCode { get; set; }
        public int TestCategoryOID { get; set; }
        public string Name { get; set; }
        public string CategoryDescription { get; set; }
        public string CategoryInternalId { get; set; }
        #endregion
        #region Public Static Methods

        /// <summary>
        /// Every property is mapped, in declaration order from position 0 to 5. A new array is
        /// built on every call, so a change made by one caller does not reach others.
        /// </summary>
        public static LoadDataMemberOrderItem[] GetColumnMappings()
        {
            LoadDataMemberOrderItem[] columnMappings =
            {
                new LoadDataMemberOrderItem(0,  "FeatureSetOID"),
                new LoadDataMemberOrderItem(1,  "VendorCode"),
                new LoadDataMemberOrderItem(2,  "TestCategoryOID"),
                new LoadDataMemberOrderItem(3,  "Name"),
                new LoadDataMemberOrderItem(4,  "CategoryDescription"),
                new LoadDataMemberOrderItem(5,  "CategoryInternalId")
            };

            return columnMappings;
        }

        #endregion    // Public Static Methods
    }
}
