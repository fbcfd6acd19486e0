// Stand-in for the native 7-Zip wrapper library AdminStudio7zLib (ArchiveFile), which can't be had here.
// It does the same work through the 7z command of Debian's p7zip-full package.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AdminStudio7zLib
{
	public class ArchiveItem
	{
		public string FileName { get; set; }
		public bool IsDirectory { get; set; }
	}

	public class ArchiveFile : IDisposable
	{
		public delegate void ExtractMessageCallbackDelegate(string fileName, int status);

		readonly string _file;
		readonly ExtractMessageCallbackDelegate _callback;
		Dictionary<string, ArchiveItem> _items;

		public ArchiveFile(string file, int zipVersion, bool isSubArchiveExtractionRequired)
			: this(file, null, zipVersion, isSubArchiveExtractionRequired)
		{
		}

		public ArchiveFile(string file, ExtractMessageCallbackDelegate callback, int zipVersion, bool isSubArchiveExtractionRequired)
		{
			_file = file;
			_callback = callback;
		}

		public bool IsValid
		{
			get { return File.Exists(_file) && Run("l", "-slt", "--", _file).Item1 == 0; }
		}

		public Dictionary<string, ArchiveItem> Items
		{
			get
			{
				if (_items == null)
				{
					_items = new Dictionary<string, ArchiveItem>(StringComparer.OrdinalIgnoreCase);
					var listing = Run("l", "-slt", "--", _file);
					if (listing.Item1 != 0)
						return _items;
					ArchiveItem item = null;
					bool inEntries = false;
					foreach (var line in listing.Item2.Split('\n').Select(l => l.TrimEnd('\r')))
					{
						if (line.StartsWith("----------"))
							inEntries = true;
						else if (inEntries && line.StartsWith("Path = "))
						{
							item = new ArchiveItem { FileName = line.Substring(7) };
							_items[item.FileName] = item;
						}
						else if (item != null && line.StartsWith("Folder = "))
							item.IsDirectory = line.EndsWith("+");
					}
				}
				return _items;
			}
		}

		public void ExtractAll(string targetDirectory)
		{
			Extract(targetDirectory, new string[0]);
		}

		public void ExtractItems(IEnumerable<string> items, string targetDirectory)
		{
			var names = items.ToArray();
			if (names.Length > 0)
				Extract(targetDirectory, names);
		}

		void Extract(string targetDirectory, string[] names)
		{
			Directory.CreateDirectory(targetDirectory);
			var args = new List<string> { "x", "-y", "-o" + targetDirectory, "--", _file };
			args.AddRange(names);
			var result = Run(args.ToArray());
			foreach (var name in names.Length > 0 ? names : Items.Keys.ToArray())
				_callback?.Invoke(name, result.Item1);
			if (result.Item1 > 1)
				throw new IOException("7z could not extract " + _file + ": " + result.Item2);
		}

		static Tuple<int, string> Run(params string[] args)
		{
			var info = new ProcessStartInfo("7z")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				Arguments = string.Join(" ", args.Select(Quote))
			};
			using (var process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				return Tuple.Create(process.ExitCode, output);
			}
		}

		static string Quote(string arg)
		{
			return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		public void Dispose()
		{
		}
	}
}
