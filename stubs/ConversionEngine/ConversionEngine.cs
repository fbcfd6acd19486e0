// Stand-in for the Automated Application Converter engine, which can't be had here: it repackages each
// package of a converter project by installing it on a virtual machine and capturing the result in the
// output formats the project asks for. No virtual machine can be commanded from here, so the stand-in
// reads the project (its Package elements, as ApplicationConverter writes them) and reports for each
// package, through Message, that it can't be repackaged; nothing is converted and no output is written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AutomatedApplicationConverter
{
	public class ConversionEngine
	{
		/// <summary>What the engine reports while it works, one line at a time.</summary>
		public event Action<string> Message;

		/// <summary>
		/// Repackages every package of the project; true when at least one was converted. The
		/// engine here answers at once, so whether the caller waits changes nothing.
		/// </summary>
		public bool ConvertProject(string projectFile, bool wait)
		{
			List<string> packages;
			try
			{
				packages = XDocument.Load(projectFile).Descendants("Package").Select(package => (string)package.Attribute("Path")).ToList();
			}
			catch (Exception ex)
			{
				Report(string.Format("The converter project '{0}' can't be read: {1}", projectFile, ex.Message));
				return false;
			}

			if (packages.Count == 0)
				Report(string.Format("The converter project '{0}' lists no packages.", projectFile));
			bool converted = false;
			foreach (string package in packages)
				converted |= Repackage(package, projectFile);
			return converted;
		}

		/// <summary>Repackages one package with the settings of the given project.</summary>
		public bool Repackage(string packagePath, string projectFile)
		{
			Report(string.Format("{0}: no virtual machine is available here to repackage it (project '{1}').", packagePath, projectFile));
			return false;
		}

		private void Report(string message)
		{
			Message?.Invoke(message);
		}
	}
}
