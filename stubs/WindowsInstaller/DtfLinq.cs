// Stand-in for WiX DTF Microsoft.Deployment.WindowsInstaller.Linq (QDatabase, AsQueryable, the Media table
// entity); tables are read through libmsi SQL each time they are enumerated, and queried with LINQ to Objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller.Linq.Entities;

namespace Microsoft.Deployment.WindowsInstaller.Linq
{
	public static class QueryableDatabase
	{
		/// <summary>A queryable view sharing the open database (and its applied transforms); closing it leaves the database open.</summary>
		public static QDatabase AsQueryable(this Database database)
		{
			return new QDatabase(database);
		}
	}

	public class QDatabase : Database
	{
		internal QDatabase(Database database) : base(database)
		{
		}

		public QDatabase(string filePath, DatabaseOpenMode mode) : base(filePath, mode)
		{
		}

		public QTable<Media_> Medias { get { return new QTable<Media_>(this, "Media"); } }
	}

	/// <summary>The rows of one table as entities; properties are filled from the columns of the same name.</summary>
	public class QTable<TRecord> : IEnumerable<TRecord> where TRecord : new()
	{
		private readonly Database database;

		internal QTable(Database database, string tableName)
		{
			this.database = database;
			TableName = tableName;
		}

		public string TableName { get; private set; }

		public IEnumerator<TRecord> GetEnumerator()
		{
			using (View view = database.OpenView("SELECT * FROM `" + TableName + "`"))
			{
				view.Execute();
				Record row;
				while ((row = view.Fetch()) != null)
				{
					var entity = new TRecord();
					using (row)
					{
						for (int i = 0; i < view.Columns.Count; i++)
						{
							PropertyInfo property = typeof(TRecord).GetProperty(view.Columns[i].Name);
							if (property == null || !property.CanWrite) continue;
							object value = row[i + 1];
							Type target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
							property.SetValue(entity, value == null ? null : Convert.ChangeType(value, target), null);
						}
					}
					yield return entity;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

namespace Microsoft.Deployment.WindowsInstaller.Linq.Entities
{
	/// <summary>A row of the Media table.</summary>
	public class Media_
	{
		public int DiskId { get; set; }
		public int LastSequence { get; set; }
		public string DiskPrompt { get; set; }
		public string Cabinet { get; set; }
		public string VolumeLabel { get; set; }
		public string Source { get; set; }
	}
}
