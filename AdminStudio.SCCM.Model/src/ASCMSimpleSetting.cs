/*
 * Subclasses SimpleSetting with both constructors private, so outside code cannot create it with
 * new. Clone, Location and GenerateDiscoverySourceXml all throw NotSupportedException, and
 * NamePrefix returns null.
 */
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using System.Xml;

namespace AdminStudio.SCCM.Model
{
    [System.Serializable]
    public class ASCMSimpleSetting : SimpleSetting
    {
        private ASCMSimpleSetting(ConfigurationItem parentItem) : base(parentItem)
        {

        }

        private ASCMSimpleSetting(ConfigurationItemSettingSourceType sourceType, ConfigurationItem parentItem) : base(sourceType, parentItem)
        {

        }

        /// <summary>
        /// Any call to clone this setting fails instead of returning a copy.
        /// </summary>
        public override ConfigurationItemSetting Clone(ConfigurationItem parent)
        {
            throw new System.NotSupportedException();
        }

        public override string Location => throw new System.NotSupportedException();

        protected override string NamePrefix
        {
            get
            {
                return null;
            }
        }

        protected override void GenerateDiscoverySourceXml(XmlWriter writer)
        {
            throw new System.NotSupportedException();
        }
    }
}
