using System;

using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;

namespace AdminStudio.Platform.Core
{
    /// <summary>
    /// A catalog package as the cmdlets write it to the pipeline (Get-ASPackage, Test-ASConflicts).
    /// The row is read through the data layer's package lookup.
    /// </summary>
    public class PlatformPackage
    {
        /// <param name="packageId">RowID of the package in the catalog.</param>
        /// <param name="connectionString">Catalog connection string without the provider prefix.</param>
        public PlatformPackage(int packageId, string connectionString)
        {
            ASCMPackage package = new CatalogDataLayer(new FNConnectionInfo(connectionString)).GetASCMPackageByID(packageId);
            if (package == null)
            {
                throw new ArgumentException(string.Format("Package with RowID[{0}] not found.", packageId), nameof(packageId));
            }

            PackageId = package.RowID;
            ProductName = package.ProductName;
            ProductVersion = package.ProductVersion;
            Manufacturer = package.Manufacturer;
            ProductCode = package.ProductCode;
            FileName = package.FileName;
            PackageType = package.Flags;
            ImportDate = package.ImportDate;
        }

        public int PackageId { get; private set; }

        public string ProductName { get; private set; }

        public string ProductVersion { get; private set; }

        public string Manufacturer { get; private set; }

        public string ProductCode { get; private set; }

        public string FileName { get; private set; }

        public PackageType PackageType { get; private set; }

        public DateTime ImportDate { get; private set; }
    }
}
