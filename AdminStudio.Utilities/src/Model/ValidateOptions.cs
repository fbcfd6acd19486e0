namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds the information about the Validate Options.
    /// </summary>
    public class ValidateOptions
    {
        /// <summary>
        /// Paths to the cube files used to validate MSI and MSM packages.
        /// </summary>
        public string MsiCubFile { get; set; }
        public string MsmCubFile { get; set; }
    }
}
