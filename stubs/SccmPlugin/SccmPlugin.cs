// Stand-in for the SCCM deployment plug-in, a part of the product shipped apart from this tree, which the
// controller loads from its Plugins folder like the import plug-ins (id EDFBE09C-E305-4ABF-BEEB-77032335ACB7,
// action Deploy). It reaches the SCCM site of a distribution connection through the SDK's provider client (the
// site stand-in in stubs/ConfigurationManagement): it publishes catalog applications (ApplicationBuilder.cs),
// reads the site's application tree and custom data, imports an application from the site, tests the
// connection, and tells App Portal (AppPortal.cs) of published applications. Only the members the controller's
// distribution tasks call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AdminStudio.ApplicationFramework.Shared.Classes;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.PlatformCore.Core;
using AdminStudio.SCCM.Extension;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;
using Microsoft.ConfigurationManagement.ManagementProvider;
using PluginInfo;

namespace SccmPlugin
{
	public class SccmPlugin : BasePlugin, IDeployPlugin, ISupportPublish, ISupportApplicationTree, ISupportDistributionImport, ISupportTestConnection, ISupportDeploymentCustomData, ISupportAppPortalNotification
	{
		public SccmPlugin()
			: base("System Center Configuration Manager Plugin", "Publishes applications to System Center Configuration Manager",
				new Guid("EDFBE09C-E305-4ABF-BEEB-77032335ACB7"), "1.0", AFActionType.Deploy)
		{
		}

		public override RegisteredPlugin Initialize()
		{
			return new RegisteredPlugin(ID, Name, Description, "sccmplugin.dll", string.Empty, null, PluginVersion, null, true, PluginAction);
		}

		#region Publish

		public IEnumerable<string> CustomDataForPublish()
		{
			return new List<string>();
		}

		/// <summary>
		/// Publishes the application (a new revision when the site already has it) into the target
		/// folder, and says what the site made of it.
		/// </summary>
		public DistributionResult Publish(DeploymentCredentials credentials, IActionData actionData)
		{
			var data = (PublishActionData)actionData;
			TransactionID = data.TransactionID;
			SCCMExtension site = Connect(credentials);
			string scope = "ScopeId_" + site.GetSCCMScopeID();
			var result = new DistributionResult { ApplicationScopeID = scope };

			Application application = new ApplicationBuilder(site, scope, data, result).Build();
			string xml = SccmSerializer.SerializeToString(application);
			string modelName = scope + "/" + application.Name;
			bool published;
			if (SCCMExtensionInterface.ExistInSCCM("Application", application.Name, scope, site))
			{
				published = site.RePublishApplication(xml, modelName);
			}
			else
			{
				string folderPath;
				int folder = SCCMExtensionInterface.GetTargetGroupId(site, string.IsNullOrEmpty(data.TargetGroup) ? "Applications" : data.TargetGroup, out folderPath);
				published = site.PublishApplication(xml, folder, modelName);
			}

			IResultObject stored = published ? site.FindLatest("SMS_Application", application.Name, scope) : null;
			if (stored == null)
			{
				ReportMessage(TransactionMessageType.Error, "The site {0} did not take the application {1}.", credentials.SiteName, application.Title);
				return result;
			}
			result.IsPublishSuccessful = true;
			result.ApplicationID = application.Name;
			result.Version = stored["SDMPackageVersion"].IntegerValue;
			result.CustomID = stored["CI_ID"].StringValue;
			ReportMessage("Published {0} to site {1} as {2}, revision {3}", application.Title, credentials.SiteName, modelName, result.Version);
			return result;
		}

		#endregion

		#region Reading the site

		/// <summary>The site's application folders and applications, as XML.</summary>
		public string ApplicationTree(DeploymentCredentials credentials, BaseActionData actionData)
		{
			TransactionID = actionData.TransactionID;
			SCCMExtension site = Connect(credentials);
			string folderQuery = "SELECT * FROM {0} WHERE ObjectType = " + SCCMExtension.ApplicationObjectType;
			Dictionary<string, int> folderOf = site.Query(string.Format(folderQuery, "SMS_ObjectContainerItem"))
				.GroupBy(x => x["InstanceKey"].StringValue).ToDictionary(x => x.Key, x => x.First()["ContainerNodeID"].IntegerValue);
			IResultObject[] applications = site.Query("SELECT * FROM SMS_Application WHERE IsLatest = 1");
			Func<int, IEnumerable<XElement>> applicationsIn = folder => applications
				.Where(x => (folderOf.ContainsKey(x["ModelName"].StringValue) ? folderOf[x["ModelName"].StringValue] : 0) == folder)
				.Select(x => new XElement("Application", new XAttribute("ID", x["ModelName"].StringValue), new XAttribute("Name", x["LocalizedDisplayName"].StringValue),
					new XAttribute("Version", x["SDMPackageVersion"].IntegerValue), new XAttribute("CI_ID", x["CI_ID"].IntegerValue)));
			return new XElement("Applications", new XAttribute("Server", credentials.Server), new XAttribute("SiteCode", credentials.SiteName),
				site.Query(string.Format(folderQuery, "SMS_ObjectContainerNode")).Select(x => new XElement("Folder",
					new XAttribute("ID", x["ContainerNodeID"].IntegerValue), new XAttribute("Name", x["Name"].StringValue), applicationsIn(x["ContainerNodeID"].IntegerValue))),
				applicationsIn(0)).ToString();
		}

		/// <summary>The site's global conditions and virtual environments, as XML.</summary>
		public string GetDeploymentCustomData(DeploymentCredentials credentials, BaseActionData actionData, Dictionary<string, string> customData)
		{
			TransactionID = actionData.TransactionID;
			SCCMExtension site = Connect(credentials);
			Func<string, string, IEnumerable<XElement>> items = (className, element) => site.Query("SELECT * FROM " + className + " WHERE IsLatest = 1")
				.Select(x => new XElement(element, new XAttribute("ID", x["ModelName"].StringValue), new XAttribute("Name", x["LocalizedDisplayName"].StringValue)));
			return new XElement("CustomData", new XAttribute("SiteCode", credentials.SiteName),
				items("SMS_GlobalCondition", "GlobalCondition"), items("SMS_VirtualEnvironment", "VirtualEnvironment")).ToString();
		}

		public bool TestConnection(DeploymentCredentials credentials, BaseActionData actionData, ref string message)
		{
			var site = new SCCMExtension(SCCMExtensionInterface.GetSccmExtensionBase(credentials));
			if (!site.Connect())
			{
				message = site.ConnectionError;
				return false;
			}
			string siteId = site.GetSCCMScopeID();
			if (string.IsNullOrEmpty(siteId))
			{
				message = "the site's id could not be read";
				return false;
			}
			if (!string.IsNullOrEmpty(credentials.ShareDirectory) && !Directory.Exists(credentials.ShareDirectory))
			{
				message = string.Format("the share {0} cannot be reached", credentials.ShareDirectory);
				return false;
			}
			message = string.Format("site {0}, id {1}", credentials.SiteName, siteId);
			return true;
		}

		#endregion

		#region Import

		/// <summary>
		/// One import item per deployment type of the site's application (named by its model name,
		/// logical name, CI_ID or title): its package file in the content folder, with the ids the
		/// site knows it by.
		/// </summary>
		public IEnumerable<IImportData> Import(DeploymentCredentials credentials, DistributeImportActionData actionData, Func<string, IImportData> createImportData)
		{
			TransactionID = actionData.TransactionID;
			SCCMExtension site = Connect(credentials);
			string id = actionData.ApplicationID;
			IResultObject found = site.Query("SELECT * FROM SMS_Application WHERE IsLatest = 1").FirstOrDefault(x =>
				new[] { x["ModelName"].StringValue, x["LocalizedDisplayName"].StringValue, x["CI_ID"].StringValue }.Contains(id, StringComparer.OrdinalIgnoreCase)
				|| x["ModelName"].StringValue.EndsWith("/" + id, StringComparison.OrdinalIgnoreCase));
			var imported = new List<IImportData>();
			if (found == null)
			{
				ReportMessage(TransactionMessageType.Error, "The site {0} has no application {1}.", credentials.SiteName, id);
				return imported;
			}

			found.Get();
			Application application = SccmSerializer.DeserializeFromString(found["SDMPackageXML"].StringValue, true);
			foreach (DeploymentType deploymentType in application.DeploymentTypes)
			{
				Content content = deploymentType.Installer.Contents.FirstOrDefault(x => x.Files.Any());
				if (content == null)
				{
					ReportMessage(TransactionMessageType.Warning, "The deployment type {0} has no content.", deploymentType.Title);
					continue;
				}
				string file = content.Files.FirstOrDefault(x => x.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)) ?? content.Files.First();
				IImportData data = createImportData(Path.Combine(content.Location, file));
				data.CMApplicationID = application.Name;
				data.CMScopeID = application.Scope;
				data.CMApplicationName = application.Title;
				data.CMApplicationRevision = application.Version;
				data.CMDeploymentID = deploymentType.Name;
				data.CMDeploymentScopeID = deploymentType.Scope;
				data.DisplayedProductName = deploymentType.Title;
				data.InstallCommandLine = deploymentType.Installer.InstallCommandLine;
				data.UninstallCommandLine = deploymentType.Installer.UninstallCommandLine;
				imported.Add(data);
			}
			return imported;
		}

		#endregion

		#region App Portal

		/// <summary>Tells App Portal of a published application; its catalog id goes with the first package.</summary>
		public bool NotifyAppPortal(DeploymentCredentials portalCredentials, IActionData actionData, DistributionResult result, DeploymentCredentials distributionCredentials)
		{
			var data = (PublishActionData)actionData;
			if (portalCredentials == null || result == null || !result.IsPublishSuccessful || !data.PackageData.Any())
			{
				return false;
			}
			IImportData first = data.PackageData.First();
			first.SetImportProperty("CatalogId", AppPortal.Publish(portalCredentials, first.CMApplicationName, result.ApplicationID, result.ApplicationScopeID, distributionCredentials));
			return true;
		}

		/// <summary>Tells App Portal of every application published to the connection.</summary>
		public bool SyncToAppPortal(DeploymentCredentials portalCredentials, PublishActionData actionData, DeploymentCredentials distributionCredentials)
		{
			TransactionID = actionData.TransactionID;
			if (portalCredentials == null)
			{
				ReportMessage(TransactionMessageType.Error, "No service gateway to App Portal is set up.");
				return false;
			}
			foreach (IImportData application in actionData.PackageData)
			{
				string catalogId = AppPortal.Publish(portalCredentials, application.CMApplicationName, application.CMApplicationID, application.CMScopeID, distributionCredentials);
				application.SetImportProperty("CatalogId", catalogId);
				ReportMessage("App Portal catalog item {0}: {1}", catalogId, application.CMApplicationName);
			}
			return actionData.PackageData.Any();
		}

		#endregion

		private static SCCMExtension Connect(DeploymentCredentials credentials)
		{
			var site = new SCCMExtension(SCCMExtensionInterface.GetSccmExtensionBase(credentials));
			if (!site.Connect())
			{
				throw new InvalidOperationException(string.Format("Unable to connect to the SCCM site {0} on {1}: {2}", credentials.SiteName, credentials.Server, site.ConnectionError));
			}
			return site;
		}
	}
}
