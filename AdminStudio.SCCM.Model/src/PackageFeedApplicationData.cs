/*
 * Maps one application entry of the package feed JSON onto typed properties through Newtonsoft
 * attributes. It also converts that entry into other shapes: an XPO ASPackageFeed bound to a unit
 * of work, and ASPackageFeedViewModel items for display, made either from stored ASPackageFeed
 * objects or straight from a PackageFeedResponse. SilentCommandLineSwitches picks which switch
 * string a silent install uses, depending on the package type.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using DevExpress.Xpo;
using Newtonsoft.Json;

namespace AdminStudio.SCCM.Model
{
    public class PackageFeedApplicationData
    {
        [JsonProperty("vpm_id")]
        public long VpmId { get; set; }

        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("date_added")]
        public string DateAdded { get; set; }

        [JsonProperty("date_modified")]
        public string DateModified { get; set; }

        [JsonProperty("filename")]
        public string FileName { get; set; }

        [JsonProperty("silent_switches")]
        public string SilentSwitches { get; set; }

        [JsonProperty("silent_switches_generated")]
        public string SilentSwitchesGenerated { get; set; }

        [JsonIgnore]
        public string SilentCommandLineSwitches
        {
            // MSI entries that have generated switches get those switches after a fixed quiet,
            // no-restart prefix. For example, Type "MSI" with generated "ALLUSERS=1" gives "/qn
            // /norestart ALLUSERS=1". Every other entry returns SilentSwitches unchanged.
            get { return IsMsi ?  $"/qn /norestart {SilentSwitchesGenerated}" : SilentSwitches; }
        }

        private bool IsMsi
        {
            // The type match ignores case, so "msi" and "MSI" both count. An MSI entry with empty
            // generated switches still falls back to SilentSwitches.
            get { return Type.ToLower().Equals("msi") && !string.IsNullOrEmpty(SilentSwitchesGenerated); }
        }

        [JsonProperty("primary_file")]
        public string PrimaryFile { get; set; }

        [JsonProperty("primary_file_version")]
        public string PrimaryFileVersion { get; set; }

        [JsonProperty("virus_total_score")]
        public int VirusTotalScore { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("login_required")]
        public string LoginRequired { get; set; }

        [JsonProperty("md5")]
        public string MD5 { get; set; }

        [JsonProperty("sha256")]
        public string SHA256 { get; set; }

        /// <summary>
        /// VpmId goes through Convert.ToInt32, which throws OverflowException when the id is above
        /// int.MaxValue. DateAdded and DateModified go through Convert.ToDateTime: a null string
        /// gives DateTime.MinValue, and text that cannot be parsed throws FormatException.
        /// </summary>
        public ASPackageFeed ToASPackageFeed(UnitOfWork uow)
        {
            return new ASPackageFeed(uow)
            {
                PackageFeedId = Convert.ToInt32(VpmId),
                ProductName = ProductName,
                Manufacturer = Manufacturer,
                Version = Version,
                Type = Type,
                Language = Language,
                Platform = Platform,
                VirusTotalScore = VirusTotalScore,
                Status = Status,
                CreatedDate = Convert.ToDateTime(DateAdded),
                ModifiedDate = Convert.ToDateTime(DateModified)
            };
        }

        /// <summary>
        /// Each element must be an ASPackageFeed, or Cast throws InvalidCastException when the
        /// items are enumerated. ToList runs that enumeration at once, inside this call. Only the
        /// identity and descriptive columns are copied into each view model.
        /// </summary>
        public static IEnumerable<ASPackageFeedViewModel> ToPackageFeedViewModel(ICollection packageFeedCollection)
        {
            return packageFeedCollection.Cast<ASPackageFeed>().Select(packageFeed => new ASPackageFeedViewModel()
            {
                PackageFeedId = packageFeed.PackageFeedId,
                ProductName = packageFeed.ProductName,
                Manufacturer = packageFeed.Manufacturer,
                Version = packageFeed.Version,
                Type = packageFeed.Type,
                Language = packageFeed.Language,
                Platform = packageFeed.Platform
            }).ToList();
        }

        /// <summary>
        /// Builds the same view model shape straight from the JSON data, without an ASPackageFeed
        /// step. The result is a List of ASPackageFeedViewModel, one per application, in the order
        /// given.
        /// </summary>
        public static ICollection GetEvalPackageFeedData(PackageFeedResponse packageFeedResponse)
        {
            if (packageFeedResponse == null)
            {
                // A null response gives null, not an empty collection, so callers must check for
                // null.
                return null;
            }

            var vendors = new List<ASPackageFeedViewModel>();

            foreach (var application in packageFeedResponse.Applications)
            {
                vendors.Add(new ASPackageFeedViewModel()
                {
                    PackageFeedId = application.VpmId,
                    Language = application.Language,
                    Manufacturer = application.Manufacturer,
                    Platform = application.Platform,
                    ProductName = application.ProductName,
                    Type = application.Type,
                    Version = application.Version
                });
            }

            return vendors;
        }
    }
}
