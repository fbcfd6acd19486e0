/*
 * Fills in fields of a disconnected mobile test from the database. Feature definitions come from a
 * stored procedure keyed on the test's Oid. The vendor code is copied from whichever supplied
 * category matches the test's parent category id. The two methods are independent and can be
 * called in either order.
 */
using System.Collections.Generic;
using System.Linq;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.SCCM.Model.MobileTestingDataModelCode;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    public static class ASMobileTestDisconnectedExtensionMethods
    {
        public static void PopulateTestDataFromDB(this ASMobileTestDisconnected test, UnitOfWork uow)
        {
            test.MobileFeatureDefinitions = uow.GetObjectsFromSproc<ASCMFeatureDefinition>("assp_MobileGetMasterFeatureDefinitionsByTestID", new OperandValue(test.Oid)).ToList();
        }

        public static void PopulateVendorCodeDataFromDB(this ASMobileTestDisconnected test, UnitOfWork uow, ICollection<ASCMMobileTestCategory> categories  )
        {
            // A null or empty category list returns early and leaves VendorCode as it was.
            if (categories == null || !categories.Any())
            {
                return;
            }
            
            // A category list that has no entry matching ParentCategoryId leaves the vendor code
            // null.
            test.VendorCode = categories.FirstOrDefault(c => c.TestCategoryOID == test.ParentCategoryId)?.VendorCode;
        }
    }
}
