/*
 * Holds summary figures about a developer's other apps, filled by GetDevloperOtherAppsInfo; the
 * backing fields start at zero.
 */
namespace AdminStudio.Utilities.PluginHelpers
{
    public class DeveloperRatingInfo
    {
        int _otherAppCount = 0;
        double _aggregateScore = 0.0;
        long _aggregateReviewCount = 0;

        public bool OfferInAppPurchase { get; set; }
        public string ArtistType { get; set; }
        public string ArtistLinkUrl { get; set; }
        public string RadioStationUrl { get; set; }

        /// <summary>
        /// Unweighted mean of the other apps' average ratings; it stays 0 when no matching apps
        /// were found.
        /// </summary>
        public double AggregateScore 
        {
            get
            {
                return _aggregateScore;
            }
            set
            {
                _aggregateScore = value;
            }
        }

        /// <summary>
        /// A long total of int per-app rating counts, added to with += so it keeps growing across
        /// calls on the same instance.
        /// </summary>
        public long AggregateReviewCount
        {
            get
            {
                return _aggregateReviewCount;
            }
            set
            {
                _aggregateReviewCount = value;
            }
        }

        public int OtherAppCount
        {
            get
            {
                return _otherAppCount;
            }
            set
            {
                _otherAppCount = value;
            }
        }
    }
}
