// Stand-in for the Windows registry keys the product keeps its settings under (Microsoft.Win32.RegistryKey),
// which a process on Linux lacks: pwsh (.NET) has no registry at all, and Mono keeps one of its own in files.
// This reads and writes that same file store, so the cmdlets in pwsh, the host under Mono and start.sh see one
// registry: HKLM under /etc/mono/registry/LocalMachine (MONO_REGISTRY_PATH moves it), HKCU under
// ~/.mono/registry/CurrentUser, one folder a key (names lower-cased, as Mono keeps them), its values in
// values.xml in Mono's form. Every call reads or writes the file, so what another process wrote is seen at once.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace RegistryStandIn
{
	public sealed class RegistryStoreKey : IDisposable
	{
		readonly string _folder;

		RegistryStoreKey(string folder, string name)
		{
			_folder = folder;
			Name = name;
		}

		public static RegistryStoreKey LocalMachine => new RegistryStoreKey(
			Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "/etc/mono/registry", "LocalMachine"), "HKEY_LOCAL_MACHINE");

		public static RegistryStoreKey CurrentUser => new RegistryStoreKey(
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mono", "registry", "CurrentUser"), "HKEY_CURRENT_USER");

		/// <summary>The key's full name, hive first, as Windows gives it.</summary>
		public string Name { get; }

		string ValuesFile => Path.Combine(_folder, "values.xml");

		public RegistryStoreKey CreateSubKey(string path)
		{
			string folder = path.Split('\\').Aggregate(_folder, (parent, part) => Path.Combine(parent, part.ToLowerInvariant()));
			Directory.CreateDirectory(folder);
			return new RegistryStoreKey(folder, Name + "\\" + path);
		}

		public object GetValue(string name, object defaultValue = null)
		{
			XElement value = Find(Load(), name);
			if (value == null)
				return defaultValue;
			return (string)value.Attribute("type") == "int" ? (object)int.Parse(value.Value) : value.Value;
		}

		/// <summary>A DWord or a whole number is kept as a number, anything else as its text.</summary>
		public void SetValue(string name, object value, RegistryValueKind kind = RegistryValueKind.Unknown)
		{
			bool number = kind == RegistryValueKind.DWord || (kind == RegistryValueKind.Unknown && value is int);
			XElement values = Load();
			Find(values, name)?.Remove();
			values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", number ? "int" : "string"),
				number ? Convert.ToInt32(value).ToString() : Convert.ToString(value)));
			Save(values);
		}

		/// <summary>Throws when the key has no such value, as the registry does.</summary>
		public void DeleteValue(string name)
		{
			DeleteValue(name, true);
		}

		public void DeleteValue(string name, bool throwOnMissingValue)
		{
			XElement values = Load();
			XElement value = Find(values, name);
			if (value == null)
			{
				if (!throwOnMissingValue)
					return;
				throw new ArgumentException("No value exists with that name.", nameof(name));
			}
			value.Remove();
			Save(values);
		}

		public void Dispose()
		{
		}

		XElement Load()
		{
			return File.Exists(ValuesFile) ? XElement.Load(ValuesFile) : new XElement("values");
		}

		void Save(XElement values)
		{
			Directory.CreateDirectory(_folder);
			File.WriteAllText(ValuesFile, values.ToString());
		}

		static XElement Find(XElement values, string name)
		{
			return values.Elements("value").FirstOrDefault(v => string.Equals((string)v.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
		}
	}
}
