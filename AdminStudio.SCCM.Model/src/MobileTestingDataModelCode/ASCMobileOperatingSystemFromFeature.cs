/*
 * An operating system feature row that adds a feature definition ID and a VendorCode.
 * ASCMMobileDevice and ASCMMobileEnterprisePolicy group results by VendorCode.
 */
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    [NonPersistent]
    public class ASCMobileOperatingSystemFromFeature : ASCMFeature
    {
        #region Public Properties

        public int FeatureDefinitionID { get; set; }

        public string VendorCode { get; set; }

        #endregion    // Public Properties

        #region Public Static Methods

        /// <summary>
        /// All six properties are mapped, with FeatureID first. The enterprise policy loader also
        /// reads device feature rows with this same layout.
        /// </summary>
        public static LoadDataMemberOrderItem[] GetColumnMappings()
        {
            LoadDataMemberOrderItem[] columnMappings =
            {
                new LoadDataMemberOrderItem(0, "FeatureID"),
                new LoadDataMemberOrderItem(1, "FeatureName"),
                new LoadDataMemberOrderItem(2, "FeatureListValue"),
                new LoadDataMemberOrderItem(3, "FeatureDescription"),
                new LoadDataMemberOrderItem(4, "FeatureDefinitionID"),
                new LoadDataMemberOrderItem(5, "VendorCode")
            };

            return columnMappings;
        }

        #endregion    // Public Static Methods
    }
}
