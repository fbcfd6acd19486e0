/*
 * Unit tests for the MSI and EXE import plug-ins, run against packages built on the spot. Each
 * test gets a fresh temporary folder, because xUnit creates a new class instance per test, and
 * Dispose deletes it. BuildMsi writes Windows Installer IDT files and runs msibuild to create and
 * fill a package, then deletes the IDT files. PortableExecutable builds a minimal 32-bit image in
 * memory with one named section holding text for the EXE type detection. BuildMsi is internal
 * static so that DistributionFixture can use it too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.Utilities;
using PluginInfo;
using Xunit;
using ExeType = AdminStudio.Utilities.PluginHelpers.ExeHelper.ExeType;

namespace AdminStudio.Tests
{
	public class PluginTests : IDisposable
	{
		/// <summary>
		/// A GUID in "N" format gives each instance a distinct folder name.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "PluginTests." + Guid.NewGuid().ToString("N"));

		public PluginTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			// Recursive, so the built packages and any files a test wrote are removed.
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void MsiPluginReadsProductNameCodeAndVersionOfAPackage()
		{
			// An explicit package code is passed so that the import's PackageCode can be asserted.
			string msi = BuildMsi(_folder, "demo.msi", "Demo App", "2.5.1", "{6F9A3C2E-1D4B-4E8A-9C7F-2B5D8E1A4C36}", "{3D7E1B90-5C2A-4F86-B4E1-0A9C6D2F8E57}");

			var plugin = new global::MsiPlugin.MsiPlugin();
			Assert.True(plugin.ValidateTarget(msi));
			var importData = new PluginImport(msi, false);
			IImportData result = ((ISupportImport)plugin).Import(
				new ImportActionData(msi, Guid.NewGuid(), CancellationToken.None, new ProgressReport(), new Dictionary<string, string>()), importData);

			Assert.Equal("Demo App", result.ProductName);
			Assert.Equal("{6F9A3C2E-1D4B-4E8A-9C7F-2B5D8E1A4C36}", result.ProductCode);
			Assert.Equal("2.5.1", result.ProductVersion);
			Assert.Equal("{3D7E1B90-5C2A-4F86-B4E1-0A9C6D2F8E57}", result.PackageCode);
			Assert.Equal(1033, result.ProductLanguage);
			// Single expects exactly one row, matching the one row BuildMsi writes to the File
			// table.
			Dictionary<string, object> file = result.Storage["csmsiFile"].Rows.Single();
			// The path follows the Directory chain: INSTALLDIR's long name "Demo App" under
			// ProgramFilesFolder, then app.exe.
			Assert.Equal(@"[ProgramFilesFolder]Demo App\app.exe", file["FilePath"]);
			Assert.Contains(result.Storage["csmsiProperty"].Rows, row => "Manufacturer".Equals(row["Property"]) && "Demo Corp".Equals(row["Value"]));
			Assert.Contains("CREATE TABLE [csmsiFile]", plugin.CatalogCreationScript());
		}

		[Fact]
		public void SupportFileThatIsNoInstallerStorageIsRejectedWithoutStoppingTheValidation()
		{
			string msi = BuildMsi(_folder, "demo.msi", "Demo App", "1.0.0", "{6F9A3C2E-1D4B-4E8A-9C7F-2B5D8E1A4C36}");
			string notes = Path.Combine(_folder, "notes.mst");
			File.WriteAllText(notes, "not a transform");

			var plugin = new global::MsiPlugin.MsiPlugin();
			// The plain-text .mst file is given as the only support file, yet the plug-in's
			// validation still returns "a-ok".
			Assert.Equal("a-ok", plugin.ValidateSupportFiles(new ImportActionData(msi, Guid.NewGuid(), CancellationToken.None, new ProgressReport(),
				new Dictionary<string, string> { { "SupportFiles", notes } })));
			// The helper returns an empty string for a list holding only that file.
			Assert.Equal(string.Empty, AdminStudio.Utilities.PluginHelpers.WindowsInstallerPackageHelper.ValidateTransforms(msi, new[] { notes }));
		}

		[Fact]
		public void ExePluginTellsANullsoftInstallerByItsSectionData()
		{
			string exe = Path.Combine(_folder, "setup.exe");
			// A section named ".ndata" whose text names the installer is all the detection has to
			// go on.
			File.WriteAllBytes(exe, PortableExecutable(".ndata", "Nullsoft Install System v3.08"));

			var plugin = new global::ExePlugin.ExePlugin();
			Assert.True(plugin.ValidateTarget(exe));
			Assert.NotNull(plugin.Initialize().Icon);
			// The section scan is what the import runs for a setup that none of the native
			// detectors (ExePluginHelper.dll, absent here) claims.
			MethodInfo detect = typeof(global::ExePlugin.ExePlugin).GetMethod("GetExePackageType", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.Equal(ExeType.NSIS_Exe, (ExeType)detect.Invoke(plugin, new object[] { exe }));
			Assert.Equal("Nullsoft Installer", ExeType.NSIS_Exe.GetEnumDescription());
		}

		[Fact]
		public void ExePluginFindsAKeywordThatBeginsInsideAnotherKeywordsPartialMatch()
		{
			// "advanced install" is a partial match of "advanced installer" that fails at the
			// next character; "installscript" begins inside it.
			string exe = Path.Combine(_folder, "setup.exe");
			File.WriteAllBytes(exe, PortableExecutable(".rdata", "Advanced InstallScript setup"));

			var plugin = new global::ExePlugin.ExePlugin();
			MethodInfo detect = typeof(global::ExePlugin.ExePlugin).GetMethod("GetExePackageType", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.Equal(ExeType.InstallScript, (ExeType)detect.Invoke(plugin, new object[] { exe }));
		}

		/// <summary>
		/// A package built by msibuild in the folder: its Property table (name, code, version,
		/// Manufacturer "Demo Corp", language 1033) and one file app.exe installed to
		/// [ProgramFilesFolder]&lt;name&gt;; a new package code unless one is given.
		/// </summary>
		internal static string BuildMsi(string folder, string fileName, string productName, string version, string productCode, string packageCode = null)
		{
			string msi = Path.Combine(folder, fileName);
			// IDT layout: the column names, then the column types, then the table name with its
			// key columns, then one line per row, all tab-separated.
			WriteIdt(folder, "Property", "Property\tValue", "s72\tl0", "Property\tProperty",
				"ProductName\t" + productName, "ProductCode\t" + productCode, "ProductVersion\t" + version,
				"Manufacturer\tDemo Corp", "ProductLanguage\t1033");
			// DefaultDir "." keeps ProgramFilesFolder at its parent's directory; "DEMO|Demo App"
			// gives a short and a long name.
			WriteIdt(folder, "Directory", "Directory\tDirectory_Parent\tDefaultDir", "s72\tS72\tl255", "Directory\tDirectory",
				"TARGETDIR\t\tSourceDir", "ProgramFilesFolder\tTARGETDIR\t.", "INSTALLDIR\tProgramFilesFolder\tDEMO|" + productName);
			WriteIdt(folder, "Component", "Component\tComponentId\tDirectory_\tAttributes\tCondition\tKeyPath", "s72\tS38\ts72\ti2\tS255\tS72", "Component\tComponent",
				"Main\t{0B8C1F52-7E3A-4D69-A2C4-91E5F3B7D608}\tINSTALLDIR\t0\t\tapp.exe");
			WriteIdt(folder, "File", "File\tComponent_\tFileName\tFileSize\tVersion\tLanguage\tAttributes\tSequence", "s72\ts72\tl255\ti4\tS72\tS20\tI2\ti2", "File\tFile",
				"app.exe\tMain\tAPP.EXE|app.exe\t10\t1.0.0.0\t\t0\t1");
			// Creates the package with its summary information; when no package code is given, a
			// new upper-case braced GUID is used.
			Run("msibuild", string.Format("\"{0}\" -s \"{1}\" \"Demo Corp\" \"Intel;1033\" \"{2}\"", msi, productName, packageCode ?? Guid.NewGuid().ToString("B").ToUpperInvariant()));
			// Each table is imported from its IDT file by a separate msibuild run, and any
			// non-zero exit fails the test.
			foreach (string table in new[] { "Property", "Directory", "Component", "File" })
				Run("msibuild", string.Format("\"{0}\" -i \"{1}\"", msi, Path.Combine(folder, table + ".idt")));
			// Every .idt file in the folder is deleted, not only the four written here.
			foreach (string idt in Directory.GetFiles(folder, "*.idt"))
				File.Delete(idt);
			return msi;
		}

		private static void WriteIdt(string folder, string table, params string[] lines)
		{
			// Lines are joined with CRLF, and the last row also ends with one.
			File.WriteAllText(Path.Combine(folder, table + ".idt"), string.Join("\r\n", lines) + "\r\n");
		}

		internal static void Run(string program, string arguments)
		{
			// Started without the shell and awaited with no timeout; any non-zero exit code fails
			// the calling test.
			using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
			{
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}

		/// <summary>
		/// A 32-bit executable image with one section of the given name holding the given text.
		/// </summary>
		internal static byte[] PortableExecutable(string sectionName, string sectionText)
		{
			// The image is fixed at 1024 bytes and the MemoryStream over it cannot grow, so
			// section text must fit in the 512 bytes from 0x200 to 0x400.
			var image = new byte[0x400];
			var writer = new BinaryWriter(new MemoryStream(image));
			writer.Write((ushort)0x5A4D);                       // "MZ"
			writer.Seek(0x3C, SeekOrigin.Begin);
			writer.Write(0x40);                                 // offset of the PE signature
			writer.Seek(0x40, SeekOrigin.Begin);
			writer.Write(0x00004550);                           // "PE\0\0"
			writer.Write((ushort)0x14C);                        // i386
			writer.Write((ushort)1);                            // one section
			// Skips the time stamp, symbol table pointer and symbol count, which stay zero.
			writer.Write(new byte[12]);
			writer.Write((ushort)0xE0);                         // size of the optional header
			writer.Write((ushort)0x0102);                       // executable image, 32-bit machine
			// The optional header starts at 0x58: the 0x40 signature offset plus 4 signature bytes
			// plus a 20-byte file header.
			long optionalHeader = writer.BaseStream.Position;
			writer.Write((ushort)0x10B);                        // PE32
			// Only the optional header's magic is written; the rest stays zero. The section table
			// follows at 0x58 + 0xE0 = 0x138.
			writer.Seek((int)optionalHeader + 0xE0, SeekOrigin.Begin);
			// Section names take 8 bytes, so shorter names are padded with NULs.
			writer.Write(Encoding.ASCII.GetBytes(sectionName.PadRight(8, '\0')));
			writer.Write(0x200);                                // virtual size
			writer.Write(0x1000);                               // virtual address
			writer.Write(0x200);                                // size of raw data
			writer.Write(0x200);                                // pointer to raw data
			// The text starts at 0x200, which is where the section header's pointer to raw data
			// says it is.
			writer.Seek(0x200, SeekOrigin.Begin);
			writer.Write(Encoding.ASCII.GetBytes(sectionText));
			return image;
		}
	}
}
