// Stand-in for DevExpress.Data.Filtering (criteria operator tree used with XPO): only the operators the project builds.
// The tree is plain and public so that a SQL generator can walk it; ToString renders the criteria language.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            return CriteriaParser.Parse(criteria, parameters);
        }

        public static CriteriaOperator operator &(CriteriaOperator left, CriteriaOperator right)
        {
            return GroupOperator.Combine(GroupOperatorType.And, left, right);
        }

        public static CriteriaOperator operator |(CriteriaOperator left, CriteriaOperator right)
        {
            return GroupOperator.Combine(GroupOperatorType.Or, left, right);
        }

        public static CriteriaOperator operator !(CriteriaOperator operand)
        {
            return ReferenceEquals(operand, null) ? null : new UnaryOperator(UnaryOperatorType.Not, operand);
        }

        // Never true nor false, so that `a && b` and `a || b` always combine both sides through & and |.
        [Obsolete("Use & and | to combine criteria")]
        public static bool operator true(CriteriaOperator operand)
        {
            return false;
        }

        [Obsolete("Use & and | to combine criteria")]
        public static bool operator false(CriteriaOperator operand)
        {
            return false;
        }

        public static string ToString(CriteriaOperator criteria)
        {
            return ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString();
        }

        internal abstract void Render(StringBuilder sb);

        // 1 Or, 2 And, 3 Not, 4 comparisons, 5 operands and functions; a child of lower precedence than its
        // place needs is put in parentheses.
        internal virtual int Precedence
        {
            get { return 5; }
        }

        internal static void Render(StringBuilder sb, CriteriaOperator op, int needed)
        {
            if (ReferenceEquals(op, null))
            {
                sb.Append("null");
                return;
            }
            bool wrap = op.Precedence < needed;
            if (wrap) sb.Append('(');
            op.Render(sb);
            if (wrap) sb.Append(')');
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Render(sb);
            return sb.ToString();
        }
    }

    public enum BinaryOperatorType
    {
        Equal,
        NotEqual,
        Greater,
        Less,
        LessOrEqual,
        GreaterOrEqual,
        Like
    }

    public class BinaryOperator : CriteriaOperator
    {
        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }

        public BinaryOperator()
        {
        }

        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
            OperatorType = type;
        }

        public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
            : this(new OperandProperty(propertyName), new OperandValue(value), type)
        {
        }

        public BinaryOperator(string propertyName, object value)
            : this(propertyName, value, BinaryOperatorType.Equal)
        {
        }

        public static string OperatorText(BinaryOperatorType type)
        {
            switch (type)
            {
                case BinaryOperatorType.Equal: return "=";
                case BinaryOperatorType.NotEqual: return "<>";
                case BinaryOperatorType.Greater: return ">";
                case BinaryOperatorType.Less: return "<";
                case BinaryOperatorType.LessOrEqual: return "<=";
                case BinaryOperatorType.GreaterOrEqual: return ">=";
                case BinaryOperatorType.Like: return "Like";
                default: throw new ArgumentOutOfRangeException("type");
            }
        }

        internal override void Render(StringBuilder sb)
        {
            Render(sb, LeftOperand, 5);
            sb.Append(' ').Append(OperatorText(OperatorType)).Append(' ');
            Render(sb, RightOperand, 5);
        }

        internal override int Precedence
        {
            get { return 4; }
        }
    }

    public enum GroupOperatorType
    {
        And,
        Or
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperatorType OperatorType { get; set; }
        public List<CriteriaOperator> Operands { get; private set; }

        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands = new List<CriteriaOperator>(operands ?? Enumerable.Empty<CriteriaOperator>());
        }

        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
            : this(type, (IEnumerable<CriteriaOperator>)operands)
        {
        }

        public GroupOperator(params CriteriaOperator[] operands)
            : this(GroupOperatorType.And, operands)
        {
        }

        // Null operands are dropped; one remaining operand is returned as is, none gives null.
        // Operands that are groups of the same type are flattened into the result.
        public static CriteriaOperator Combine(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            var list = new List<CriteriaOperator>();
            foreach (var op in operands ?? Enumerable.Empty<CriteriaOperator>())
            {
                if (ReferenceEquals(op, null)) continue;
                var group = op as GroupOperator;
                if (group != null && group.OperatorType == type) list.AddRange(group.Operands);
                else list.Add(op);
            }
            if (list.Count == 0) return null;
            if (list.Count == 1) return list[0];
            return new GroupOperator(type, list);
        }

        public static CriteriaOperator Combine(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            return Combine(type, (IEnumerable<CriteriaOperator>)operands);
        }

        internal override void Render(StringBuilder sb)
        {
            string glue = OperatorType == GroupOperatorType.And ? " And " : " Or ";
            for (int i = 0; i < Operands.Count; i++)
            {
                if (i > 0) sb.Append(glue);
                Render(sb, Operands[i], 3);
            }
        }

        internal override int Precedence
        {
            get { return OperatorType == GroupOperatorType.Or ? 1 : 2; }
        }
    }

    public enum UnaryOperatorType
    {
        Not,
        IsNull,
        Minus
    }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperatorType OperatorType { get; set; }
        public CriteriaOperator Operand { get; set; }

        public UnaryOperator(UnaryOperatorType operatorType, CriteriaOperator operand)
        {
            OperatorType = operatorType;
            Operand = operand;
        }

        public UnaryOperator(UnaryOperatorType operatorType, string propertyName)
            : this(operatorType, new OperandProperty(propertyName))
        {
        }

        internal override void Render(StringBuilder sb)
        {
            switch (OperatorType)
            {
                case UnaryOperatorType.Not:
                    sb.Append("Not ");
                    Render(sb, Operand, 5);
                    break;
                case UnaryOperatorType.IsNull:
                    Render(sb, Operand, 5);
                    sb.Append(" Is Null");
                    break;
                default:
                    sb.Append('-');
                    Render(sb, Operand, 5);
                    break;
            }
        }

        internal override int Precedence
        {
            get { return OperatorType == UnaryOperatorType.Not ? 3 : OperatorType == UnaryOperatorType.IsNull ? 4 : 5; }
        }
    }

    public class InOperator : CriteriaOperator
    {
        public CriteriaOperator LeftOperand { get; set; }
        public List<CriteriaOperator> Operands { get; private set; }

        public InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands)
        {
            LeftOperand = leftOperand;
            Operands = new List<CriteriaOperator>(operands ?? Enumerable.Empty<CriteriaOperator>());
        }

        public InOperator(CriteriaOperator leftOperand, params CriteriaOperator[] operands)
            : this(leftOperand, (IEnumerable<CriteriaOperator>)operands)
        {
        }

        public InOperator(string propertyName, IEnumerable values)
            : this(new OperandProperty(propertyName), ToOperands(values))
        {
        }

        private static IEnumerable<CriteriaOperator> ToOperands(IEnumerable values)
        {
            var list = new List<CriteriaOperator>();
            if (values == null) return list;
            foreach (var v in values) list.Add(v as CriteriaOperator ?? new OperandValue(v));
            return list;
        }

        internal override void Render(StringBuilder sb)
        {
            Render(sb, LeftOperand, 5);
            sb.Append(" In (");
            for (int i = 0; i < Operands.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                Render(sb, Operands[i], 0);
            }
            sb.Append(')');
        }

        internal override int Precedence
        {
            get { return 4; }
        }
    }

    public class OperandProperty : CriteriaOperator
    {
        public string PropertyName { get; set; }

        public OperandProperty()
        {
        }

        public OperandProperty(string propertyName)
        {
            PropertyName = propertyName;
        }

        internal override void Render(StringBuilder sb)
        {
            sb.Append('[').Append(PropertyName).Append(']');
        }
    }

    public class OperandValue : CriteriaOperator
    {
        public object Value { get; set; }

        public OperandValue()
        {
        }

        public OperandValue(object value)
        {
            Value = value;
        }

        /// <summary>
        /// Only int converts implicitly to an OperandValue in this stub; DevExpress also has
        /// implicit conversions from other types, such as string, bool and DateTime, so anything
        /// else has to be wrapped with new OperandValue(value).
        /// </summary>
        public static implicit operator OperandValue(int value)
        {
            return new OperandValue(value);
        }

        internal override void Render(StringBuilder sb)
        {
            RenderValue(sb, Value);
        }

        internal static void RenderValue(StringBuilder sb, object value)
        {
            if (value == null || value is DBNull)
            {
                sb.Append("null");
                return;
            }
            var s = value as string;
            if (s != null)
            {
                sb.Append('\'').Append(s.Replace("'", "''")).Append('\'');
                return;
            }
            if (value is char)
            {
                sb.Append('\'').Append(value.ToString().Replace("'", "''")).Append('\'');
                return;
            }
            if (value is bool)
            {
                sb.Append((bool)value ? "True" : "False");
                return;
            }
            if (value is DateTime)
            {
                sb.Append('#').Append(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)).Append('#');
                return;
            }
            if (value is Guid)
            {
                sb.Append('{').Append(((Guid)value).ToString()).Append('}');
                return;
            }
            if (value is Enum)
            {
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                return;
            }
            var obj = value as DevExpress.Xpo.PersistentBase;
            if (obj != null)
            {
                var key = obj.ClassInfo.KeyProperty;
                sb.Append(obj.ClassInfo.FullName).Append('(');
                RenderValue(sb, key == null ? null : key.GetValue(obj));
                sb.Append(')');
                return;
            }
            var formattable = value as IFormattable;
            sb.Append(formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString());
        }
    }

    public enum FunctionOperatorType
    {
        Contains,
        StartsWith,
        EndsWith,
        IsNullOrEmpty
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperatorType OperatorType { get; set; }
        public List<CriteriaOperator> Operands { get; private set; }

        public FunctionOperator(FunctionOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands = new List<CriteriaOperator>(operands ?? Enumerable.Empty<CriteriaOperator>());
        }

        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands)
            : this(type, (IEnumerable<CriteriaOperator>)operands)
        {
        }

        internal override void Render(StringBuilder sb)
        {
            sb.Append(OperatorType).Append('(');
            for (int i = 0; i < Operands.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                Render(sb, Operands[i], 0);
            }
            sb.Append(')');
        }
    }

    public enum Aggregate
    {
        Exists,
        Count,
        Max,
        Min,
        Avg,
        Sum
    }

    // An aggregate over a collection property ([Items][cond].Max(X)); JoinOperand is the free-join form
    // over any persistent class ([<Class>][cond].Max(X)), whose condition refers to that class's members.
    public class AggregateOperand : CriteriaOperator
    {
        public OperandProperty CollectionProperty { get; set; }
        public CriteriaOperator Condition { get; set; }
        public Aggregate AggregateType { get; set; }
        public CriteriaOperator AggregatedExpression { get; set; }

        public AggregateOperand()
        {
        }

        public AggregateOperand(OperandProperty collectionProperty, CriteriaOperator aggregatedExpression, Aggregate type, CriteriaOperator condition)
        {
            CollectionProperty = collectionProperty;
            AggregatedExpression = aggregatedExpression;
            AggregateType = type;
            Condition = condition;
        }

        internal virtual void RenderSource(StringBuilder sb)
        {
            if (CollectionProperty != null) CollectionProperty.Render(sb);
        }

        internal override void Render(StringBuilder sb)
        {
            RenderSource(sb);
            sb.Append('[');
            if (!ReferenceEquals(Condition, null)) Condition.Render(sb);
            sb.Append("].").Append(AggregateType).Append('(');
            if (!ReferenceEquals(AggregatedExpression, null)) AggregatedExpression.Render(sb);
            sb.Append(')');
        }
    }

    public class JoinOperand : AggregateOperand
    {
        public string JoinTypeName { get; set; }

        public JoinOperand()
        {
        }

        public JoinOperand(string joinTypeName, CriteriaOperator condition, Aggregate type, CriteriaOperator aggregatedExpression)
        {
            JoinTypeName = joinTypeName;
            Condition = condition;
            AggregateType = type;
            AggregatedExpression = aggregatedExpression;
        }

        internal override void RenderSource(StringBuilder sb)
        {
            sb.Append("[<").Append(JoinTypeName).Append(">]");
        }
    }
}
