/*
 * An enterprise policy feature set. After the shared features and tests, it loads its device
 * features grouped by VendorCode, then the full devices those features point to. Each device then
 * loads its own feature and operating system lists.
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
    public class ASCMMobileEnterprisePolicy : ASCMMobileBase
    {
        #region Public Properties

        public List<SerializableGrouping<string, ASCMobileDeviceFromFeature>> DevicesFromFeature { get; private set; }
        public List<ASCMMobileDevice> Devices { get; private set; }

        #endregion    // Public Properties

        #region Protected Methods

        protected void PopulateDeviceFeaturesFromDB(Session uow)
        {
            if ((uow == null) && (DevicesFromFeature == null))
                return;

            if (DevicesFromFeature != null)
                return;
            // Device feature rows are read with the column layout of
            // ASCMobileOperatingSystemFromFeature.
            var devices = uow.GetObjectsFromSproc<ASCMobileDeviceFromFeature>(ASCMobileOperatingSystemFromFeature.GetColumnMappings(), "assp_MobileGetDeviceFeaturesForEnterprisePolicy", new OperandValue(OID)).ToList();
            DevicesFromFeature = devices.GroupBy(feature => feature.VendorCode).Select(f => new SerializableGrouping<string, ASCMobileDeviceFromFeature>(f)).ToList();
        }

        #endregion    // Protected Methods

        #region Public Methods

        public override void PopulateDataFromDB(UnitOfWork uow)
        {
            base.PopulateDataFromDB(uow);
            // This call normally returns at once, because the base call has already set Features.
            PopulateFeaturesFromDB(uow);
            // Device features must load before devices, because PopulateDevicesFromDB walks
            // DevicesFromFeature and would throw if it were null.
            PopulateDeviceFeaturesFromDB(uow);
            PopulateDevicesFromDB(uow);
        }

        protected virtual void PopulateDevicesFromDB(Session uow)
        {
            if ((uow == null) && (Devices == null))
                return;

            if (Devices != null)
                return;
            Devices = new List<ASCMMobileDevice>();
            var distinctDeviceID = new List<int>();
            // Takes the FeatureID of the first row in each vendor group, giving one ID per group,
            // without removing repeats across groups.
            this.DevicesFromFeature.ForEach(dff => distinctDeviceID.Add(dff.First().FeatureID));
            foreach (var deviceId in distinctDeviceID)
            {
                // Devices are loaded with the base layout, so each device's VendorCode is left
                // unset.
                var devices = uow.GetObjectsFromSproc<ASCMMobileDevice>(GetColumnMappings(), "assp_MobileGetDevicesByID", new OperandValue(deviceId)).ToList();
                foreach (var device in devices)
                {
                    device.PopulateDataFromDB(uow);
                    Devices.Add(device);
                }
            }
        }

        #endregion    // Public Methods
    }
}
