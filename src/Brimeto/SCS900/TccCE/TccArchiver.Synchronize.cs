using System;
using System.Collections.Generic;
using System.IO;
using TCC2.API;
using TCC2.API.Filesystem;

namespace Brimeto.SCS900.TccCE
{
    public partial class TccArchiver
    {
        private void CopyFolderTree(DirectoryInfo dirInfo, string TCCDestPath, string progressMsg)
        {
            if (ResolveFolder(TCCDestPath) == null)
            {
                List<string> arr = new List<string>();
                arr.Add(TCCDestPath);
                bool isSuccess = CreateRemoteDirectories(arr);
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
            return UploadFile(localFile, file, file);
        }

        private bool UploadFile(FileInfo localFile, string file, string progressMsg)
        {
            if (this.cancelRequested)
                return false;
            OnNewFile newFileHandler = this.newFileCallback;
            string str2 = progressMsg;

            newFileHandler(str2);
            FileInfo file1 = localFile;

            FileInfo file2 = file1;

            if (file2 == null || !File.Exists(file2.FullName))
                return true;

            try
            {
                StreamWriter fileWriterToCheckExistanceOfUploadingFilesInProjectFolder = file1.AppendText();

                fileWriterToCheckExistanceOfUploadingFilesInProjectFolder.Close();
            }
            catch
            {
                file2 = file1.CopyTo(Path.GetTempFileName(), true);
            }
            this.uploadSucceeded = false;

            int iTryCount = 0;
            while (iTryCount < 6)
            {
                if (this.cancelRequested)
                    break;

                if (BeginUpload(file2, file, this.progressHandler) && this.uploadSucceeded)
                    break;

                if (iTryCount == 5)
                    break;
                ++iTryCount;
            }

            if (!file1.Equals(file2))
            {
                FileInfo fileToDelete = file2;
                try
                {
                    File.Delete(fileToDelete.FullName);
                }
                catch (Exception)
                {
                }
            }

            if (this.cancelRequested)
                return false;

            return this.uploadSucceeded;
        }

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

        private bool CopyFilesToFilespace()
        {
            if (this.tccControlFiles.Count == 0)
                return true;
            if (this.CurrentSite.Length <= 0)
                return false;

            for (int i = 0; i < this.tccControlFiles.Count; ++i)
            {
                string UploadPath;
                string Result;

                string fileName = this.tccControlFiles[i].Name;
                string[] arStrParams = new string[5];
                arStrParams[0] = this.DevicePath;
                arStrParams[1] = StringDecoder.Decode("", 62484);
                arStrParams[2] = this.CurrentSite;
                arStrParams[3] = @"/";
                arStrParams[4] = fileName;
                UploadPath = String.Concat(arStrParams);

                string[] arStrParams2 = new string[5];
                arStrParams2[0] = this.DevicePath;
                arStrParams2[1] = @"Projects/";
                arStrParams2[2] = this.CurrentSite;
                arStrParams2[3] = @"/";
                arStrParams2[4] = fileName;
                Result = String.Concat(arStrParams2);

                try
                {
                    FilesystemApi.Copy(
                        this.apiSession,
                        this.filespace.FilespaceId,
                        UploadPath,
                        this.filespace.FilespaceId,
                        Result, true);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        private bool UploadPendingFiles()
        {
            if (this.controllerControlFiles.Count == 0)
                return true;
            if (this.CurrentSite.Length <= 0)
                return false;

            for (int i = 0; i < this.controllerControlFiles.Count; ++i)
            {
                FileInfo fileInfo = this.controllerControlFiles[i];
                string[] arStrParams = new string[5];
                arStrParams[0] = this.DevicePath;
                arStrParams[1] = @"Projects/";
                arStrParams[2] = this.CurrentSite;
                arStrParams[3] = @"/";
                arStrParams[4] = fileInfo.Name;
                if (!TryUploadFile(fileInfo, String.Concat(arStrParams)))
                    return false;
            }
            return true;
        }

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
            bool bRes1 = false;
            this.syncFinished = false;
            this.filesToUpload.Add(new FileInfo(Brimeto.SCS900.Framework.Settings.AllSiteSettings.Instance.Filename));
            QueueProjectFile();
            this.cancelRequested = false;

            if (CreateArchiveFolderIfNeeded())
                bRes1 = RunArchive();

            else
                bRes1 = false;
            this.controllerControlFiles.Clear();

            this.tccControlFiles.Clear();

            if (bRes1)
            {
                foreach (FileInfo checkMeFileInfo in this.filesToUpload)
                {
                    if (this.TryUploadFile(checkMeFileInfo, this.ToLibraryPath(checkMeFileInfo.FullName)))
                        continue;
                    bRes1 = false;
                    if (!bRes1)
                        break;
                }
                foreach (var allFile in this.conflicts)
                {
                    if (allFile.Value)
                    {
                        this.DownloadFile(new ArchiveEntry(allFile.Key.TCCModified, allFile.Key.TCCCreated, allFile.Key.TCCPath));
                    }
                    else if (!this.TryUploadFile(allFile.Key.LocalFile, allFile.Key.TCCPath))
                        bRes1 = false;
                }

                this.filesToUpload.Clear();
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
                    if (this.DownloadFile(file))

                        continue;
                    bRes1 = false;
                }
                if (this.cancelRequested)
                {
                    this.filesToDownload.Clear();
                    return;
                }
            }


            this.processCompleteCallback(bRes1);

            this.filesToDownload.Clear();
            this.syncFinished = true;

            if (bRes1)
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
