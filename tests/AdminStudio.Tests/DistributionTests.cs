using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AdminStudio.ApplicationFramework.Controller;
using AdminStudio.ApplicationFramework.Controller.Tasks;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.ApplicationFramework.Events;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.PlatformCore.Core;
using AdminStudio.SCCM.Extension;
using AdminStudio.SCCM.Integration;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using DevExpress.Data.Filtering;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;
using PluginInfo;
using Xunit;

namespace AdminStudio.Tests
{
	/// <summary>
	/// A catalog with an application of two MSI packages (the first with a free disk space
	/// requirement and a global condition), an SCCM connection "Site1" to the site stand-in of
	/// this machine, and the controller with the plug-ins of its Plugins folder. The application
	/// is published once, the first time a test needs it.
	/// </summary>
	public sealed class DistributionFixture : IDisposable
	{
		public static readonly Guid SccmPluginID = new Guid("EDFBE09C-E305-4ABF-BEEB-77032335ACB7");
		readonly Lazy<Receipt> _published;

		public DistributionFixture()
		{
			Folder = Path.Combine(Path.GetTempPath(), "DistributionTests." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Folder, "share"));
			Environment.SetEnvironmentVariable("ADMINSTUDIO_RUN", Folder);
			Catalog = new CatalogFixture();
			Controller = new AFController();
			Controller.UpdatePluginType(Catalog.Connection);
			DataLayer = new CatalogDataLayer(Catalog.Connection);
			int pluginRow = DataLayer.Execute<int>(uow => uow.FindObject<ASCMSupportedPackageTypes>(new BinaryOperator("PluginID", SccmPluginID)).Oid);
			DataLayer.CreateDistributionConnection(Catalog.Connection, "Site1", pluginRow, "localhost", "PS1", Path.Combine(Folder, "share"),
				new AuthenticationDetail(false, "admin", "secret"), new AuthenticationDetail(true, null, null));
			CreateApplication();
			_published = new Lazy<Receipt>(() => Run(RequestType.Deployment, new DeploymentData { ApplicationID = ApplicationGroup.ToString(), ConnectionName = "Site1", TargetGroup = "Demo" }));
		}

		public string Folder { get; }

		public CatalogFixture Catalog { get; }

		public AFController Controller { get; }

		public CatalogDataLayer DataLayer { get; }

		public int ApplicationGroup { get; private set; }

		public List<int> Packages { get; } = new List<int>();

		public Receipt Published => _published.Value;

		/// <summary>
		/// Runs the controller's task for the request with the plug-in of the request's connection,
		/// as the controller does once the plug-in's licence is accepted.
		/// </summary>
		public Receipt Run(RequestType kind, IDeploymentData data)
		{
			var client = new ClientAFInterface(kind, Catalog.Connection);
			Receipt receipt = client.CreateReceipt(data, Catalog.Connection);
			AFController.Manager.TrackChildReceipts(receipt);
			var task = (BaseTask)typeof(AFController).GetMethod("CreateTask", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { client, receipt });
			Assert.True(task.ReadyTask());
			Tuple<Guid, int> connectionPlugin = DataLayer.GetPluginIDForConnection(data.ConnectionName);
			AvailablePlugins plugin = Controller.AvailablePlugins.Single(x => x.ID == connectionPlugin.Item1);
			Assert.True(task.SupportedPlugin(plugin));
			BasePlugin instance = plugin.GetInstance(Controller);
			instance.PluginConnectionID = connectionPlugin.Item2;
			task.RunTask(instance, plugin);
			return client.Request.Receipt;
		}

		/// <summary>The SMS provider of a site on this machine.</summary>
		public static SCCMExtension Site(string siteCode)
		{
			var site = new SCCMExtension(SCCMExtensionInterface.GetSccmExtensionBase(new DeploymentCredentials("Site", "localhost", "admin", "secret", siteCode, null, null)));
			Assert.True(site.Connect());
			return site;
		}

		void CreateApplication()
		{
			DataLayer.ExecuteInTransaction(uow =>
			{
				var group = new ASCMGroups(uow) { GroupName = "Demo Suite" };
				group.SetGroupAsApplication();
				uow.FlushChanges();
				ApplicationGroup = group.RowID;
				new ASCMGroupPackages(uow) { ParentGroupCode = DataLayer.GetApplicationRootID(), MemberGroupCode = group.RowID, PkgRowID_ = 0 };
				var msiType = uow.FindObject<ASCMSupportedPackageTypes>(new BinaryOperator("PluginID", new Guid("D0CC83B7-2B04-438f-8F8F-0C57D6B3AB1B")));
				foreach (string name in new[] { "AppOne", "AppTwo" })
				{
					string file = Path.Combine(Folder, name + ".msi");
					File.WriteAllText(file, name);
					var package = new ASCMPackage(uow)
					{
						FileName = file, OriginalMsiFileName = name + ".msi", ProductName = name, DisplayedProductName = name, Manufacturer = "Demo Corp", ProductVersion = "1.0",
						ProductCode = "{11111111-0000-0000-0000-00000000000" + (Packages.Count + 1) + "}", Flags = PackageType.eptMSI, PkgType = msiType
					};
					uow.FlushChanges();
					Packages.Add(package.RowID);
					new ASCMGroupPackages(uow) { ParentGroupCode = group.RowID, PkgRowID_ = package.RowID, MemberGroupCode = -1 };
				}
				return true;
			});
			foreach (int package in Packages)
				Assert.Equal(SccmCatalogOperations.Success, new SccmCatalogOperations().ImportAppModelFromPackage(ApplicationGroup, package, Catalog.Connection.NoProviderConnectionString, true, "Site1"));

			DataLayer.ExecuteInTransaction(uow =>
			{
				var deploymentType = uow.FindObject<ASCMDeploymentType>(new BinaryOperator("Package.RowID", Packages[0]));
				ASCMRequirement.CreateRequirement(uow, deploymentType.Package, deploymentType, new FreeDiskSpaceRequirementHelper(RequirementDefinition.FreeDiskSpace, ASExpressionOperator.GreaterEquals, "500", "C:"));
				var condition = new ASCMCustomRequirementTemplateMetaData(uow)
				{
					Name = "Demo licensed", ConditionType = ConditionType.Setting, SettingType = SettingType.Registryvalue, DataType = DataType.String,
					CustomRequirementTemplate = new ASCMRegistryRequirementTemplate(uow) { Hive = "HKEY_LOCAL_MACHINE", Key = @"Software\Demo", Value = "Licence" }
				};
				new ASCMRequirement(uow) { Package = deploymentType.Package, DeploymentType = deploymentType, Category = "Custom", CustomRequirementTemplate = condition, RuleType = RuleType.Value, Operator = ASExpressionOperator.IsEquals, Value = "OK" };
				return true;
			});
		}

		public void Dispose()
		{
			Controller.StopController();
			Catalog.Dispose();
			Directory.Delete(Folder, true);
		}
	}

	public class DistributionTests : IClassFixture<DistributionFixture>
	{
		readonly DistributionFixture _fixture;

		public DistributionTests(DistributionFixture fixture)
		{
			_fixture = fixture;
		}

		ApplicationDeploymentInfo Deployment => _fixture.DataLayer.GetApplicationDeploymentInfo("Site1").Single(x => x.groupId == _fixture.ApplicationGroup);

		[Fact]
		public void PublishedApplicationIsOnTheSiteAndItsDeploymentInTheCatalog()
		{
			Assert.Equal(TransactionState.Succeeded, _fixture.Published.State);
			ApplicationDeploymentInfo deployment = Deployment;
			SCCMExtension site = DistributionFixture.Site("PS1");
			string model;
			Application application = SccmSerializer.DeserializeFromString(site.GetApplicationXML(deployment.appId, deployment.scopeId, false, out model), true);
			Assert.Equal("Demo Suite", application.Title);
			Assert.Equal(new[] { "AppOne", "AppTwo" }, application.DeploymentTypes.Select(x => x.Title));

			// Each package's deployment type is recorded under the id the site knows it by, and
			// its file is where the site takes content from.
			List<string> recorded = _fixture.DataLayer.Execute(uow => _fixture.Packages.Select(id =>
				uow.FindObject<ASCMPackageDeployment>(new BinaryOperator("Package", id)).DeploymentID).ToList());
			Assert.Equal(application.DeploymentTypes.Select(x => x.Name), recorded);
			Content content = application.DeploymentTypes[0].Installer.Contents.Single();
			Assert.True(File.Exists(Path.Combine(content.Location, "AppOne.msi")));
			Assert.NotNull(application.DeploymentTypes[0].Installer.EnhancedDetectionMethod);

			// The requirement on free disk space, and the one on the global condition the site
			// now holds under the name the catalog records.
			string condition = _fixture.DataLayer.Execute(uow => uow.FindObject<ASCMCustomRequirementDeployment>(null).LogicalName);
			Assert.NotNull(site.FindLatest("SMS_GlobalCondition", condition, deployment.scopeId));
			Assert.Contains(application.DeploymentTypes[0].Requirements, x => x.Expression.Xml.Contains("FreeDiskSpace"));
			Assert.Contains(application.DeploymentTypes[0].Requirements, x => x.Expression.Xml.Contains(condition));

			// Publishing again makes the next revision of the same application and condition.
			Assert.Equal(TransactionState.Succeeded, _fixture.Run(RequestType.Deployment, new DeploymentData { ApplicationID = _fixture.ApplicationGroup.ToString(), ConnectionName = "Site1" }).State);
			Assert.Equal(deployment.appId, Deployment.appId);
			Assert.Equal(deployment.revision + 1, Deployment.revision);
			Assert.Equal(condition, _fixture.DataLayer.Execute(uow => uow.FindObject<ASCMCustomRequirementDeployment>(null).LogicalName));
		}

		[Fact]
		public void TreeOfTheSiteComesBackAsData()
		{
			Assert.Equal(TransactionState.Succeeded, _fixture.Published.State);
			Receipt receipt = _fixture.Run(RequestType.Connector, new DeploymentData { ConnectionName = "Site1" });

			Assert.Equal(TransactionState.Succeeded, receipt.State);
			XElement tree = XElement.Parse(receipt.GetAllMessages().Single(x => x.Type == TransactionMessageType.Data).Text);
			XElement folder = tree.Elements("Folder").Single(x => (string)x.Attribute("Name") == "Demo");
			Assert.Contains(folder.Elements("Application"), x => (string)x.Attribute("ID") == Deployment.scopeId + "/" + Deployment.appId && (string)x.Attribute("Name") == "Demo Suite");
		}

		[Fact]
		public void ImportFromTheSiteHandsItsPackagesToTheCatalogImport()
		{
			Assert.Equal(TransactionState.Succeeded, _fixture.Published.State);
			var items = new List<IImportData>();
			EventNexus.EventDelegate<DistributionDoPluginImportEventArgs> collect = (sender, e) => items.AddRange(e.Items);
			EventNexus.Subscribe(collect);
			try
			{
				_fixture.Run(RequestType.DistributionImport, new DeploymentImportItem { ApplicationID = Deployment.appId, TargetASGroupPath = "Applications", ConnectionName = "Site1" });
			}
			finally
			{
				EventNexus.Unsubscribe(collect);
			}

			Assert.Equal(new[] { "AppOne.msi", "AppTwo.msi" }, items.Select(x => Path.GetFileName(x.FileName)));
			Assert.All(items, x => Assert.True(File.Exists(x.FileName)));
			Assert.All(items, x => Assert.Equal(Deployment.appId, x.CMApplicationID));
			Assert.All(items, x => Assert.Equal("Site1", x.SystemConnectionName));
			List<string> recorded = _fixture.DataLayer.Execute(uow => _fixture.Packages.Select(id =>
				uow.FindObject<ASCMPackageDeployment>(new BinaryOperator("Package", id)).DeploymentID).ToList());
			Assert.Equal(recorded, items.Select(x => x.CMDeploymentID));
		}

		[Fact]
		public void ApplicationXmlFromOneSiteMakesANewApplicationOnAnother()
		{
			Assert.Equal(TransactionState.Succeeded, _fixture.Published.State);
			SCCMExtension source = DistributionFixture.Site("PS1");
			string model;
			string file = Path.Combine(_fixture.Folder, "application.xml");
			File.WriteAllText(file, source.GetApplicationXML(Deployment.appId, Deployment.scopeId, false, out model));

			// The steps of Invoke-ASCreateApplicationFromSCCMXML: on the site it came from the
			// application exists under its logical name; elsewhere it is published under new
			// logical names into the target folder.
			string xml = File.ReadAllText(file);
			Application original = SccmSerializer.DeserializeFromString(xml, true);
			Assert.True(SCCMExtensionInterface.ExistInSCCM("Application", original.Name, Deployment.scopeId, source));
			SCCMExtension target = DistributionFixture.Site("PS2");
			string installPath;
			int folder = SCCMExtensionInterface.GetTargetGroupId(target, "Copies", out installPath);
			string scope = "ScopeId_" + target.GetSCCMScopeID();
			Assert.False(SCCMExtensionInterface.ExistInSCCM("Application", original.Name, scope, target));
			string newName = "Application_" + Guid.NewGuid();
			string newDeploymentType = "DeploymentType_" + Guid.NewGuid();
			xml = xml.Replace(original.Name, newName).Replace(original.DeploymentTypes[0].Name, newDeploymentType);
			Assert.True(target.PublishApplication(xml, folder, scope + "/" + newName));

			Application copy = SccmSerializer.DeserializeFromString(target.GetApplicationXML(newName, scope, false, out model), true);
			Assert.Equal(scope + "/" + newName, model);
			Assert.Equal(original.Title, copy.Title);
			Assert.Equal(new[] { newDeploymentType, original.DeploymentTypes[1].Name }, copy.DeploymentTypes.Select(x => x.Name));
			Assert.Equal(original.DeploymentTypes[0].Requirements.Count, copy.DeploymentTypes[0].Requirements.Count);
			Assert.Contains(target.Query("SELECT * FROM SMS_ObjectContainerItem WHERE ContainerNodeID = " + folder), x => x["InstanceKey"].StringValue == model);
		}
	}
}
