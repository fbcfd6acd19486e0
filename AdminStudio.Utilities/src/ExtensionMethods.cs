using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AdminStudio.Utilities
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns true if a str is null or empty
        /// </summary>
        public static bool IsNullOrEmpty(this string stringVal)
        {
            if (stringVal == null || stringVal.Length == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        ///  Returns true if a str is null or empty or contains string with only whitespaces
        /// </summary>
        public static bool IsNullOrEmptyOrWhiteSpace(this string stringVal)
        {
            // Null and "" both count as empty before the whitespace test.
            if (stringVal.IsNullOrEmpty())
                return true;
            else
            {
                // All() over the string is true only when every char is whitespace.
                return stringVal.All(Char.IsWhiteSpace);
            }
        }

        /// <summary>
        /// Extension method checks whether the object is null or not.
        /// </summary>
        public static bool IsNull<T>(this T value)
        {
            // For value types this is never true, since a boxed value never equals null.
            return Object.Equals(value, null);
        }

        /// <summary>
        /// Extension method to convert any generic list to a string joined by the given separator; if generic list is null or empty then returns empty string 
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> list,String separator)
        {
            // Enumerates the sequence once for Count and again for Join; a null or empty list
            // gives "".
            return (list != null && list.Count() > 0) ? String.Join(separator, list) : string.Empty;
        }

        /// <summary>
        /// This string extension methods allows to safely parse and return INT value and returns 0 if parse operation fails
        /// </summary>
        public static int ToInt(this string strVal)
        {
            int val;
            // A failed parse leaves val at 0, so "abc" and "0" both give 0.
            int.TryParse(strVal, out val);
            return val;
        }

        public static decimal ToDecimal(this string strVal)
        {
            decimal val;
            // Uses the current culture, so "1,5" may parse differently by locale; failure gives 0.
            decimal.TryParse(strVal, out val);
            return val;
        }

        /// <summary>
        ///  Return key-value dictionary with Object's readable non-indexed props
        /// </summary>
        public static Dictionary<String, Object> ToPropertyAsKeyDictionary(this Object obj)
        {
            var d = new Dictionary<String, Object>();
            foreach (var pi in obj.GetType().GetProperties())
            {
                // Indexers are skipped because they need arguments to read.
                if (pi.CanRead && pi.GetIndexParameters().Length == 0)
                {
                    d[pi.Name] = pi.GetValue(obj, null);
                }
            }
            return d;
        }

        public static double RoundDoubleToOneDecimal(this double value)
        {
           // Midpoints go away from zero, so 2.25 becomes 2.3 and -2.25 becomes -2.3.
           return Math.Round(value, 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Extension method checks whether a value is in between two generic values
        /// </summary>
        public static bool IsWithin<T>(this T value, T min, T max) where T : IComparable<T>
        {
            // Both bounds are inclusive: 5.IsWithin(1, 5) is true.
            return (value.CompareTo(min) >= 0) && (value.CompareTo(max) <= 0);
        }

        /// <summary>
        /// Extension method to check whether a generic value exists in generic list provided
        /// </summary>
        public static bool In<T>(this T element, params T[] list)
        {
            // A null element is always reported as not present, even if the list holds null.
            return element != null && list.Contains(element);
        }

        public static bool HasElement(this ICollection collection)
        {
            return (collection != null && collection.Count > 0);
        }

        /// <summary>
        /// Convert bytes to MB
        /// </summary>
        public static string ConvertBytesToMB(this Int64 bytes)
        {
            // Divides by 1024 twice: 1572864 bytes gives 1.5, shown as "1.50 MB".
            double megaBytes = Convert.ToDouble(bytes)/1024/1024;
            return String.Format("{0} MB", string.Format("{0:#0.00}", megaBytes));
        }

        /// <summary>
        /// Convert bytes to MB
        /// </summary>
        public static string ConvertBytesToMB(this string bytes)
        {
            // Non-numeric text throws FormatException from Convert.ToInt64; blank text gives "".
            return bytes.IsNullOrEmptyOrWhiteSpace() ? String.Empty : ConvertBytesToMB(Convert.ToInt64(bytes));
        }
    }
}
