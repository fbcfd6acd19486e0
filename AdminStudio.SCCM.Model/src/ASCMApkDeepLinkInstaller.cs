/*
 * Persistent XPO installer subtype for Android deep-link deployments. It adds only a fixed display
 * string and its own one-to-many link to ASCMPropertyValue rows to what ASCMInstaller provides.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using Microsoft.ConfigurationManagement.ApplicationManagement;

namespace AdminStudio.SCCM.Model
{
	public class ASCMApkDeepLinkInstaller : ASCMInstaller
	{
		public ASCMApkDeepLinkInstaller() : base(Session.DefaultSession) { }
		public ASCMApkDeepLinkInstaller(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }

		public override string ToString()
		{
			return "AndroidDeepLink";
		}

		[Association("ASCMPropertyValueReferencesASCMApkDeepLinkInstaller")]
		public XPCollection<ASCMPropertyValue> Properties
		{
			get { return GetCollection<ASCMPropertyValue>("Properties"); }
		}
	}
}
