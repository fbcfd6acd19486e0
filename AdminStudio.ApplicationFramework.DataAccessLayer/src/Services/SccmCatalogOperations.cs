using System.Collections.Generic;

using DevExpress.Data.Filtering;

using AdminStudio.ApplicationFramework.DataAccessLayer;
using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;

namespace AdminStudio.SCCM.Integration
{
	/// <summary>
	/// Gives a catalog package that predates the application model its place in it: the
	/// application of its group, a deployment type and an installer.
	/// </summary>
	public sealed class SccmCatalogOperations
	{
		public const int Success = 0;
		public const int InvalidApplication = -1;
		public const int InvalidPackage = -2;

		/// <summary>
		/// Returns Success, InvalidApplication when the group is missing, or InvalidPackage when
		/// the package is missing. A group without an application becomes an application group
		/// with an application named after it.
		/// </summary>
		public int ImportAppModelFromPackage(int groupID, int pkgRowID, string connectionString, bool createDetectionMethods, string connectionName)
		{
			int result = Success;
			using (var service = new DatabaseService(connectionString))
			{
				service.ExecuteInTransaction<bool>(uow =>
				{
					ASCMPackage package = uow.GetObjectByKey<ASCMPackage>(pkgRowID);
					if (package == null)
					{
						result = InvalidPackage;
						return false;
					}

					ASCMGroups group = uow.GetObjectByKey<ASCMGroups>(groupID);
					if (group == null)
					{
						result = InvalidApplication;
						return false;
					}

					ASCMApplication application = uow.FindObject<ASCMApplication>(new BinaryOperator("Group_", groupID));
					if (application == null)
					{
						group.SetGroupAsApplication();
						application = new ASCMApplication(uow) { Group_ = group, Name = group.GroupName, Version = 1 };
						application.HandleTruncations();
						application.CreateProperties(package, new Dictionary<string, string>());
					}

					ASCMDeploymentType deploymentType = uow.FindObject<ASCMDeploymentType>(
						new BinaryOperator("Application.Oid", application.Oid) & new BinaryOperator("Package.RowID", package.RowID))
						?? new ASCMDeploymentType(uow) { Application = application, Package = package };

					if (deploymentType.Installer == null)
					{
						PackageServices.BuildInstaller(uow, application, package, deploymentType, createDetectionMethods);
					}

					return true;
				}, true);
			}

			return result;
		}
	}
}
