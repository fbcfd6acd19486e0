using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AdminStudio.Platform.Core;
using Xunit;

namespace AdminStudio.Tests
{
	public class ConversionTests : IDisposable
	{
		readonly string _folder = Path.Combine(Path.GetTempPath(), "ConversionTests." + Guid.NewGuid().ToString("N"));

		public ConversionTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		string Write(string name)
		{
			string path = Path.Combine(_folder, name);
			File.WriteAllText(path, string.Empty);
			return path;
		}

		[Fact]
		public void ConverterProjectKeepsEachPackageWithItsOptionsAndWhereItsOutputGoes()
		{
			string project = Write("project.aacx"), msi = Write("app.msi"), exe = Write("setup.exe");
			string message = null;
			var first = new ApplicationConverter(project);
			first.SetCommandLine("/qn");
			first.SetTransformsList(new List<string> { "fix.mst" });
			Assert.True(first.AddPackage(msi, true, ref message));
			Assert.True(first.AddPackage(exe, false, ref message));
			Assert.True(new ApplicationConverter(project).AddPackage(exe, false, ref message));
			Assert.Contains("2 package(s)", message);
			Assert.False(first.AddPackage(Path.Combine(_folder, "none.msi"), false, ref message));
			Assert.Contains("Could not find", message);

			var messages = new List<string>();
			var run = new ApplicationConverter(project);
			run.SetOutputTechOptions(enOutputTech.AppV | enOutputTech.Msix);
			run.SetOutputPath(Path.Combine(_folder, "out"));
			run.On_ConverterMessage += messages.Add;
			Assert.False(run.ConvertUsingAACFile(project, true));

			XElement[] packages = XDocument.Load(project).Descendants("Package").ToArray();
			Assert.Equal(new[] { msi, exe }, packages.Select(p => (string)p.Attribute("Path")));
			Assert.Equal("/qn", (string)packages[0].Attribute("CommandLine"));
			Assert.Equal("fix.mst", (string)packages[0].Element("Transform"));
			Assert.Null(packages[1].Attribute("CommandLine"));
			Assert.Equal(new[] { Path.Combine(_folder, "out", "setup", "App-VPackage"), Path.Combine(_folder, "out", "setup", "Msix") }, packages[1].Elements("Output").Select(o => o.Value));
			Assert.Equal(2, messages.Count(m => m.Contains(msi) || m.Contains(exe)));

			Assert.True(first.AddPackage(exe, true, ref message));
			Assert.Single(XDocument.Load(project).Descendants("Package"));
		}
	}
}
