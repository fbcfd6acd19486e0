using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using System.Xml.XPath;
using System.Xml;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// The rule describing how to determine if a deployment type is installed on a device
    /// </summary>
    [System.Serializable]
    public class ASCMDeploymentTypeRule : DeploymentTypeRule
    {
        /// <summary>
        /// Row id of the related package, kept alongside the base rule data; the base rule carries
        /// nothing about it.
        /// </summary>
        public int PackageRowId { get; set; }

        /// <summary>
        /// CTOR - create a new rule from the XPathNavigator.
        /// </summary>
        /// <param name="nav">the nav object containing the rule info</param>
        /// <param name="namespaceManager">the namespace manager for the XmlDocument</param>
        public ASCMDeploymentTypeRule(XPathNavigator nav, XmlNamespaceManager namespaceManager) : base(nav, namespaceManager)
        {
        }
    }
}
