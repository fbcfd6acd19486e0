/*
 * Holds one feature definition row read from a stored procedure result. GetColumnMappings gives
 * the result column position for each property.
 */
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    [NonPersistent]
    public class ASCMFeatureDefinition
    {
        #region Public Properties

        public int FeatureDefinitionID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int FeatureDefinitionTypeID { get; set; }

        #endregion    // Public Properties

        #region Public Static Methods

        /// <summary>
        /// Only the first three columns are mapped, so FeatureDefinitionTypeID stays 0 when this
        /// layout is used. A new array is returned on every call.
        /// </summary>
        public static LoadDataMemberOrderItem[] GetColumnMappings()
        {
            LoadDataMemberOrderItem[] columnMappings =
            {
                new LoadDataMemberOrderItem(0,  "FeatureDefinitionID"),
                new LoadDataMemberOrderItem(1,  "Name"),
                new LoadDataMemberOrderItem(2,  "Description")
            };

            return columnMappings;
        }

        #endregion    // Public Static Methods
    }
}
