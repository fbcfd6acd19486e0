/*
 * Signs a package by running SignTool. SignPackage checks the package path, locates signtool.exe
 * through SignToolInfo, records a usage event, asks the certificate for the command line, and maps
 * the process result to a SignPackageResult. The integer overload builds the certificate from
 * loose parameters and returns the result type as a number.
 */
using System;
using System.IO;
using System.Web;
using AdminStudio.Logger;
using AdminStudio.Utilities.Signing.PfxCertificateInfo;

namespace AdminStudio.Utilities.Signing.SignPackageService
{
    public class SignPackageService : ISignPackageService
    {
        private const string Msix = "Microsoft MSIX Package (.msix)";

        public SignPackageResult SignPackage(PfxCertificate certificate, string packagePath)
        {
            try
            {
                // Only an empty path is rejected here; a non-empty path to a missing file still
                // reaches SignTool.
                if (string.IsNullOrEmpty(packagePath))
                {
                    return SignPackageResult.CreateResult(SignResultType.PackageNotFound);
                }

                var signToolPath = SignToolInfo.GetSignToolLocation();
                if (string.IsNullOrEmpty(signToolPath) || !File.Exists(signToolPath))
                {
                    return SignPackageResult.CreateResult(SignResultType.SignToolNotFound);
                }
                Instrumentation.LogCEIP(Instrumentation.Category.DigitallySignedPackage, Msix, "1");

                var arguments = certificate.BuildSignToolArguments(packagePath);

                return StartSignProcess(signToolPath, arguments);
            }
            catch (Exception ex)
            {
                // Exceptions from locating, logging, building arguments or running the tool,
                // including one from a null certificate, become a Failed result carrying the
                // exception message.
                Logging.logger.Error($@"Error while signing the {packagePath} package. Error: {ex}");
                return new SignPackageResult(SignResultType.Failed, ex.Message);
            }

        }

        public int SignPackage(string packagePath, string pfxFilePath, string password, string certificateName, int store, string storeName)
        {
            PfxCertificate certificate;
            // A PFX file with a non-empty password takes precedence; otherwise a subject name with
            // store 1 or 2 is used, and anything else throws before the inner try, so the caller
            // gets the exception rather than a result.
            if (!string.IsNullOrEmpty(pfxFilePath) && !string.IsNullOrEmpty(password))
            {
                certificate = new PfxCertificateFileInfo(pfxFilePath, password);
            }
            else if (!string.IsNullOrEmpty(certificateName) && store >= 1 && store <= 2)
            {
                certificate = new PfxCertificateNameInfo(certificateName, (Store)store, storeName);
            }
            else
            {
                throw new Exception("Invalid request.");
            }

            var result = SignPackage(certificate, packagePath);
            return (int)result.SignResultType;
        }

        private SignPackageResult StartSignProcess(string signToolPath, string arguments)
        {
            var processResult = ProcessInvoker.Invoke(signToolPath, arguments);
            var outputMessage = processResult.Item2;

            // Item1 values 0, 1 and 2 map to success, failure and warnings; success drops the tool
            // output so the default message is used, and any other value gives Unknown with the
            // output.
            switch (processResult.Item1)
            {
                case 0:
                    return SignPackageResult.CreateResult(SignResultType.Succeeded);
                case 1:
                    return SignPackageResult.CreateResult(SignResultType.Failed, outputMessage);
                case 2:
                    return SignPackageResult.CreateResult(SignResultType.CompletedWithWarnings, outputMessage);
                default:
                    return SignPackageResult.CreateResult(SignResultType.Unknown, outputMessage);
            }
        }
    }
}
