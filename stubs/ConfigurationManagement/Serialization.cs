// Stand-in for the SCCM SDK's application objects and their serializer (Microsoft.ConfigurationManagement
// .ApplicationManagement and .Serialization): an application with its deployment types, each with an installer
// (contents, command lines, detection), requirements, dependencies and supersedence, written to and read from
// an application definition (AppMgmtDigest XML) in its plain form. An object's logical name (Name, such as
// "Application_<guid>") is kept apart from its title. Rules keep their expression as the XML they hold.
// Only the members the code calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;

namespace Microsoft.ConfigurationManagement.ApplicationManagement
{
	/// <summary>An application: its identity (scope, logical name, version), what users see, and its deployment types.</summary>
	public class Application
	{
		public string Scope { get; set; }

		/// <summary>The logical name, such as "Application_&lt;guid&gt;".</summary>
		public string Name { get; set; }

		public int Version { get; set; } = 1;

		public string Title { get; set; }

		public string Description { get; set; }

		public string Publisher { get; set; }

		public string SoftwareVersion { get; set; }

		public List<DeploymentType> DeploymentTypes { get; } = new List<DeploymentType>();
	}

	/// <summary>One way of installing the application, with the rules around it.</summary>
	public class DeploymentType
	{
		public string Scope { get; set; }

		/// <summary>The logical name, such as "DeploymentType_&lt;guid&gt;".</summary>
		public string Name { get; set; }

		public string Title { get; set; }

		/// <summary>"MSI" or "Script".</summary>
		public string Technology { get; set; }

		public Installer Installer { get; set; } = new Installer();

		public List<Rule> Requirements { get; } = new List<Rule>();

		/// <summary>Each rule is one dependency group: one of the deployment types it names must be installed.</summary>
		public List<DeploymentTypeRule> Dependencies { get; } = new List<DeploymentTypeRule>();

		/// <summary>Each rule names a deployment type this one replaces.</summary>
		public List<DeploymentTypeRule> Supersedes { get; } = new List<DeploymentTypeRule>();
	}

	/// <summary>
	/// How a deployment type installs and is detected. Detection is by ProductCode unless an
	/// enhanced detection rule or a detection script is given.
	/// </summary>
	public class Installer
	{
		public string InstallCommandLine { get; set; }

		public string UninstallCommandLine { get; set; }

		public string ProductCode { get; set; }

		public Rule EnhancedDetectionMethod { get; set; }

		public string DetectionScript { get; set; }

		public string DetectionScriptLanguage { get; set; }

		public List<Content> Contents { get; } = new List<Content>();
	}

	/// <summary>Files of a deployment type and the folder the site takes them from.</summary>
	public class Content
	{
		public string Location { get; set; }

		public List<string> Files { get; } = new List<string>();
	}
}

namespace Microsoft.ConfigurationManagement.ApplicationManagement.Serialization
{
	public static class SccmSerializer
	{
		/// <summary>The application definition of the application and its deployment types.</summary>
		public static string SerializeToString(Application application)
		{
			var root = new XElement("AppMgmtDigest",
				new XElement("Application", Identity(application.Scope, application.Name, application.Version),
					new XElement("DeploymentTypes", application.DeploymentTypes.Select(x => new XElement("DeploymentType", Identity(x.Scope, x.Name, 1)))),
					new XElement("Title", application.Title),
					Text("Description", application.Description),
					Text("Publisher", application.Publisher),
					Text("SoftwareVersion", application.SoftwareVersion)),
				application.DeploymentTypes.Select(Write));
			return root.ToString();
		}

		/// <summary>
		/// Reads an application definition back into its objects. With validate set, a document
		/// without an application is refused.
		/// </summary>
		public static Application DeserializeFromString(string xml, bool validate)
		{
			XElement root = XDocument.Parse(xml).Root;
			XElement application = root.DescendantsAndSelf().FirstOrDefault(x => x.Name.LocalName == "Application");
			if (application == null)
			{
				if (validate)
					throw new InvalidOperationException("The XML holds no application definition.");
				return new Application();
			}
			var result = new Application
			{
				Scope = (string)application.Attribute("AuthoringScopeId"),
				Name = (string)application.Attribute("LogicalName"),
				Version = (int?)application.Attribute("Version") ?? 1,
				Title = Child(application, "Title"),
				Description = Child(application, "Description"),
				Publisher = Child(application, "Publisher"),
				SoftwareVersion = Child(application, "SoftwareVersion")
			};
			result.DeploymentTypes.AddRange(root.Elements().Where(x => x.Name.LocalName == "DeploymentType").Select(Read));
			return result;
		}

		private static XElement Write(DeploymentType deploymentType)
		{
			Installer installer = deploymentType.Installer;
			return new XElement("DeploymentType", Identity(deploymentType.Scope, deploymentType.Name, 1),
				new XElement("Title", deploymentType.Title),
				new XElement("Technology", deploymentType.Technology),
				new XElement("Installer",
					new XElement("Contents", installer.Contents.Select(x => new XElement("Content", new XElement("Location", x.Location), x.Files.Select(f => new XElement("File", new XAttribute("Name", f)))))),
					Text("InstallCommandLine", installer.InstallCommandLine),
					Text("UninstallCommandLine", installer.UninstallCommandLine),
					new XElement("DetectAction",
						Text("ProductCode", installer.ProductCode),
						installer.EnhancedDetectionMethod != null ? WriteRule("Rule", installer.EnhancedDetectionMethod) : null,
						installer.DetectionScript != null ? new XElement("Script", new XAttribute("Language", installer.DetectionScriptLanguage ?? string.Empty), installer.DetectionScript) : null)),
				new XElement("Requirements", deploymentType.Requirements.Select(x => WriteRule("Rule", x))),
				new XElement("Dependencies", deploymentType.Dependencies.Select(x => WriteRule("DeploymentTypeRule", x))),
				new XElement("Supersedes", deploymentType.Supersedes.Select(x => WriteRule("DeploymentTypeRule", x))));
		}

		private static DeploymentType Read(XElement element)
		{
			var result = new DeploymentType
			{
				Scope = (string)element.Attribute("AuthoringScopeId"),
				Name = (string)element.Attribute("LogicalName"),
				Title = Child(element, "Title"),
				Technology = Child(element, "Technology")
			};
			XElement installer = Element(element, "Installer");
			if (installer != null)
			{
				result.Installer.InstallCommandLine = Child(installer, "InstallCommandLine");
				result.Installer.UninstallCommandLine = Child(installer, "UninstallCommandLine");
				foreach (XElement content in Elements(Element(installer, "Contents"), "Content"))
				{
					var item = new Content { Location = Child(content, "Location") };
					item.Files.AddRange(Elements(content, "File").Select(x => (string)x.Attribute("Name")));
					result.Installer.Contents.Add(item);
				}
				XElement detection = Element(installer, "DetectAction");
				result.Installer.ProductCode = Child(detection, "ProductCode");
				XElement rule = Element(detection, "Rule");
				if (rule != null)
					result.Installer.EnhancedDetectionMethod = new Rule(rule.CreateNavigator(), null, true, true, null);
				XElement script = Element(detection, "Script");
				if (script != null)
				{
					result.Installer.DetectionScript = script.Value;
					result.Installer.DetectionScriptLanguage = (string)script.Attribute("Language");
				}
			}
			result.Requirements.AddRange(Elements(Element(element, "Requirements"), "Rule").Select(x => new Rule(x.CreateNavigator(), null, true, true, null)));
			result.Dependencies.AddRange(Elements(Element(element, "Dependencies"), "DeploymentTypeRule").Select(x => new DeploymentTypeRule(x.CreateNavigator(), null)));
			result.Supersedes.AddRange(Elements(Element(element, "Supersedes"), "DeploymentTypeRule").Select(x => new DeploymentTypeRule(x.CreateNavigator(), null)));
			return result;
		}

		private static XElement WriteRule(string name, Rule rule)
		{
			return new XElement(name,
				rule.Id != null ? new XAttribute("Id", rule.Id) : null,
				new XAttribute("Severity", rule.Severity),
				rule.Annotation != null ? new XElement("Annotation",
					new XElement("DisplayName", new XAttribute("Text", rule.Annotation.DisplayName ?? string.Empty)),
					new XElement("Description", new XAttribute("Text", rule.Annotation.Description ?? string.Empty))) : null,
				rule.Expression != null && rule.Expression.Xml != null ? XElement.Parse(rule.Expression.Xml) : null);
		}

		private static object[] Identity(string scope, string name, int version)
		{
			return new object[] { new XAttribute("AuthoringScopeId", scope ?? string.Empty), new XAttribute("LogicalName", name ?? string.Empty), new XAttribute("Version", version) };
		}

		private static XElement Text(string name, string value)
		{
			return value == null ? null : new XElement(name, value);
		}

		private static XElement Element(XElement parent, string name)
		{
			return parent == null ? null : parent.Elements().FirstOrDefault(x => x.Name.LocalName == name);
		}

		private static IEnumerable<XElement> Elements(XElement parent, string name)
		{
			return parent == null ? Enumerable.Empty<XElement>() : parent.Elements().Where(x => x.Name.LocalName == name);
		}

		private static string Child(XElement parent, string name)
		{
			XElement child = Element(parent, name);
			return child == null ? null : child.Value;
		}
	}
}
