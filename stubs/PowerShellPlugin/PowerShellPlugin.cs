// Stand-in for the PowerShell deploy-script import plug-in, shipped apart from this product, which
// imports a package wrapped in a deployment toolkit's script (the Deploy-Application.ps1 the
// controller's PowerShell wrap makes from its template folder). The application is what the
// script's variables set ($appVendor, $appName, $appVersion, $appArch, as the template's
// placeholders fill them); the files of the script's folder are its setup files, and the packages
// in its Files folder are its suite packages, which the controller's import then imports as its
// wrapped children. Only the members the controller calls: registration, and the import.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AdminStudio.ApplicationFramework.Shared.Interfaces;
using AdminStudio.Utilities;
using PluginInfo;

namespace PowerShellPlugin
{
	public class PowerShellPlugin : BaseMsiImportPlugin, ISupportFileImport, ISupportImport
	{
		private static readonly string[] PackageExtensions = { ".msi", ".exe" };

		public PowerShellPlugin()
			: base("PowerShell Deploy Script Plugin", "Package wrapped in a PowerShell deployment script", new Guid("{23AD784D-CDFA-42D2-8F65-6E7C4921C291}"), "1.0", AFActionType.Import)
		{
		}

		public override RegisteredPlugin Initialize()
		{
			return new RegisteredPlugin(ID, Name, Description, "powershellplugin.dll", "ps1", null, PluginVersion, null, true, PluginAction);
		}

		public IImportData Import(IActionData actionData, IImportData importData)
		{
			InitAction(actionData);
			ReportMessage("{0} => PowerShellPlugin: Importing {1}", DateTime.Now, FileName);
			string script = File.ReadAllText(FileName);
			importData.PkgType = (int)PackageType.eptPS1;
			importData.Manufacturer = Variable(script, "appVendor");
			importData.ProductName = importData.DisplayedProductName = Variable(script, "appName");
			importData.ProductVersion = Variable(script, "appVersion");
			importData.AddToCatalog("csPackageInfo", new Dictionary<string, object> { { "Architecture", Variable(script, "appArch") } }, true);

			string folder = Path.GetDirectoryName(FileName), files = Path.Combine(folder, "Files");
			RegisterSetupFiles(importData, folder, "*.*", folder.Length + 1, true);
			importData.SuitePackages = (Directory.Exists(files) ? Directory.GetFiles(files, "*.*", SearchOption.AllDirectories) : new string[0])
				.Where(file => PackageExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
				.Select(file => new SuitePackage(string.Empty, string.Empty, string.Empty, file, -1, 0, -1)).ToList();
			ReportMessage("\t{0} packages in {1}", importData.SuitePackages.Count, files);
			return importData;
		}

		/// <summary>
		/// The text the script assigns to the variable ([string]$appName = 'Demo App'), or an
		/// empty string when it assigns none.
		/// </summary>
		private static string Variable(string script, string name)
		{
			Match assignment = Regex.Match(script, @"^\s*(?:\[string\]\s*)?\$" + name + @"\s*=\s*(['""])(.*?)\1", RegexOptions.Multiline | RegexOptions.IgnoreCase);
			return assignment.Success ? assignment.Groups[2].Value : string.Empty;
		}
	}
}
