/*
 * Extends the configuration-management Rule type with an integer RowId and otherwise passes every
 * constructor's arguments unchanged to the base Rule. A rule can therefore be built from an
 * annotation and expression, with or without id, severity and CI identity, or read from an XML
 * node.
 */
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using System.Xml.XPath;
using MW = Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;

namespace AdminStudio.SCCM.Model
{
    [System.Serializable]
    public class ASCMRule : MW.Rule
    {
        /// <summary>
        /// None of the constructors pass RowId to the base, so it stays 0 until a caller assigns it
        /// after construction.
        /// </summary>
        public int RowId { get; set; }

        public ASCMRule(Annotation annotation, ExpressionBase ruleExpression)
            : base(annotation, ruleExpression)
        {

        }
        /// <summary>
        /// The XML-based constructors hand the navigator and namespace manager straight to the
        /// base; all parsing happens there.
        /// </summary>
        public ASCMRule(XPathNavigator nav, System.Xml.XmlNamespaceManager namespaceManager) : base(nav, namespaceManager) { }
        public ASCMRule(XPathNavigator nav, System.Xml.XmlNamespaceManager namespaceManager, IDcmLocalizedDataManager localizedDataManager) : base(nav, namespaceManager, localizedDataManager) { }
        public ASCMRule(string id, NoncomplianceSeverity severity, Annotation annotation, ExpressionBase ruleExpression)
            : base(id, severity, annotation, ruleExpression) { }
        public ASCMRule(XPathNavigator nav, System.Xml.XmlNamespaceManager namespaceManager, bool isRuleIdOptional, bool isRuleSeverityOptional, IDcmLocalizedDataManager localizedDataManager) : base(nav, namespaceManager, isRuleIdOptional, isRuleSeverityOptional, localizedDataManager) { }
        public ASCMRule(string id, NoncomplianceSeverity severity, Annotation annotation, ExpressionBase ruleExpression, string ciAuthoringScopeId, string ciLogicalName, int ciVersion) : base(id, severity, annotation, ruleExpression, ciAuthoringScopeId, ciLogicalName, ciVersion) { }
    }



}
