/*
 * Upgrades the stored data of each package in a catalog that has been brought up to the current
 * schema. ExecutePostUpgradeDataTransformation reads the package rows from the application tree.
 * For each package it runs the upgrade steps in a fixed order, and all of them share one
 * UnitOfWork, connection string, SCCM helper and ACT test service. Each step compares the
 * catalog's OriginalUniqueID with a release constant and returns early if the catalog is new
 * enough, so a catalog at 14.0 or later only runs the app-model check. If a step throws, the error
 * is logged and sent as a transaction message, the remaining steps for that package are skipped,
 * and the loop moves on.
 */
using System;
using System.IO;
using System.Linq;
using AdminStudio.ACTTests;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.SCCM.Integration;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using static AdminStudio.ApplicationFramework.Events.EventNexus;
using static AdminStudio.Logger.Logging;
using static AdminStudio.Utilities.Provider.PEImporter;
using DevExpress.Xpo.DB;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    ///<summary>
    /// Upgrades all data rows for a catalog if the catalog is from an earlier version
    ///</summary>
    public class PostUpgradeDataTransformer
    {
        // Unique identifiers that represent different AS Releases
        public const int APP_1401_IDENTIFIER = 13286611; // AdminStudio 14.0.1
        /// <summary>
        /// These values are compared by number with OriginalUniqueID, so a cutoff applies to every
        /// identifier below it in value; for example APP_1200_IDENTIFIER_DALI (13286600) counts as
        /// older than APP_1170_IDENTIFIER (13286601).
        /// </summary>
        public const int APP_1400_IDENTIFIER = 13286609; // AdminStudio 14.0
        public const int APP_1300_IDENTIFIER = 13286607; // AdminStudio 13.0
        public const int APP_1202_IDENTIFIER = 13286605; // AdminStudio 12.0.2
        public const int APP_1201_IDENTIFIER = 13286603; // AdminStudio 12.0.1
        public const int APP_1200_IDENTIFIER = 13286602; // AdminStudio 12.0
        public const int APP_1170_IDENTIFIER = 13286601; // AdminStudio 11.7
        public const int APP_1200_IDENTIFIER_DALI = 13286600; // AdminStudio 12.0 "Dali"
        public const int APP_1160_IDENTIFIER = 13286599; // AdminStudio 11.6
        public const int APP_1150_IDENTIFIER = 13286598; // AdminStudio 11.5
        public const int APP_1150_IDENTIFIER_BAZINGA = 13286597; // AdminStudio 11.5 "Bazinga"
        public const int APP_1100_IDENTIFIER = 13286596; // AdminStudio 11.0
        public const int APP_1100_IDENTIFIER_SHLDNPLS = 13286595; // AdminStudio 11.0 "Should Never Have Happened"
        public const int APP_1001_IDENTIFIER = 13286594; // AdminStudio 10.01
        public const int APP_100_IDENTIFIER = 13286593; // AdminStudio 10.0
        public const int APP_95_IDENTIFIER = 13286592; // AdminStudio 9.5
        public const int APP_90_IDENTIFIER = 13286591; // AdminStudio 9.0
        public const int APP_85_IDENTIFIER = 13286590; // AdminStudio 8.5
        public const int APP_8X_IDENTIFIER = 13286589; // AdminStudio 8.0 through 8.2
        public const int APP_7X_IDENTIFIER = 13286588; // AdminStudio 7.0 through 7.x
        public const int APP_60_IDENTIFIER = 13286587; // AdminStudio 6.0 through 6.x
        public const int APP_55_IDENTIFIER = 13286586; // AdminStudio 5.5 part 1
        public const int APP_50VP1_IDENTIFIER = 13286584; // AdminStudio 5.0 VP1
        public const int CS_50_WITHAMSPATCH_IDENTIFIER = 13286580; // Windows Installer Editor 5.0 with OS Manager
        public const int CS_50RTM_NOAMSPATCH_IDENTIFIER = 13286574; // Windows Installer Editor 5.0 RTM with no OS Manager
        public const int CS_35_DATABASE_IDENTIFIER = 13286572; // Installshield Repackager, AdminStudio Developer 3.5, AdminStudio 4.0, AdminStudio 5.0 RTM
        public const int CS_301_DATABASE_IDENTIFIER = 13286571; // Repackager 3.01

        /// <summary>
        /// Receipt of the first client request; Guid.Empty turns off all progress messages in
        /// SendTransactionMessage.
        /// </summary>
        private Guid _receiptID;
        private UnitOfWork _uow;
        private string _connectionString;
        /// <summary>
        /// Kept for OriginalUniqueID, which every upgrade step compares with a release constant.
        /// </summary>
        private CatalogUpgradeComplete _eventData;

        public PostUpgradeDataTransformer(UnitOfWork uow, CatalogUpgradeComplete eventData)
        {
            // First() throws if ClientRequest is empty, so eventData must carry at least one
            // request.
            _receiptID = eventData.ClientRequest.First().Receipt.ReceiptID;
            _uow = uow;
            _connectionString = eventData.ConnectionInfo.ConnectionString;
            _eventData = eventData;
        }

        //
        // AdminStudio 12.0 migration code
        // 
        private void UpgradePackageFileNames(int pkgRowID)
        {
            // Runs only for catalogs below APP_1201_IDENTIFIER: a 12.0 catalog (13286602) is
            // processed, a 12.0.1 catalog (13286603) is skipped.
            if (_eventData.OriginalUniqueID >= APP_1201_IDENTIFIER)
                return;

            // Column order is relied on below: 0 is the location, 1 the original MSI name, 2 the
            // current FileName. Rows with SoftwareRepositoryFlag set are left alone.
            string sql = $"select p.OriginalPackageLocation, p.OriginalMsiFileName, p.FileName " +
                         $"from cstblPackage p " +
                         $"where p.RowID = {pkgRowID} and p.SoftwareRepositoryFlag = 0";

            SelectStatementResult result = _uow.ExecuteQuery(sql).ResultSet.FirstOrDefault();

            if (result != null && result.Rows.Any())
            {
                string originalPkgLocation = result.Rows.First().SafeGetValue<string>(0);
                // This reads column 2, the current FileName; the original MSI name is read from
                // column 1 in the branch below.
                string originalMsiFileName = result.Rows.First().SafeGetValue<string>(2);

                // For a non-URL location, FileName is rebuilt as location plus original MSI name,
                // e.g. C:\Pkgs and app.msi give C:\Pkgs\app.msi.
                if (!string.IsNullOrEmpty(originalPkgLocation) &&
                !StringExtensions.IsUrl(originalPkgLocation))
                {
                    string originalMsiFile = result.Rows.First().SafeGetValue<string>(1);
                    string filePath = Path.Combine(originalPkgLocation, originalMsiFile);
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        sql = $"Update cstblPackage set FileName={GeneralUtilities.SanitizeParameter(filePath)} where RowID = {pkgRowID}";
                        _uow.ExecuteNonQuery(sql);
                    }
                }
                else if (StringExtensions.IsUrl(originalPkgLocation) &&
                (originalMsiFileName.Contains(@"\http://") || originalMsiFileName.Contains(@"\https://")))
                {
                    // For a URL location whose FileName has a URL after a backslash, only the part
                    // before that marker is kept, e.g. pkg.msi\https:... becomes pkg.msi.
                    int startIndex = originalMsiFileName.IndexOf(@"\http://");
                    // The https marker is searched for only when there is no http marker; the
                    // else-if condition ensures one of them is present, so startIndex is not -1
                    // here.
                    startIndex = startIndex == -1 ? originalMsiFileName.IndexOf(@"\https://") : startIndex;
                    string fileName = originalMsiFileName.Substring(0, startIndex);
                    sql = $"Update cstblPackage set FileName={GeneralUtilities.SanitizeParameter(fileName)} where RowID={pkgRowID}";
                    _uow.ExecuteNonQuery(sql);
                }
            }
        }

        private void UpgradePackageAppvMsiFileNames(int pkgRowID)
        {
            // Runs only for catalogs below APP_1170_IDENTIFIER, so a 12.0 "Dali" catalog
            // (13286600) is still processed.
            if (_eventData.OriginalUniqueID >= APP_1170_IDENTIFIER)
                return;

            // Only rows with Flags equal to 24 are read, and the update below uses the same
            // filter.
            string sql = $"select p.OriginalPackageLocation "
                   + $"from cstblPackage p "
                   + $"where p.RowID = {pkgRowID} and p.Flags = 24 and p.SoftwareRepositoryFlag = 0";

            SelectStatementResult result = _uow.ExecuteQuery(sql).ResultSet.FirstOrDefault();

            if (result != null && result.Rows.Any())
            {
                string originalPkgLocation = result.Rows.First().SafeGetValue<string>(0);
                if (!string.IsNullOrEmpty(originalPkgLocation))
                {
                    // The last path segment becomes the MSI name, e.g. C:\Pkgs\app.msi gives
                    // app.msi. A location that ends in a separator gives an empty name, and then
                    // no update is made.
                    string msiFileName = Path.GetFileName(originalPkgLocation);
                    if (!string.IsNullOrEmpty(msiFileName))
                    {
                        sql = $"Update cstblPackage set OriginalMsiFileName={GeneralUtilities.SanitizeParameter(msiFileName)} where RowID = {pkgRowID} and Flags = 24";
                        _uow.ExecuteNonQuery(sql);
                    }
                }
            }
        }

        private void UpgradePackagePEDataEntries(int pkgRowID)
        {
            // Skipped for catalogs at or above APP_1150_IDENTIFIER. It is also skipped when the
            // import options turn off file dependency extraction, which is checked before any
            // package query.
            if (_eventData.OriginalUniqueID >= APP_1150_IDENTIFIER)
                return;

            var importOptionsProvider = new OptionsProvider(_connectionString);
            if (!importOptionsProvider.GetImportOptions().ExtractFileDependencies)
                return;

            string sql = $"SELECT p.FileName FROM cstblPackage p WHERE p.RowID = {pkgRowID} and p.Flags = 0 and p.SoftwareRepositoryFlag = 0";

            SelectStatementResult result = _uow.ExecuteQuery(sql).ResultSet.FirstOrDefault();

            if (result == null || !result.Rows.Any())
                return;

            string originalPkgLocation = result.Rows.First().SafeGetValue<string>(0);
            // The extension check ignores case, so .MSI passes too; any other extension returns
            // without importing.
            if (!Path.GetExtension(originalPkgLocation).EqualsIgnoreCase(".msi"))
                return;

            // Takes the row ID as uint and gets the connection string, not the shared UnitOfWork.
            ImportPEData((uint)pkgRowID, originalPkgLocation, _connectionString);
        }

        private void UpgradeACTPackageData(ACTTestService actTests, int pkgRowID)
        {
            // Same cutoff as the PE step; the shared ACTTestService already has its connection
            // string set by the caller.
            if (_eventData.OriginalUniqueID >= APP_1150_IDENTIFIER)
                return;

            actTests.UpdateACTDataForPackage(pkgRowID);
        }

        private void UpgradePackageTransforms(int pkgRowID)
        {
            // Uses > rather than >=, so a catalog at exactly APP_1200_IDENTIFIER (13286602) is
            // still processed, while 12.0.1 and later are skipped.
            if (_eventData.OriginalUniqueID > APP_1200_IDENTIFIER)
                return;

            string sql = $"SELECT RowID, TransformFile, OriginalTransformLocation FROM cstblTransformFile WHERE PkgRowID_ = {pkgRowID}";

            SelectStatementResult result = _uow.ExecuteQuery(sql).ResultSet.FirstOrDefault();

            if (result != null && result.Rows.Any())
            {
                foreach (SelectStatementResultRow row in result.Rows)
                {
                    int rowID = row.SafeGetValue<int>(0);
                    string fileName = row.SafeGetValue<string>(1);
                    fileName = fileName.Trim();

                    string originalLocation = row.SafeGetValue<string>(2);
                    originalLocation = originalLocation?.Trim();
                    System.DateTime transformFileModified = DateTime.Now;

                    // An empty stored location falls back to the transform file path, and that
                    // value is what gets written back.
                    if (string.IsNullOrEmpty(originalLocation))
                        originalLocation = fileName;

                    // The modified date comes from the transform file if it exists, otherwise from
                    // the original location, in UTC. If neither exists the row is left unchanged,
                    // so the DateTime.Now default is never written.
                    if (File.Exists(fileName))
                    {
                        transformFileModified = File.GetLastWriteTimeUtc(fileName);
                    }
                    else if (File.Exists(originalLocation))
                    {
                        transformFileModified = File.GetLastWriteTimeUtc(originalLocation);
                    }
                    else
                        continue;

                    sql = $"Update cstblTransformFile set FileModifiedDate={GeneralUtilities.SanitizeParameter(transformFileModified)},OriginalTransformLocation={GeneralUtilities.SanitizeParameter(originalLocation)} where RowID = {rowID}";
                    _uow.ExecuteNonQuery(sql);
                }
            }
        }

        private void UpdateVirtualizationTestResults(int pkgRowID)
        {
            // Runs for catalogs up to and including APP_1300_IDENTIFIER.
            if (_eventData.OriginalUniqueID > APP_1300_IDENTIFIER)
                return;

            string sql = $"SELECT p.VirtualizationBlockers FROM cstblPackageProperties p WHERE p.PkgRowID_ = {pkgRowID}";

            SelectStatementResult result = _uow.ExecuteQuery(sql).ResultSet.FirstOrDefault();

            if (result == null || !result.Rows.Any())
                return;

            // Only the first properties row is checked; a value of -1 means no test run stats are
            // written.
            int virtualizationBlockers = result.Rows[0].SafeGetValue<int>(0);
            if (-1 != virtualizationBlockers)
            {
                // A new GUID in hyphenated D format is passed to the stored procedure together
                // with the package row ID.
                string uniqueID = Guid.NewGuid().ToString("D");
                _uow.ExecuteSproc("ASVRT_WriteTestRunStats", new OperandValue(pkgRowID), new OperandValue(uniqueID));
            }
        }

        private void UpgradeTestAssessmentData(int pkgRowID)
        {
            // Unlike the virtualization step, a catalog at exactly APP_1300_IDENTIFIER skips this
            // step.
            if (_eventData.OriginalUniqueID >= APP_1300_IDENTIFIER)
                return;

            _uow.ExecuteSproc("sp_UpdatePackageTestState", new OperandValue(pkgRowID));
        }

        //
        // Upgrades a catalog to the current AdminStudio schema
        //
        internal bool ExecutePostUpgradeDataTransformation()
        {
            // Rows with PackageType -1 are excluded. ParentGroupCode becomes the group ID for the
            // app-model import, and RowID ordering fixes the processing order.
            string sql = "SELECT [RowID],[ParentGroupCode] FROM [dbo].[ASApplicationTree] WHERE [PackageType]<>-1 ORDER BY [RowID]";
            SelectStatementResult result = _uow.ExecuteQuery(sql).ResultSet.FirstOrDefault();

            // Returns false only when there are no package rows; failures in individual packages
            // still end in true.
            if (result == null || !result.Rows.Any())
                return false;

            // One SCCM helper and one ACT service are shared by all packages.
            var sccm = new SccmCatalogOperations();
            var actTests = new ACTTestService();
            actTests.ApplicationManagerConnString = _connectionString;
            foreach (SelectStatementResultRow row in result.Rows)
            {
                int packageId = row.SafeGetValue<int>(0);
                int groupId = row.SafeGetValue<int>(1);
                // step holds the name of the running step so the catch can report which one
                // failed.
                string step = "";

                SendTransactionMessage($"Upgrading Package ID {packageId}");
                try
                {
                    // The PE import reads FileName before UpgradePackageFileNames rewrites it, so
                    // changing this order changes which path is imported.
                    step = "UpgradePackagePEDataEntries";
                    UpgradePackagePEDataEntries(packageId);

                    step = "UpgradeACTPackageData";
                    UpgradeACTPackageData(actTests, packageId);

                    step = "UpgradePackageFileNames";
                    UpgradePackageFileNames(packageId);

                    step = "UpgradePackageAppvMsiFileNames";
                    UpgradePackageAppvMsiFileNames(packageId);

                    step = "UpgradePackageTransforms";
                    UpgradePackageTransforms(packageId);

                    step = "ImportPackageAppModelData";
                    // If the import returns -1 the package row is deleted, and the two remaining
                    // steps still run for that ID.
                    ImportPackageAppModelData(sccm, packageId, groupId);

                    step = "UpdateVirtualizationTestResults";
                    UpdateVirtualizationTestResults(packageId);

                    step = "UpgradeTestAssessmentData";
                    UpgradeTestAssessmentData(packageId);
                }
                catch (Exception ex)
                {
                    // Only ex.Message is logged; the stack trace is not recorded.
                    logger.ErrorFormat("An error occurred upgrading Package ID {0}, {1} failed : {2} ", packageId, step, ex.Message);
                    SendTransactionMessage($"*Error upgrading Package ID {packageId}, {step} failed", PluginInfo.TransactionMessageType.Error);
                }
            }

            return true;
        }

        private void ImportPackageAppModelData(SccmCatalogOperations sccm, int pkgRowID, int groupID)
        {
            // Catalogs at or above APP_1400_IDENTIFIER skip the import if the group already has
            // ASCMApplication rows. If the count query throws, the error is logged and the import
            // still runs.
            if (_eventData.OriginalUniqueID >= APP_1400_IDENTIFIER)
            {
                try
                {
                    // App 14.0 data already available don't have to any thing for this package
                    if ((int)_uow.ExecuteScalar($"SELECT COUNT(*) FROM [dbo].[ASCMApplication] WHERE [Group_]={groupID}") > 0)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Group {0} - {1}", groupID, ex.Message);
                }
            }

            int result = sccm.ImportAppModelFromPackage(groupID, pkgRowID, _connectionString, true, string.Empty);
            // A result of -1 deletes the package row and logs the number of deleted rows; -2 is
            // only logged; any other value counts as success.
            if (result == -1)
            {
                int delResult = _uow.ExecuteNonQuery($"delete [dbo].[cstblPackage] where [RowID]={pkgRowID}");
                logger.ErrorFormat("Invalid Application ({0}) for Package ({1}) Delete={2}", groupID, pkgRowID, delResult);
            }
            else if (result == -2)
                logger.ErrorFormat("Invalid Package {0} boulnd to application {1}", pkgRowID, groupID);
        }

        protected void SendTransactionMessage(string message, PluginInfo.TransactionMessageType type = PluginInfo.TransactionMessageType.Information)
        {
            // Without a receipt there is nothing to attach the message to, so it is dropped.
            if (_receiptID == Guid.Empty)
                return;

            // Raises a provider message tagged with the receipt; the type defaults to Information,
            // and the error path passes Error.
            Raise(null, new ProviderMessageEventArgs(new TransactionMessage(message, _receiptID, type)));
        }
    }
}
