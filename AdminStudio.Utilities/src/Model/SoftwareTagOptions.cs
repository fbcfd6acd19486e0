namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds the information about the Software Tag Options
    /// </summary>
    public class SoftwareTagOptions
    {
        /// <summary>
        /// Creator and registration ID are used for tags that are created.
        /// </summary>
        public bool AutoCreateSoftwareTags { get; set; }
        public string TagCreator { get; set; }
        public string TagCreatorRegID { get; set; }
    }
}
