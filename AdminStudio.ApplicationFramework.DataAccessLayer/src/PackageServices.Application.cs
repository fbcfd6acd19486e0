using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

using AdminStudio.SCCM.Model;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	internal static partial class PackageServices
	{
		/// <summary>
		/// Returns the application a new package goes under, with the package's deployment type
		/// and installer written. When parentGroup is itself an application group its application
		/// is used; otherwise a new application group is made under parentGroup, named after the
		/// import's CM application name or else the package's product name (which CheckNulls has
		/// set to the file's name when the setup gave none), with a number appended while the
		/// name is taken there. An App-V package also gets a dependency on the newest App-V
		/// client deployment type in the catalog, when there is one.
		/// </summary>
		internal static ASCMApplication GetApplicationOrDefault(UnitOfWork uow, ASCMGroups parentGroup, ASCMPackage package, PluginInfo.IImportData data, System.Guid receiptID)
		{
			ASCMApplication application = parentGroup.Properties == ASCMGroups.PROPERTY_APPLICATION_VALUE
				? uow.FindObject<ASCMApplication>(new BinaryOperator("Group_", parentGroup.RowID))
				: null;

			if (application == null)
			{
				string name = !string.IsNullOrEmpty(data.CMApplicationName) ? data.CMApplicationName : package.ProductName;
				string uniqueName = name;
				for (int count = 1; !IsUniqueApplicationName(uow, parentGroup.RowID, uniqueName); count++)
				{
					uniqueName = name + count;
				}

				SendMessageEvent(receiptID, string.Format("Creating application {0}", uniqueName));
				ASCMGroups group = CreateGroup(uow, package, uniqueName);
				// The group needs its RowID before the membership row can point at it.
				uow.FlushChanges();
				new ASCMGroupPackages(uow)
				{
					ParentGroupCode = parentGroup.RowID,
					PkgRowID_ = 0,
					MemberGroupCode = group.RowID
				};

				application = CreateApplication(uow, package, data, null, group);
			}

			ASCMDeploymentType deploymentType = UpdateDeploymentType(uow, application, package, data);

			if (package.Flags == PackageType.eptAppV)
			{
				ASCMDeploymentType clientDeploymentType = GetDependentDeploymentTypeForAppV(uow);
				if (clientDeploymentType != null)
				{
					CreateDependencyForAppV(uow, deploymentType, clientDeploymentType);
				}
			}

			return application;
		}

		/// <summary>
		/// True when one of the packages (transform rows grouped by package id) has the import's
		/// transforms in the same order, compared by file name without regard to case.
		/// </summary>
		internal static bool HasMatchingTransforms(this IEnumerable<IGrouping<object, SelectStatementResultRow>> packages, IEnumerable<string> transforms)
		{
			List<string> wanted = transforms.Select(t => Path.GetFileName(t)).ToList();
			return packages.Any(package => package
				.Select(row => Path.GetFileName(Convert.ToString(row.Values[DUPE_TRANSFORM_PATH_COL])))
				.SequenceEqual(wanted, StringComparer.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Writes the installer of the deployment type, with detection methods when asked, as an
		/// import does.
		/// </summary>
		internal static ASCMInstaller BuildInstaller(UnitOfWork uow, ASCMApplication application, ASCMPackage package, ASCMDeploymentType deploymentType, bool createDetectionMethods)
		{
			return BuildInstallerObject(uow, application, package, deploymentType, createDetectionMethods, new Dictionary<string, string>());
		}

		/// <summary>
		/// Returns the deployment type of the package under the application, writing it, and its
		/// installer with detection methods, when they are missing.
		/// </summary>
		internal static ASCMDeploymentType UpdateDeploymentType(UnitOfWork uow, ASCMApplication application, ASCMPackage package, PluginInfo.IImportData data)
		{
			ASCMDeploymentType deploymentType = BuildDeploymentTypeObject(uow, application, package, data);
			if (deploymentType.Installer == null)
			{
				BuildInstallerObject(uow, application, package, deploymentType, true, data.ImportProperties);
			}

			return deploymentType;
		}
	}
}
