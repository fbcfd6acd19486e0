/*
 * Shapes that Newtonsoft.Json fills from store lookup responses: AppleStoreAppInfoJson wraps a
 * result count, a store type and a list of AppleStoreAppInfo entries. Json.NET matches these
 * property names to JSON fields without regard to case, and fields with no matching property are
 * ignored.
 */
using System.Collections.Generic;

namespace AdminStudio.Utilities.PluginHelpers
{

    /// <summary>
    /// One result entry. The same shape serves app records and the developer record, whose artist
    /// fields GetDevloperOtherAppsInfo reads from the first result.
    /// </summary>
    public class AppleStoreAppInfo
    {
        public string Kind { get; set; }
        public List<string> Features { get; set; }
        public List<string> SupportedDevices { get; set; }
        /// <summary>
        /// Advisories are held as untyped objects and are joined into text for the "Advisories" row
        /// value.
        /// </summary>
        public List<object> Advisories { get; set; }
        public bool IsGameCenterEnabled { get; set; }
        public string ArtistViewUrl { get; set; }
        public string ArtworkUrl60 { get; set; }
        public List<string> ScreenshotUrls { get; set; }
        public List<object> IpadScreenshotUrls { get; set; }
        public string ArtworkUrl512 { get; set; }
        /// <summary>
        /// Store IDs can exceed Int32.MaxValue, so they are read as long.
        /// </summary>
        public long ArtistId { get; set; }
        public string ArtistName { get; set; }
        public double Price { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string Currency { get; set; }
        public List<string> Genres { get; set; }
        public List<string> GenreIds { get; set; }
        public string ReleaseDate { get; set; }
        public string SellerName { get; set; }
        public string BundleId { get; set; }
        /// <summary>
        /// Read as a long, like ArtistId.
        /// </summary>
        public long TrackId { get; set; }
        public string TrackName { get; set; }
        public string PrimaryGenreName { get; set; }
        public int PrimaryGenreId { get; set; }
        public string ReleaseNotes { get; set; }
        public string MinimumOsVersion { get; set; }
        public string WrapperType { get; set; }
        public string FormattedPrice { get; set; }
        public string TrackCensoredName { get; set; }
        public string TrackViewUrl { get; set; }
        public string ContentAdvisoryRating { get; set; }
        public string ArtworkUrl100 { get; set; }
        public List<string> LanguageCodesISO2A { get; set; }
        /// <summary>
        /// The size arrives as text; FillAppStoreInfoDictionary passes it to ConvertBytesToMB.
        /// </summary>
        public string FileSizeBytes { get; set; }
        public string SellerUrl { get; set; }
        public double AverageUserRatingForCurrentVersion { get; set; }
        public int UserRatingCountForCurrentVersion { get; set; }
        public string TrackContentRating { get; set; }
        /// <summary>
        /// AverageUserRating and UserRatingCount are the values summed when a developer's ratings
        /// are aggregated.
        /// </summary>
        public double AverageUserRating { get; set; }
        public int UserRatingCount { get; set; }
        public string ArtistType { get; set; }
        public string ArtistLinkUrl { get; set; }
        public string RadioStationUrl { get; set; }

        /// <summary>
        /// Written to the row only for the Mac store type.
        /// </summary>
        public bool IsVppDeviceBasedLicensingEnabled { get; set; }
        public bool Is64BitApp { get; set; }
    }

    public class AppleStoreAppInfoJson
    {
        public int ResultCount { get; set; }
        /// <summary>
        /// Selects which extra keys FillAppStoreInfoDictionary writes; if the JSON has no matching
        /// field, the enum's default value remains.
        /// </summary>
        public AppStoreType StoreType { get; set; }
        /// <summary>
        /// The helper methods index Results[0] without checks, so a null or empty list makes them
        /// throw.
        /// </summary>
        public List<AppleStoreAppInfo> Results { get; set; }
    }
}
