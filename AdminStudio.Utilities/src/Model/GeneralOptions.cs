namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds general information about the options.
    /// </summary>
    public class GeneralOptions
    {
        /// <summary>
        /// Plain switches for UI behaviour, with no rules of their own.
        /// </summary>
        public bool PromptForDrag
        {
            get;
            set;
        }

        public bool DisplayBrokenFileLinks
        {
            get;
            set;
        }

        public bool DisplayNodesOnlyWithData
        {
            get;
            set;
        }
    }
}
