/*
 * Works out which kind of installer an executable is by scanning its first megabyte for marker
 * text, and unpacks installers into a folder. Detection runs GetExePackageType, then ProcessChunk,
 * then a keyword trie built once; its hits are description strings that are turned back into
 * ExeType values through the Description attributes. Extraction starts at ExtractSuitPackageFiles.
 * That method either runs the installer with extract switches, calls a per-kind helper (reflection
 * into Wix.dll, an external tool under the Tools folder, or a zip cut out of the file), or falls
 * back to the 7z-based ArchiveFile. Every external program goes through RunExe, and callers read
 * an exit code of 0 as success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider;

using AdminStudio7zLib;

namespace AdminStudio.Utilities.PluginHelpers
{
	/// <summary>
	/// Every member is static; the only shared state is the keyword trie, which is built on the
	/// first detection and reused after that.
	/// </summary>
	public class ExeHelper
	{
		#region Enums

		/// <summary>
		/// ExtractWixBurnExe passes Bundle as the output type when it unbinds a package.
		/// </summary>
		public enum OutputType
		{
			Unknown,
			// The bundle output type, e.g. setup.exe.
			Bundle,
			// The module output type, e.g. foo.msm.
			Module,
			// The patch output type, e.g. foo.msp.
			Patch,
			// The patch creation output type, e.g. foo.pcp.
			PatchCreation,
			// The product output type, e.g. foo.msi.
			Product,
			// The transform output type, e.g. foo.mst.
			Transform
		}

		public enum FileSet
		{
			// If we are unpacking for the import scenario
			Import,
			// If we are unpacking for the test scenario
			Test,
			All
		}

		/// <summary>
		/// Descriptions double as lookup keys: the keyword trie returns one of these strings and
		/// GetEnumFromDescription maps it back to a value, so any edit to a description must also
		/// be made in InitializeSearchData.
		/// </summary>
		public enum ExeType
		{
			Unknown,

			[Description("WiseScript Installer")]
			WiseScript,

			[Description("Inno Setup Installer")]
			InnoSetup,

			[Description("Nullsoft Installer")]
			Nullsoft,

			[Description("WiX Burn Installer")]
			WixBurn,

			[Description("Advanced Installer")]
			AdvancedInstaller,

			[Description("Legacy Installer")]
			LegacyInstaller,

			[Description("InstallShield Installer")]
			InstallShield,

			[Description("InstallShield Suite Installer")]
			SuiteInstallShield,

			[Description("InstallScript Installer")]
			InstallScript,

			[Description("InstallAnywhere Installer")]
			InstallAnywhere,

			[Description("InstallShield MSI Installer")]
			MSI_Exe,

			NetFX_Exe,

			Generic_Exe,

			// The names the exe plug-in uses for the kinds above: each is the same value, with the
			// same description, so stored descriptions read back to either name.
			[Description("WiseScript Installer")]
			Wise_Exe = WiseScript,

			[Description("WiX Burn Installer")]
			WiX_Exe = WixBurn,

			[Description("Nullsoft Installer")]
			NSIS_Exe = Nullsoft,

			[Description("InstallShield Installer")]
			IS_Exe = InstallShield,

			[Description("InstallShield Suite Installer")]
			Suite_Exe = SuiteInstallShield,

			[Description("InstallAnywhere Installer")]
			IA_Exe = InstallAnywhere
		};
		
		#endregion

		/// <summary>
		/// Null until InitializeSearchData first runs; after that the same trie serves every call
		/// to ProcessChunk.
		/// </summary>
		private static Trie trieKeywords = null;

		#region [DllImport]

		/// <summary>
		/// Entry points in the native helper library, called with cdecl, with strings marshalled as
		/// wide strings and a 32-bit status returned.
		/// </summary>
		[DllImport("ExePluginHelper.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int IsExePackage([MarshalAs(UnmanagedType.LPWStr)]string package);

		[DllImport("ExePluginHelper.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int UnpackFileFromExe(
			[MarshalAs(UnmanagedType.LPWStr)]string package,
			[MarshalAs(UnmanagedType.LPWStr)]string fileToUnpack,
			[MarshalAs(UnmanagedType.LPWStr)]string targetFolder);

		[DllImport("ExePluginHelper.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int IsMsiExePackage([MarshalAs(UnmanagedType.LPWStr)]string package);

		[DllImport("ExePluginHelper.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int UnpackFileFromMsiExe(
			[MarshalAs(UnmanagedType.LPWStr)]string package,
			[MarshalAs(UnmanagedType.LPWStr)]string fileToUnpack,
			[MarshalAs(UnmanagedType.LPWStr)]string targetFolder);

		[DllImport("ExePluginHelper.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int IsSuiteExePackage([MarshalAs(UnmanagedType.LPWStr)]string package);

		[DllImport("ExePluginHelper.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int UnpackFileFromSuiteExe(
			[MarshalAs(UnmanagedType.LPWStr)]string package,
			[MarshalAs(UnmanagedType.LPWStr)]string fileToUnpack,
			[MarshalAs(UnmanagedType.LPWStr)]string targetFolder);

		[DllImport("ExePluginHelper.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int IsWiseExePackage([MarshalAs(UnmanagedType.LPWStr)]string package);

		[DllImport("ExePluginHelper.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.I4)]
		public static extern int UnpackFileFromWiseExe(
			[MarshalAs(UnmanagedType.LPWStr)]string package,
			[MarshalAs(UnmanagedType.LPWStr)]string targetFolder,
			StringBuilder wseFile);
		#endregion

		/// <summary>
		/// No-op progress callback, used wherever a caller gives none.
		/// </summary>
		public static void ExtractMessageCallback(string fileName, int status) { }

		/// <summary>
		/// Extracts file items, optionally filtered by extension. It returns false for an archive
		/// ArchiveFile rejects or when extraction throws, and true otherwise.
		/// </summary>
		public static bool ExtractFiles(string file, string targetDirectory, List<string> extensions, ArchiveFile.ExtractMessageCallbackDelegate messageDelegate = null)
		{
			using (var archiveFile = new ArchiveFile(file, messageDelegate ?? ExtractMessageCallback, 0, false))
			{
				if (!archiveFile.IsValid)
					return false;

				List<string> filesToExtract;

				// A null or empty extension list selects every item that is not a directory.
				if (extensions.IsNull() || (extensions.Count == 0))
				{
					filesToExtract = archiveFile.Items
                        .Where(item => !item.Value.IsDirectory)
                        .Select(item => item.Value.FileName)
                        .ToList();
				}
				else
				{
					// The key is lower-cased and stripped of invalid file name characters before
					// its extension is taken, so entries in the list must be lower-case with a
					// leading dot. For example, "Sub\\A.MSI" becomes "suba.msi", which gives
					// ".msi".
					filesToExtract = archiveFile.Items
						.Where(item => extensions.Contains(Path.GetExtension(GetCleanPath(item.Key.ToLower()))) && !item.Value.IsDirectory)
						.Select(item => item.Value.FileName)
                        .ToList();
				}

				// When nothing matches, nothing is extracted and the call still returns true.
				if (filesToExtract.Count() > 0)
				{
					try
					{
						archiveFile.ExtractItems(filesToExtract, targetDirectory);
					}
					catch
					{
						// An extraction error comes back as false instead of propagating; the
						// using block still disposes the archive.
						return false;
					}
				}
				return (true);
			}
		}

		#region ExeExtraction
		/// <summary>
		/// Three kinds (the suite, WiseScript and AdvancedInstaller cases) run the installer itself
		/// and return its exit status directly. The WixBurn, InnoSetup and InstallAnywhere helpers
		/// fall through to generic extraction when they fail. Any exception is logged and gives
		/// false.
		/// </summary>
		public static bool ExtractSuitPackageFiles(string file, string targetDirectory, ExeType exeType)
		{
			try
			{
				switch (exeType)
				{
					case ExeType.SuiteInstallShield:
						// Exit code 0 from the staging run means success; any other code,
						// including RunExe's timeout and start-failure codes, gives false without
						// trying the fallback.
						return RunExe(string.Format("\"{0}\" /silent /stage_only ISRootStagePath=\"{1}\"", file, targetDirectory), 1000000, "", "") == 0 ? true : false;
					case ExeType.WixBurn:
						// If the helper fails, break leads to the generic extraction below.
						if (ExtractWixBurnExe(file, targetDirectory))
							return true;
						break;
					case ExeType.InnoSetup:
						if (ExtractInnoSetupExe(file, targetDirectory))
							return true;
						break;
					case ExeType.WiseScript:
						string arguments = string.Format("/s /x \"{0}\"", targetDirectory);
						// The target directory is quoted, so a path with spaces reaches the
						// installer as one argument.
						return RunExe(file, 1000000, "", arguments) == 0 ? true : false;
					case ExeType.InstallAnywhere:
						if (ExtractInstallAnywhereExe(file, targetDirectory))
							return true;
						break;
					case ExeType.AdvancedInstaller:
						return RunExe(string.Format("\"{0}\" /extract \"{1}\"", file, targetDirectory), 1000000, "", "") == 0 ? true : false;
					// Kinds with no case here, and helpers that failed above, end up at the
					// generic extraction. The literal 0 binds to the private int overload, which
					// extracts every item.
					default:
						break;
				}

				// Send control to extract the files using 7z api.
				return ExtractFiles(file, targetDirectory, 0);

			}
			catch (Exception ex)
			{
				Logger.Logging.logger.Error(string.Format("Failed to extract the Suite Exe. {0}", ex.Message));
				return false;
			}
		}

		#region InstallAnywhere Exe Extraction

		/// <summary>
		/// Cuts an embedded zip out of the executable. The whole file is read into memory,
		/// GetBufferOffSet finds where the payload starts, and everything from there on is written
		/// to IAPackage.zip in the target folder and unzipped there.
		/// </summary>
		public static bool ExtractInstallAnywhereExe(string filePath, string targetDirectory)
		{
			string tempFile = targetDirectory + "\\IAPackage.zip";
			try
			{
				byte[] buffer;
				int pos = -1;
				using (FileStream fstream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
				{
					buffer = new byte[fstream.Length];

					fstream.Seek(0, SeekOrigin.Begin);
					int read = fstream.Read(buffer, 0, buffer.Length);
					if (read <= 0)
						return false;

					// If the match lies within 1024 bytes of the end, the count passed to Write
					// below is negative; Write throws and the catch returns false.
					pos = GetBufferOffSet(fstream, buffer);
					if (pos == -1)
						return false;
				}

				// CreateNew throws when IAPackage.zip already exists, and the catch turns that
				// into false.
				using (FileStream fstream = new FileStream(tempFile, FileMode.CreateNew))
				{
					using (BinaryWriter bWriter = new BinaryWriter(fstream))
					{
						bWriter.Write(buffer, pos, buffer.Length - pos);						
					}
				}

				ZipFile.ExtractToDirectory(tempFile, targetDirectory);				

				// Execute.zip is unpacked into an ExecuteZip subfolder. Resource1.zip is only
				// looked for when Execute.zip exists, and it unpacks into the top-level target.
				string subArchive = targetDirectory + "\\InstallerData\\Execute.zip";
				if (File.Exists(subArchive))
				{
					ZipFile.ExtractToDirectory(subArchive, targetDirectory + "\\ExecuteZip");
					string archive = targetDirectory + "\\InstallerData\\Disk1\\InstData\\Resource1.zip";
						
					if (File.Exists(archive))
						ZipFile.ExtractToDirectory(archive, targetDirectory);
				}
				return true;
			}
			catch
			{
				// Any I/O or zip error, including a payload that is not a zip, returns false
				// without logging.
				return false;
			}
		}

		/// <summary>
		/// Scans byte by byte for the UTF-8 bytes of the marker path. The returned offset counts
		/// from the first byte of the first match, not from its end: a match starting at index 5000
		/// yields 6024.
		/// </summary>
		private static int GetBufferOffSet(FileStream stream, byte[] buffer)
		{
			byte[] searchPattern = Encoding.UTF8.GetBytes("Windows\\install.exe");

			// The loop bound stops where the whole pattern still fits, so the inner comparison
			// never indexes past the buffer.
			for (int i = 0; i <= buffer.Length - searchPattern.Length; i++)
			{
				if (buffer[i] == searchPattern[0])
				{
					int matchCount = 1;

					while ((matchCount < searchPattern.Length) && (buffer[i + matchCount] == searchPattern[matchCount]))
						matchCount++;

					if (matchCount == searchPattern.Length)
						return i + 1024; //InstallAnywhere maintains 1024 data offset.
				}
			}

			return -1;
		}

		#endregion

		/// <summary>
		/// A zipVersion of 0 opens the archive with default settings and ignores
		/// isSubArchiveExtractionRequired; any other value passes both on to ArchiveFile.
		/// Exceptions are logged and give false.
		/// </summary>
		private static bool ExtractFiles(string filePath, string targetDirectory, int zipVersion=0, bool isSubArchiveExtractionRequired = false)
		{
			try
			{
				ArchiveFile archiveFile = zipVersion==0 ?  new ArchiveFile(filePath, ExtractMessageCallback, 0, false) 
					: new ArchiveFile(filePath, ExtractMessageCallback, zipVersion, isSubArchiveExtractionRequired);

				using (archiveFile)
				{
					if (!archiveFile.IsValid)
						return false;
					archiveFile.ExtractAll(targetDirectory);
				}
				// An archive that ArchiveFile rejects as invalid reports failure.
				return true;
			}
			catch (Exception ex)
			{
				Logger.Logging.logger.Error(string.Format("Failed to extract the package. {0}", ex.Message));
				return false;
			}
		}

		/// <summary>
		/// Unpacks the bundle by calling Unbind on an Unbinder created through reflection from
		/// Wix.dll in the Tools folder. It returns false when the DLL is missing or any step
		/// throws.
		/// </summary>
		public static bool ExtractWixBurnExe(string file, string targetDirectory)
		{
			string wixDllPath = Path.Combine(GetToolsLocation(), "Wix.dll");

			if (!ValidateToolPath(wixDllPath))
				return false;

			try
			{
				// GetType returns null for a missing type; the exception that follows is caught
				// below like any other failure.
				Assembly WixAssembly = Assembly.LoadFile(wixDllPath);
				Type type = WixAssembly.GetType("Microsoft.Tools.WindowsInstallerXml.Unbinder");
				MethodInfo unbindMethod = type.GetMethod("Unbind");
				object obj = Activator.CreateInstance(type);

				Object[] args = { file, OutputType.Bundle, targetDirectory };
				// Invoke wraps exceptions thrown inside Unbind, so the logged message is the
				// wrapper's message, not the inner one.
				unbindMethod.Invoke(obj, args);
				return true;
			}
			catch (Exception ex)
			{
				Logger.Logging.logger.Error(string.Format("Failed to extract the WixBurn Suite Exe. {0}", ex.Message));
				return false;
			}
		}

		/// <summary>
		/// Runs innounp.exe from the Tools folder with -x and -d&lt;target&gt;; a non-zero exit is
		/// turned into an exception so the failure is logged in one place.
		/// </summary>
		public static bool ExtractInnoSetupExe(string file, string targetDirectory)
		{
			string InnoSetupToolPath = Path.Combine(GetToolsLocation(), "innounp.exe");

			if (!ValidateToolPath(InnoSetupToolPath))
				return false;

			try
			{
				if (RunExe(string.Format("\"{0}\" \"{1}\" -x -d\"{2}\"", InnoSetupToolPath, file, targetDirectory), 1000000, "", "") != 0)
					throw new ArgumentException("Failed to extract Inno Setup Installer");

				return true;
			}
			catch (Exception ex)
			{
				Logger.Logging.logger.Error(string.Format("Failed to extract the Inno Setup Suite Exe. {0}", ex.Message));
				return false;
			}
		}

		/// <summary>
		/// Two-stage extraction. The tool in the Tools folder unpacks the installer, then the batch
		/// file it leaves in the target folder is run.
		/// </summary>
		public static bool ExtractWiseScriptExe(string file, string targetDirectory)
		{
			int ExitCode = 0;

			string WiscScriptPath = Path.Combine(GetToolsLocation(), "E_WISE_W.exe");

			if (!ValidateToolPath(WiscScriptPath))
				return false;

			try
			{
				ExitCode = RunExe(string.Format("\"{0}\" \"{1}\" \"{2}\"", WiscScriptPath, file, targetDirectory), 1000000, string.Empty, "");
				// The batch stage runs only when the first stage exits with 0, and it uses the
				// target folder as its working directory.
				if (ExitCode == 0)
					ExitCode = RunExe(string.Format("\"{0}\"", Path.Combine(targetDirectory, "00000000.BAT")), 1000000, targetDirectory, "");

				if (ExitCode != 0)
					throw new Exception(string.Format("Failed to extract Wise Script Suite Exe:{0}", file));

				return true;
			}
			catch (Exception ex)
			{
				Logger.Logging.logger.Error(ex.Message);
				return false;
			}		
		}
		#endregion

		#region ExeTypeDetection
		/// <summary>
		/// Tools live in a Tools subfolder under the location GeneralUtilities reports as common.
		/// </summary>
		private static string GetToolsLocation()
		{
			GeneralUtilities generalUtilitiesProvider = new GeneralUtilities("");
			return Path.Combine(generalUtilitiesProvider.GetCommonLocation(), "Tools");
		}
		
		/// <summary>
		/// Logging the missing tool's name and full path lets a failed extraction be traced back to
		/// an absent tool.
		/// </summary>
		private static bool ValidateToolPath(string toolPath)
		{
			if (!File.Exists(toolPath))
			{
				Logger.Logging.logger.Error(string.Format("Unable to find {0} at location {1}", Path.GetFileName(toolPath), toolPath));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Removes every character that is invalid in a file name, which includes path separators
		/// and the drive colon, so a whole path collapses into one name. For example,
		/// "C:\\a\\b.msi" becomes "Cab.msi" and keeps its extension.
		/// </summary>
		public static string GetCleanPath(string path)
		{
			return Path.GetInvalidFileNameChars().Aggregate(path, (current, c) => current.Replace(c.ToString(), string.Empty));
		}		
		#endregion

		/// <summary>
		/// Starts the process hidden and checks it every 20 seconds, so even a program that exits
		/// at once costs one 20-second wait. nWait is in milliseconds and is compared against the
		/// summed sleep time.
		/// </summary>
		public static int RunExe(string sExe, int nWait, string workingDirectory = "", String arguments = "")
		{
			var exeObj = new ProcessStartInfo();
			exeObj.CreateNoWindow = true;
			exeObj.UseShellExecute = false;
			exeObj.FileName = sExe;
			exeObj.WindowStyle = ProcessWindowStyle.Hidden;
			exeObj.Arguments = arguments;
			// An empty working directory keeps the ProcessStartInfo default.
			exeObj.WorkingDirectory = workingDirectory.Length > 0 ? workingDirectory : exeObj.WorkingDirectory;

			try
			{
				// start process
				var Process = System.Diagnostics.Process.Start(exeObj);

				// time counter
				int nTimeCounter = 0;

				// waiting time
				int nSleep = 20000;

				// flag for check is wait terminate
				bool isTimedOut = false;

				// With nWait = 1000000 the counter reaches 1000000 after 50 checks, which is not
				// greater, so the process is killed only after the 51st check at 1020000 ms, about
				// 17 minutes.
				while (isTimedOut == false)
				{
					// sleep current thread
					Thread.Sleep(nSleep);

					// add time
					nTimeCounter += nSleep;

					// If the process has finished, return its exit code.
					if (Process.HasExited == true)
						return Process.ExitCode;

					// check waiting time
					if (nTimeCounter > nWait) isTimedOut = true;
				}

				// kill process
				Process.Kill();

				// process was terminated
				return 1460;
			}
			catch (Exception ex)
			{
				// Start failures are logged and return 5, and a killed process returns 1460; both
				// are non-zero, so callers that test for 0 treat them as failure.
				Logger.Logging.logger.Error(ex.Message);
			}

			// some problem
			return 5;
		}

		/// <summary>
		/// Only the first 1 MB is inspected. An empty file, a read error or a detection error gives
		/// LegacyInstaller.
		/// </summary>
		public static ExeType GetExePackageType(string fileName)
		{
			int mb = 1024 * 1024;
			try
			{
				using (FileStream fstream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					byte[] buffer = new byte[mb];

					fstream.Seek(0, SeekOrigin.Begin);					
					int read = fstream.Read(buffer, 0, mb);
					return read > 0 ? ProcessChunk(buffer, read) : ExeType.LegacyInstaller;
				}
			}
			catch (Exception ex)
			{
				Logger.Logging.logger.Error(string.Format("Unable to Identify the exe type. {0}", ex.Message), ex);
				return ExeType.LegacyInstaller;
			}
		}
		
		/// <summary>
		/// The whole buffer is decoded as UTF-8 text. Bytes that are not valid UTF-8 become
		/// replacement characters, so binary content does not stop the keyword search.
		/// </summary>
		private static ExeType ProcessChunk(byte[] buffer, int bytesRead)
		{
			try
			{
				InitializeSearchData();
				// LegacyInstaller is the fallback when the search result maps to no ExeType
				// description.
				return GeneralUtilities.GetEnumFromDescription<ExeType>(trieKeywords.Search(Encoding.UTF8.GetString(buffer)), ExeType.LegacyInstaller);
			}
			catch (Exception ex)
			{
				Logger.Logging.logger.Error(string.Format("Error while identifying the exe type : {0}", ex));
				return ExeType.LegacyInstaller;
			}
		}
		
		/// <summary>
		/// Keys are lower-case marker strings looked for in installer binaries, and values must
		/// match ExeType Description texts exactly. The trie is built only on the first call; later
		/// calls return the same instance.
		/// </summary>
		public static Trie InitializeSearchData()
		{
			if (trieKeywords == null)
			{
				trieKeywords = new Trie();
				trieKeywords.Insert("installshield", "InstallShield Installer");
				trieKeywords.Insert("installscript", "InstallScript Installer");
				trieKeywords.Insert("nullsoft install system", "Nullsoft Installer");
				trieKeywords.Insert("wise0132.dll", "WiseScript Installer");
				trieKeywords.Insert("wixburn", "WiX Burn Installer");
				trieKeywords.Insert("inno setup", "Inno Setup Installer");
				trieKeywords.Insert("installanywhere", "InstallAnywhere Installer");
				trieKeywords.Insert("http://www.advancedinstaller.com0", "Advanced Installer");
			}
			return trieKeywords;
		}
	}
}
