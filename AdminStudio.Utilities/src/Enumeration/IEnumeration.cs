/*
 * A value with a number and a display name that can be compared with others.
 */
using System;

namespace AdminStudio.Utilities.Enumeration
{
    public interface IEnumeration<T> : IComparable
    {
        int Value { get; }
        string DisplayName { get; }
        int CompareTo(object other);
    }
}
