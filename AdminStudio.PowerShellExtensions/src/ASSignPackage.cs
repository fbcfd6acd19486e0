using System;
using System.Linq;
using System.IO;
using System.Management.Automation;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Signing;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities.Signing.SignPackageService;
using PfxCertificateInfo = AdminStudio.Utilities.Signing.PfxCertificateInfo;
using AdminStudio.Logger;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// This command will be used to sign the msix package.
    /// </summary>
    [Cmdlet(VerbsLifecycle.Invoke, "ASSignPackage")]
    public class ASSignPackage : BaseCmdLet
    {
        private const string ARG_MISSING = "Argument missing";
        /// <summary>
        /// The package must have exactly this Flags value. Packages with any extra flag bit set are
        /// rejected as well.
        /// </summary>
        private const int MSIX_PACKAGE_FLAG = 0x4000000;

        /// <summary>
        /// Gets or sets the PackageId of the source package.
        /// </summary>
        /// <value>The PackageId in the catalog.</value>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Specifies the PackageId in the catalog.")]
        public int PackageId { get; set; }

        /// <summary>
        /// Gets or sets the CertificateInfoType determines which of the options given in other params is being used for fetching certificate.
        /// </summary>
        /// <value>The CertificateInfoType.</value>
        [Parameter(Position = 1, Mandatory = true, HelpMessage = "Specifies the certificate information type."), ValidateSet("PfxFile", "CertificateName")]
        public PfxCertificateInfoType CertificateInfoType { get; set; }

        /// <summary>
        /// Gets or sets the FilePath in case of CertificateInfoType is PfxFile. 
        /// </summary>
        /// <value>The pfx file path.</value>
        [Parameter(Position = 2, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "pfx file path.")]
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the password in case of CertificateInfoType is PfxFile. 
        /// </summary>
        /// <value>The password.</value>
        [Parameter(Position = 3, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "cert password.")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the Subject/certificate name in case of CertificateInfoType is CertificateName. 
        /// </summary>
        /// <value>The subject.</value>
        [Parameter(Position = 4, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Subject in case of CertificateInfoType is CertificateName.")]
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the StoreType in case of CertificateInfoType is CertificateName.
        /// </summary>
        /// <value>The store type.</value>
        [Parameter(Position = 5, Mandatory = false, HelpMessage = "Store type in case of CertificateInfoType is CertificateName."), ValidateSet("User", "System", "SpecificStore")]
        public Store StoreType { get; set; }

        /// <summary>
        /// Gets or sets the Store Name in case of CertificateInfoType is CertificateName and StoreType is SpecificStore.
        /// </summary>
        /// <value>The name of the store.</value>
        [Parameter(Position = 6, Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Store Name in case of CertificateInfoType is CertificateName and StoreType is SpecificStore.")]
        public string StoreName { get; set; }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            if (PackageId <= 0)
            {
                RaiseErrorAndStop("Package id is not specified", "-1", ErrorCategory.InvalidArgument);
            }

            // The return value is ignored; failures stop the cmdlet through RaiseErrorAndStop
            // instead.
            ValidateArguments();

            return true;
        }

        protected override string GetScriptDisplayName()
        {
            return "ASSignPackage";
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            WriteProgress(new ProgressRecord(0, string.Format("Begin {0}", GetScriptDisplayName()), "Siging the msix package."));

            try
            {
                PfxCertificateInfo.PfxCertificate certificate = null;

                if (CertificateInfoType == PfxCertificateInfoType.CertificateName)
                {
                    certificate = new PfxCertificateInfo.PfxCertificateNameInfo(Subject, StoreType, StoreName);
                }
                else
                {
                    certificate = new PfxCertificateInfo.PfxCertificateFileInfo(FilePath, Password);
                }

                if (!SignPackage(certificate))
                {
                    throw new InvalidOperationException("Unable to sign package. Please check the logs for more information.");
                }

                WriteObject("Package signed successfully.");
            }
            catch (Exception ex)
            {
                // Any failure, including the one thrown when SignPackage returns false, is
                // reported as a terminating error with the full exception text.
                RaiseErrorAndStop(ex.ToString(), "-1", ErrorCategory.InvalidOperation);
            }
        }

        /// <summary>
        /// Signs the package with provided certifcate info.
        /// </summary>
        /// <param name="certificate">An instance of PfxCertifcateInfo.PfxCertificate</param>
        /// <returns><c>true</c> if success, <c>false</c> otherwise.</returns>
        private bool SignPackage(PfxCertificateInfo.PfxCertificate certificate)
        {
            try
            {
                var msixPackage = GetPackage(PackageId);

                //Existing code for msix with child packages was causing issues.
                if (msixPackage is null || msixPackage.IsChildPackage() || (int)msixPackage.Flags != MSIX_PACKAGE_FLAG)
                {
                    RaiseErrorAndStop("Specified package cannot be signed. Please provide a valid msix package from the catalog.", "Invalid Package", ErrorCategory.InvalidArgument);
                }
                // Signing is refused when the catalog already records the package as signed.
                if (msixPackage.IsSigned)
                {
                    RaiseErrorAndStop("Package is already signed.", "InvalidOperation", ErrorCategory.InvalidOperation);
                }

                var signService = new SignPackageService();
                var result = signService.SignPackage(certificate, msixPackage?.FileName);
                if (result.SignResultType == SignResultType.Succeeded)
                {
                    // The catalog is updated only after the sign service reports success, so a
                    // failed signing leaves IsSigned unchanged.
                    UpdateIsSignedFlag(msixPackage, result);
                    return true;
                }
                else
                {
                    RaiseErrorAndStop(result.Message, result.SignResultType.ToString(), ErrorCategory.InvalidResult);
                }
            }
            catch (Exception)
            {
                // This also catches exceptions raised by the RaiseErrorAndStop calls above, so
                // those specific messages are replaced by this generic one.
                RaiseErrorAndStop("Unable to sign the package. Please see the log for more information.", "Exception", ErrorCategory.InvalidResult);
            }
            return false;
        }

        private ASCMPackage GetPackage(long packageId)
        {
            // The connection string carries the provider prefix, which is stripped before the XPO
            // data layer is initialised.
            DatabaseAccess.InitializeDatabase(ConnectionString.Substring(STR_PROVIDER.Length));
            var session = new Session(DatabaseAccess.DataLayer);
            // The lookup uses the PackageId property, not the packageId argument. A new session is
            // opened on each call.
            return session.FindObject<ASCMPackage>(new BinaryOperator("RowID", PackageId));
        }

        private void UpdateIsSignedFlag(ASCMPackage package, SignPackageResult signPackageResult)
        {
            //Updated IsSigned flag if the file was signed explicitly and NOT signed previously.
            if (signPackageResult.SignResultType == SignResultType.Succeeded)
            {
                // The flag lives in a package data row keyed "IsSigned" in csMsixCustomTable. When
                // that row is absent, nothing is updated.
                var isSignedData = package?.ASCMPackageDatas.FirstOrDefault(data => data.StorageName == "csMsixCustomTable" && data.EntityKey.EqualsIgnoreCase("IsSigned"));

                if (package is null || isSignedData is null)
                {
                    Logging.logger.Warn("Package or package data found null. Skipping updating IsSigned flag.");
                    return;
                }

                //If the file was already signed then we are just updating internal entity key data flag.
                isSignedData.EntityValue = "1";
                package.FileModifiedDate = File.GetLastWriteTimeUtc(package.FileName);

                package.Save();
                // The package row is saved before the flag row. The modified date records the
                // file's write time after signing.
                isSignedData.Save();
            }
        }

        private bool ValidateArguments()
        {
            if (CertificateInfoType == PfxCertificateInfoType.CertificateName)
            {
                // Under StoreType SpecificStore, an empty StoreName is rejected. A null StoreName
                // is not caught here, because the null comparison yields false.
                if (string.IsNullOrWhiteSpace(Subject) || StoreType == Store.None || StoreType == Store.SpecificStore && StoreName?.Length <= 0)
                {
                    RaiseErrorAndStop("One of Subject, StoreType, StoreName is needed to sign the package in case of CertificateName as CertificateInfoType.", ARG_MISSING, ErrorCategory.InvalidArgument);
                }
            }
            else if (CertificateInfoType == PfxCertificateInfoType.PfxFile)
            {
                // A pfx file must end in .pfx and come with a non-blank password.
                if (string.IsNullOrWhiteSpace(FilePath) || !FilePath.EndsWithIgnoreCase(".pfx") || string.IsNullOrWhiteSpace(Password))
                {
                    RaiseErrorAndStop("One of FilePath, Password is needed to sign the package in case of PfxFile as CertificateInfoType.", ARG_MISSING, ErrorCategory.InvalidArgument);
                }
            }
            else
            {
                RaiseErrorAndStop("A valid CertificateInfoType should be provided to sign the package.", ARG_MISSING, ErrorCategory.InvalidArgument);
            }

            return true;
        }
    }
}
