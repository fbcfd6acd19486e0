/*
 * Carries the outcome of a signing attempt as a result type plus a user-facing message, with
 * CreateResult supplying a standard message for each type whenever no text is given.
 */
namespace AdminStudio.Utilities.Signing
{
    public class SignPackageResult
    {
        public SignPackageResult(SignResultType signResultType, string message = "")
        {
            SignResultType = signResultType;
            Message = message;
        }

        public SignResultType SignResultType { get; }

        public string Message { get; }

        public static SignPackageResult CreateResult(SignResultType resultType, string message = null)
        {
            // Empty text becomes null so the per-type default applies below; otherwise every
            // "SignTool Error:" occurrence is removed, e.g. "SignTool Error: No certificates were
            // found" becomes " No certificates were found" with its leading space kept.
            message = string.IsNullOrEmpty(message) ? null : message.Replace("SignTool Error:", string.Empty);
            switch (resultType)
            {
                case SignResultType.Succeeded:
                    return new SignPackageResult(resultType, message ?? "Package signed successfully.");
                case SignResultType.Failed:
                    return new SignPackageResult(resultType, message ?? "Error while signing the package.");
                case SignResultType.CompletedWithWarnings:
                    return new SignPackageResult(resultType, message ?? "Package signing completed with warnings.");
                case SignResultType.PackageNotFound:
                    return new SignPackageResult(resultType, message ?? "Specified package not found.");
                case SignResultType.SignToolNotFound:
                    return new SignPackageResult(resultType, message ?? "SignTool required to sign MSIX not found. \nPlease install it from  https://developer.microsoft.com/en-us/windows/downloads/windows-10-sdk.");
                // Unknown and any unlisted value get the generic message.
                default:
                    return new SignPackageResult(resultType, message ?? "Unknown error occurred while signing the package.");
            }
        }
    }
}
