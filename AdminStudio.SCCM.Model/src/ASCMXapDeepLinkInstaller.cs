/*
 * Represents a Windows Phone Store deep-link installer. It exposes the package's ProductID and
 * version as two detection-method entries. ProductID and DetectionMethodXAPDL both read the
 * package of the first deployment type, so DeploymentTypes needs at least one entry with a
 * package.
 */
namespace AdminStudio.SCCM.Model
{
	using DevExpress.Xpo;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class ASCMXapDeepLinkInstaller : ASCMInstaller
	{

		#region XAPDL and AppxDL Installer

		public string ProductID
		{
			get
			{
				// Takes the EntityValue of the first package data row whose key equals "ProductID"
				// exactly (case-sensitive), or an empty string if there is none.
				var values = DeploymentTypes[0].Package
					.ASCMPackageDatas
					.Where(x => x.EntityKey == "ProductID")
					.Select(x => x.EntityValue);

				if (values != null && values.Any())
					return values.First();

				return string.Empty;
			}
		}

		public List<DetectionMethodXAPHelper> DetectionMethodXAPDL
		{
			get
			{

				// A new list is built on each read, ProductID first and Version second, so changes
				// to it are not stored.
				return new List<DetectionMethodXAPHelper> {
					new DetectionMethodXAPHelper
					{
					  Property = "ProductID",
					  Value = ProductID
					},
					new DetectionMethodXAPHelper{
					   Property = "Version",
					   Value = DeploymentTypes[0].Package.ProductVersion
					}
				};
			}
		}

		public class DetectionMethodXAPHelper
		{
			public string Property { get; set; }
			public string Value { get; set; }
		}

		/// <summary>
		/// Represents association "ASCMPropertyValueReferencesASCMXapDeepLinkInstaller" mapping
		/// </summary>
		[Association("ASCMPropertyValueReferencesASCMXapDeepLinkInstaller", typeof(ASCMPropertyValue))]
		public XPCollection<ASCMPropertyValue> Properties
		{
			get { return GetCollection<ASCMPropertyValue>(nameof(Properties)); }
		}

		public override string ToString()
		{
			return "Windows Phone Store";
		}

		public ASCMXapDeepLinkInstaller() : base(Session.DefaultSession) { }

		public ASCMXapDeepLinkInstaller(Session session) : base(session) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		#endregion
	}

}
