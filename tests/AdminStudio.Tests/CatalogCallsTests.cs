/*
 * Exercises the catalog calls the cmdlets make through ApplicationInterface, against one catalog
 * database that a class-wide fixture creates and every test in the class shares.
 * CatalogCallsFixture adds MSI packages through XPO units of work, laid out as an import lays them
 * out, and writes input XML into a temporary folder whose paths the calls then read. Its Interface
 * and DataLayer properties build a new object on each read, so no call state carries over between
 * reads. A test writes data from such a file, reads it back as XML or JSON text, and checks the
 * returned status strings: "True", "Null" or a message, not exceptions. Because the catalog is
 * shared, each test adds packages of its own and looks them up only by the ids it gets back.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.Platform.Core;
using AdminStudio.SCCM.Model;
using AdminStudio.SCCM.Model.Disconnected;
using AdminStudio.TestCenter;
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
		/// <summary>
		/// Each fixture instance gets its own folder: the GUID in "N" format is 32 hex digits with
		/// no dashes, so folders from separate runs never share a name.
		/// </summary>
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
			// Substring strips the provider clause by its length alone. The connection string must
			// therefore start with exactly "PROVIDER=SQLNCLI11;", or characters of the real
			// connection string are cut off instead.
			get { return new ApplicationInterface(Catalog.Server.ConnectionString("Demo").Substring("PROVIDER=SQLNCLI11;".Length)); }
		}

		public CatalogDataLayer DataLayer
		{
			// A fresh data layer over the fixture's open connection; callers may keep one across
			// several calls, as AddPackage does.
			get { return new CatalogDataLayer(Catalog.Connection); }
		}

		/// <summary>Adds an MSI package under a new application; gives the package id and the application id.</summary>
		public int AddPackage(string name, out int applicationId)
		{
			var dataLayer = DataLayer;
			// The root id is read outside the transaction because the new application group is
			// placed directly under it.
			int root = dataLayer.GetApplicationRootID(), packageId = 0, groupId = 0;
			// packageId and groupId are captured from inside the lambda, so they stay 0 unless the
			// lambda runs to its end.
			Assert.True(dataLayer.ExecuteInTransaction(uow =>
			{
				var group = new ASCMGroups(uow) { GroupName = name };
				group.SetGroupAsApplication();
				// A new upper-case GUID in braces keeps each package's ProductCode distinct, even
				// when two packages share a name.
				var package = new ASCMPackage(uow) { ProductName = name, ProductCode = "{" + Guid.NewGuid().ToString().ToUpper() + "}", Flags = PackageType.eptMSI };
				// Flushing first makes group.RowID and package.RowID available to the membership
				// rows on the next two lines.
				uow.FlushChanges();
				// There are two kinds of membership row: a group inside a group has PkgRowID_ 0,
				// and a package inside a group has MemberGroupCode -1.
				new ASCMGroupPackages(uow) { ParentGroupCode = root, PkgRowID_ = 0, MemberGroupCode = group.RowID };
				new ASCMGroupPackages(uow) { ParentGroupCode = group.RowID, PkgRowID_ = package.RowID, MemberGroupCode = -1 };
				// Version 1 is what the references test later reads back as each catalog
				// reference's Revision "1".
				var application = new ASCMApplication(uow) { Group_ = group, Name = name, Version = 1 };
				// This single MSI deployment type is what the references test names "<package
				// name> [MSI]", for example "Editor 2 [MSI]".
				new ASCMDeploymentType(uow) { Application = application, Package = package, Installer = new ASCMMsiInstaller(uow) };
				// The second flush saves the application and deployment type inside the same
				// transaction before the ids are copied out.
				uow.FlushChanges();
				packageId = package.RowID;
				groupId = group.RowID;
				return true;
			}));
			// The "application id" handed back is the application group's RowID, not an
			// ASCMApplication key. The tests pass it as CatalogGroupID.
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
			// The folder is deleted recursively first, together with every file File wrote, and
			// the catalog is disposed after it.
			Directory.Delete(Folder, true);
			Catalog.Dispose();
		}
	}

	public class CatalogCallsTests : IClassFixture<CatalogCallsFixture>
	{
		/// <summary>
		/// This namespace declaration is spliced into root elements whose children use xsi:type to
		/// pick a derived helper class.
		/// </summary>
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
			// Each tuple holds the data kind the calls take (with "Supercedence" spelled as they
			// expect it), the file contents, and a fragment that must appear in the read-back
			// text.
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
				// Before anything is set, a read returns the literal string "Null", not an empty
				// string.
				Assert.Equal("Null", calls.GetAppModelData(file.Item1, package));
				Assert.Equal("True", calls.SetAppModelData(package, file.Item1, _catalog.File(file.Item1 + ".xml", file.Item2)));
				string data = calls.GetAppModelData(file.Item1, package);
				// Contains checks only a fragment, because the read-back XML carries more than the
				// input, including the Id elements parsed below.
				Assert.Contains(file.Item3, data);

				// Each item is removed by the id it is read back with, and only once.
				foreach (int id in XDocument.Parse(data).Descendants("Id").Select(id => int.Parse(id.Value)))
				{
					// The first removal returns "True". The second gives the formatted message,
					// for example "Package with RowID[12] has no ReturnCode with ID[5]." when
					// package is 12 and id is 5.
					Assert.Equal("True", calls.RemoveAppModelData(file.Item1, package, id));
					Assert.Equal(string.Format("Package with RowID[{0}] has no {1} with ID[{2}].", package, file.Item1, id), calls.RemoveAppModelData(file.Item1, package, id));
				}
				// Back to "Null" after the loop, so every stored item must have appeared with an
				// Id in the read-back.
				Assert.Equal("Null", calls.GetAppModelData(file.Item1, package));
			}
			// The return-code file is rewritten and reused; only the unknown package id 999999
			// makes the call fail.
			Assert.Equal("Package with RowID[999999] not found.", calls.SetAppModelData(999999, "ReturnCode", _catalog.File("ReturnCode.xml", files[3].Item2)));

			// Dependencies naming an application the catalog lacks are refused with none written.
			Assert.Equal("Application with ID[4242] not found.", calls.SetAppModelData(package, "Dependency", _catalog.File("Dependency.xml", files[2].Item2.Replace("</ArrayOfDependencyHelper>",
				"<DependencyHelper><GroupName>Runtimes</GroupName><CatalogGroupID>4242</CatalogGroupID></DependencyHelper></ArrayOfDependencyHelper>"))));
			// Even the valid entry is missing, so the call stores all of the file or none of it.
			Assert.Equal("Null", calls.GetAppModelData("Dependency", package));
		}

		[Fact]
		public void ReferencesNameTheApplicationsDependedOnAndSuperseded()
		{
			int runtimeApplication, application;
			// The runtime id is kept in its own variable because application is overwritten by the
			// next two calls.
			_catalog.AddPackage("Runtime", out runtimeApplication);
			int old = _catalog.AddPackage("Editor 1", out application);
			int package = _catalog.AddPackage("Editor 2", out application);
			ApplicationInterface calls = _catalog.Interface;
			// References, like app-model data, read as "Null" while nothing is stored.
			Assert.Equal("Null", calls.GetReferences(package, "Dependency"));
			// The file has one dependency of each form: a catalog application by CatalogGroupID,
			// and an outside application given only by ApplicationID and ApplicationScopeID text.
			Assert.Equal("True", calls.SetAppModelData(package, "Dependency", _catalog.File("references.xml",
				"<ArrayOfDependencyHelper><DependencyHelper><GroupName>Runtimes</GroupName><CatalogGroupID>" + runtimeApplication + "</CatalogGroupID></DependencyHelper>" +
				"<DependencyHelper><GroupName>Runtimes</GroupName><ApplicationID>ScopeId_1/Application_7|Fonts</ApplicationID><ApplicationScopeID>ScopeId_1|Fonts Setup</ApplicationScopeID><Source>SCCM</Source></DependencyHelper></ArrayOfDependencyHelper>")));
			Assert.Equal("True", calls.SetAppModelData(package, "Supercedence", _catalog.File("references.xml",
				"<ArrayOfSupersedenceHelper><SupersedenceHelper><SupersededPackage>" + old + "</SupersededPackage></SupersedenceHelper></ArrayOfSupersedenceHelper>")));

			// The outside dependency's scope text is stored and read back exactly as written.
			Assert.Contains("<ApplicationScopeID>ScopeId_1|Fonts Setup</ApplicationScopeID>", calls.GetAppModelData("Dependency", package));
			// GetReferences returns JSON, unlike GetAppModelData's XML.
			var dependencies = JsonConverter.Deserialize<ASCMReference[]>(calls.GetReferences(package, "Dependency"));
			// Fields are Name|Revision|CurrentDeploymentType|ReferredOrReplacemntDeploymentType,
			// in file order. The outside reference has an empty revision; its name "Fonts" is the
			// text after the bar in ApplicationID, and "Fonts Setup" the text after the bar in
			// ApplicationScopeID.
			Assert.Equal(new[] { "Runtime|1|Editor 2 [MSI]|Runtime [MSI]", "Fonts||Editor 2 [MSI]|Fonts Setup" },
				dependencies.Select(reference => string.Join("|", reference.Name, reference.Revision, reference.CurrentDeploymentType, reference.ReferredOrReplacemntDeploymentType)));
			// Single also proves that one supersedence entry gives exactly one reference.
			var supersedence = JsonConverter.Deserialize<ASCMReference[]>(calls.GetReferences(package, "Supercedence")).Single();
			Assert.Equal("Editor 1|1|Editor 2 [MSI]|Editor 1 [MSI]", string.Join("|", supersedence.Name, supersedence.Revision, supersedence.CurrentDeploymentType, supersedence.ReferredOrReplacemntDeploymentType));
		}

		[Fact]
		public void InstallerChoicesOfAPkgComeFromItsDistributionAndKeepTheSelection()
		{
			int application;
			int package = _catalog.AddPackage("Viewer for Mac", out application);
			ApplicationInterface calls = _catalog.Interface;
			// With no stored "Distribution" data there are no choices: reading gives "Null" and
			// setting is refused with a message.
			Assert.Equal("Null", calls.GetPkgInstallerSettings(package));
			Assert.Equal(string.Format("Package with RowID[{0}] has no installer choices.", package), calls.SetPkgInstallerSettings(package, _catalog.File("choices.xml", "<choices/>")));

			// A .pkg import keeps the package's Distribution file as its "Distribution" data.
			Assert.True(_catalog.DataLayer.ExecuteInTransaction(uow =>
			{
				// The distribution has three choices; only "plugins" says start_selected="false".
				new ASCMPackageData(uow) { PkgRowID_ = uow.GetObjectByKey<ASCMPackage>(package), StorageName = "Distribution", EntityKey = "Distribution", EntityValue =
					"<installer-gui-script minSpecVersion=\"1\"><choices-outline><line choice=\"default\"><line choice=\"app\"/><line choice=\"plugins\"/></line></choices-outline>" +
					"<choice id=\"default\"/><choice id=\"app\" title=\"Viewer\"><pkg-ref id=\"com.demo.viewer\"/></choice>" +
					"<choice id=\"plugins\" title=\"Plug-ins\" start_selected=\"false\"><pkg-ref id=\"com.demo.plugins\"/></choice>" +
					"<pkg-ref id=\"com.demo.viewer\">#viewer.pkg</pkg-ref><pkg-ref id=\"com.demo.plugins\">#plugins.pkg</pkg-ref></installer-gui-script>" };
				return true;
			}));
			// Every returned choice element must carry id and selected attributes; a missing one
			// makes .Value throw a NullReferenceException and fails the test.
			Func<string> selection = () => string.Join(",", XElement.Parse(calls.GetPkgInstallerSettings(package)).Elements().Select(choice => choice.Attribute("id").Value + "=" + choice.Attribute("selected").Value));
			// Choices without start_selected read as selected, so default and app are true and
			// plugins is false.
			Assert.Equal("default=true,app=true,plugins=false", selection());

			// The file names only app and plugins; default is not in it and keeps its earlier
			// value.
			Assert.Equal("True", calls.SetPkgInstallerSettings(package, _catalog.File("choices.xml", "<choices><choice id=\"app\" selected=\"false\"/><choice id=\"plugins\" selected=\"true\"/></choices>")));
			Assert.Equal("default=true,app=false,plugins=true", selection());
			Assert.Equal(string.Format("Package with RowID[{0}] has no installer choice 'docs'.", package), calls.SetPkgInstallerSettings(package, _catalog.File("choices.xml", "<choices><choice id=\"docs\"/></choices>")));
			Assert.Equal("default=true,app=false,plugins=true", selection());
		}

		[Fact]
		public void GlobalConditionsAreAddedListedAndRemovedUnlessARequirementUsesThem()
		{
			ApplicationInterface calls = _catalog.Interface;
			// The second condition has no Description or LogicalName, so the call must accept
			// templates without them.
			Assert.Equal("True", calls.SetGlobalCondition(_catalog.File("conditions.xml", "<ArrayOfCustomRequirementTemplateHelper " + Xsi + ">" +
				"<CustomRequirementTemplateHelper><Name>Viewer licence</Name><Description>Licence key present</Description><LogicalName>GlobalCondition_Viewer</LogicalName>" +
				"<CustomRequirement xsi:type=\"RegistryValueRequirementTemplate\"><Hive>HKEY_LOCAL_MACHINE</Hive><Key>SOFTWARE\\Viewer</Key><Value>Licence</Value><DataType>String</DataType></CustomRequirement></CustomRequirementTemplateHelper>" +
				"<CustomRequirementTemplateHelper><Name>Fonts setup</Name><CustomRequirement xsi:type=\"ScriptRequirementTemplate\"><ScriptContent>Write-Host yes</ScriptContent><DataType>Boolean</DataType></CustomRequirement></CustomRequirementTemplateHelper>" +
				"</ArrayOfCustomRequirementTemplateHelper>")));
			// idOf re-reads the conditions on each call; Single throws if the name is missing or
			// appears twice.
			Func<string, int> idOf = name => XElement.Parse(calls.GetGlobalCondition()).Elements().Where(condition => condition.Element("Name").Value == name).Select(condition => int.Parse(condition.Element("Id").Value)).Single();
			XElement licence = XElement.Parse(calls.GetGlobalCondition()).Elements().Single(condition => condition.Element("Name").Value == "Viewer licence");
			// A registry-value template reads back with SettingType "Registryvalue"; its hive is
			// not checked here.
			Assert.Equal(new[] { "Registryvalue", "SOFTWARE\\Viewer", "Licence", "String" }, new[] { "SettingType", "Key", "Value", "DataType" }.Select(name => licence.Element("CustomRequirement").Element(name).Value));

			// A requirement of a package on the condition keeps it; one nobody uses goes.
			int application;
			int package = _catalog.AddPackage("Licensed Viewer", out application);
			// The requirement refers to the condition by its TemplateName, and the read-back shows
			// it under a Name element.
			Assert.Equal("True", calls.SetAppModelData(package, "Requirement", _catalog.File("requirement.xml", "<ArrayOfRequirementHelper " + Xsi + ">" +
				"<RequirementHelper xsi:type=\"CustomRequirementSettingHelper\"><Value>ok</Value><Operator>IsEquals</Operator><Category>Custom</Category><TemplateName>Viewer licence</TemplateName></RequirementHelper></ArrayOfRequirementHelper>")));
			Assert.Contains("<Name>Viewer licence</Name>", calls.GetAppModelData("Requirement", package));
			int used = idOf("Viewer licence"), unused = idOf("Fonts setup");
			// Removal is refused while a package requirement refers to the condition, and the
			// condition stays listed.
			Assert.Equal(string.Format("Global condition with ID[{0}] is in use by a requirement and cannot be removed.", used), calls.RemoveGlobalCondition(used));
			Assert.Equal("True", calls.RemoveGlobalCondition(unused));
			// A second removal of the same id reports it as not found, not as removed again.
			Assert.Equal(string.Format("Global condition with ID[{0}] not found.", unused), calls.RemoveGlobalCondition(unused));
			Assert.Equal(new[] { "Viewer licence" }, XElement.Parse(calls.GetGlobalCondition()).Elements().Select(condition => condition.Element("Name").Value));
			// A requirement cannot name the condition that was just removed; the call returns a
			// message instead of "True".
			Assert.Equal("No global condition is named 'Fonts setup'.", calls.SetAppModelData(package, "Requirement", _catalog.File("requirement.xml", "<ArrayOfRequirementHelper " + Xsi + ">" +
				"<RequirementHelper xsi:type=\"CustomRequirementSettingHelper\"><Category>Custom</Category><TemplateName>Fonts setup</TemplateName></RequirementHelper></ArrayOfRequirementHelper>")));
		}

		[Fact]
		public void AppVEnvironmentsAreSetAsPublishingReadsThem()
		{
			int application;
			int client = _catalog.AddPackage("Virtual Office", out application);
			int plugin = _catalog.AddPackage("Virtual Office Plugin", out application);
			ApplicationInterface calls = _catalog.Interface;
			// Builds one environment, "Finance", with one group, "Office". first is added at Order
			// 1, and second is an optional raw member snippet placed after it.
			Func<int, string, string> environment = (first, second) => "<ArrayOfAppVEnvHelper><AppVEnvHelper><GroupName>Finance</GroupName><Description>Finance desktops</Description><AppVEnvironment>" +
				"<AppVEnvGroupHelper><GroupName>Office</GroupName><Order>1</Order><AppVDeploymentTypes>" +
				"<AppVEnvGroupObjectHelper><Order>1</Order><CatalogDeploymentID>" + first + "</CatalogDeploymentID></AppVEnvGroupObjectHelper>" + second +
				"</AppVDeploymentTypes></AppVEnvGroupHelper></AppVEnvironment></AppVEnvHelper></ArrayOfAppVEnvHelper>";
			// What publishing reads for the package's deployment type.
			Func<int, string> published = package => _catalog.DataLayer.Execute(new GenericFunctionReturnsAnyType<string>(uow => string.Join(";",
				ASCMAppVEnv.BuildAppVEnvironment(uow, uow.GetObjectByKey<ASCMPackage>(package).ASCMDeploymentTypes[0], "").Select(env => env.GroupName + ":" + env.Description + ":" +
					string.Join(",", env.AppVEnvironment.Select(group => group.GroupName + "=" + string.Join("+", group.AppVDeploymentTypes.OrderBy(member => member.Order).Select(member => member.CatalogDeploymentID))))))));

			// The client is at Order 1 and the plugin at Order 2, in the same group.
			Assert.Equal("True", calls.SetAppVServerEnvironment(_catalog.File("appv.xml", environment(client, "<AppVEnvGroupObjectHelper><Order>2</Order><CatalogDeploymentID>" + plugin + "</CatalogDeploymentID></AppVEnvGroupObjectHelper>"))));
			// Read through the plugin's deployment type, both ids come back joined by "+" in
			// Order, for example "Finance:Finance desktops:Office=12+13".
			Assert.Equal(string.Format("Finance:Finance desktops:Office={0}+{1}", client, plugin), published(plugin));

			// Set again under the same name, the environment holds only what the file says.
			Assert.Equal("True", calls.SetAppVServerEnvironment(_catalog.File("appv.xml", environment(client, ""))));
			// The plugin's deployment type belongs to no environment any more, so the joined
			// string is empty.
			Assert.Equal("", published(plugin));
			Assert.Equal(string.Format("Finance:Finance desktops:Office={0}", client), published(client));
			Assert.Equal("Package with RowID[999999] not found.", calls.SetAppVServerEnvironment(_catalog.File("appv.xml", environment(999999, ""))));
			Assert.Equal(string.Format("Finance:Finance desktops:Office={0}", client), published(client));
		}

		[Fact]
		public void GatewayConnectionIsStoredAsEveryReaderDecryptsIt()
		{
			ApplicationInterface calls = _catalog.Interface;
			// Before any connection is stored, the read gives "Null".
			Assert.Equal("Null", calls.GetFSGConnection());
			// Two rounds show that a second set overwrites the first token rather than adding
			// another one.
			foreach (string token in new[] { "token-1", "token-2" })
			{
				Assert.Equal("True", calls.SetFSGConnection("https://gateway.example", token, "https://fnms.example/suite"));
				// The JSON returned omits the token and reports Username as empty.
				Assert.Equal("{\"Server\":\"https://gateway.example\",\"Username\":\"\",\"FNMS_URL\":\"https://fnms.example/suite\"}", calls.GetFSGConnection());
				// The data layer's credential reader decrypts the current token from what was
				// stored.
				Assert.Equal(token, _catalog.DataLayer.GetWelrotecServiceGatewayCredentials().DecryptedPassword);
				string connection = _catalog.Catalog.Server.ConnectionString("Demo").Substring("PROVIDER=SQLNCLI11;".Length);
				// The server options read through the utility provider yield the same token, so
				// both readers agree on the stored form.
				Assert.Equal(token, new AdminStudio.Utilities.Provider.GeneralUtilities(connection).GetServerOptions("WelrotecBUS").Single().Password);
			}
		}

		[Fact]
		public void TestRulesAreSuppressedByIdOrByCategoryForEverySeverity()
		{
			int application;
			int package = _catalog.AddPackage("Checked App", out application);
			Assert.True(_catalog.DataLayer.ExecuteInTransaction(uow =>
			{
				var security = new ASTestCategory(uow) { Name = "Security" };
				// Signing is a child of Security, so a suppression by the Security category also
				// reaches SIG01.
				var signing = new ASTestCategory(uow) { Name = "Signing", ParentCategory = security };
				var packaging = new ASTestCategory(uow) { Name = "Packaging" };
				new ASTest(uow) { TestIdInternal = "SEC01", TestIdExternal = "1001", ParentCategory = security };
				new ASTest(uow) { TestIdInternal = "SIG01", TestIdExternal = "1002", ParentCategory = signing };
				new ASTest(uow) { TestIdInternal = "PKG01", TestIdExternal = "1003", ParentCategory = packaging };
				new ASTest(uow) { TestIdInternal = "PKG02", TestIdExternal = "1004", ParentCategory = packaging };
				return true;
			}));
			ApplicationInterface calls = _catalog.Interface;
			Func<string> suppressed = () => _catalog.DataLayer.Execute(new GenericFunctionReturnsAnyType<string>(uow => string.Join(",",
				new DevExpress.Xpo.XPCollection<ASTestSupression>(uow, new DevExpress.Data.Filtering.BinaryOperator("PkgRowID_", package))
					.GroupBy(row => row.TestID.TestIdInternal).OrderBy(rule => rule.Key).Select(rule => rule.Key + ":" + string.Join("/", rule.Select(row => row.SupressionSeverity).OrderBy(severity => severity))))));

			// Rules are matched by internal or external id: "1001" is SEC01's external id. Each
			// suppressed rule gets one row per severity.
			Assert.Equal("True", calls.SetASTestSuppression(package, "Rule", "PKG01 1001", null));
			// Severities are sorted by their own ordering, not alphabetically, which is why Info
			// comes after Warning.
			Assert.Equal("PKG01:Error/Warning/Info,SEC01:Error/Warning/Info", suppressed());
			Assert.Equal("True", calls.SetASTestSuppression(package, "Category", null, "Security"));
			// SEC01 is still listed once with three severities, so suppressing a category does not
			// duplicate rows for a rule that is already suppressed.
			Assert.Equal("PKG01:Error/Warning/Info,SEC01:Error/Warning/Info,SIG01:Error/Warning/Info", suppressed());

			Assert.Equal("No test rule has the id 'PKG09'.", calls.SetASTestSuppression(package, "Rule", "PKG02;PKG09", null));
			Assert.Equal("No test category is named 'Nothing'.", calls.SetASTestSuppression(package, "Category", null, "Nothing"));
			Assert.Equal("PKG01:Error/Warning/Info,SEC01:Error/Warning/Info,SIG01:Error/Warning/Info", suppressed());
			// Set-ASTestSuppression's ValidateSet lets the level through in any casing.
			Assert.Equal("True", calls.SetASTestSuppression(package, "rule", "PKG02", null));
			Assert.StartsWith("PKG01:Error/Warning/Info,PKG02:Error/Warning/Info,", suppressed());
		}

		[Fact]
		public void AppPortalTemplatesAndCategoriesAreListed()
		{
			ApplicationInterface calls = _catalog.Interface;
			// With no rows these calls return an empty string, not the "Null" the other reads
			// give.
			Assert.Equal("", calls.GetTemplates());
			Assert.Equal("", calls.GetCategories());
			// App Portal, which is not here, fills these tables.
			Assert.True(_catalog.DataLayer.ExecuteInTransaction(uow =>
			{
				// Fixed ids make the expected strings below predictable.
				new ASTemplates(uow) { TemplateID = 11, Name = "Standard request" };
				new ASTemplates(uow) { TemplateID = 12, Name = "Approval needed" };
				new ASCategories(uow) { CategoryID = 21, Parent = 0, Name = "Office" };
				new ASCategories(uow) { CategoryID = 22, Parent = 21, Name = "Writing" };
				return true;
			}));
			// Both lists come back as JSON arrays of the disconnected types, in the order the rows
			// were added here.
			Assert.Equal(new[] { "11 Standard request", "12 Approval needed" },
				JsonConverter.Deserialize<ASTemplatesDisconnected[]>(calls.GetTemplates()).Select(template => template.TemplateID + " " + template.Name));
			Assert.Equal(new[] { "21/0 Office", "22/21 Writing" },
				JsonConverter.Deserialize<ASCategoriesDisconnected[]>(calls.GetCategories()).Select(category => category.CategoryID + "/" + category.Parent + " " + category.Name));
		}
	}
}
