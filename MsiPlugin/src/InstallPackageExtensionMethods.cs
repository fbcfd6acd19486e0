/*
 * Read helpers over a DTF InstallPackage that pull identity values from its summary information
 * and Property table.
 */
using Microsoft.Deployment.WindowsInstaller.Package;

namespace MsiPlugin
{
    public static class InstallPackageExtensionMethods
    {
        public static string GetPackageCode(this InstallPackage package)
        {
            // In the MSI summary information, the Revision Number property holds the package code.
            return package.SummaryInfo.RevisionNumber;
        }

        public static string GetComments(this InstallPackage package)
        {
            return package.SummaryInfo.Comments;
        }

        public static int GetProductLanguage(this InstallPackage package)
        {
            var language = 0;
            // A missing or non-numeric ProductLanguage gives 0 instead of an exception.
            language = int.TryParse(package.GetProperty("ProductLanguage"), out language) ? language : 0;
            return language;
        }

        public static string GetProperty(this InstallPackage package, string property)
        {
            return package.Property[property];
        }

        public static bool Is64Bit(this InstallPackage package)
        {
            var template = package.SummaryInfo.Template;
            // A 64-bit package is recognised by the platform named in the summary Template; if the
            // Template is empty, the package counts as 32-bit.
            return !string.IsNullOrEmpty(template) && (template.Contains("Intel64") || template.Contains("x64") || template.Contains("AMD64"));
        }
    }
}
