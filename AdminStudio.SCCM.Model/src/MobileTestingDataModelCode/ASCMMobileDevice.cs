/*
 * A mobile device feature set. Besides its features, it loads a merged device and operating system
 * feature list and the device's operating system features, and groups both lists by VendorCode.
 * Each list loads once and then keeps its first result. PopulateDataFromDB here takes a Session
 * and does not load tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdminStudio.Logger;
using AdminStudio.TestCenter;
using AdminStudio.Utilities.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    [Serializable]
    [NonPersistent]
    public class ASCMMobileDevice : ASCMMobileBase
    {
        #region Public Properties

        public string VendorCode { get; set; }

        public ICollection<ASCMFeature> SupportedOperatingSystemsAsFeatures
        {
            // Matches FeatureName case-sensitively against "Supported Platform". It builds a new
            // list on each call and throws when Features has not been loaded.
            get { return this.Features.Where(s => string.Compare(s.FeatureName, ASCMMobileBase.SUPPORTED_PLATFORM, false) == 0).ToList(); }
        }

        #endregion    // Public Properties

        #region Public Methods

        /// <summary>
        /// This method is declared in the derived class with a Session parameter. C# overload
        /// resolution therefore picks it even for a UnitOfWork argument on an ASCMMobileDevice
        /// reference, so the base method that loads tests is not called.
        /// </summary>
        public void PopulateDataFromDB(Session uow)
        {
            PopulateFeaturesFromDB(uow);
            PopulateMergedOSFeaturesFromDB(uow);
            PopulateOperatingSystemsFromDB(uow);
        }
 
        private List<SerializableGrouping<string, ASCMobileOperatingSystemFromFeature>> _operatingSystems;

        #region OperatingSystems
        public List<SerializableGrouping<string, ASCMobileOperatingSystemFromFeature>> OperatingSystems
        {
            get
            {
                return _operatingSystems;
            }
        }
        public void PopulateOperatingSystemsFromDB(Session uow)
        {
            if ((uow == null) && (_operatingSystems == null))
                return;

            if (_operatingSystems != null)
                return;
            var allOS = uow.GetObjectsFromSproc<ASCMobileOperatingSystemFromFeature>(ASCMobileOperatingSystemFromFeature.GetColumnMappings(), "assp_MobileGetOSFeaturesForDevice", new OperandValue(OID)).ToList();
            // GroupBy keeps the order in which each VendorCode first appears, and rows with a null
            // VendorCode form a group of their own.
            _operatingSystems = allOS.GroupBy(feature => feature.VendorCode).Select(f => new SerializableGrouping<string, ASCMobileOperatingSystemFromFeature>(f)).ToList();
        }
        #endregion

        private List<SerializableGrouping<string, ASCMMergedFeature>> _mergedOSFeatures;
        #region MergedOSFeatures

        public List<SerializableGrouping<string, ASCMMergedFeature>> MergedOSFeatures
        {
            get
            {
                return _mergedOSFeatures;
            }
        }

        protected void PopulateMergedOSFeaturesFromDB(Session uow)
        {
            if ((uow == null) && (_mergedOSFeatures == null))
                return;

            if (_mergedOSFeatures != null)
                return;
            // Rows are read with the ASCMMergedFeature layout, which places VendorCode at column
            // 5.
            var mergedFeatures = uow.GetObjectsFromSproc<ASCMMergedFeature>(ASCMMergedFeature.GetColumnMappings(), "assp_MobileGetMergedDeviceOSFeatureList", new OperandValue(OID)).ToList();
            _mergedOSFeatures = mergedFeatures.GroupBy(feature => feature.VendorCode).Select(f => new SerializableGrouping<string, ASCMMergedFeature>(f)).ToList();
        }
        #endregion
        #endregion    // Public Methods
    }
}
