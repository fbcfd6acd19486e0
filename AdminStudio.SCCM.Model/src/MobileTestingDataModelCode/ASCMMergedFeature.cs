/*
 * A feature row from a merged device and operating system list. It carries the operating system ID
 * and a VendorCode, which ASCMMobileDevice groups by.
 */
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    [NonPersistent]
    public class ASCMMergedFeature : ASCMFeature
    {
        #region Public Properties

        public int OperatingSystemID { get; set; }

        public string VendorCode { get; set; }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// This layout starts with OperatingSystemID and puts FeatureID at position 4, whereas the
        /// operating system feature layout puts FeatureID first.
        /// </summary>
        public static LoadDataMemberOrderItem[] GetColumnMappings()
        {
            LoadDataMemberOrderItem[] columnMappings =
            {
                new LoadDataMemberOrderItem(0,  "OperatingSystemID"),
                new LoadDataMemberOrderItem(1,  "FeatureName"),
                new LoadDataMemberOrderItem(2,  "FeatureListValue"),
                new LoadDataMemberOrderItem(3,  "FeatureDescription"),
                new LoadDataMemberOrderItem(4,  "FeatureID"),
                new LoadDataMemberOrderItem(5,  "VendorCode")
            };

            return columnMappings;
        }

        #endregion    // Public Static Methods
    }
}
