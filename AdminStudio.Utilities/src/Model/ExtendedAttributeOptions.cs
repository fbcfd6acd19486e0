namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds the information about the Extended Attribute Options.
    /// </summary>
    public class ExtendedAttributeOptions
    {
        /// <summary>
        /// Path to the description file; the flag below sets whether the attributes are also
        /// integrated with AMS.
        /// </summary>
        public string ExtendedAttributeDescriptionFile { get; set; }
        public bool IntegrateExtendedAttributeWithAMS { get; set; }
    }
}
