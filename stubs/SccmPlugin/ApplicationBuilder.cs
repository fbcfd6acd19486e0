// Part of the SCCM deployment plug-in stand-in (see SccmPlugin.cs): turns a catalog application, as the data
// layer hands it to a publishing plug-in (one import data per deployment type), into SCCM application objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using AdminStudio.SCCM.Extension;
using AdminStudio.Utilities;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using PluginInfo;

namespace SccmPlugin
{
	/// <summary>
	/// Builds the SCCM application of a catalog application: a deployment type per package with
	/// its content (copied to the connection's share), command lines, detection, requirements,
	/// dependencies and supersedence. The global conditions and virtual environments it refers
	/// to are put on the site as it goes. What it made for each catalog object is noted in the
	/// distribution result. Ids the catalog already holds for this site are kept, so publishing
	/// again makes a new revision of the same objects.
	/// </summary>
	internal sealed class ApplicationBuilder
	{
		private readonly SCCMExtension _site;
		private readonly string _scope;
		private readonly PublishActionData _data;
		private readonly DistributionResult _result;

		public ApplicationBuilder(SCCMExtension site, string scope, PublishActionData data, DistributionResult result)
		{
			_site = site;
			_scope = scope;
			_data = data;
			_result = result;
		}

		public Application Build()
		{
			IImportData first = _data.PackageData.First();
			var application = new Application
			{
				Scope = _scope,
				Name = Reuse(first.CMApplicationID, first.CMScopeID) ?? "Application_" + Guid.NewGuid(),
				Title = Either(first.CMApplicationName, first.ProductName),
				Description = Either(first.GetImportProperty("Description"), first.Comments),
				Publisher = Either(first.GetImportProperty("Publisher"), first.Manufacturer),
				SoftwareVersion = Either(first.GetImportProperty("SoftwareVersion"), first.ProductVersion)
			};
			foreach (IImportData package in _data.PackageData)
			{
				DeploymentType deploymentType = BuildDeploymentType(package, first);
				application.DeploymentTypes.Add(deploymentType);
				_result.DeploymentTypeIDs[package.PackageId] = deploymentType.Name;
				_data.AddProcessedResult(package, true, string.Format("{0} is deployment type {1}", package.FileName, deploymentType.Name));
			}
			return application;
		}

		private DeploymentType BuildDeploymentType(IImportData package, IImportData first)
		{
			bool msi = string.Equals(Path.GetExtension(package.FileName), ".msi", StringComparison.OrdinalIgnoreCase);
			var deploymentType = new DeploymentType
			{
				Scope = _scope,
				Name = Reuse(package.CMDeploymentID, first.CMScopeID) ?? "DeploymentType_" + Guid.NewGuid(),
				Title = Either(package.DisplayedProductName, package.ProductName),
				Technology = msi ? "MSI" : "Script"
			};

			Installer installer = deploymentType.Installer;
			installer.Contents.Add(CopyContent(package));
			string file = Path.GetFileName(package.FileName);
			string transforms = package.SupportFiles.Any(x => x.EndsWith(".mst", StringComparison.OrdinalIgnoreCase))
				? string.Format(" TRANSFORMS=\"{0}\"", string.Join(";", package.SupportFiles.Where(x => x.EndsWith(".mst", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName)))
				: string.Empty;
			installer.InstallCommandLine = Either(package.InstallCommandLine, msi ? string.Format("msiexec /i \"{0}\"{1} /qn", file, transforms) : string.Format("\"{0}\"", file));
			installer.UninstallCommandLine = Either(package.UninstallCommandLine, msi ? string.Format("msiexec /x {0} /qn", package.ProductCode) : null);
			SetDetection(installer, package.DetectionMethodGroup, msi ? package.ProductCode : null);

			deploymentType.Requirements.AddRange(package.Requirements.Where(x => x != null).Select(BuildRequirement));
			foreach (IGrouping<string, DependencyHelper> group in package.Dependencies.GroupBy(x => x.GroupName))
			{
				deploymentType.Dependencies.Add(new DeploymentTypeRule("Dependency_" + Guid.NewGuid(), NoncomplianceSeverity.Critical, new Annotation { DisplayName = group.Key },
					Expression("Or", group.OrderBy(x => x.Priority).Select(x => Reference("Required", x.ApplicationScopeID, x.ApplicationID, x.DependencyScopeID, x.DependencyID, new XElement("AutoInstall", x.AutoInstall))))));
			}
			foreach (SupersedenceHelper supersedence in package.Supersedences)
			{
				deploymentType.Supersedes.Add(new DeploymentTypeRule("Supersedence_" + Guid.NewGuid(), NoncomplianceSeverity.None, null,
					Expression("And", new[] { Reference("Replaced", supersedence.ApplicationScopeID, supersedence.ApplicationID, supersedence.SupersedenceScopeID, supersedence.SupersedenceID, new XElement("Uninstall", supersedence.Uninstall)) })));
			}
			// Each environment once a publish, as global conditions are, though every deployment type in it lists it.
			foreach (AppVEnvHelper environment in package.AppvEnvironment.Where(x => !_result.AppVEnvironmentIDs.ContainsKey(x.CatalogID)))
			{
				_result.AppVEnvironmentIDs[environment.CatalogID] = PutVirtualEnvironment(environment);
			}
			return deploymentType;
		}

		/// <summary>
		/// The package and its support files, copied to &lt;share&gt;\&lt;catalog application id&gt;\&lt;catalog
		/// package id&gt; where the site takes content from; without a share, the package's own folder.
		/// </summary>
		private Content CopyContent(IImportData package)
		{
			List<string> files = new[] { package.FileName }.Concat(package.SupportFiles).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
			var content = new Content { Location = Path.GetDirectoryName(package.FileName) };
			if (!string.IsNullOrEmpty(_data.ShareDirectory))
			{
				content.Location = Path.Combine(_data.ShareDirectory, _data.CatalogGroupID.ToString(), package.PackageId.ToString());
				Directory.CreateDirectory(content.Location);
				foreach (string file in files)
				{
					string target = Path.Combine(content.Location, Path.GetFileName(file));
					// A package imported from the site already lies there.
					if (!string.Equals(Path.GetFullPath(file), Path.GetFullPath(target)))
						File.Copy(file, target, true);
				}
			}
			content.Files.AddRange(files.Select(Path.GetFileName));
			return content;
		}

		/// <summary>
		/// A detection script when the catalog has one, else the catalog's detection clauses as one
		/// rule, else the product code.
		/// </summary>
		private static void SetDetection(Installer installer, DetectionMethodGroupHelper detection, string productCode)
		{
			ScriptDetectionMethodHelper script = detection == null ? null : detection.DetectionMethods.OfType<ScriptDetectionMethodHelper>().FirstOrDefault();
			if (script != null)
			{
				installer.DetectionScript = script.ScriptContent;
				installer.DetectionScriptLanguage = script.ScriptType.ToString();
			}
			else if (detection != null && detection.DetectionMethods.Any())
			{
				installer.EnhancedDetectionMethod = new Rule("Detection_" + Guid.NewGuid(), NoncomplianceSeverity.None, null, Expression(DetectionExpression(detection)));
			}
			else
			{
				installer.ProductCode = productCode;
			}
		}

		private static XElement DetectionExpression(object item)
		{
			var group = item as DetectionMethodGroupHelper;
			if (group != null)
			{
				return ExpressionElement(group.ConnectorOperator == ConnectorOperator.Or ? "Or" : "And", group.DetectionMethods.Select(DetectionExpression));
			}

			var method = (DetectionMethodHelper)item;
			XElement setting;
			var msi = method as MsiDetectionMethodHelper;
			var file = method as FileDetectionMethodHelper;
			var registry = method as RegistryDetectionMethodHelper;
			if (msi != null)
				setting = new XElement("MSI", Attribute("ProductCode", msi.MsiProductCode), Attribute("Property", msi.MsiProperty));
			else if (file != null)
				setting = new XElement("File", Attribute("Type", file.FileSystemType), Attribute("Path", file.FileSystemPath), Attribute("Name", file.FileSystemName), Attribute("Property", file.FileSystemProperty), Attribute("Is64Bit", file.Is64BitFile));
			else if (registry != null)
				setting = new XElement("Registry", Attribute("Hive", registry.RegistryHive), Attribute("Key", registry.RegistryKey), Attribute("ValueName", registry.UseDefaultKeyValue ? null : registry.RegistryValueName), Attribute("Is64Bit", registry.Is64BitKey));
			else
				setting = new XElement(method.DetectionType.ToString());
			return method.CheckExistsOnly
				? ExpressionElement("Exists", new[] { setting })
				: ExpressionElement(method.Operator.ToString(), new[] { setting, Constant(method.Value) });
		}

		/// <summary>
		/// A requirement compares a setting with a value: one of the site's global settings, or the
		/// global condition a custom requirement's template is put on the site as.
		/// </summary>
		private Rule BuildRequirement(RequirementHelper requirement)
		{
			var custom = requirement as CustomRequirementHelper;
			XElement setting;
			string name;
			if (custom != null)
			{
				setting = PutGlobalCondition(custom.Template);
				name = custom.Template.Name;
			}
			else
			{
				var disk = requirement as FreeDiskSpaceRequirementHelper;
				setting = new XElement("GlobalSettingReference", new XAttribute("AuthoringScopeId", "GLOBAL"), new XAttribute("LogicalName", requirement.Definition.GetEnumDescription()), disk != null ? Attribute("Drive", disk.Drive) : null);
				name = requirement.Definition.ToString();
			}

			var setting2 = requirement as CustomRequirementSettingHelper;
			if (setting2 != null && setting2.Existential != null)
			{
				string existence = setting2.Existential.ConditionMustExist ? "Exists" : "NotExists";
				return new Rule("Requirement_" + Guid.NewGuid(), NoncomplianceSeverity.None, new Annotation { DisplayName = name + " " + existence }, Expression(ExpressionElement(existence, new[] { setting })));
			}
			return new Rule("Requirement_" + Guid.NewGuid(), NoncomplianceSeverity.None, new Annotation { DisplayName = string.Format("{0} {1} {2}", name, requirement.Operator, requirement.Value) },
				Expression(ExpressionElement(requirement.Operator.ToString(), new[] { setting, Constant(requirement.Value) })));
		}

		/// <summary>
		/// Puts the template on the site as a global condition (a new revision when the catalog
		/// already knows its id there), and refers to it.
		/// </summary>
		private XElement PutGlobalCondition(CustomRequirementTemplateHelper template)
		{
			string logicalName;
			if (!_result.CustomRequirementTemplateMetaDataIDs.TryGetValue(template.Id, out logicalName))
			{
				string scope = template.CMScopeId == null ? null : template.CMScopeId.Split('|')[0];
				logicalName = Reuse(template.LogicalName, scope) ?? "GlobalCondition_" + Guid.NewGuid();
				PutSdmObject("SMS_GlobalCondition", logicalName, new XElement("DesiredConfigurationDigest", new XElement("GlobalSettings", Identity(logicalName),
					new XElement("Title", template.Name), new XElement("Description", template.Description ?? string.Empty), Describe(template.CustomRequirement))));
				_result.CustomRequirementTemplateMetaDataIDs[template.Id] = logicalName;
			}
			return new XElement("GlobalSettingReference", new XAttribute("AuthoringScopeId", _scope), new XAttribute("LogicalName", logicalName));
		}

		private string PutVirtualEnvironment(AppVEnvHelper environment)
		{
			string logicalName = Reuse(environment.AppVEnvID, environment.ScopeID) ?? "VirtualEnvironment_" + Guid.NewGuid();
			PutSdmObject("SMS_VirtualEnvironment", logicalName, new XElement("AppMgmtDigest", new XElement("VirtualEnvironment", Identity(logicalName),
				new XElement("Title", environment.GroupName), new XElement("Description", environment.Description ?? string.Empty),
				new XElement("Groups", (environment.AppVEnvironment ?? new List<AppVEnvGroupHelper>()).OrderBy(x => x.Order).Select(group => new XElement("Group",
					Attribute("Name", group.GroupName), Attribute("Order", group.Order),
					(group.AppVDeploymentTypes ?? new List<AppVEnvGroupObjectHelper>()).OrderBy(x => x.Order).Select(x => new XElement("DeploymentTypeReference",
						Attribute("ApplicationAuthoringScopeId", x.ScopeID), Attribute("ApplicationLogicalName", x.ApplicationID), Attribute("LogicalName", x.DeploymentID)))))))));
			return logicalName;
		}

		private void PutSdmObject(string className, string logicalName, XElement definition)
		{
			IResultObject instance = _site.FindLatest(className, logicalName, _scope);
			if (instance == null)
				instance = _site.Connection.CreateInstance(className);
			else
				instance.Get();
			instance["SDMPackageXML"].StringValue = definition.ToString();
			instance.Put();
		}

		/// <summary>The id the catalog holds, when it was made on this site.</summary>
		private string Reuse(string id, string scope)
		{
			return !string.IsNullOrEmpty(id) && string.Equals(scope, _scope, StringComparison.OrdinalIgnoreCase) ? id : null;
		}

		private object[] Identity(string logicalName)
		{
			return new object[] { new XAttribute("AuthoringScopeId", _scope), new XAttribute("LogicalName", logicalName), new XAttribute("Version", 1) };
		}

		private static XElement Reference(string desiredState, string applicationScope, string application, string deploymentTypeScope, string deploymentType, XElement option)
		{
			return new XElement("DeploymentTypeIntentExpression", new XAttribute("DesiredState", desiredState),
				new XElement("DeploymentTypeApplicationReference", Attribute("AuthoringScopeId", applicationScope), Attribute("LogicalName", application)),
				new XElement("DeploymentTypeReference", Attribute("AuthoringScopeId", deploymentTypeScope), Attribute("LogicalName", deploymentType)),
				option);
		}

		/// <summary>A setting template as XML: its simple properties as attributes, the rest as child elements.</summary>
		private static XElement Describe(object value)
		{
			if (value == null)
				return null;
			var element = new XElement(XmlConvert.EncodeLocalName(value.GetType().Name));
			foreach (PropertyInfo property in value.GetType().GetProperties().Where(x => x.GetIndexParameters().Length == 0))
			{
				object item = property.GetValue(value, null);
				if (item == null)
					continue;
				if (item is string || item.GetType().IsPrimitive || item.GetType().IsEnum)
					element.SetAttributeValue(property.Name, item);
				else if (item is IEnumerable)
					element.Add(new XElement(property.Name, ((IEnumerable)item).Cast<object>().Select(Describe)));
				else
					element.Add(new XElement(property.Name, Describe(item)));
			}
			return element;
		}

		private static ExpressionBase Expression(XElement expression)
		{
			return new ExpressionBase(expression.ToString());
		}

		private static ExpressionBase Expression(string op, IEnumerable<XElement> operands)
		{
			return Expression(ExpressionElement(op, operands));
		}

		private static XElement ExpressionElement(string op, IEnumerable<XElement> operands)
		{
			return new XElement("Expression", new XElement("Operator", op), new XElement("Operands", operands));
		}

		private static XElement Constant(string value)
		{
			return new XElement("ConstantValue", new XAttribute("Value", value ?? string.Empty));
		}

		private static XAttribute Attribute(string name, object value)
		{
			return value == null ? null : new XAttribute(name, value);
		}

		private static string Either(string value, string fallback)
		{
			return string.IsNullOrEmpty(value) ? fallback : value;
		}
	}
}
