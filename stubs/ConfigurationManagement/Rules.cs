// Stand-in for the SCCM SDK rule model (Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules
// and .Expressions): a rule is an id, a severity, an annotation and one expression, built in code or read
// from a Rule element of the SDM XML.
using System;
using System.Xml;
using System.Xml.XPath;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;

namespace Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions
{
	/// <summary>The expression of a rule, kept as the XML it was read from (or null when built in code).</summary>
	[Serializable]
	public class ExpressionBase
	{
		public ExpressionBase(string xml)
		{
			Xml = xml;
		}

		public string Xml { get; }
	}
}

namespace Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules
{
	using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;

	/// <summary>How serious a failing rule is.</summary>
	public enum NoncomplianceSeverity
	{
		None,
		Informational,
		Warning,
		Critical,
		CriticalWithEvent
	}

	[Serializable]
	public class Rule
	{
		public Rule(Annotation annotation, ExpressionBase ruleExpression)
			: this(null, NoncomplianceSeverity.None, annotation, ruleExpression)
		{
		}

		public Rule(string id, NoncomplianceSeverity severity, Annotation annotation, ExpressionBase ruleExpression)
		{
			Id = id;
			Severity = severity;
			Annotation = annotation;
			Expression = ruleExpression;
		}

		public Rule(string id, NoncomplianceSeverity severity, Annotation annotation, ExpressionBase ruleExpression, string ciAuthoringScopeId, string ciLogicalName, int ciVersion)
			: this(id, severity, annotation, ruleExpression)
		{
			CIAuthoringScopeId = ciAuthoringScopeId;
			CILogicalName = ciLogicalName;
			CIVersion = ciVersion;
		}

		public Rule(XPathNavigator nav, XmlNamespaceManager namespaceManager)
			: this(nav, namespaceManager, false, false, null)
		{
		}

		public Rule(XPathNavigator nav, XmlNamespaceManager namespaceManager, IDcmLocalizedDataManager localizedDataManager)
			: this(nav, namespaceManager, false, false, localizedDataManager)
		{
		}

		/// <summary>
		/// Reads a Rule element: its Id and Severity attributes (each required unless said optional), its
		/// Annotation child and its Expression child.
		/// </summary>
		public Rule(XPathNavigator nav, XmlNamespaceManager namespaceManager, bool isRuleIdOptional, bool isRuleSeverityOptional, IDcmLocalizedDataManager localizedDataManager)
		{
			if (nav == null)
				throw new ArgumentNullException(nameof(nav));

			Id = nav.GetAttribute("Id", string.Empty);
			if (string.IsNullOrEmpty(Id))
			{
				if (!isRuleIdOptional)
					throw new XmlException("The rule has no Id attribute.");
				Id = null;
			}

			string severity = nav.GetAttribute("Severity", string.Empty);
			if (string.IsNullOrEmpty(severity))
			{
				if (!isRuleSeverityOptional)
					throw new XmlException("The rule has no Severity attribute.");
			}
			else
			{
				NoncomplianceSeverity parsed;
				if (!Enum.TryParse(severity, true, out parsed))
					throw new XmlException("Unknown rule severity '" + severity + "'.");
				Severity = parsed;
			}

			Annotation = Annotation.Read(nav.SelectSingleNode("*[local-name()='Annotation']"), localizedDataManager);

			XPathNavigator expression = nav.SelectSingleNode("*[local-name()='Expression']");
			if (expression != null)
				Expression = new ExpressionBase(expression.OuterXml);
		}

		public string Id { get; }

		public NoncomplianceSeverity Severity { get; }

		public Annotation Annotation { get; }

		public ExpressionBase Expression { get; }

		public string CIAuthoringScopeId { get; }

		public string CILogicalName { get; }

		public int CIVersion { get; }
	}

	/// <summary>A rule over deployment types: whether one is installed, or which one another depends on or supersedes.</summary>
	[Serializable]
	public class DeploymentTypeRule : Rule
	{
		public DeploymentTypeRule(XPathNavigator nav, XmlNamespaceManager namespaceManager)
			: base(nav, namespaceManager)
		{
		}

		public DeploymentTypeRule(string id, NoncomplianceSeverity severity, Annotation annotation, ExpressionBase ruleExpression)
			: base(id, severity, annotation, ruleExpression)
		{
		}
	}
}
