/*
 * Common base for requirement helpers, holding an operator, a value and a definition, with a
 * category that subclasses set; protected constructors mean only subclasses can build it.
 */
namespace AdminStudio.Utilities
{
    public abstract class RequirementHelper
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public ASExpressionOperator Operator { get; set; }
        public RequirementDefinition Definition { get; set; }

        public RequirementCategory Category { get; set; }

        protected RequirementHelper()
        {
        }

        protected RequirementHelper(ASExpressionOperator expOperator, string value)
        {
            Operator = expOperator;
            Value = value;
        }
    }
}
