using System;
using System.Collections.Generic;
using System.Linq;

using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.Logger;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.Licensing
{
    /// <summary>
    /// The controller's licence checks, asked of the native licence library through
    /// AdminStudioLicense. A question the library cannot answer (library missing, call failing)
    /// counts as "not licensed"; nothing here overrides an answer.
    /// </summary>
    public class Licensing
    {
        // Package file types that belong to an optional pack rather than to the product itself.
        private static readonly string[] VirtualizationTypes = { "appv", "sft" };
        private static readonly string[] MobileTypes = { "ipa", "apk", "xap" };
        private static readonly string[] MacTypes = { "dmg", "pkg", "mpkg" };

        /// <summary>
        /// Whether the product itself is licensed for the controller: an edition with the enterprise
        /// server services, or an evaluation (whose import limit ImportTask enforces).
        /// </summary>
        public bool CheckLicense()
        {
            bool licensed = ProductLicensed();
            if (!licensed)
                Logging.logger.Error("AdminStudio is not licensed for the application framework; plug-in requests will be refused.");
            return licensed;
        }

        /// <summary>
        /// A plug-in may be used when the product is licensed and, for a plug-in handling the file
        /// types of an optional pack (virtualization, mobile, Mac) or app-store links, that pack is
        /// licensed too.
        /// </summary>
        public bool ValidPluginLicense(AvailablePlugins plugin)
        {
            if (plugin == null || !ProductLicensed())
                return false;

            var types = (plugin.FileExtensions ?? string.Empty).Split(new[] { ',', ';', ' ', '.' }, StringSplitOptions.RemoveEmptyEntries);
            Func<string[], bool> handles = pack => types.Any(type => pack.Contains(type, StringComparer.OrdinalIgnoreCase));

            if (handles(VirtualizationTypes) && !Ask("virtualization pack", AdminStudioLicense.HasVirtualizationPack))
                return false;
            if ((handles(MobileTypes) || plugin.SupportedInterfaces.Contains(typeof(global::PluginInfo.ISupportDeepLinkImport).Name)) && !Ask("mobile pack", AdminStudioLicense.HasMobilePack))
                return false;
            if (handles(MacTypes) && !Ask("Mac pack", AdminStudioLicense.HasMacPack))
                return false;
            return true;
        }

        /// <summary>
        /// Leaves only the conversions the licence allows: none when the product is not licensed,
        /// and no conversion to a virtual package (App-V) without the virtualization pack.
        /// </summary>
        public void LicenseFilterConversionInfo(ref List<IConversionInfo> conversions)
        {
            if (conversions == null)
                return;
            if (!ProductLicensed())
            {
                conversions = new List<IConversionInfo>();
                return;
            }
            if (Ask("virtualization pack", AdminStudioLicense.HasVirtualizationPack))
                return;
            conversions = conversions
                .Select(conversion => (IConversionInfo)new ConversionInfo(conversion.Source, conversion.TargetInfoList.Where(target => !VirtualizationTypes.Contains(target.Extension?.TrimStart('.'), StringComparer.OrdinalIgnoreCase)).ToList()))
                .Where(conversion => conversion.TargetInfoList.Any())
                .ToList();
        }

        private static bool ProductLicensed()
        {
            return Ask("product", () => AdminStudioLicense.IsEnterpriseOrHigher() || AdminStudioLicense.IsEvalMode());
        }

        private static bool Ask(string what, Func<bool> query)
        {
            try
            {
                return query();
            }
            catch (Exception ex)
            {
                Logging.logger.DebugFormat("The licence for the {0} could not be checked, so it counts as not licensed: {1}", what, ex.Message);
                return false;
            }
        }
    }
}
