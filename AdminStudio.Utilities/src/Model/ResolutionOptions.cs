namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds the information about the Resolution Options.
    /// </summary>
    public class ResolutionOptions
    {
        /// <summary>
        /// Switches that control how conflicts are resolved.
        /// </summary>
        public bool ResolveAgainstTransformFile { get; set; }
        public bool PreviewResolution { get; set; }
        public bool MaximizeUserFlex { get; set; }
    }
}
