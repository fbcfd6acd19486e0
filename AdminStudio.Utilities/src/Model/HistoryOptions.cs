/*
 * History logging settings: a maximum log count and, for each kind of operation (import,
 * validation, conflict detection, resolution, extended attribute and package description changes,
 * package move or copy, and patch analysis), one flag that turns recording on and a matching flag
 * that controls whether the entries are displayed.
 */
using System.Diagnostics.CodeAnalysis;

namespace AdminStudio.Utilities.Model
{
    /// <summary>
    /// Class the holds information about history options.
    /// </summary>
    public class HistoryOptions
    {
        /// <summary>
        /// Kept as a long; no range or minimum is enforced in this class.
        /// </summary>
        public long MaxHistoryLogCount { get; set; }

        public bool DoImportLogging { get; set; }
        public bool DisplayImportLogging { get; set; }
        public bool DoValidationLogging { get; set; }
        public bool DisplayValidationLogging { get; set; }
        public bool DoConflictDetectionLogging { get; set; }
        public bool DisplayConflictDetectionLogging { get; set; }
        public bool DoResolutionLogging { get; set; }
        public bool DisplayResolutionLogging { get; set; }

        public bool DoExtendedAttributeModificationLogging { get; set; }
        public bool DisplayExtendedAttributeModificationLogging { get; set; }

        public bool DoPkgDescModificationLogging { get; set; }
        public bool DisplayPkgDescModificationLogging { get; set; }

        public bool DoPkgMoveCopyLogging { get; set; }
        public bool DisplayPkgMoveCopyLogging { get; set; }

        public bool DoPatchAnalysisLogging { get; set; }
        public bool DisplayPatchAnalysisLogging { get; set; }
    }
}
