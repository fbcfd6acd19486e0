using System.Collections.Generic;

namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class that holds the information about the Conflict Detection Options.
    /// </summary>
    public class ConflictOptions
    {
        /// <summary>
        /// Built-in ACE rules are kept apart from custom ones; CustomACERules goes with the file
        /// named in CustomACEFile.
        /// </summary>
        public List<AceInfo> ACERules { get; set; }
        public List<AceInfo> CustomACERules { get; set; }
        public string CustomACEFile { get; set; }
    }
}
