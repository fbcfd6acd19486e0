using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginInfo
{
	/// <summary>
	/// Rows for one catalog table, as a plug-in gathers them or the catalog gives them back:
	/// each row maps column names to values.
	/// </summary>
	public interface ICustomStorage
	{
		string StorageName { get; }
		List<Dictionary<string, object>> Rows { get; }

		/// <summary>
		/// Whether the rows are checked against the table before they are written; rows the
		/// catalog gave back keep their own keys and are not.
		/// </summary>
		bool ValidateData { get; }
	}

	[Serializable]
	public class StorageSpecification : ICustomStorage
	{
		public StorageSpecification(string storageName) : this(storageName, new List<Dictionary<string, object>>(), true)
		{
		}

		public StorageSpecification(string storageName, List<Dictionary<string, object>> rows, bool validateData)
		{
			StorageName = storageName;
			Rows = rows ?? new List<Dictionary<string, object>>();
			ValidateData = validateData;
		}

		public string StorageName { get; private set; }

		public List<Dictionary<string, object>> Rows { get; private set; }

		public bool ValidateData { get; private set; }

		public override string ToString()
		{
			return string.Format("{0} ({1} rows)", StorageName, Rows.Count);
		}
	}
}
