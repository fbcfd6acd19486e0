namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds the information about the Virtual Package options.
    /// </summary>
    public class VirtualPackageOptions
    {
        /// <summary>
        /// Sets which virtual package formats are shown.
        /// </summary>
        public bool ShowAppV { get; set; }
        public bool ShowThinApp { get; set; }
        public bool ShowXENApp { get; set; }


        public bool CreateAppVLauncer { get; set; }
    }
}
