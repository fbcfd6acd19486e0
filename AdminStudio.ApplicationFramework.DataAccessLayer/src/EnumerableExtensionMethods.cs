using System;
using System.Collections.Generic;
using System.Linq;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	static class EnumerableExtensionMethods
	{
		/// <summary>
		/// Filters by the predicate only when condition is true; otherwise every item passes.
		/// </summary>
		internal static IEnumerable<T> Where<T>(this IEnumerable<T> source, bool condition, Func<T, bool> predicate)
		{
			return condition ? source.Where(predicate) : source;
		}
	}
}
