/*
 * Fetches app store data over HTTP, deserializes the JSON into AppleStoreAppInfoJson, and turns
 * the result into rating summaries and flat key/value rows. Progress and warnings go through the
 * delegate passed to the constructor. GetDevloperOtherAppsInfo downloads a developer's app list
 * and fills a DeveloperRatingInfo, FillAppStoreInfoDictionary copies the first result into a row
 * dictionary, and GetHtmlDocument loads a page with HtmlAgilityPack, returning null when loading
 * fails.
 */
using AdminStudio.Logger;
using AdminStudio.Utilities.Provider;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace AdminStudio.Utilities.PluginHelpers
{
    public class AppleStoreAppHelper
    {
        public delegate void ReportMessageDelegate(string text, MessageType messageType);
        /// <summary>
        /// Invoked directly without a null check, so the constructor must be given a non-null
        /// delegate.
        /// </summary>
        ReportMessageDelegate ReportMessage;

        #region Constructor

        public AppleStoreAppHelper(ReportMessageDelegate reportMessage)
        {
            this.ReportMessage = reportMessage;
        }

        #endregion

        #region Public

        /// <summary>
        /// On success message holds the downloaded body and the method returns true; on any
        /// exception message holds the exception text and it returns false, so callers must check
        /// the return value to tell which one they got.
        /// </summary>
        public bool TryDownloadStringByURL(string url, out string message)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    message = wc.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Download failures are not caught here; any exception from DownloadData reaches the
        /// caller, so a completed call returns true.
        /// </summary>
        public bool TryGetIconFromURL(string iconUrl, out byte[] image)
        {
            using (WebClient wc = new WebClient())
            {
                image = wc.DownloadData(iconUrl);
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Requires appInfo.Results to contain at least one entry. appDevInfoUrl is a format string
        /// whose {0} receives the artist ID. Fields are added to devRatingInfo, and
        /// AggregateReviewCount is increased rather than reset, so reusing one instance for several
        /// calls accumulates counts.
        /// </summary>
        public void GetDevloperOtherAppsInfo(string appDevInfoUrl, AppleStoreAppInfoJson appInfo, DeveloperRatingInfo devRatingInfo)
        {
            ReportMessage(string.Format("\t Fetching developer Info : {0}", appInfo.Results[0].ArtistName), MessageType.Info);

            string appDevData;

            if (!TryDownloadStringByURL(string.Format(appDevInfoUrl, appInfo.Results[0].ArtistId.ToString()), out appDevData))
            {
                ReportMessage(string.Format("\t \t Unable to get developer info for : {0} due to {1}", appInfo.Results[0].ArtistName, appDevData), MessageType.Warning);
                // A failed download leaves devRatingInfo unchanged; the warning carries the
                // exception text returned in appDevData.
                return;
            }

            AppleStoreAppInfoJson appDetailInfo = null;
            IEnumerable<AppleStoreAppInfo> appsInfo = null;

            appDetailInfo = JsonConvert.DeserializeObject<AppleStoreAppInfoJson>(appDevData);

            if (appDetailInfo != null)
            {
                // Artist details are read from the first result of the lookup response, which must
                // therefore be non-empty.
                devRatingInfo.ArtistLinkUrl = appDetailInfo.Results[0].ArtistLinkUrl ?? string.Empty;
                devRatingInfo.ArtistType = appDetailInfo.Results[0].ArtistType ?? string.Empty;
                devRatingInfo.RadioStationUrl = appDetailInfo.Results[0].RadioStationUrl ?? string.Empty;

                // Keeps only entries whose Kind is "software" or "mac-software". The query is
                // lazy, so Count() and the loop below each run the filter again.
                appsInfo = appDetailInfo.Results.Where(x => "software".EqualsIgnoreCase(x.Kind) || "mac-software".EqualsIgnoreCase(x.Kind));
            }
            else
            {
                ReportMessage(string.Format("\tFailed to fetch developer Info {0}", appInfo.Results[0].ArtistName ?? string.Empty), MessageType.Info);
            }

            if (appsInfo != null)
                devRatingInfo.OtherAppCount = appsInfo.Count();

            double score = 0;

            // Guarding on a positive count avoids dividing by zero. Example: two apps rated 4.0
            // and 5.0 with 10 and 30 ratings give OtherAppCount 2, AggregateReviewCount +40 and
            // AggregateScore (4.0 + 5.0) / 2 = 4.5, an unweighted mean of per-app ratings.
            if (devRatingInfo.OtherAppCount > 0)
            {
                foreach (AppleStoreAppInfo info in appsInfo)
                {
                    score += info.AverageUserRating;
                    devRatingInfo.AggregateReviewCount += info.UserRatingCount;
                }
                devRatingInfo.AggregateScore = score / (devRatingInfo.OtherAppCount);
            }
        }

        /// <summary>
        /// Copies the first result into rowDictionary with Dictionary.Add, so a key that is already
        /// present throws ArgumentException; the dictionary must not already hold these keys.
        /// compat is written only for the iOS store type.
        /// </summary>
        public void FillAppStoreInfoDictionary(Dictionary<string, object> rowDictionary, AppleStoreAppInfoJson appInfo, string compat = null)
        {
            AppleStoreAppInfo info = appInfo.Results[0];

            rowDictionary.Add("ImportSource", GeneralUtilities.GetEnumDescription(appInfo.StoreType));
            rowDictionary.Add("ArtistID", info.ArtistId);
            rowDictionary.Add("ArtistName", info.ArtistName ?? string.Empty);
            rowDictionary.Add("MinimumOsVersion", info.MinimumOsVersion);
            rowDictionary.Add("DeveloperOtherAppURL", info.ArtistViewUrl ?? string.Empty);
            rowDictionary.Add("Genres", info.Genres.ToString(","));
            rowDictionary.Add("PrimaryGenre", info.PrimaryGenreName ?? string.Empty);
            rowDictionary.Add("AppKind", info.Kind ?? string.Empty);
            rowDictionary.Add("LanguageSupported", info.LanguageCodesISO2A.ToString(","));
            rowDictionary.Add("Currency", info.Currency ?? string.Empty);
            rowDictionary.Add("Price", info.Price);
            rowDictionary.Add("FileSize", info.FileSizeBytes.ConvertBytesToMB());
            rowDictionary.Add("SellerUrl", info.SellerUrl ?? string.Empty);
            rowDictionary.Add("SellerName", info.SellerName ?? string.Empty);
            rowDictionary.Add("AppReleaseDate", info.ReleaseDate ?? string.Empty);
            rowDictionary.Add("ReleaseNotes", info.ReleaseNotes ?? string.Empty);
            rowDictionary.Add("ContentAdvisoryRating", info.ContentAdvisoryRating ?? string.Empty);
            rowDictionary.Add("Description", info.Description ?? string.Empty);
            rowDictionary.Add("UserRatingCountForCurrentVersion", info.UserRatingCountForCurrentVersion);
            rowDictionary.Add("AverageUserRatingForCurrentVersion", info.AverageUserRatingForCurrentVersion);
            rowDictionary.Add("UserRatingCount", info.UserRatingCount);
            rowDictionary.Add("AverageUserRating", info.AverageUserRating);
            rowDictionary.Add("FormattedPrice", info.FormattedPrice);

            // Store types other than the two listed get only the common keys above.
            switch (appInfo.StoreType)
            {
                case AppStoreType.AppleIOSStore:
                    rowDictionary.Add("Compatibility", compat);
                    rowDictionary.Add("DeviceSupported", info.SupportedDevices.ToString(","));
                    rowDictionary.Add("Advisories", info.Advisories.ToString(","));
                    break;

                case AppStoreType.AppleMacStore:
                    rowDictionary.Add("IsVppDeviceBasedLicensingEnabled", info.IsVppDeviceBasedLicensingEnabled);
                    break;
            }
        }

        /// <summary>
        /// FileName is passed to HtmlWeb.Load as the address to fetch. Any exception is logged by
        /// its message and null is returned, so callers must check for null.
        /// </summary>
        public HtmlDocument GetHtmlDocument(string FileName)
        {
            HtmlDocument doc = null;

            HtmlWeb htmlWeb = new HtmlWeb();
            try
            {
                // The handler runs before each request, giving it a fresh cookie container and a
                // 10000 ms (10 s) timeout; returning true lets the request proceed.
                htmlWeb.PreRequest += new HtmlWeb.PreRequestHandler
                (
                    delegate (HttpWebRequest request)
                    {
                        request.CookieContainer = new CookieContainer();
                        request.Timeout = 10000;
                        return true;
                    }
                );

                doc = htmlWeb.Load(FileName);
            }
            catch (Exception ex)
            {
                AdminStudio.Logger.Logging.logger.Error(ex.Message);
            }

            return doc;
        }
    }
}
