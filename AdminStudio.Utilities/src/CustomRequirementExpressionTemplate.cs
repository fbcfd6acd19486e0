/*
 * Models an expression condition as a tree: the template holds a root group, and each group joins
 * the entries in its Requirements list with one connector operator.
 */
using System.Collections.Generic;

namespace AdminStudio.Utilities
{
    public class CustomRequirementExpressionTemplate : CustomRequirementCondition
    {
        public CustomRequirementExpressionTemplate()
        {
            ConditionType = ConditionType.Expression;
        }

        #region Properties

        public ConditionType ConditionType { get; set; }
        public CustomRequirementGroup Group { get; set; }

        #endregion
    }

    public class CustomRequirementGroup
    {
        public CustomRequirementGroup()
        {
            // Requirements holds plain objects, so nothing here restricts what goes in; it starts
            // empty rather than null so callers can add to it without a check.
            Requirements = new List<object>();
            IsGroup = false;
        }

        #region Properties

        public ConnectorOperator ConnectorOperator { get; set; }
        public List<object> Requirements { get; set; }
        public bool IsGroup { get; set; }

        #endregion
    }
}
