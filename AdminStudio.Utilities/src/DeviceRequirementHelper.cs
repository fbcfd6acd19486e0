/*
 * Requirement helpers for device checks; the full constructor stores the definition and marks the
 * category as Device, and the free disk space variant also records the drive.
 */
namespace AdminStudio.Utilities
{
    public class DeviceRequirementHelper : RequirementHelper
    {
        /// <summary>
        /// Leaves Definition null and Category at its default value, for callers that fill the
        /// properties themselves.
        /// </summary>
        public DeviceRequirementHelper()
        {
                
        }

        public DeviceRequirementHelper(RequirementDefinition definition, ASExpressionOperator expOperator, string value)
            : base(expOperator, value)
        {
            Definition = definition;
            Category = RequirementCategory.Device;
        }
    }

    public class FreeDiskSpaceRequirementHelper : DeviceRequirementHelper
    {
        public string Drive { get; set; }

        public FreeDiskSpaceRequirementHelper()
        {
        }

        public FreeDiskSpaceRequirementHelper(RequirementDefinition definition, ASExpressionOperator expOperator, string value, string drive)
            : base(definition, expOperator, value)
        {
            Drive = drive;
        }
    }
}
