/*
 * Defines signing outcomes, certificate store choices and the ways a PFX certificate can be
 * identified.
 */
using System.ComponentModel;
using AdminStudio.Utilities.Model;

namespace AdminStudio.Utilities.Signing
{
    public enum SignResultType
    {
        /// <summary>
        /// Unknown sits at -1, so Succeeded is 0 and default(SignResultType) is Succeeded.
        /// </summary>
        Unknown = -1,
        Succeeded = 0,
        Failed = 1,
        CompletedWithWarnings = 2,
        PackageNotFound = 3,
        SignToolNotFound = 4,
    }

    public enum Store
    {
        None,
        User,
        System,
        SpecificStore
    }

    public enum PfxCertificateInfoType
    {
        [Description("PFX File")]
        PfxFile = 0,
        [Description("Subject Name")]
        CertificateName = 1
    }
}
