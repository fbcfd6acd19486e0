/*
 * Holds a reference's name and revision plus two deployment type names as settable strings.
 */
namespace AdminStudio.SCCM.Model
{
    public class ASCMReference
    {
        public string Name { get; set; }

        public string Revision { get; set; }

        public string CurrentDeploymentType { get; set; }

        public string ReferredOrReplacemntDeploymentType { get; set; }
    }
}
