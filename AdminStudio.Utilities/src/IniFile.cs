using System;
using System.IO;

namespace AdminStudio.Common
{
	/// <summary>
	/// Reads values from an INI file ("[Section]" headers, "Key=Value" lines) in managed code.
	/// Section and key names match case-insensitively and values are trimmed, as the Windows
	/// profile functions do; the file's encoding is taken from its byte order mark (setup.ini files
	/// are often UTF-16).
	/// </summary>
	public class IniFile
	{
		private readonly string _path;

		public IniFile(string path)
		{
			_path = path;
		}

		public bool Exists()
		{
			return File.Exists(_path);
		}

		/// <summary>
		/// The value of the first key of that name in a section of that name, or an empty
		/// string when the file, section or key is missing.
		/// </summary>
		public string Read(string key, string section)
		{
			if (!Exists())
				return string.Empty;

			bool inSection = false;
			foreach (string rawLine in File.ReadAllLines(_path))
			{
				string line = rawLine.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					inSection = line.Substring(1, line.Length - 2).Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
					continue;
				}

				int separator = line.IndexOf('=');
				if (inSection && separator > 0 && !line.StartsWith(";") && line.Substring(0, separator).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
					return line.Substring(separator + 1).Trim();
			}
			return string.Empty;
		}
	}
}
