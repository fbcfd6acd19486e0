/*
 * Abstract base for custom requirements that ties a requirement to its template by name and by
 * object, plus a flag-only existential holder and an expression subclass.
 */
namespace AdminStudio.Utilities
{
    public abstract class CustomRequirementHelper : RequirementHelper
    {
        #region Properties

        public string TemplateName { get; set; }

        public CustomRequirementTemplateHelper Template { get; set; }

        #endregion
    }

    public class ExistentialRequirementHelper
    {
        public bool ConditionMustExist { get; set; }
    }

    public class CustomRequirementExpressionHelper : CustomRequirementHelper
    {
    }
}
