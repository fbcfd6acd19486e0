/*
 * Get-ASApplicationID looks up the application id that owns a package. BeginProcessing loads the
 * platform settings file, and ProcessRecord strips the provider prefix from its connection string,
 * asks CatalogHelper for the id and writes the int to the pipeline.
 */
using System.Management.Automation;

using AdminStudio.Platform.Core;
using AdminStudio.Platform.Helpers;

namespace AdminStudio.PowerShellExtensions
{
    /// <summary>
    /// Returns the Application Id of a package from the Application Catalog.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "ASApplicationID")]
    public class ASApplicationIDCommand : System.Management.Automation.Cmdlet
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Package Id.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true)]
        public int PackageId { get; set; }

        #endregion

        #region Platform Settings

        PlatformSettings settings;

        #endregion

        #region Cmdlet Overrides

        protected override void BeginProcessing()
        {
            string settingsFilePath = string.Empty;

            // WriteError does not terminate, so when the file is missing the settings object is
            // still built from the path CheckSettingsFile reported.
            if (!PlatformSettings.CheckSettingsFile(out settingsFilePath))
            {
                WriteError(new ErrorRecord(new System.Exception("Unable to load settings file"), "-1", ErrorCategory.InvalidData, null));
            }

            settings = new PlatformSettings(settingsFilePath);
            base.BeginProcessing();
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // Only the prefix's length is used: the first 19 characters are cut off, so
            // "PROVIDER=SQLNCLI11;Data Source=srv" becomes "Data Source=srv"; the text itself is
            // never compared.
            string providerPrefix = "PROVIDER=SQLNCLI11;";

            // Get the Application Id from the Catalog
            int applicationId = new CatalogHelper(settings.ConnectionString.Substring(providerPrefix.Length)).GetApplicationIDForPackage(this.PackageId);
                        
            WriteObject(applicationId);
        }

        protected override void EndProcessing()
        {
            base.EndProcessing();
        }

        #endregion
    }
}
