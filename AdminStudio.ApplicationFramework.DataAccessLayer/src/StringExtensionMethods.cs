/*
 * Provides RemoveTabs, which copies a string with each tab replaced by one space, keeping its
 * length; a null source throws.
 */
using System.Text;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
    static class StringExtensionMethods
    {
        internal static string RemoveTabs(this string source)
        {
            StringBuilder sb = new StringBuilder(source.Length);

            foreach (char c in source)
                sb.Append(c == '\t' ? ' ' : c);

            return sb.ToString();
        }
    }
}
