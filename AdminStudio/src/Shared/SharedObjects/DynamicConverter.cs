using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Turns objects into plain property bags (ExpandoObject) and back. A catalog object becomes
	/// a bag of its property values, which can leave the data layer or cross the service
	/// boundary, and is then rebuilt as another type with properties of the same names, such as
	/// its *Disconnected counterpart.
	/// <para>Convert keeps simple values (numbers, text, enums, ids, dates) and values of data
	/// contract types as they are. Other objects inside are converted too when recurse is set,
	/// and left out otherwise. Properties marked DoNotDynamicConvertProperty are left out.
	/// A collection becomes an array of converted items.</para>
	/// <para>Reconstitute of a List&lt;object&gt; (such as the data of a return packet) gives a
	/// List&lt;T&gt;, one T per item; of anything else, one T, which may itself be a list type
	/// made from a converted collection.</para>
	/// </summary>
	public static class DynamicConverter
	{
		#region Convert

		/// <summary>
		/// One converted item per item, as an array.
		/// </summary>
		public static IEnumerable<dynamic> Convert<T>(this IEnumerable<T> items, bool recurse = false)
		{
			var converted = new List<object>();
			if (items != null)
			{
				foreach (T item in items)
					converted.Add(Convert(item, recurse));
			}
			return converted.ToArray();
		}

		public static dynamic Convert(object instance, bool recurse)
		{
			return ConvertValue(instance, recurse, new HashSet<object>(ReferenceComparer.Instance));
		}

		private static object ConvertValue(object value, bool recurse, HashSet<object> seen)
		{
			if (value == null || IsSimple(value.GetType()) || value is ExpandoObject || value is IDictionary)
				return value;

			if (value is IEnumerable && !(value is IDictionary))
			{
				var items = new List<object>();
				foreach (object item in (IEnumerable)value)
					items.Add(ConvertValue(item, recurse, seen));
				return items.ToArray();
			}

			// An object already on the way down is a cycle; it is not followed again.
			if (!seen.Add(value))
				return null;

			IDictionary<string, object> bag = new ExpandoObject();
			foreach (PropertyInfo property in ReadableProperties(value.GetType()))
			{
				object propertyValue;
				try
				{
					propertyValue = property.GetValue(value, null);
				}
				catch (Exception)
				{
					// A property that cannot be read here (for example one that needs a UI) is
					// left out.
					continue;
				}

				if (propertyValue == null || IsSimple(propertyValue.GetType()) || IsTransferable(propertyValue.GetType()))
					bag[property.Name] = propertyValue;
				else if (recurse)
					bag[property.Name] = ConvertValue(propertyValue, true, seen);
			}

			seen.Remove(value);
			return bag;
		}

		#endregion

		#region Reconstitute

		public static List<T> Reconstitute<T>(List<object> items)
		{
			var result = new List<T>();
			if (items != null)
			{
				foreach (object item in items)
					result.Add((T)ConvertTo(typeof(T), item));
			}
			return result;
		}

		public static T Reconstitute<T>(object item)
		{
			object result = ConvertTo(typeof(T), item);
			return result == null ? default(T) : (T)result;
		}

		private static object ConvertTo(Type targetType, object value)
		{
			if (value == null)
				return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;

			if (targetType.IsInstanceOfType(value))
				return value;

			Type underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;

			if (underlying.IsEnum)
			{
				if (value is string)
					return Enum.Parse(underlying, (string)value, true);
				return Enum.ToObject(underlying, value);
			}

			Type elementType = ElementType(targetType);
			if (elementType != null && value is IEnumerable && !(value is string) && !(value is IDictionary<string, object>))
			{
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
				foreach (object item in (IEnumerable)value)
					list.Add(ConvertTo(elementType, item));

				if (targetType.IsArray)
				{
					Array array = Array.CreateInstance(elementType, list.Count);
					list.CopyTo(array, 0);
					return array;
				}
				if (targetType.IsAssignableFrom(list.GetType()))
					return list;
				return Activator.CreateInstance(targetType, list);
			}

			var bag = value as IDictionary<string, object>;
			if (bag != null)
			{
				if (targetType.IsInterface || targetType.IsAbstract)
					return null;

				object instance = Activator.CreateInstance(targetType, true);
				foreach (KeyValuePair<string, object> entry in bag)
				{
					PropertyInfo property = targetType.GetProperty(entry.Key, BindingFlags.Public | BindingFlags.Instance);
					if (property == null || property.GetIndexParameters().Length > 0)
						continue;

					MethodInfo setter = property.GetSetMethod(true);
					if (setter == null)
						continue;

					try
					{
						setter.Invoke(instance, new[] { ConvertTo(property.PropertyType, entry.Value) });
					}
					catch (Exception)
					{
						// A value of a kind the target property cannot hold is left out, as when
						// the two types have a property of the same name but another meaning.
					}
				}
				return instance;
			}

			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
				return System.Convert.ChangeType(value, underlying);

			throw new InvalidCastException(string.Format("Cannot make a {0} from a {1}.", targetType.FullName, value.GetType().FullName));
		}

		#endregion

		#region Helpers

		private static IEnumerable<PropertyInfo> ReadableProperties(Type type)
		{
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => !p.IsDefined(typeof(DoNotDynamicConvertPropertyAttribute), true) && p.CanRead && p.GetIndexParameters().Length == 0);
		}

		private static bool IsSimple(Type type)
		{
			Type underlying = Nullable.GetUnderlyingType(type) ?? type;
			return underlying.IsPrimitive || underlying.IsEnum || underlying == typeof(string) || underlying == typeof(decimal)
				|| underlying == typeof(DateTime) || underlying == typeof(DateTimeOffset) || underlying == typeof(TimeSpan)
				|| underlying == typeof(Guid) || underlying == typeof(byte[]);
		}

		/// <summary>
		/// Types that are made to travel as they are: data contracts, serializable types that are
		/// not collections, and lists and dictionaries of those.
		/// </summary>
		private static bool IsTransferable(Type type)
		{
			if (IsSimple(type) || type.IsDefined(typeof(DataContractAttribute), true))
				return true;

			if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
				return type.GetGenericArguments().All(IsTransferable);

			return type.IsSerializable && !typeof(IEnumerable).IsAssignableFrom(type) && type.Namespace != null && !type.Namespace.StartsWith("System");
		}

		private static Type ElementType(Type type)
		{
			if (type == typeof(string))
				return null;
			if (type.IsArray)
				return type.GetElementType();

			Type enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
				? type
				: type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
			return enumerable == null ? null : enumerable.GetGenericArguments()[0];
		}

		private sealed class ReferenceComparer : IEqualityComparer<object>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();

			public new bool Equals(object x, object y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(object obj)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
			}
		}

		#endregion
	}
}
