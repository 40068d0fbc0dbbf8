/*
 * Keeps a local site archive and a remote TCC filespace in step: Synchronize builds upload and
 * download queues, makes sure the remote project folders exist, and then runs the archive steps in
 * a fixed order. After that it uploads the queued files, settles conflicts and finally downloads
 * files. Every upload goes through UploadFile, which retries and tracks the outcome in the shared
 * uploadSucceeded flag. The cancelRequested flag is checked between steps, and a cancel ends the
 * run early. The Check*Folder helpers only queue remote or local directories for creation; they
 * create nothing themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TCC2.API;
using TCC2.API.Filesystem;

namespace Brimeto.SCS900.TccCE
{
    public partial class TccArchiver
    {
        /// <summary>
        /// Creates the remote destination if ResolveFolder cannot find it, then uploads the
        /// top-level files under the same progress message. Each subdirectory is passed to
        /// ScanDirectory with its name joined to the destination by "/". The results of the uploads
        /// are discarded, so a failed file does not stop the copy.
        /// </summary>
        private void CopyFolderTree(DirectoryInfo dirInfo, string TCCDestPath, string progressMsg)
        {
            if (ResolveFolder(TCCDestPath) == null)
            {
                List<string> arr = new List<string>();
                arr.Add(TCCDestPath);
                CreateRemoteDirectories(arr);
            }

            FileInfo[] fileInfoArray = dirInfo.GetFiles();
            for (int j = 0; j < fileInfoArray.Length; ++j)
            {
                FileInfo fileInfo = fileInfoArray[j];
                string file = TCCDestPath + @"/" + fileInfo.Name;
                UploadFile(fileInfo, file, progressMsg);
            }
            DirectoryInfo[] dirsInfo = dirInfo.GetDirectories();

            for (int i = 0; i < dirsInfo.Length; ++i)
            {
                DirectoryInfo subDirInfo = dirsInfo[i];
                string str = TCCDestPath + @"/" + subDirInfo.Name;
                ScanDirectory(subDirInfo, str);
            }
        }

        private bool TryUploadFile(FileInfo localFile, string file)
        {
            // The remote path also serves as the progress message.
            return UploadFile(localFile, file, file);
        }

        /// <summary>
        /// Returns false on cancel and true when there is no local file to send, which counts as
        /// success. Otherwise it returns uploadSucceeded after at most six attempts.
        /// </summary>
        private bool UploadFile(FileInfo localFile, string file, string progressMsg)
        {
            if (this.cancelRequested)
                return false;
            this.newFileCallback(progressMsg);

            FileInfo fileToUpload = localFile;

            if (fileToUpload == null || !File.Exists(fileToUpload.FullName))
                return true;

            // Opening the file for append and closing it again checks whether it can be written.
            // If that throws, a temporary copy is uploaded instead of the original.
            try
            {
                StreamWriter writer = localFile.AppendText();

                writer.Close();
            }
            catch
            {
                fileToUpload = localFile.CopyTo(Path.GetTempFileName(), true);
            }
            // This is reset before the loop, so an attempt only counts when uploadSucceeded is
            // true after BeginUpload returns true.
            this.uploadSucceeded = false;

            int iTryCount = 0;
            // The loop condition never ends it; the iTryCount == 5 check does. Counts 0 through 5
            // give six attempts before it gives up.
            while (iTryCount < 6)
            {
                if (this.cancelRequested)
                    break;

                if (BeginUpload(fileToUpload, file, this.progressHandler) && this.uploadSucceeded)
                    break;

                if (iTryCount == 5)
                    break;
                ++iTryCount;
            }

            // FileInfo equality is reference equality here, so this is true only when a temporary
            // copy was made. That copy is deleted, and any error from the delete is ignored.
            if (!localFile.Equals(fileToUpload))
            {
                try
                {
                    File.Delete(fileToUpload.FullName);
                }
                catch (Exception)
                {
                }
            }

            if (this.cancelRequested)
                return false;

            return this.uploadSucceeded;
        }

        /// <summary>
        /// With no local archive there is nothing to move, which counts as success. With an archive
        /// but no CurrentSite, it fails. The local archive is deleted only after ScanDirectory
        /// finishes without an exception, and a failed delete still returns true.
        /// </summary>
        private bool MoveArchiveToSite()
        {
            if (this.archiveDirectory == null || !Directory.Exists(this.archiveDirectory.FullName))
                return true;
            if (CurrentSite.Length <= 0)
                return false;

            try
            {
                ScanDirectory(this.archiveDirectory, this.DevicePath + @"Projects/" + CurrentSite);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                this.archiveDirectory.Delete(true);
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Copies each entry of tccControlFiles from one remote location to another inside the same
        /// filespace, using only its name. The first exception aborts the remaining copies and
        /// returns false.
        /// </summary>
        private bool CopyFilesToFilespace()
        {
            if (this.tccControlFiles.Count == 0)
                return true;
            if (this.CurrentSite.Length <= 0)
                return false;

            for (int i = 0; i < this.tccControlFiles.Count; ++i)
            {
                string fileName = this.tccControlFiles[i].Name;
                string sourcePath = this.DevicePath + StringDecoder.Decode("", 62484) + this.CurrentSite + @"/" + fileName;
                string targetPath = this.DevicePath + @"Projects/" + this.CurrentSite + @"/" + fileName;

                try
                {
                    FilesystemApi.Copy(
                        this.apiSession,
                        this.filespace.FilespaceId,
                        sourcePath,
                        this.filespace.FilespaceId,
                        targetPath, true);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends every file in controllerControlFiles to Projects/&lt;site&gt;/&lt;name&gt; and
        /// stops at the first failed upload.
        /// </summary>
        private bool UploadPendingFiles()
        {
            if (this.controllerControlFiles.Count == 0)
                return true;
            if (this.CurrentSite.Length <= 0)
                return false;

            for (int i = 0; i < this.controllerControlFiles.Count; ++i)
            {
                FileInfo fileInfo = this.controllerControlFiles[i];
                if (!TryUploadFile(fileInfo, this.DevicePath + @"Projects/" + this.CurrentSite + @"/" + fileInfo.Name))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The post-increment allows exactly three calls: attempt is 0, 1 and 2 when it is checked.
        /// </summary>
        public bool CreateArchiveFolderIfNeeded()
        {
            bool created = false;
            int attempt = 0;
            while (!created && attempt++ < 3)
                created = CreateArchiveFolderIfNotExist();
            return created;
        }

        public bool CreateArchiveFolderIfNotExist()
        {
            // It returns true without creating anything only when there is no local archive and
            // both control-file lists are empty. An existing archive always leads to the remote
            // folders being created.
            if (this.archiveDirectory == null || !Directory.Exists(this.archiveDirectory.FullName))
            {
                if (this.controllerControlFiles.Count == 0 && this.tccControlFiles.Count == 0)
                    return true;
            }
            if (this.CurrentSite.Length <= 0)
                return false;
            try
            {
                FilesystemApi.MkDirIfNotExist(
                    this.apiSession,
                    this.filespace.FilespaceId,
                    this.DevicePath + @"UserSettings");
                string dir = this.DevicePath + @"Projects/";

                FilesystemApi.MkDirIfNotExist(
                    this.apiSession,
                    this.filespace.FilespaceId,
                    dir + CurrentSite);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Short-circuit evaluation keeps the order fixed, and a failed step skips the ones after
        /// it.
        /// </summary>
        private bool RunArchive()
        {
            if (!MoveArchiveToSite() ||
                !UploadPendingFiles()
                    || !CopyFilesToFilespace())
                return false;
            return true;
        }

        private void Synchronize()
        {
            bool succeeded = false;
            this.syncFinished = false;
            // The site settings file is always queued, and QueueProjectFile then adds the project
            // file to either the upload or the download queue.
            this.filesToUpload.Add(new FileInfo(Brimeto.SCS900.Framework.Settings.AllSiteSettings.Instance.Filename));
            QueueProjectFile();
            this.cancelRequested = false;

            if (CreateArchiveFolderIfNeeded())
                succeeded = RunArchive();

            else
                succeeded = false;
            // Both control-file lists are cleared whether the archive steps succeeded or not.
            this.controllerControlFiles.Clear();

            this.tccControlFiles.Clear();

            if (succeeded)
            {
                foreach (FileInfo fileInfo in this.filesToUpload)
                {
                    // The first failed upload stops the remaining queued uploads, but the
                    // conflicts are still processed.
                    if (this.TryUploadFile(fileInfo, this.ToLibraryPath(fileInfo.FullName)))
                        continue;
                    succeeded = false;
                    if (!succeeded)
                        break;
                }
                foreach (var conflict in this.conflicts)
                {
                    // A true value takes the TCC copy and ignores the result of the download. A
                    // false value uploads the local copy, and a failure there only marks the run
                    // as failed.
                    if (conflict.Value)
                    {
                        this.DownloadFile(new ArchiveEntry(conflict.Key.TCCModified, conflict.Key.TCCCreated, conflict.Key.TCCPath));
                    }
                    else if (!this.TryUploadFile(conflict.Key.LocalFile, conflict.Key.TCCPath))
                        succeeded = false;
                }

                this.filesToUpload.Clear();
                // A cancel returns before processCompleteCallback runs, so syncFinished stays
                // false.
                if (this.cancelRequested)
                {
                    this.filesToDownload.Clear();
                    return;
                }
                foreach (ArchiveEntry file in this.filesToDownload)
                {
                    if (this.cancelRequested)
                    {
                        break;
                    }
                    // Unlike uploads, a failed download does not stop the loop; only a cancel
                    // does.
                    if (this.DownloadFile(file))

                        continue;
                    succeeded = false;
                }
                if (this.cancelRequested)
                {
                    this.filesToDownload.Clear();
                    return;
                }
            }


            // The callback runs before the download queue is cleared and before syncFinished is
            // set.
            this.processCompleteCallback(succeeded);

            this.filesToDownload.Clear();
            this.syncFinished = true;

            // Only a successful run deletes the local archive and writes the sync record.
            if (succeeded)
            {
                if (this.archiveDirectory != null && this.archiveDirectory.Exists)
                    try
                    {
                        this.archiveDirectory.Delete(true);
                    }
                    catch (Exception)
                    {
                    }
                WriteSyncRecord();
            }
        }

        /// <summary>
        /// A local project file takes priority and is queued for upload. If there is none, a
        /// root-folder file with the exact same name is queued for download. If neither exists,
        /// nothing is queued.
        /// </summary>
        private void QueueProjectFile()
        {
            string projectFileName = StringDecoder.Decode("", 57917);
            FileInfo archiveFileInfo = new FileInfo(Path.Combine(Brimeto.SCS900.Framework.Settings.AllSiteSettings.ProjectPath, projectFileName));

            if (archiveFileInfo.Exists)
            {
                this.filesToUpload.Add(archiveFileInfo);
                return;
            }

            if (this.rootFolder != null)
            {
                foreach (IDirFile dirFile in this.rootFolder.Files)
                {
                    if (dirFile.Name == projectFileName)
                    {
                        this.filesToDownload.Add(new ArchiveEntry(dirFile.ModifyTime, dirFile.CreateTime, this.BuildRemotePath(dirFile.Name, PathKind.Download)));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A missing remote folder is queued for remote creation, using the local directory mapped
        /// to a library path. A remote folder that exists without a local one is queued for local
        /// creation instead.
        /// </summary>
        private void CheckDesignsFolder()
        {
            if (this.DesignsFolder == null)
            {
                this.AddPendingDirectory(this.ToLibraryPath(this.DesignsDirectory.FullName));
            }
            else if (!this.DesignsDirectory.Exists)
            {
                this.directoriesToCreate.Add(this.ResolveLocalPath(this.DesignsFolder.Name, PathKind.Directory));
            }
        }

        private void CheckWorkOrdersFolder()
        {
            if (this.WorkOrdersFolder == null)
            {
                this.AddPendingDirectory(this.ToLibraryPath(this.WorkOrdersDirectory.FullName));
            }
            else if (!this.WorkOrdersDirectory.Exists)
            {
                this.directoriesToCreate.Add(this.ResolveLocalPath(this.WorkOrdersFolder.Name, PathKind.Directory));
            }
        }

        /// <summary>
        /// The two checks are independent, so one call can queue both the remote site root and the
        /// local file path.
        /// </summary>
        private void CheckFilePathFolder()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(Brimeto.SCS900.Framework.Settings.AllSiteSettings.Instance.FilePath);

            if (this.rootFolder == null)
                this.AddPendingDirectory(this.SiteRootPath);

            if (!directoryInfo.Exists)
            {
                this.directoriesToCreate.Add(directoryInfo.FullName);
            }
        }
    }
}
