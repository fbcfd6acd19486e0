using System;

using AdminStudio.Platform.Core;

namespace AdminStudio.Platform.Helpers
{
    /// <summary>
    /// The package the import cmdlets write after a successful import and Test-ASConflicts names
    /// in its progress. It is a PlatformPackage; GetPackage gives null for a RowID that is not in
    /// the catalog.
    /// </summary>
    public class PackageHelper : PlatformPackage
    {
        private PackageHelper(int packageId, string connectionString) : base(packageId, connectionString)
        {
        }

        public static PackageHelper GetPackage(int packageId, string connectionString)
        {
            try
            {
                return new PackageHelper(packageId, connectionString);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
