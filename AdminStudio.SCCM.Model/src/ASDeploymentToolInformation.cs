using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// What a package conversion made of a package: the package types converted from and to (int values of
    /// PackageType) and the ids of the conversion helper's output and of the MSI or MST it used. A package
    /// points at its record through ASCMPackage.DeploymentToolInformationId; a new conversion replaces the
    /// record.
    /// </summary>
    public class ASDeploymentToolInformation : XPObject
    {
        int fConvertedTo;
        public int ConvertedTo
        {
            get { return fConvertedTo; }
            set { SetPropertyValue("ConvertedTo", ref fConvertedTo, value); }
        }
        int fConvertedFrom;
        public int ConvertedFrom
        {
            get { return fConvertedFrom; }
            set { SetPropertyValue("ConvertedFrom", ref fConvertedFrom, value); }
        }
        int fConversionHelperOutputId;
        public int ConversionHelperOutputId
        {
            get { return fConversionHelperOutputId; }
            set { SetPropertyValue("ConversionHelperOutputId", ref fConversionHelperOutputId, value); }
        }
        int fMsiOrMstId;
        public int MsiOrMstId
        {
            get { return fMsiOrMstId; }
            set { SetPropertyValue("MsiOrMstId", ref fMsiOrMstId, value); }
        }
        public ASDeploymentToolInformation(Session session) : base(session) { }
        public ASDeploymentToolInformation() : base(Session.DefaultSession) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
    }
}
