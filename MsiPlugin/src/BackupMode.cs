/*
 * Whether a package backup is kept, restored or not made at all.
 */
namespace MsiPlugin
{
    internal enum BackupMode
    {
        Unknown,
        LeaveUpdatedVersion,
        RestorePreviousVersion
    }
}
