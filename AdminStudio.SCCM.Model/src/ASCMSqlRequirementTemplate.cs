/*
 * Stores the settings of a SQL-based custom requirement as a persistent subtype of
 * ASCMCustomRequirementTemplate. The static CreateTemplate turns a stored template into a
 * SqlRequirementTemplate condition. It copies the SQL fields one by one and takes the data type
 * from the template's metadata.
 */
using AdminStudio.Utilities;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    public class ASCMSqlRequirementTemplate : ASCMCustomRequirementTemplate
    {
        /// <summary>
        /// The argument must be an ASCMSqlRequirementTemplate and must have at least one metadata
        /// entry; LogicalName comes from the inherited base fields.
        /// </summary>
        public static CustomRequirementCondition CreateTemplate(ASCMCustomRequirementTemplate template)
        {
            // A direct cast, so passing any other template subtype throws InvalidCastException
            // rather than yielding null.
            ASCMSqlRequirementTemplate sqlTemplate = (ASCMSqlRequirementTemplate)template;

            // DataType is read only from metadata entry 0, so any further entries do not affect
            // the result.
            SqlRequirementTemplate requirementTemplate = new SqlRequirementTemplate
            {
                LogicalName = sqlTemplate.LogicalName,
                DefaultInstance = sqlTemplate.DefaultInstance,
                AllInstances = sqlTemplate.AllInstances,
                InstanceName = sqlTemplate.InstanceName,
                Database_ = sqlTemplate.Database_,
                Column_ = sqlTemplate.Column_,
                SqlStatement = sqlTemplate.SqlStatement,

                DataType = template.CustomRequirementTemplateMetaData[0].DataType
            };

            return requirementTemplate;
        }

        public ASCMSqlRequirementTemplate(Session session) : base(session) { }
        public ASCMSqlRequirementTemplate() : base(Session.DefaultSession) { }
        public override void AfterConstruction() { base.AfterConstruction(); }

        bool fDefaultInstance;
        public bool DefaultInstance { get { return fDefaultInstance; } set { SetPropertyValue("DefaultInstance", ref fDefaultInstance, value); } }

        bool fAllInstances;
        public bool AllInstances { get { return fAllInstances; } set { SetPropertyValue("AllInstances", ref fAllInstances, value); } }

        string fInstanceName;
        public string InstanceName { get { return fInstanceName; } set { SetPropertyValue("InstanceName", ref fInstanceName, value); } }

        string fDatabase_;
        public string Database_ { get { return fDatabase_; } set { SetPropertyValue("Database_", ref fDatabase_, value); } }

        string fColumn_;
        public string Column_ { get { return fColumn_; } set { SetPropertyValue("Column_", ref fColumn_, value); } }

        string fSqlStatement;
        /// <summary>
        /// Unlimited size maps to a large text column, so long statements are not cut to the
        /// default 100-character string length that the other string fields here get.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string SqlStatement { get { return fSqlStatement; } set { SetPropertyValue("SqlStatement", ref fSqlStatement, value); } }
    }
}
