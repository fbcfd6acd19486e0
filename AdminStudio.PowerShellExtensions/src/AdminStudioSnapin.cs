using System.ComponentModel;
using System.Management.Automation;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// RunInstaller lets installutil register this snap-in so it can be loaded with Add-PSSnapin by
    /// the Name below.
    /// </summary>
    [RunInstaller(true)]
    public class AdminStudioSnapin : PSSnapIn
    {
        #region Snapin Information Methods

        /// <summary>
        /// The description for this PSSnapin instance
        /// </summary>
        public override string Description
        {
            get { return "Powershell snap-in for AdminStudio interfaces."; }
        }

        /// <summary>
        /// The name of this PSSnapin instance
        /// </summary>
        public override string Name
        {
            // Scripts load the snap-in by this name, so changing it breaks existing Add-PSSnapin
            // calls.
            get { return "AdminStudioSnapin"; }
        }

        /// <summary>
        /// The vendor for this PSSnapin instance
        /// </summary>
        public override string Vendor
        {
            get { return "WelrotecSoftware"; }
        }
        #endregion
    }
}
