/*
 * Extension methods on Enum and String that forward each call unchanged to
 * Provider.GeneralUtilities, so callers can read an enum value's description and test metadata
 * with method syntax. No method adds logic of its own. Results, including what comes back for
 * values lacking that metadata, depend entirely on those helpers.
 */
using System;

namespace AdminStudio.Utilities
{
    public static class EnumExtensions
    {
        public static String GetDescriptionAttributeValue(this Enum enumValue)
        {
            return Provider.GeneralUtilities.GetEnumDescription(enumValue);
        }

        /// <summary>
        /// Calls the same helper as GetDescriptionAttributeValue, so the two methods always return
        /// the same string.
        /// </summary>
        public static String GetEnumDescription(this Enum enumValue)
        {
            return Provider.GeneralUtilities.GetEnumDescription(enumValue);
        }

        /// <summary>
        /// Reverse lookup from a description string to a value of T. defaultValue is default(T)
        /// unless a caller supplies one, and it is passed straight to the helper.
        /// </summary>
        public static T GetEnumFromDescription<T>(this String description, T defaultValue = default(T))
        {
            return Provider.GeneralUtilities.GetEnumFromDescription(description, defaultValue);
        }

        public static String GetTestDescriptionAttributeValue(this Enum enumValue)
        {
            return Provider.GeneralUtilities.GetEnumTestDescription(enumValue);
        }

        public static String GetTestOSDescriptionAttributeValue(this Enum enumValue)
        {
            return Provider.GeneralUtilities.GetEnumTestOSDescription(enumValue);
        }

        public static TestCategory GetTestCategory(this Enum enumValue)
        {
            return Provider.GeneralUtilities.GetEnumTestCategory(enumValue);
        }

        public static TestPlatform GetTestPlatform(this Enum enumValue)
        {
            return Provider.GeneralUtilities.GetEnumTestPlatform(enumValue);
        }

        public static Int32 GetTestDescriptionDisplayOrder(this Enum enumValue)
        {
            return Provider.GeneralUtilities.GetTestDescriptionDisplayOrder(enumValue);
        }

        /// <summary>
        /// T is passed through as a type argument, and no constraint is placed on it here.
        /// </summary>
        public static String GetDescriptionFromCustomAttribute<T>(this Enum enumValue)
        {
            return Provider.GeneralUtilities.GetDescriptionFromCustomAttribute<T>(enumValue);
        }
    }
}
