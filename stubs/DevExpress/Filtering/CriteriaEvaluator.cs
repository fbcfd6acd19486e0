// Stand-in for DevExpress.Data.Filtering criteria evaluation in memory (used by XPO for collection filters and for a
// session's unsaved objects): a criteria tree judged against one object. Strings compare without regard to case, as
// the catalog database compares them; a persistent object compares with a key value by its key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Xpo;

namespace DevExpress.Data.Filtering
{
    internal static class CriteriaEvaluator
    {
        public static bool Fit(CriteriaOperator criteria, object obj)
        {
            return ReferenceEquals(criteria, null) || IsTrue(Evaluate(criteria, obj, null));
        }

        public static IEnumerable<T> Sort<T>(IEnumerable<T> objects, IList<SortProperty> sorting)
        {
            IOrderedEnumerable<T> sorted = null;
            foreach (var s in sorting)
            {
                var property = s.Property;
                Func<T, object> key = o => Normalize(Evaluate(property, o, null));
                bool descending = s.Direction == DevExpress.Xpo.DB.SortingDirection.Descending;
                sorted = sorted == null ? (descending ? objects.OrderByDescending(key, Comparer.Instance) : objects.OrderBy(key, Comparer.Instance))
                    : (descending ? sorted.ThenByDescending(key, Comparer.Instance) : sorted.ThenBy(key, Comparer.Instance));
            }
            return sorted ?? objects;
        }

        private sealed class Comparer : IComparer<object>
        {
            public static readonly Comparer Instance = new Comparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
                return CompareValues(x, y) ?? 0;
            }
        }

        private static bool IsTrue(object value)
        {
            return value is bool && (bool)value;
        }

        public static object Evaluate(CriteriaOperator op, object obj, object parent)
        {
            if (ReferenceEquals(op, null)) return null;
            var value = op as OperandValue;
            if (value != null) return value.Value;
            var property = op as OperandProperty;
            if (property != null) return Path(property.PropertyName, obj, parent);
            var binary = op as BinaryOperator;
            if (binary != null) return Binary(binary.OperatorType, Evaluate(binary.LeftOperand, obj, parent), Evaluate(binary.RightOperand, obj, parent));
            var group = op as GroupOperator;
            if (group != null)
            {
                return group.OperatorType == GroupOperatorType.And
                    ? group.Operands.All(o => ReferenceEquals(o, null) || IsTrue(Evaluate(o, obj, parent)))
                    : group.Operands.Any(o => !ReferenceEquals(o, null) && IsTrue(Evaluate(o, obj, parent)));
            }
            var unary = op as UnaryOperator;
            if (unary != null)
            {
                var operand = Evaluate(unary.Operand, obj, parent);
                if (unary.OperatorType == UnaryOperatorType.Not) return !IsTrue(operand);
                if (unary.OperatorType == UnaryOperatorType.IsNull) return operand == null;
                // Plus and BitwiseNot are negated here like Minus, unlike DevExpress, which keeps
                // the value for Plus and inverts its bits for BitwiseNot.
                return operand == null ? null : (object)(-Convert.ToDecimal(Normalize(operand), CultureInfo.InvariantCulture));
            }
            var inOperator = op as InOperator;
            if (inOperator != null)
            {
                var left = Evaluate(inOperator.LeftOperand, obj, parent);
                return inOperator.Operands.Any(o => Equal(left, Evaluate(o, obj, parent)));
            }
            var function = op as FunctionOperator;
            if (function != null) return Function(function, obj, parent);
            var aggregate = op as AggregateOperand;
            if (aggregate != null) return Aggregate(aggregate, obj);
            // BetweenOperator and every other operator kind not handled above throw here, where
            // DevExpress also evaluates BetweenOperator in memory.
            throw new NotSupportedException("Criteria not supported in memory: " + op);
        }

        // Member path through references; ^. goes to the object an aggregate's condition is evaluated for.
        private static object Path(string path, object obj, object parent)
        {
            if (path.StartsWith("^.", StringComparison.Ordinal)) return Path(path.Substring(2), parent, null);
            object current = obj;
            foreach (var name in path.Split('.'))
            {
                if (current == null) return null;
                var persistent = current as PersistentBase;
                if (persistent != null)
                {
                    current = persistent.ClassInfo.GetMember(name).GetValue(persistent);
                    continue;
                }
                var reflected = current.GetType().GetProperty(name);
                if (reflected == null) throw new ArgumentException(string.Format("'{0}' in '{1}' is no member of {2}", name, path, current.GetType()));
                current = reflected.GetValue(current, null);
            }
            return current;
        }

        private static object Binary(BinaryOperatorType type, object left, object right)
        {
            switch (type)
            {
                case BinaryOperatorType.Equal: return Equal(left, right);
                case BinaryOperatorType.NotEqual: return !Equal(left, right);
                case BinaryOperatorType.Like: return left != null && right != null && Like(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture));
            }
            var compared = CompareValues(Normalize(left), Normalize(right));
            if (compared == null) return false;
            switch (type)
            {
                case BinaryOperatorType.Greater: return compared > 0;
                case BinaryOperatorType.GreaterOrEqual: return compared >= 0;
                case BinaryOperatorType.Less: return compared < 0;
                // Every operator that is not a comparison, such as Plus, Multiply, Modulo or
                // BitwiseAnd, is judged here as LessOrEqual and gives a bool, where DevExpress
                // computes the arithmetic or bitwise result.
                default: return compared <= 0;
            }
        }

        private static bool Equal(object left, object right)
        {
            var a = left as PersistentBase;
            var b = right as PersistentBase;
            if (a != null && b != null)
            {
                if (ReferenceEquals(a, b)) return true;
                if (a.IsNew || b.IsNew || a.ClassInfo.Mapping.Root != b.ClassInfo.Mapping.Root) return false;
            }
            left = Normalize(left);
            right = Normalize(right);
            if (left == null || right == null) return left == null && right == null;
            return CompareValues(left, right) == 0;
        }

        // Objects as their key, enums as numbers, chars as strings.
        private static object Normalize(object value)
        {
            var persistent = value as PersistentBase;
            if (persistent != null) return persistent.ClassInfo.Mapping.Key.GetValue(persistent);
            if (value is Enum) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is char) return value.ToString();
            return value;
        }

        private static bool IsNumber(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong
                || value is float || value is double || value is decimal || value is bool;
        }

        private static int? CompareValues(object a, object b)
        {
            if (a == null || b == null) return null;
            if (IsNumber(a) && IsNumber(b))
            {
                if (a is double || a is float || b is double || b is float) return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
                return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
            }
            if (a is string || b is string) return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            if (a.GetType() == b.GetType() && a is IComparable) return ((IComparable)a).CompareTo(b);
            return Equals(a, b) ? 0 : (int?)null;
        }

        private static bool Like(string text, string pattern)
        {
            var regex = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static object Function(FunctionOperator function, object obj, object parent)
        {
            var args = function.Operands.Select(o => Evaluate(o, obj, parent)).ToList();
            var text = args.Count > 0 ? args[0] as string : null;
            var part = args.Count > 1 ? Convert.ToString(args[1], CultureInfo.InvariantCulture) : null;
            switch (function.OperatorType)
            {
                case FunctionOperatorType.IsNullOrEmpty: return string.IsNullOrEmpty(text);
                case FunctionOperatorType.Contains: return text != null && part != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
                case FunctionOperatorType.StartsWith: return text != null && part != null && text.StartsWith(part, StringComparison.OrdinalIgnoreCase);
                // Any function other than IsNullOrEmpty, Contains and StartsWith is judged as
                // EndsWith here, where DevExpress evaluates each function type, such as Len or
                // Upper, by its own meaning.
                default: return text != null && part != null && text.EndsWith(part, StringComparison.OrdinalIgnoreCase);
            }
        }

        // [Collection][cond].Agg(expr) over a collection member, [<Class>][cond].Agg(expr) over the class's objects
        // as the object's session sees them.
        private static object Aggregate(AggregateOperand aggregate, object obj)
        {
            IEnumerable<object> source;
            var join = aggregate as JoinOperand;
            if (join != null)
            {
                var session = ((PersistentBase)obj).Session;
                var classInfo = session.FindClass(join.JoinTypeName);
                if (classInfo == null) throw new ArgumentException("Unknown class in criteria: " + join.JoinTypeName);
                source = session.GetObjects(classInfo, null, null, 0, false, true);
            }
            else
            {
                source = ((IEnumerable)Path(aggregate.CollectionProperty.PropertyName, obj, null) ?? new object[0]).Cast<object>();
            }
            var items = source.Where(o => ReferenceEquals(aggregate.Condition, null) || IsTrue(Evaluate(aggregate.Condition, o, obj))).ToList();
            switch (aggregate.AggregateType)
            {
                case DevExpress.Data.Filtering.Aggregate.Exists: return items.Count > 0;
                case DevExpress.Data.Filtering.Aggregate.Count: return items.Count;
            }
            var values = items.Select(o => Normalize(Evaluate(aggregate.AggregatedExpression, o, obj))).Where(v => v != null).ToList();
            if (values.Count == 0) return null;
            switch (aggregate.AggregateType)
            {
                case DevExpress.Data.Filtering.Aggregate.Max: return values.OrderByDescending(v => v, Comparer.Instance).First();
                case DevExpress.Data.Filtering.Aggregate.Min: return values.OrderBy(v => v, Comparer.Instance).First();
                case DevExpress.Data.Filtering.Aggregate.Sum: return values.Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                // Any aggregate other than Exists, Count, Max, Min and Sum gives the average here,
                // Single included, which DevExpress gives as the one matching object instead.
                default: return values.Average(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
            }
        }
    }
}
