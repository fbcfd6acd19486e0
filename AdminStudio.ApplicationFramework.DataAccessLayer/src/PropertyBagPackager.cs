using System.Collections.Generic;
using System.Linq;

namespace AdminStudio.ApplicationFramework.DataAccessLayer.Utilities
{
	/// <summary>
	/// Packs plugin option values into one string that travels after a file name
	/// ("file;name=value;name=value"). '\' escapes a ';', '=' or '\' inside a name or value.
	/// </summary>
	public static class PropertyBagPackager
	{
		public static string PackageProperties(IDictionary<string, string> properties)
		{
			return string.Join(";", properties.Select(p => Escape(p.Key) + "=" + Escape(p.Value)));
		}

		private static string Escape(string text)
		{
			return (text ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace("=", "\\=");
		}
	}
}
