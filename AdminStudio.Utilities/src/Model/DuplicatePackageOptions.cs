namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds the information about the Duplicate Package Criteria
    /// </summary>
    public class DuplicatePackageOptions
    {
        /// <summary>
        /// Each flag adds one field to the comparison that decides whether an imported package
        /// counts as a duplicate.
        /// </summary>
        public bool CheckPackageCode { get; set; }
        public bool CheckProductCode { get; set; }
        public bool CheckProductLanguage { get; set; }
        public bool CheckProductVersion { get; set; }
        public bool CheckTransformList { get; set; }
        public bool CheckVirtVersionGUID { get; set; }
        public bool CheckVirtPackageGUID { get; set; }
        /// <summary>
        /// Naming pattern as a string; its format is read elsewhere.
        /// </summary>
        public string DuplicateNameSyntax { get; set; }
    }
}
