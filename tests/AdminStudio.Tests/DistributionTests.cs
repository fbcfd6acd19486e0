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
using AdminStudio.Platform.Core;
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
	/// The host started, with catalog "Distribution" built behind the licence; an application "App
	/// One" of two imported MSI packages (the first with a free disk space requirement, one on a
	/// global condition and detection rules), and an SCCM connection "Site1" to the site stand-in
	/// of this machine, kept under the host's run folder. The application is published once, the
	/// first time a test needs it.
	/// </summary>
	public sealed class DistributionFixture : IDisposable
	{
		public static readonly Guid SccmPluginID = new Guid("EDFBE09C-E305-4ABF-BEEB-77032335ACB7");
		const string Xsi = "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"";
		readonly Lazy<Receipt> _published;

		public DistributionFixture()
		{
			Host = new HostFixture();
			Environment.SetEnvironmentVariable("ADMINSTUDIO_RUN", Host.RunFolder);
			Connection = BehindLicence.BuildCatalog(Host, "Distribution");
			DataLayer = new CatalogDataLayer(Connection);
			string share = Directory.CreateDirectory(Path.Combine(Host.RunFolder, "share")).FullName;
			int pluginRow = DataLayer.Execute<int>(uow => uow.FindObject<ASCMSupportedPackageTypes>(new BinaryOperator("PluginID", SccmPluginID)).Oid);
			Assert.True(DataLayer.CreateDistributionConnection(Connection, "Site1", pluginRow, "localhost", "PS1", share,
				new AuthenticationDetail(false, "admin", "secret"), new AuthenticationDetail(true, null, null)));

			string folder = Directory.CreateDirectory(Path.Combine(Host.RunFolder, "packages")).FullName;
			Packages.Add(BehindLicence.Import(Connection, PluginTests.BuildMsi(folder, "AppOne.msi", "App One", "1.0", "{4B1E2C3D-0000-4000-8000-000000000001}"), "Apps").PackageID);
			Packages.Add(BehindLicence.Import(Connection, PluginTests.BuildMsi(folder, "AppTwo.msi", "App Two", "2.0", "{4B1E2C3D-0000-4000-8000-000000000002}"), "Apps\\App One").PackageID);
			ApplicationGroup = DataLayer.Execute<int>(uow => uow.GetObjectByKey<ASCMPackage>(Packages[1]).ParentApplications.Single().GroupID);

			var calls = new ApplicationInterface(Connection.NoProviderConnectionString);
			Assert.Equal("True", calls.SetGlobalCondition(File(folder, "conditions.xml", "<ArrayOfCustomRequirementTemplateHelper " + Xsi + "><CustomRequirementTemplateHelper><Name>App One licensed</Name>" +
				"<CustomRequirement xsi:type=\"RegistryValueRequirementTemplate\"><Hive>HKEY_LOCAL_MACHINE</Hive><Key>SOFTWARE\\App One</Key><Value>Licence</Value><DataType>String</DataType></CustomRequirement>" +
				"</CustomRequirementTemplateHelper></ArrayOfCustomRequirementTemplateHelper>")));
			Assert.Equal("True", calls.SetAppModelData(Packages[0], "Requirement", File(folder, "requirements.xml", "<ArrayOfRequirementHelper " + Xsi + ">" +
				"<RequirementHelper xsi:type=\"FreeDiskSpaceRequirementHelper\"><Value>500</Value><Operator>GreaterEquals</Operator><Definition>FreeDiskSpace</Definition><Category>Device</Category><Drive>C:</Drive></RequirementHelper>" +
				"<RequirementHelper xsi:type=\"CustomRequirementSettingHelper\"><Value>OK</Value><Operator>IsEquals</Operator><Category>Custom</Category><TemplateName>App One licensed</TemplateName></RequirementHelper>" +
				"</ArrayOfRequirementHelper>")));
			// Detection rules set on the imported package, after the product code rule its import set.
			Assert.Equal("True", calls.SetAppModelData(Packages[0], "DetectionMethod", File(folder, "detection.xml", "<DetectionMethodGroupHelper " + Xsi + "><ConnectorOperator>And</ConnectorOperator><DetectionMethods>" +
				"<anyType xsi:type=\"RegistryDetectionMethodHelper\"><DetectionType>Registry</DetectionType><CheckExistsOnly>true</CheckExistsOnly><RegistryKey>SOFTWARE\\App One</RegistryKey><RegistryHive>LocalMachine</RegistryHive></anyType>" +
				"<anyType xsi:type=\"FileDetectionMethodHelper\"><DetectionType>FileSystem</DetectionType><Connector>And</Connector><CheckExistsOnly>true</CheckExistsOnly><FileSystemName>app.exe</FileSystemName><FileSystemPath>%ProgramFiles%\\App One</FileSystemPath></anyType>" +
				"</DetectionMethods></DetectionMethodGroupHelper>")));
			_published = new Lazy<Receipt>(() => Run(RequestType.Deployment, new DeploymentData { ApplicationID = ApplicationGroup.ToString(), ConnectionName = "Site1", TargetGroup = "Demo" }));
		}

		public HostFixture Host { get; }

		public FNConnectionInfo Connection { get; }

		public CatalogDataLayer DataLayer { get; }

		public int ApplicationGroup { get; }

		public List<int> Packages { get; } = new List<int>();

		public Receipt Published => _published.Value;

		/// <summary>
		/// Runs the controller's task for the request with the plug-in of the request's connection,
		/// as StartDistributionTask starts it once the plug-in's licence is accepted.
		/// </summary>
		public Receipt Run(RequestType kind, IDeploymentData data)
		{
			var client = new ClientAFInterface(kind, Connection);
			Receipt receipt = client.CreateReceipt(data, Connection);
			AFController.Manager.TrackChildReceipts(receipt);
			var task = (BaseTask)typeof(AFController).GetMethod("CreateTask", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { client, receipt });
			Assert.True(task.ReadyTask());
			Tuple<Guid, int> connectionPlugin = DataLayer.GetPluginIDForConnection(data.ConnectionName);
			AvailablePlugins plugin = BehindLicence.Controller.AvailablePlugins.Single(x => x.ID == connectionPlugin.Item1);
			Assert.True(task.SupportedPlugin(plugin));
			BasePlugin instance = plugin.GetInstance(BehindLicence.Controller);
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

		static string File(string folder, string name, string text)
		{
			string path = Path.Combine(folder, name);
			System.IO.File.WriteAllText(path, text);
			return path;
		}

		public void Dispose()
		{
			Host.Dispose();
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
			Assert.Equal("App One", application.Title);
			Assert.Equal(new[] { "App One", "App Two" }, application.DeploymentTypes.Select(x => x.Title));

			// Each package's deployment type is recorded under the id the site knows it by, and
			// its file is where the site takes content from.
			List<string> recorded = _fixture.DataLayer.Execute(uow => _fixture.Packages.Select(id =>
				uow.FindObject<ASCMPackageDeployment>(new BinaryOperator("Package", id)).DeploymentID).ToList());
			Assert.Equal(application.DeploymentTypes.Select(x => x.Name), recorded);
			Content content = application.DeploymentTypes[0].Installer.Contents.Single();
			Assert.True(File.Exists(Path.Combine(content.Location, "AppOne.msi")));
			// The product code rule of the import and the rules set after it, joined with And.
			XElement detection = XElement.Parse(application.DeploymentTypes[0].Installer.EnhancedDetectionMethod.Expression.Xml);
			Assert.Equal("And: MSI Registry File", detection.Element("Operator").Value + ":" + string.Concat(detection.Element("Operands").Elements().Select(x => " " + x.Element("Operands").Elements().First().Name)));

			// The requirement on free disk space, and the one on the global condition the site
			// now holds under the name the catalog records.
			string condition = _fixture.DataLayer.Execute(uow => uow.FindObject<ASCMCustomRequirementDeployment>(null).LogicalName);
			Assert.NotNull(site.FindLatest("SMS_GlobalCondition", condition, deployment.scopeId));
			Assert.Contains(application.DeploymentTypes[0].Requirements, x => x.Expression.Xml.Contains("FreeDiskSpace"));
			Assert.Contains(application.DeploymentTypes[0].Requirements, x => x.Expression.Xml.Contains(condition));

			// Publishing again makes the next revision of the same application and condition, and
			// puts an App-V environment of both deployment types, set in between, on the site once.
			string environment = Path.Combine(_fixture.Host.RunFolder, "appv.xml");
			File.WriteAllText(environment, "<ArrayOfAppVEnvHelper><AppVEnvHelper><GroupName>Finance</GroupName><AppVEnvironment><AppVEnvGroupHelper><GroupName>Office</GroupName><Order>1</Order><AppVDeploymentTypes>" +
				string.Concat(_fixture.Packages.Select(id => "<AppVEnvGroupObjectHelper><Order>" + id + "</Order><CatalogDeploymentID>" + id + "</CatalogDeploymentID></AppVEnvGroupObjectHelper>")) +
				"</AppVDeploymentTypes></AppVEnvGroupHelper></AppVEnvironment></AppVEnvHelper></ArrayOfAppVEnvHelper>");
			Assert.Equal("True", new ApplicationInterface(_fixture.Connection.NoProviderConnectionString).SetAppVServerEnvironment(environment));
			Assert.Equal(TransactionState.Succeeded, _fixture.Run(RequestType.Deployment, new DeploymentData { ApplicationID = _fixture.ApplicationGroup.ToString(), ConnectionName = "Site1" }).State);
			Assert.Equal(deployment.appId, Deployment.appId);
			Assert.Equal(deployment.revision + 1, Deployment.revision);
			Assert.Equal(condition, _fixture.DataLayer.Execute(uow => uow.FindObject<ASCMCustomRequirementDeployment>(null).LogicalName));
			Assert.Single(site.Query("SELECT * FROM SMS_VirtualEnvironment"));
		}

		[Fact]
		public void PublishedApplicationIsSyncedToAppPortal()
		{
			Assert.Equal(TransactionState.Succeeded, _fixture.Published.State);
			Assert.Equal("True", new ApplicationInterface(_fixture.Connection.NoProviderConnectionString).SetFSGConnection("http://localhost", "token", "https://fnms.example/suite"));
			Receipt receipt = _fixture.Run(RequestType.SyncToAppPortal, new DeploymentData { ConnectionName = "Site1" });
			Assert.Equal(TransactionState.Succeeded, receipt.State);
			Assert.Contains(receipt.GetAllMessages(), x => x.Text.StartsWith("App Portal catalog item ") && x.Text.EndsWith(": App One"));

			// An application with no stored Welrotec identifier is synced too.
			Assert.True(_fixture.DataLayer.ExecuteInTransaction(uow =>
			{
				uow.FindObject<ASCMApplication>(new BinaryOperator("Group_", _fixture.ApplicationGroup)).Properties.Single(x => x.Property.Name == "FID").Value = null;
				return true;
			}));
			receipt = _fixture.Run(RequestType.SyncToAppPortal, new DeploymentData { ConnectionName = "Site1" });
			Assert.Equal(TransactionState.Succeeded, receipt.State);
			Assert.Contains(receipt.GetAllMessages(), x => x.Text.StartsWith("App Portal catalog item ") && x.Text.EndsWith(": App One"));
		}

		[Fact]
		public void TreeOfTheSiteComesBackAsData()
		{
			Assert.Equal(TransactionState.Succeeded, _fixture.Published.State);
			Receipt receipt = _fixture.Run(RequestType.Connector, new DeploymentData { ConnectionName = "Site1" });

			Assert.Equal(TransactionState.Succeeded, receipt.State);
			XElement tree = XElement.Parse(receipt.GetAllMessages().Single(x => x.Type == TransactionMessageType.Data).Text);
			XElement folder = tree.Elements("Folder").Single(x => (string)x.Attribute("Name") == "Demo");
			Assert.Contains(folder.Elements("Application"), x => (string)x.Attribute("ID") == Deployment.scopeId + "/" + Deployment.appId && (string)x.Attribute("Name") == "App One");
		}

		[Fact]
		public void ImportFromTheSiteBringsItsPackagesBackIntoTheCatalog()
		{
			Assert.Equal(TransactionState.Succeeded, _fixture.Published.State);
			List<string> deploymentTypes = _fixture.DataLayer.Execute(uow => _fixture.Packages.Select(id =>
				uow.FindObject<ASCMPackageDeployment>(new BinaryOperator("Package", id)).DeploymentID).ToList());
			// The imports the task hands to the controller start as the controller starts them
			// once their licence check passed.
			var items = new List<IImportData>();
			EventNexus.EventDelegate<DistributionDoPluginImportEventArgs> start = (sender, e) =>
			{
				items.AddRange(e.Items);
				foreach (IClientRequest request in e.ClientRequest)
					Assert.NotEmpty(BehindLicence.Start(BehindLicence.Take(request)).ToList());
			};
			EventNexus.Subscribe(start);
			Receipt receipt;
			try
			{
				receipt = _fixture.Run(RequestType.DistributionImport, new DeploymentImportItem { ApplicationID = Deployment.appId, TargetASGroupPath = "Apps", ConnectionName = "Site1" });
			}
			finally
			{
				EventNexus.Unsubscribe(start);
				// The tests the imports queued after themselves are left unrun.
				BehindLicence.RunQueuedImports();
			}

			Assert.Equal(TransactionState.Succeeded, receipt.State);
			Assert.Equal(deploymentTypes, items.Select(x => x.CMDeploymentID));
			Assert.All(items, x => Assert.Equal(Deployment.appId, x.CMApplicationID));
			// Each deployment type the catalog holds is imported again from the site's content.
			Assert.Equal(_fixture.Packages, receipt.ChildReceipts.Select(x => x.PackageID));
			Assert.Equal(items.Select(x => x.FileName), _fixture.DataLayer.Execute(uow => _fixture.Packages.Select(id => uow.GetObjectByKey<ASCMPackage>(id).FileName).ToList()));
		}

		[Fact]
		public void ApplicationXmlFromOneSiteMakesANewApplicationOnAnother()
		{
			Assert.Equal(TransactionState.Succeeded, _fixture.Published.State);
			SCCMExtension source = DistributionFixture.Site("PS1");
			string model;
			string file = Path.Combine(_fixture.Host.RunFolder, "application.xml");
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
