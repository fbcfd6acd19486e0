/*
 * Persistent installer subtype for Android that can attach a minimum-OS device requirement to a
 * deployment type. CreateDefaultRequirement reads the package's stored MinimumSDKVersion entry.
 * When a value exists, it passes that value to CreateMinOSRequirement, which builds a new
 * ASCMRequirement in the same unit of work and ties it to the deployment type and its package.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using AdminStudio.Utilities;
using Microsoft.ConfigurationManagement.ApplicationManagement;

namespace AdminStudio.SCCM.Model
{
	public class ASCMApkInstaller : ASCMInstaller
	{
		public static void CreateDefaultRequirement(ASCMDeploymentType deploymentType, UnitOfWork uow)
		{
			// If found a valid minimum OS version, create requirement for it
			string minSDKVersion = ASCMPackageData.GetEntityValueByKey(uow, "MinimumSDKVersion", deploymentType.Package.RowID);
			// With no stored SDK version no requirement is created, so the deployment type is left
			// without an OS limit.
			if (string.IsNullOrEmpty(minSDKVersion)) { return; }

			CreateMinOSRequirement(minSDKVersion, deploymentType, uow);
		}

		static private void CreateMinOSRequirement(string minSDKVersion, ASCMDeploymentType deploymentType, Session session)
		{
			// The requirement is only created in the session here; it is saved when the caller
			// commits the unit of work.
			ASCMRequirement maxRequirement = new ASCMRequirement(session);
			maxRequirement.DeploymentType = deploymentType;
			maxRequirement.Package = deploymentType.Package;
			// GreaterEquals with the package's minimum SDK value expresses that the device OS must be
			// at least that version.
			maxRequirement.Operator = ASExpressionOperator.GreaterEquals;
			maxRequirement.Value = minSDKVersion;
			maxRequirement.Category = "Device";
			// The definition is looked up by its LogicalName column. If no row matches, FindObject
			// returns null and the requirement is left without a definition.
			maxRequirement.RequirementDefinition = session.FindObject<ASCMRequirementDefinition>(new BinaryOperator("LogicalName", 11));
		}

		public override string ToString()
		{
			return "Android";
		}

		public ASCMApkInstaller() : base(Session.DefaultSession) { }
		public ASCMApkInstaller(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }

		[Association("ASCMPropertyValueReferencesASCMApkInstaller")]
		public XPCollection<ASCMPropertyValue> Properties
		{
			get { return GetCollection<ASCMPropertyValue>("Properties"); }
		}

	}
}
