using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PluginInfo
{
	/// <summary>
	/// File helpers the controller, the tasks and the client share.
	/// </summary>
	public static class PluginHelper
	{
		private const string STR_Transforms = "Transforms";
		private const string STR_DeployScript = "Deploy-Application.ps1";
		private const string STR_ToolkitFolder = "AppDeployToolkit";
		private const string STR_ToolkitConfig = "AppDeployToolkitConfig.xml";

		/// <summary>
		/// The transforms in the order they are applied, as one ";"-separated value: paths are
		/// made full (a relative one is taken from the package's folder), repeats are dropped,
		/// and the files are ordered by name.
		/// </summary>
		public static string SortTransformsFiles(string packagePath, List<string> transforms)
		{
			if (transforms == null || transforms.Count == 0)
				return string.Empty;

			string folder = string.IsNullOrEmpty(packagePath) ? string.Empty : Path.GetDirectoryName(Path.GetFullPath(packagePath));
			IEnumerable<string> sorted = transforms
				.Where(t => !string.IsNullOrWhiteSpace(t))
				.Select(t => Path.IsPathRooted(t) || string.IsNullOrEmpty(folder) ? t : Path.Combine(folder, t))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.OrderBy(t => Path.GetFileName(t), StringComparer.OrdinalIgnoreCase);
			return string.Join(";", sorted);
		}

		/// <summary>
		/// Finds the transforms that sit beside an msi package and adds them, ";"-separated and in
		/// the order SortTransformsFiles gives, under "Transforms". Nothing is added when there are
		/// none.
		/// </summary>
		public static void GetSupportFiles(string packagePath, Dictionary<string, string> supportFiles)
		{
			if (supportFiles == null || string.IsNullOrEmpty(packagePath) || !File.Exists(packagePath))
				return;

			string folder = Path.GetDirectoryName(Path.GetFullPath(packagePath));
			List<string> transforms = Directory.GetFiles(folder, "*.mst").ToList();
			if (transforms.Any())
				supportFiles[STR_Transforms] = SortTransformsFiles(packagePath, transforms);
		}

		/// <summary>
		/// Whether a folder holds a PowerShell deployment template: the deploy script and the
		/// toolkit's configuration file.
		/// </summary>
		public static bool IsValidatePSScriptTemplate(string templatePath)
		{
			return !string.IsNullOrEmpty(templatePath)
				&& File.Exists(Path.Combine(templatePath, STR_DeployScript))
				&& File.Exists(Path.Combine(templatePath, STR_ToolkitFolder, STR_ToolkitConfig));
		}

		/// <summary>
		/// Whether the template's deploy script holds every one of the given placeholders. When
		/// it does not, fileName is set to the script that was checked.
		/// </summary>
		public static bool IsValidDefaultPSScriptTemplate(string templatePath, string[] placeholders, ref string fileName)
		{
			string script = Path.Combine(templatePath ?? string.Empty, STR_DeployScript);
			if (!File.Exists(script))
			{
				fileName = script;
				return false;
			}

			string text = File.ReadAllText(script);
			if ((placeholders ?? new string[0]).All(p => text.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0))
				return true;

			fileName = script;
			return false;
		}
	}
}
