/*
 * Downloads an update archive and unpacks it into the app folder under the install directory,
 * reporting combined progress through one event. StartUpdate records the target path and begins an
 * asynchronous download. The download completion handler starts a background worker that extracts
 * each entry. The worker's completion handler then deletes the archive and raises UpdateFinished.
 * Download progress is scaled to 0–50 and extraction progress to 50–100, so listeners see one
 * continuous range. The downloaded file path is shared by all these steps, so StartUpdate must run
 * before any handler fires.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using Updater.Entities.Events;

namespace GARVOLIA.Edu.InfoStick.EduTools.Manager
{
    public class UpdateManager
    {
        private readonly WebClient _webClient;
        private readonly string _installFolder;
        
        private readonly BackgroundWorker _backgroundWorkerUnzipFile;
        /// <summary>
        /// Set by StartUpdate and read by the completion and extraction handlers, which all assume
        /// it names the archive of the current run.
        /// </summary>
        private string _pathToDownloadedFile = string.Empty;

        public event EventHandler<UpdateProgressEventArgs> UpdateProgressChanged;
        public event EventHandler<EventArgs> UpdateFinished;

        public UpdateManager()
        {
            _webClient = new WebClient();
            _installFolder = Updater.App.AssemblyDirectory;
            
            _backgroundWorkerUnzipFile = new BackgroundWorker();
            _backgroundWorkerUnzipFile.WorkerReportsProgress = true;
            _backgroundWorkerUnzipFile.WorkerSupportsCancellation = true;
            _backgroundWorkerUnzipFile.DoWork += BackgroundWorkerUnzipFileDoWork;
            _backgroundWorkerUnzipFile.ProgressChanged += BackgroundWorkerUnzipFileProgressChanged;
            _backgroundWorkerUnzipFile.RunWorkerCompleted += BackgroundWorkerUnzipFileOnRunWorkerCompleted;
            
            _webClient.DownloadFileCompleted += DownloadFileCompleted;
            _webClient.DownloadProgressChanged += DownloadProgressChanged;
        }

        public void StartUpdate(Uri updateUri)
        {
            var filename = GetFilename(updateUri);
            _pathToDownloadedFile = _installFolder + "/" + filename;

            _webClient.DownloadFileAsync(updateUri, _pathToDownloadedFile);
        }

        /// <summary>
        /// Takes the last segment of the URI path without the query, so .../files/pkg.zip?x=1
        /// yields pkg.zip.
        /// </summary>
        private string GetFilename(Uri uri)
        {
            return Path.GetFileName(uri.LocalPath);
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Download fills the first half of the bar: 80 percent downloaded reports 40.
            var progress = e.ProgressPercentage / 2;
            var progressInPercent = (((double)e.BytesReceived) / e.TotalBytesToReceive) * 100 / 2;
            UpdateProgressChanged?.Invoke(this, new UpdateProgressEventArgs
            {
                Progress = progress,
                ProgressInPercent = progressInPercent
            } );
        }

        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                File.Delete(_pathToDownloadedFile);
                throw new Entities.Exceptions.UpdateException("Download failed.", e.Error);
            }
            if (e.Cancelled)
            {
                File.Delete(_pathToDownloadedFile);
            }
            if (!e.Cancelled && e.Error == null)
            {
                // Extraction starts only after a download that neither failed nor was cancelled.
                _backgroundWorkerUnzipFile.RunWorkerAsync();
            }

        }

        private void BackgroundWorkerUnzipFileDoWork(object sender, DoWorkEventArgs e)
        {
            var zip = ZipStorer.Open(_pathToDownloadedFile, FileAccess.Read);
            var dir = zip.ReadCentralDir();
            var appFolder = Path.Combine(_installFolder, "app");
            try
            {
                var index = 0;
                foreach (var entry in dir)
                {
                    index++;
                    // Index is incremented before reporting, so an archive of four entries reports
                    // 25, 50, 75 and 100. An empty archive skips the loop and never divides by
                    // zero.
                    _backgroundWorkerUnzipFile.ReportProgress((int)(((double)index / dir.Count) * 100), entry.FilenameInZip);
                    try
                    {
                        var targetPath = Path.Combine(appFolder, entry.FilenameInZip);
                        // Rejects entries whose resolved path leaves the app folder, such as names
                        // containing .. segments.
                        if (!IsInsideFolder(appFolder, targetPath))
                        {
                            throw new Entities.Exceptions.UpdateException("Invalid entry in update package: " + entry.FilenameInZip);
                        }
                        zip.ExtractFile(entry, targetPath);
                    }
                    catch (PathTooLongException)
                    {
                        throw;
                    }
                    catch (IOException)
                    {
                        throw;
                    }
                }
            }
            finally
            {
                // Closes the archive even when an entry fails. The exception then reaches the
                // completed handler as e.Error.
                zip.Close();
            }
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // The trailing separator keeps a sibling such as app2 from matching app as a prefix.
            // For example, base C:\x\app with entry ..\evil.dll resolves to C:\x\evil.dll, which
            // fails the check. The comparison ignores case.
            var fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private void BackgroundWorkerUnzipFileProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Maps extraction progress into the upper half using integer division: 75 becomes 37 +
            // 50 = 87.
            var progress = (e.ProgressPercentage / 2) + 50;
            var progressInPercent = (e.ProgressPercentage / 2) + 50;
            UpdateProgressChanged?.Invoke(this, new UpdateProgressEventArgs
            {
                Progress = progress,
                ProgressInPercent = progressInPercent
            });
        }

        private void BackgroundWorkerUnzipFileOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                throw new Entities.Exceptions.UpdateException("Unpacking failed.", e.Error);
            }
            if (e.Cancelled)
            {
                File.Delete(_pathToDownloadedFile);
            }
            if (!e.Cancelled && e.Error == null)
            {
                // The archive is removed only after successful extraction, and then listeners are
                // told the update is complete.
                File.Delete(_pathToDownloadedFile);
                UpdateFinished?.Invoke(this, new EventArgs());
            }
        }
    }
}
