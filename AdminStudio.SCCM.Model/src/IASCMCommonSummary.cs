/*
 * Gives summary rows a position, expanded flag, group and parent id, plus a read-only AppName.
 */
namespace AdminStudio.SCCM.Model
{
    public interface IASCMCommonSummary
    {
        int Index { get; set; }
        bool IsExpanded { get; set; }
        string GroupName { get; set; }
        int ParentID { get; set; }
        string AppName { get; }
    }
}
