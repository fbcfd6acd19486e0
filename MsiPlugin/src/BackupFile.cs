/*
 * Keeps a copy of an MSI package beside it and may later put that copy back in place of the
 * package. The constructor makes the copy right away unless the mode is Unknown. The file is named
 * `<name>_Original.Msi` in the package's folder. Dispose swaps the copy back only in
 * RestorePreviousVersion mode, and it does so on a background task.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MsiPlugin
{
    internal sealed class BackupFile : IDisposable
    {
        /// <summary>
        /// Decides two things: whether the constructor makes a copy at all, and whether Dispose
        /// restores it.
        /// </summary>
        private readonly BackupMode _mode;

        public string OriginalFilePath { get; private set; }

        public string BackupFilePath { get; private set; }

        public BackupFile(string filePath, BackupMode backupMode)
        {
            OriginalFilePath = filePath;
            _mode = backupMode;
            CreateBackupFile();
        }

        private void CreateBackupFile()
        {
            if (_mode != BackupMode.Unknown)
            {
                // For example, C:\pkg\setup.msi gives C:\pkg\setup_Original.Msi, because the
                // extension is dropped before the suffix is added.
                BackupFilePath = string.Format(@"{0}_Original.Msi",
                                               Path.Combine(Path.GetDirectoryName(OriginalFilePath),
                                                            Path.GetFileNameWithoutExtension(OriginalFilePath)));
                // An existing backup is kept as it is, so the first copy ever made survives later
                // runs; the Replace call resolves to BackupFilePath.
                if (!File.Exists(BackupFilePath))
                    File.Copy(OriginalFilePath, OriginalFilePath.Replace(OriginalFilePath, BackupFilePath));

                //  Remove the read-only attribute
                var fi = new FileInfo(OriginalFilePath) { IsReadOnly = false };
                fi.Refresh();
            }
        }

        public void Dispose()
        {
            // Returns at once unless the mode is RestorePreviousVersion and a backup exists; this
            // also covers Unknown mode, where no backup path is ever set.
            if (_mode != BackupMode.RestorePreviousVersion || !File.Exists(BackupFilePath))
                return;
            // The task is not awaited, so Dispose returns before the original is replaced, and any
            // exception other than IOException ends the task silently.
            Task.Factory.StartNew(() =>
                {
                    // Up to five tries with a wait after each IOException, for example while the
                    // package is still locked; after the fifth failure the backup stays where it
                    // is.
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            File.Delete(OriginalFilePath);
                            File.Move(BackupFilePath, OriginalFilePath);
                            break;
                        }
                        catch (IOException)
                        {
                            // A timed Join on the current thread just blocks it for 1500 ms before
                            // the next try.
                            Thread.CurrentThread.Join(1500);
                        }
                    }
                });
        }
    }
}
