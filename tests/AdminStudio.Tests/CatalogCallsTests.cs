using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.Platform.Core;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;
using Xunit;

namespace AdminStudio.Tests
{
	/// <summary>
	/// A catalog with MSI packages, each under an application of its own with one deployment type,
	/// as an import leaves them, and the calls the cmdlets make on it.
	/// </summary>
	public sealed class CatalogCallsFixture : IDisposable
	{
		public CatalogCallsFixture()
		{
			Catalog = new CatalogFixture();
			Folder = Path.Combine(Path.GetTempPath(), "CatalogCalls." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
		}

		public CatalogFixture Catalog { get; }

		public string Folder { get; }

		/// <summary>The interface the cmdlets create, on the settings' connection string without its provider.</summary>
		public ApplicationInterface Interface
		{
			get { return new ApplicationInterface(Catalog.Server.ConnectionString("Demo").Substring("PROVIDER=SQLNCLI11;".Length)); }
		}

		public CatalogDataLayer DataLayer
		{
			get { return new CatalogDataLayer(Catalog.Connection); }
		}

		/// <summary>Adds an MSI package under a new application; gives the package id and the application id.</summary>
		public int AddPackage(string name, out int applicationId)
		{
			var dataLayer = DataLayer;
			int root = dataLayer.GetApplicationRootID(), packageId = 0, groupId = 0;
			Assert.True(dataLayer.ExecuteInTransaction(uow =>
			{
				var group = new ASCMGroups(uow) { GroupName = name };
				group.SetGroupAsApplication();
				var package = new ASCMPackage(uow) { ProductName = name, ProductCode = "{" + Guid.NewGuid().ToString().ToUpper() + "}", Flags = PackageType.eptMSI };
				uow.FlushChanges();
				new ASCMGroupPackages(uow) { ParentGroupCode = root, PkgRowID_ = 0, MemberGroupCode = group.RowID };
				new ASCMGroupPackages(uow) { ParentGroupCode = group.RowID, PkgRowID_ = package.RowID, MemberGroupCode = -1 };
				var application = new ASCMApplication(uow) { Group_ = group, Name = name, Version = 1 };
				new ASCMDeploymentType(uow) { Application = application, Package = package, Installer = new ASCMMsiInstaller(uow) };
				uow.FlushChanges();
				packageId = package.RowID;
				groupId = group.RowID;
				return true;
			}));
			applicationId = groupId;
			return packageId;
		}

		/// <summary>Writes the text to a file of the fixture's folder and gives its path.</summary>
		public string File(string name, string text)
		{
			string path = Path.Combine(Folder, name);
			System.IO.File.WriteAllText(path, text);
			return path;
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
			Catalog.Dispose();
		}
	}

	public class CatalogCallsTests : IClassFixture<CatalogCallsFixture>
	{
		const string Xsi = "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"";

		readonly CatalogCallsFixture _catalog;

		public CatalogCallsTests(CatalogCallsFixture catalog)
		{
			_catalog = catalog;
		}

		[Fact]
		public void ApplicationModelDataIsSetReadBackAndRemoved()
		{
			int application;
			int package = _catalog.AddPackage("Viewer 2", out application);
			int old = _catalog.AddPackage("Viewer 1", out application);
			int runtime = _catalog.AddPackage("Runtime", out application);
			ApplicationInterface calls = _catalog.Interface;
			var files = new[]
			{
				Tuple.Create("DetectionMethod", "<DetectionMethodGroupHelper " + Xsi + "><ConnectorOperator>And</ConnectorOperator><DetectionMethods>" +
					"<anyType xsi:type=\"RegistryDetectionMethodHelper\"><DetectionType>Registry</DetectionType><CheckExistsOnly>true</CheckExistsOnly><RegistryKey>SOFTWARE\\Viewer</RegistryKey><RegistryHive>LocalMachine</RegistryHive></anyType>" +
					"<anyType xsi:type=\"FileDetectionMethodHelper\"><DetectionType>FileSystem</DetectionType><Connector>And</Connector><CheckExistsOnly>true</CheckExistsOnly><FileSystemName>viewer.exe</FileSystemName><FileSystemPath>%ProgramFiles%\\Viewer</FileSystemPath></anyType>" +
					"</DetectionMethods></DetectionMethodGroupHelper>", "viewer.exe"),
				Tuple.Create("Supercedence", "<ArrayOfSupersedenceHelper><SupersedenceHelper><SupersededPackage>" + old + "</SupersededPackage><Uninstall>true</Uninstall></SupersedenceHelper></ArrayOfSupersedenceHelper>", "<SupersededPackage>" + old + "<"),
				Tuple.Create("Dependency", "<ArrayOfDependencyHelper><DependencyHelper><GroupName>Runtimes</GroupName><AutoInstall>true</AutoInstall><CatalogGroupID>" + application + "</CatalogGroupID></DependencyHelper></ArrayOfDependencyHelper>", "<CatalogGroupID>" + application + "<"),
				Tuple.Create("ReturnCode", "<ArrayOfReturnCodeHelper><ReturnCodeHelper><Value>3010</Value><CodeType>SoftReboot</CodeType><Name>Restart</Name></ReturnCodeHelper></ArrayOfReturnCodeHelper>", "<Value>3010<"),
				Tuple.Create("Requirement", "<ArrayOfRequirementHelper " + Xsi + "><RequirementHelper xsi:type=\"FreeDiskSpaceRequirementHelper\"><Value>2048</Value><Operator>GreaterEquals</Operator><Definition>FreeDiskSpace</Definition><Category>Device</Category><Drive>C:</Drive></RequirementHelper></ArrayOfRequirementHelper>", "<Drive>C:<")
			};
			foreach (var file in files)
			{
				Assert.Equal("Null", calls.GetAppModelData(file.Item1, package));
				Assert.Equal("True", calls.SetAppModelData(package, file.Item1, _catalog.File(file.Item1 + ".xml", file.Item2)));
				string data = calls.GetAppModelData(file.Item1, package);
				Assert.Contains(file.Item3, data);

				// Each item is removed by the id it is read back with, and only once.
				foreach (int id in XDocument.Parse(data).Descendants("Id").Select(id => int.Parse(id.Value)))
				{
					Assert.Equal("True", calls.RemoveAppModelData(file.Item1, package, id));
					Assert.Equal(string.Format("Package with RowID[{0}] has no {1} with ID[{2}].", package, file.Item1, id), calls.RemoveAppModelData(file.Item1, package, id));
				}
				Assert.Equal("Null", calls.GetAppModelData(file.Item1, package));
			}
			Assert.Equal("Package with RowID[999999] not found.", calls.SetAppModelData(999999, "ReturnCode", _catalog.File("ReturnCode.xml", files[3].Item2)));
		}

		[Fact]
		public void ReferencesNameTheApplicationsDependedOnAndSuperseded()
		{
			int runtimeApplication, application;
			_catalog.AddPackage("Runtime", out runtimeApplication);
			int old = _catalog.AddPackage("Editor 1", out application);
			int package = _catalog.AddPackage("Editor 2", out application);
			ApplicationInterface calls = _catalog.Interface;
			Assert.Equal("Null", calls.GetReferences(package, "Dependency"));
			Assert.Equal("True", calls.SetAppModelData(package, "Dependency", _catalog.File("references.xml",
				"<ArrayOfDependencyHelper><DependencyHelper><GroupName>Runtimes</GroupName><CatalogGroupID>" + runtimeApplication + "</CatalogGroupID></DependencyHelper>" +
				"<DependencyHelper><GroupName>Runtimes</GroupName><ApplicationID>ScopeId_1/Application_7|Fonts</ApplicationID><ApplicationScopeID>ScopeId_1|Fonts Setup</ApplicationScopeID><Source>SCCM</Source></DependencyHelper></ArrayOfDependencyHelper>")));
			Assert.Equal("True", calls.SetAppModelData(package, "Supercedence", _catalog.File("references.xml",
				"<ArrayOfSupersedenceHelper><SupersedenceHelper><SupersededPackage>" + old + "</SupersededPackage></SupersedenceHelper></ArrayOfSupersedenceHelper>")));

			var dependencies = JsonConverter.Deserialize<ASCMReference[]>(calls.GetReferences(package, "Dependency"));
			Assert.Equal(new[] { "Runtime|1|Editor 2 [MSI]|Runtime [MSI]", "Fonts||Editor 2 [MSI]|Fonts Setup" },
				dependencies.Select(reference => string.Join("|", reference.Name, reference.Revision, reference.CurrentDeploymentType, reference.ReferredOrReplacemntDeploymentType)));
			var supersedence = JsonConverter.Deserialize<ASCMReference[]>(calls.GetReferences(package, "Supercedence")).Single();
			Assert.Equal("Editor 1|1|Editor 2 [MSI]|Editor 1 [MSI]", string.Join("|", supersedence.Name, supersedence.Revision, supersedence.CurrentDeploymentType, supersedence.ReferredOrReplacemntDeploymentType));
		}

		[Fact]
		public void InstallerChoicesOfAPkgComeFromItsDistributionAndKeepTheSelection()
		{
			int application;
			int package = _catalog.AddPackage("Viewer for Mac", out application);
			ApplicationInterface calls = _catalog.Interface;
			Assert.Equal("Null", calls.GetPkgInstallerSettings(package));
			Assert.Equal(string.Format("Package with RowID[{0}] has no installer choices.", package), calls.SetPkgInstallerSettings(package, _catalog.File("choices.xml", "<choices/>")));

			// A .pkg import keeps the package's Distribution file as its "Distribution" data.
			Assert.True(_catalog.DataLayer.ExecuteInTransaction(uow =>
			{
				new ASCMPackageData(uow) { PkgRowID_ = uow.GetObjectByKey<ASCMPackage>(package), StorageName = "Distribution", EntityKey = "Distribution", EntityValue =
					"<installer-gui-script minSpecVersion=\"1\"><choices-outline><line choice=\"default\"><line choice=\"app\"/><line choice=\"plugins\"/></line></choices-outline>" +
					"<choice id=\"default\"/><choice id=\"app\" title=\"Viewer\"><pkg-ref id=\"com.demo.viewer\"/></choice>" +
					"<choice id=\"plugins\" title=\"Plug-ins\" start_selected=\"false\"><pkg-ref id=\"com.demo.plugins\"/></choice>" +
					"<pkg-ref id=\"com.demo.viewer\">#viewer.pkg</pkg-ref><pkg-ref id=\"com.demo.plugins\">#plugins.pkg</pkg-ref></installer-gui-script>" };
				return true;
			}));
			Func<string> selection = () => string.Join(",", XElement.Parse(calls.GetPkgInstallerSettings(package)).Elements().Select(choice => choice.Attribute("id").Value + "=" + choice.Attribute("selected").Value));
			Assert.Equal("default=true,app=true,plugins=false", selection());

			Assert.Equal("True", calls.SetPkgInstallerSettings(package, _catalog.File("choices.xml", "<choices><choice id=\"app\" selected=\"false\"/><choice id=\"plugins\" selected=\"true\"/></choices>")));
			Assert.Equal("default=true,app=false,plugins=true", selection());
			Assert.Equal(string.Format("Package with RowID[{0}] has no installer choice 'docs'.", package), calls.SetPkgInstallerSettings(package, _catalog.File("choices.xml", "<choices><choice id=\"docs\"/></choices>")));
			Assert.Equal("default=true,app=false,plugins=true", selection());
		}
	}
}
