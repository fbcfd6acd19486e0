/*
 * Updates a catalog package's software tag properties inside a transaction, overwriting only the
 * fields the caller supplied and keeping the stored values for the rest. A package that cannot be
 * found is reported as an information message through the event system, and only when a receipt id
 * is set. The class also keeps static import-queue state and a helper that reads the
 * GenerateSoftwareTag import flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using DevExpress.Data.Filtering;
using DevExpress.Data.Linq;
using DevExpress.Xpo;
using log4net;
using PluginInfo;
using AdminStudio.Utilities;
using AdminStudio.Utilities.PluginHelpers;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.DataAccessLayer.Interfaces;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.DeploymentTypeHelpers;
using Microsoft.Win32;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.SCCM.Service;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    #region CatalogDataLayer

    public partial class CatalogDataLayer : DataLayerBase, ICatalogDataLayer
    {
        #region Package Data Queue region

        /// <summary>
        /// Static, so one flag is shared by every CatalogDataLayer instance.
        /// </summary>
        private static bool importRunning = false;

        /// <summary>
        /// Static and concurrent, so all instances and threads share one queue without extra
        /// locking.
        /// </summary>
        public static ConcurrentQueue<DataImportQueue> PackageQueue = new ConcurrentQueue<DataImportQueue>();

        /// <summary>
        /// Convert.ToInt32 drops leading zeros, so these two values are 1000000000 and 1.
        /// </summary>
        public static readonly int SUBSCRIBER_START_ID = Convert.ToInt32("1000000000");
        public static readonly int NON_SUBSCRIBER_START_ID = Convert.ToInt32("0000000001");

        public bool SetSoftwareTagProperties(SoftwareTagData data)
        {
            // The lambda's boolean result becomes this method's result.
            return this.ExecuteInTransaction(uow =>
            {
                // The package id is matched against the RowId column.
                ASCMSoftwareTags table = uow.FindObject<ASCMSoftwareTags>(new BinaryOperator("RowId", data.PackageId));
                if (table == null)
                {
                    ReportMessage("Invalid Package.");
                    return false;
                }

                // A negative value means "leave unchanged"; zero sets false and any positive value
                // sets true, e.g. 2 gives true.
                table.SwEntitlementRequired = data.RequireSoftwareEntitlement >= 0 ? Convert.ToBoolean(data.RequireSoftwareEntitlement) : table.SwEntitlementRequired;
                // Null keeps the stored value, but an empty string still overwrites it.
                table.TagCreatorName = data.TagCreatorName ?? table.TagCreatorName;
                table.TagCreatorRegId = data.TagCreatorRegId ?? table.TagCreatorRegId;
                table.SwCreatorName = data.SoftwareCreatorName ?? table.SwCreatorName;
                table.SwCreatorRegId = data.SoftwareCreatorRegId ?? table.SwCreatorRegId;
                table.SwLicensorName = data.SoftwareLicensorName ?? table.SwLicensorName;
                table.SwLicensorRegId = data.SoftwareLicensorRegId ?? table.SwLicensorRegId;
                table.TagCreatorName = data.TagCreatorName ?? table.TagCreatorName;
                table.Save();

                return true;
            });
        }

        private void ReportMessage(string message)
        {
            // With no receipt id the message is dropped silently.
            if (this.ReceiptID == Guid.Empty)
            {
                return;
            }

            EventNexus.Raise<ProviderMessageEventArgs>(
                null,
                new ProviderMessageEventArgs(new TransactionMessage(message, ReceiptID, TransactionMessageType.Information)));
        }

        /// <summary>
        /// Check and return if import needs to generate software tag after
        /// import is finished
        /// </summary>
        /// <param name="data">Import Data</param>
        /// <returns>boolean</returns>
        private static bool CheckIsSoftwareTagGeneratable(IImportData data)
        {
            // A missing key means "don't generate" instead of throwing on lookup.
            if (!data.ImportProperties.ContainsKey("GenerateSoftwareTag"))
            {
                return false;
            }

            return Convert.ToBoolean(data.ImportProperties["GenerateSoftwareTag"]);
        }

        #endregion
    }

    #endregion
}
