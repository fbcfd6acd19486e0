/*
 * Represents one feature value of a mobile feature set. Two features are equal when they share
 * FeatureID and FeatureListValue, ignoring case; FeatureName and FeatureDescription play no part
 * in equality.
 */
using System;
using AdminStudio.Utilities;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model.MobileTestingDataModelCode
{
    [Serializable]
    [NonPersistent]
    public class ASCMFeature
    {
        #region Public Properties

        public int FeatureID { get; set; }

        public string FeatureName { get; set; }

        public string FeatureListValue { get; set; }

        public string FeatureDescription { get; set; }

        #endregion    // Public Properties

        #region Public Methods

        public override bool Equals(object obj)
        {
            // Because of the is check, a subclass such as ASCMMergedFeature compares equal to a
            // base feature with the same ID and value, and null returns false.
            if (obj is ASCMFeature)
            {
                ASCMFeature test = (ASCMFeature)obj;
                // Example: ID 5 with value "Phone" equals ID 5 with value "PHONE".
                return (test.FeatureID == FeatureID && test.FeatureListValue.EqualsIgnoreCase(FeatureListValue));
            }

            return false;
        }

        /// <summary>
        /// This uses a case-insensitive hash of FeatureListValue, and it throws when that value is
        /// null.
        /// </summary>
        public override int GetHashCode()
        {
            return (FeatureID.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(FeatureListValue));
        }

        #endregion    // Public Methods
    }
}
