/*
 * Extension methods for null-tolerant case-insensitive tests, URL prefix checks, quote doubling,
 * truncation, removing duplicate delimited tokens and comparison-aware replacement.
 * EndsWithIgnoreCase, EqualsIgnoreCase and Contains return false for a null receiver instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AdminStudio.Utilities
{
	public static class StringExtensions
	{
		public static bool EndsWithIgnoreCase( this string a, string value )
		{
			if ( a == null )
				return false;

			return a.EndsWith( value, StringComparison.OrdinalIgnoreCase );
		}

		public static bool EqualsIgnoreCase( this string a, string b )
		{
			if ( a == null )
				return false;

			return a.Equals( b, StringComparison.OrdinalIgnoreCase );
		}

		public static bool IsUrl( this string test )
		{
			return ( test.StartsWith( "http://", StringComparison.OrdinalIgnoreCase ) || test.StartsWith( "https://", StringComparison.OrdinalIgnoreCase ) );
		}

		/// <summary>
		/// Doubles each single quote, so "it's" becomes "it''s"; null, empty and whitespace-only
		/// values come back unchanged.
		/// </summary>
		public static string AsEscaped( this string valueData)
		{
			if ( !String.IsNullOrWhiteSpace( valueData ) )
				return valueData.Replace( "'", "''" );

			return valueData;
		}

		public static bool ContainsAny( this string str, IEnumerable<string> values, bool caseSensitive = true )
		{
			bool result = false;

			// An empty or null string, or an empty value list, gives false without testing any
			// value.
			if ( !String.IsNullOrEmpty( str ) && values.Any() )
			{
				result = caseSensitive ? values.Any( value => str.Contains( value ) ) : values.Any( value => str.ToLower().Contains( value.ToLower() ) );
			}

			return result;
		}

		public static string Truncate( this string str, int maxSize )
		{
			var newStr = str;
			if ( str.Length > maxSize )
			{
				newStr = str.Substring( 0, maxSize );
			}

			return newStr;
		}

		public static string Distinct( this string value, char delimiter )
		{
			// Duplicates are dropped keeping first-occurrence order, then empty tokens are
			// removed, so "a;b;;a" with ';' gives "a;b".
			var array = value.Split( delimiter ).Distinct().ToArray();
			return string.Join( delimiter.ToString(), array.Where( x => x.Length > 0 ) );
		}

		public static bool CompareCaseInsensitive( this string inputString, string compareToString )
		{
			return string.Compare( inputString, compareToString, true ) == 0;
		}
		public static bool Contains( this string source, string toCheck, StringComparison comparison )
		{
			return source?.IndexOf( toCheck, comparison ) >= 0;
		}

		public static string Replace( this string source, string oldString, string newString, StringComparison comp )
		{
			// An empty oldString would match at every index, so it returns the source unchanged.
			if ( String.IsNullOrEmpty( oldString ) )
				return source;

			int index = source.IndexOf( oldString, comp );

			while ( index >= 0 )
			{
				source = source.Remove( index, oldString.Length );
				source = source.Insert( index, newString );
				// Searching resumes after the inserted text, so a replacement containing
				// oldString, such as "a" to "aa" in "a", yields "aa" rather than looping.
				index = source.IndexOf( oldString, index + newString.Length, comp );
			}

			return source;
		}

	}
}
