/*
 * Base for class-style enumerations. Each subclass exposes its members as public static fields of
 * its own type, and each member carries an int Value and a DisplayName. GetAll finds the members
 * by reflection. FromValue and FromDisplayName search them through parse, which throws
 * ApplicationException when nothing matches. Equality, hashing and CompareTo all use Value.
 */
#region //Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
#endregion

namespace AdminStudio.Utilities.Enumeration
{
    [Serializable]
    public abstract class Enumeration<T> : IEnumeration<T>, IComparable where T : IEnumeration<T>, new()
    {
        private readonly int _value;
        private readonly string _displayName;

        /// <summary>
        /// The new() constraint on T needs this constructor, and GetAll creates an instance through
        /// it.
        /// </summary>
        protected Enumeration()
        { }

        protected Enumeration(int value, string displayName)
        {
            this._value = value;
            this._displayName = displayName;
        }

        public int Value
        {
            get { return this._value; }
        }

        public string DisplayName
        {
            get { return this._displayName; }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Lists only the public static fields declared on T itself, so fields inherited from a
        /// base type are skipped. Each field value is cast to T, so any public static field of
        /// another type throws InvalidCastException. Fields that hold null are left out.
        /// </summary>
        public static IEnumerable<T> GetAll()
        {
            var fields = typeof(T).GetFields(BindingFlags.DeclaredOnly |
                                             BindingFlags.Static |
                                             BindingFlags.Public);

            foreach (var info in fields)
            {
                T instance = new T();
                var locatedValue = (T)info.GetValue(instance);

                if (locatedValue != null)
                    yield return locatedValue;
            }
        }

        /// <summary>
        /// Unlike GetAll(), this overload does not skip null fields. Activator.CreateInstance also
        /// requires the type to have a public parameterless constructor.
        /// </summary>
        public static IEnumerable<T> GetAll(Type type)
        {
            var fields = type.GetFields(BindingFlags.DeclaredOnly |
                                             BindingFlags.Static |
                                             BindingFlags.Public);

            foreach (var info in fields)
            {
                Object instance = Activator.CreateInstance(type);
                yield return (T)info.GetValue(instance);
            }
        }

        /// <summary>
        /// Two members are equal only when they have the same runtime type and the same Value.
        /// DisplayName is not compared, so two members in one type that share a Value count as
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherValue = obj as Enumeration<T>;

            if (otherValue == null)
                return false;

            var typeMatches = GetType().Equals(obj.GetType());
            var valueMatches = _value.Equals(otherValue.Value);

            return typeMatches && valueMatches;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        /// <summary>
        /// Example: values 5 and 2 give 3, and so do 2 and 5. A null argument throws.
        /// </summary>
        public static int AbsoluteDifference(Enumeration<T> firstValue, Enumeration<T> secondValue)
        {
            var absoluteDifference = Math.Abs(firstValue.Value - secondValue.Value);
            return absoluteDifference;
        }

        public static T FromValue(int value)
        {
            var matchingItem = parse(value, "value", item => item.Value == value);
            return matchingItem;
        }

        public static T FromDisplayName(string displayName)
        {
            var matchingItem = parse(displayName, "display name", item => item.DisplayName == displayName);
            return matchingItem;
        }

        /// <summary>
        /// Returns the first match in the order GetFields yields the fields. Example of the failure
        /// message: value 7 gives "'7' is not a valid value in " followed by the type's full name.
        /// </summary>
        private static T parse<K>(K value, string description, Func<T, bool> predicate)
        {
            T matchingItem = GetAll().FirstOrDefault(predicate);

            if (matchingItem == null)
            {
                var message = string.Format("'{0}' is not a valid {1} in {2}", value, description, typeof(T));
                throw new ApplicationException(message);
            }

            return matchingItem;
        }

        /// <summary>
        /// The argument is cast to Enumeration&lt;T&gt;, so an object of another type throws
        /// InvalidCastException and null throws NullReferenceException.
        /// </summary>
        public virtual int CompareTo(object other)
        {
            return Value.CompareTo(((Enumeration<T>)other).Value);
        }
    }
}
