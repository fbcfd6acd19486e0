/*
 * Adds nothing to its base class; the XPO NonPersistent attribute keeps the class from being
 * mapped to a database table.
 */
namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    [DevExpress.Xpo.NonPersistentAttribute]
    public class ASCMobileDeviceFromFeature :
                        ASCMobileOperatingSystemFromFeature
    {
        #region Constructor

        public ASCMobileDeviceFromFeature()
        {
        }

        #endregion
    }
}
