/*
 * Describes one custom requirement template: its identity fields, the device type it targets and
 * the single condition it wraps.
 */
namespace AdminStudio.Utilities
{
    public class CustomRequirementTemplateHelper
    {
        public CustomRequirementTemplateHelper()
        {
            // Windows is the device type until a caller sets another.
            DeviceType = DeviceType.Windows;
        }

        #region Properties

        public string Name { get; set; }

        public string Description { get; set; }

        public int Id { get; set; }

        public string LogicalName { get; set; }

        public string CMScopeId { get; set; }

        public DeviceType DeviceType { get; set; }

        public CustomRequirementCondition CustomRequirement { get; set; }

        #endregion
    }
}
