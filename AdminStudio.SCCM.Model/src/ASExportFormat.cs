/*
 * Lists the three export formats, each tagged with a Description label for display.
 */
using System.ComponentModel;

namespace AdminStudio.SCCM.Model
{
    public enum ASExportFormat
    {
        [Description("Excel")]
        Excel,
        [Description("HTML")]
        HTML,
        [Description("PDF")]
        PDF,
    }
}
