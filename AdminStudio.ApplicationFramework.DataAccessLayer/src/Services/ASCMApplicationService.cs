using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Xpo;

using AdminStudio.SCCM.Model;

namespace AdminStudio.SCCM.Service
{
	/// <summary>
	/// Reads and writes the named properties of a package (the property values of its
	/// application) and lists the packages under a group.
	/// </summary>
	public static class ASCMApplicationService
	{
		/// <summary>
		/// The catalog connection string last handed over by a caller.
		/// </summary>
		public static string ConnectionString { get; private set; }

		public static void SetConnString(string connectionString)
		{
			ConnectionString = connectionString;
		}

		/// <summary>
		/// The value of the package's property with this name (compared ignoring case), or null
		/// when the package or the property is not found.
		/// </summary>
		public static string GetProperty(int packageId, string propertyName, string connectionString, UnitOfWork uow)
		{
			ASCMPropertyValue property = FindProperty(packageId, propertyName, uow);
			return property != null ? property.Value : null;
		}

		/// <summary>
		/// Sets the value of the package's property with this name; false when the package or
		/// the property is not found.
		/// </summary>
		public static bool SetProperty(int packageId, string propertyName, string value, string connectionString, UnitOfWork uow)
		{
			ASCMPropertyValue property = FindProperty(packageId, propertyName, uow);
			if (property == null)
			{
				return false;
			}

			property.Value = value;
			return true;
		}

		/// <summary>
		/// The row ids of the packages under the group and under every group below it.
		/// </summary>
		public static int[] GetChildRows(int groupId, Session session)
		{
			var packageIds = new List<int>();
			var groups = new Queue<int>();
			var seen = new HashSet<int>();
			groups.Enqueue(groupId);

			while (groups.Count > 0)
			{
				int group = groups.Dequeue();
				if (!seen.Add(group))
				{
					continue;
				}

				foreach (ASCMGroupPackages member in new XPQuery<ASCMGroupPackages>(session).Where(gp => gp.ParentGroupCode == group).ToList())
				{
					if (member.PkgRowID_ > 0)
					{
						packageIds.Add(member.PkgRowID_);
					}
					else if (member.MemberGroupCode > 0)
					{
						groups.Enqueue(member.MemberGroupCode);
					}
				}
			}

			return packageIds.Distinct().ToArray();
		}

		private static ASCMPropertyValue FindProperty(int packageId, string propertyName, UnitOfWork uow)
		{
			ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(packageId);
			ASCMApplication application = package != null ? package.ParentApplications.FirstOrDefault() : null;
			if (application == null)
			{
				return null;
			}

			return application.Properties.FirstOrDefault(p => p.Application != null && p.Application.Oid == application.Oid
				&& string.Equals(p.PropertyName, propertyName, StringComparison.OrdinalIgnoreCase));
		}
	}
}
