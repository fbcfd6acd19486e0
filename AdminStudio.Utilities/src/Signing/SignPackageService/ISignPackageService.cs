/*
 * Signs a package by path, either from a certificate object, which returns a result object, or
 * from loose certificate fields, which returns an int.
 */
using AdminStudio.Utilities.Signing.PfxCertificateInfo;

namespace AdminStudio.Utilities.Signing.SignPackageService
{
    public interface ISignPackageService
    {
        SignPackageResult SignPackage(PfxCertificate certificate, string packagePath);

        int SignPackage(string packagePath, string pfxFilePath, string password, string certificateName, int store, string storeName);
    }
}
