/*
 * User-scoped requirement helper; the full constructor stores the definition and sets the category
 * to User, while the empty one leaves both unset.
 */
namespace AdminStudio.Utilities
{
    public class UserRequirementHelper : RequirementHelper
    {
        public UserRequirementHelper()
        {
                
        }

        public UserRequirementHelper(RequirementDefinition definition, ASExpressionOperator expOperator, string value)
            : base(expOperator, value)
        {
            Definition = definition;
            Category = RequirementCategory.User;
        }
    }
}
