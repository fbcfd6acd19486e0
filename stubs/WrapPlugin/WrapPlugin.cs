// Stand-in for the EXE wrap plug-in, shipped apart from this product, which wraps a catalog package
// into a setup program. The wrapped setup is a self-extracting one made from the template folder
// (the EXETemplateLocation option): the template's setup program (its .exe) with a zip appended of
// the template's other files, the package, and a setup.ini whose [Startup] PackageName names the
// package, the kind of setup the EXE plug-in imports back as an MSI-based setup. Only the members
// the controller and WrapTask call: registration, the target checks, the wrap and its file name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AdminStudio.ApplicationFramework.Shared.Enumerations;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider.INI;
using PluginInfo;

namespace WrapPlugin
{
	public class ExeWrapPlugin : BasePlugin, ISupportWrapPackage, IWrapPackagePlugin
	{
		public ExeWrapPlugin()
			: base("EXE Wrap Plugin", "Wraps Windows Installer and setup packages into a setup program", new Guid("{11D98EEC-F9B3-4352-89A1-317976117277}"), "1.0", AFActionType.Wrap)
		{
		}

		public override RegisteredPlugin Initialize()
		{
			return new RegisteredPlugin(ID, Name, Description, "wrapplugin.dll", "msi,exe", null, PluginVersion, null, false, PluginAction);
		}

		/// <summary>The last wrap's setup: each wrap gets its own instance.</summary>
		public string WrappedFileName { get; private set; }

		public bool ValidateTargetType(TargetType targetType)
		{
			return targetType == TargetType.EXE;
		}

		/// <summary>The setup needs no catalog data beyond the package file.</summary>
		public IEnumerable<string> CustomDataForWrap()
		{
			return Enumerable.Empty<string>();
		}

		public IImportData Wrap(PackageWrapActionData actionData, IImportData importData)
		{
			TransactionID = actionData.TransactionID;
			string launcher = Directory.Exists(actionData.TemplateDirectory) ? Directory.GetFiles(actionData.TemplateDirectory, "*.exe").FirstOrDefault() : null;
			if (launcher == null)
				throw new InvalidOperationException(string.Format("The template folder {0} has no setup program (.exe) to wrap the package with.", actionData.TemplateDirectory));

			string package = Path.GetFileName(actionData.FileName);
			WrappedFileName = Path.GetFileNameWithoutExtension(package) + ".exe";
			string setup = Path.Combine(Directory.CreateDirectory(actionData.TargetDirectory).FullName, WrappedFileName);
			using (var content = new ASTempDirectory())
			{
				FileOperationHelper.RecursiveCopy(actionData.TemplateDirectory, content, true);
				File.Delete(Path.Combine(content, Path.GetFileName(launcher)));
				File.Copy(actionData.FileName, Path.Combine(content, package), true);
				new INIHelper(Path.Combine(content, "setup.ini")).IniWriteValue("Startup", "PackageName", package);

				using (FileStream output = File.Create(setup))
				{
					using (FileStream program = File.OpenRead(launcher))
						program.CopyTo(output);
					using (var archive = new ZipArchive(output, ZipArchiveMode.Create))
						foreach (string file in Directory.GetFiles(content, "*", SearchOption.AllDirectories))
							archive.CreateEntryFromFile(file, file.Substring(((string)content).Length + 1));
				}
			}
			ReportMessage("{0} wrapped as {1} with the setup program {2}", actionData.FileName, setup, launcher);
			return importData;
		}
	}
}
