/*
 * Builds the transfer lists that keep a local folder tree and a TCC folder tree in step, and
 * carries out single steps of the transfer. SyncFolder walks both trees together. By comparing
 * names and file sizes it fills filesToUpload, filesToDownload and directoriesToCreate, and it
 * hands whole subtrees to CollectLocalFiles or CollectRemoteFolder when one side is absent.
 * CreateRemoteDirectories and DownloadFile start asynchronous TCC calls and block on the mkDirDone
 * and downloadDone events until they are set. They then read success flags that they clear to
 * false beforehand. ResolveLocalPath maps a TCC path to a local one and rejects paths that climb
 * out of their base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using TCC2.API;
using TCC2.API.Filesystem;

namespace Brimeto.SCS900.TccCE
{
    public partial class TccArchiver
    {
        /// <summary>
        /// Recursively queues every file under root for upload, depth first. Each directory is
        /// converted by ToLibraryPath and registered through AddPendingDirectory before its files
        /// are added; a root that does not exist adds nothing.
        /// </summary>
        private void CollectLocalFiles(DirectoryInfo root)
        {
            if( root.Exists )
            {
                AddPendingDirectory(ToLibraryPath(root.FullName));
                FileInfo[] files = null;
                files = root.GetFiles();
                foreach (FileInfo fi in files)
                {
                    filesToUpload.Add(fi);
                }
                DirectoryInfo[] subDirs = root.GetDirectories();
                foreach (DirectoryInfo di in subDirs)
                {
                    CollectLocalFiles(di);
                }
            }
        }

        /// <summary>
        /// Recursively queues every file in a TCC folder tree for download, keeping its modify and
        /// create times, and adds the local path of each folder to directoriesToCreate, with
        /// parents before children.
        /// </summary>
        private void CollectRemoteFolder(IDirFolder root, PathKind dm)
        {
            directoriesToCreate.Add(ResolveLocalPath(root.Name, dm));

            foreach (IDirFile ufi in root.Files)
            {
                filesToDownload.Add(new ArchiveEntry(ufi.ModifyTime, ufi.CreateTime, BuildRemotePath(ufi.Name, dm)));
            }

            foreach (IDirFolder ufi in root.Folders)
            {
                CollectRemoteFolder(ufi, dm);
            }
        }

        /// <summary>
        /// Decides by size alone: a local file with the same length counts as unchanged even if its
        /// content or timestamps differ, and a missing local file always counts as changed.
        /// </summary>
        private bool IsFileChanged(IDirFile tccFile, FileInfo localFile)
        {
            if (localFile.Exists)
            {
                if (tccFile.Size != localFile.Length)
                {
                    return true;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares one TCC folder with one local directory and queues transfers; when only one
        /// side exists, the whole subtree goes one way. When both exist, a file whose sizes differ
        /// is downloaded if preferServerCopy is true and uploaded otherwise. A remote-only file is
        /// always downloaded and a local-only file or directory is always uploaded, whatever
        /// preferServerCopy says. Returns true on every path.
        /// </summary>
        private bool SyncFolder(IDirFolder tccFolder, DirectoryInfo local, bool preferServerCopy, PathKind dm)
        {
            // A directory that does not exist is treated like no directory, so the one-sided cases
            // below handle it.
            if (local != null && !local.Exists)
            {
                local = null;
            }

            if (tccFolder == null && local == null)
            {
                return true;
            }

            if (tccFolder == null)
            {
                CollectLocalFiles(local); //Upload whole local dir & subdirs
                return true;
            }

            if (local == null)
            {
                directoriesToCreate.Add(ResolveLocalPath(tccFolder.Name, dm)); //No local dir exists
                CollectRemoteFolder(tccFolder, dm); //Download whole tcc dir & subdirs
                return true;
            }

            foreach (IDirBaseEntry tccDir in tccFolder.Entries)
            {
                if (tccDir.IsFolder)
                {
                    DirectoryInfo subLocal = new DirectoryInfo(ResolveLocalPath(tccDir.Name, dm)); //Local path to current subdir
                    // A missing local subdirectory makes the recursive call queue the whole remote
                    // subfolder for download.
                    if (!subLocal.Exists) subLocal = null;

                    SyncFolder((IDirFolder)tccDir, subLocal, preferServerCopy, dm);
                }
                else
                {
                    bool localFileFound = false;
                    if (local != null)
                    {
                        FileInfo[] localFilesInThisFolder = local.GetFiles();
                        for (int i = 0; i < localFilesInThisFolder.Length; i++)
                        {
                            // Matching uses the full local path that the remote name maps to,
                            // compared without regard to case, so a local "A.TXT" matches a remote
                            // "a.txt".
                            if (String.Compare(localFilesInThisFolder[i].FullName, ResolveLocalPath(tccDir.Name, dm), true) == 0)
                            {
                                localFileFound = true;
                                if (IsFileChanged((IDirFile)tccDir, localFilesInThisFolder[i]))
                                {
                                    if (preferServerCopy)
                                    {
                                        filesToDownload.Add(new ArchiveEntry(tccDir.ModifyTime, tccDir.CreateTime, BuildRemotePath(tccDir.Name, dm)));
                                    }
                                    else
                                    {
                                        filesToUpload.Add(localFilesInThisFolder[i]);
                                    }
                                }
                                // Only the first match is used, so scanning this folder stops
                                // here.
                                break;
                            }
                        }
                    }

                    if (!localFileFound)
                    {
                        filesToDownload.Add(new ArchiveEntry(tccDir.ModifyTime, tccDir.CreateTime, BuildRemotePath(tccDir.Name, dm)));
                    }
                }
            }


            //Find and upload any files that we didn't already catch above
            FileInfo[] lfis = local.GetFiles();
            // This second pass checks local files against tccFolder.Files with the same path
            // mapping as above; files already handled in the first pass are found here and
            // skipped.
            for (int i = 0; i < lfis.Length; i++)
            {
                {
                    bool bFound = false;
                    foreach (IDirFile tfi in tccFolder.Files)
                    {
                        if (tfi.IsFolder) continue;

                        if (String.Compare(lfis[i].FullName, ResolveLocalPath(tfi.Name, dm), true) == 0)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        filesToUpload.Add(lfis[i]);
                    }
                }
            }

            //Find any local dirs that are missing the tcc equivalent
            DirectoryInfo [] ldirs = local.GetDirectories();
            for (int i = 0; i < ldirs.Length; i++)
            {
                {
                    bool bFound = false;
                    foreach (IDirFolder tf in tccFolder.Folders)
                    {
                        // Remote folder names are full paths, so only the last segment is compared
                        // with the local directory name, ignoring case.
                        String fldrName = GetLastPathSegment(tf.Name);
                        if (String.Compare(fldrName, ldirs[i].Name, true) == 0)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        // Passing null for the TCC side sends the whole local subtree to
                        // CollectLocalFiles for upload.
                        SyncFolder(null, ldirs[i], preferServerCopy, dm);
                    }
                }
            }

            return true;
        }

        private bool SyncDesignsFolder()
        {
            // For designs the server copy wins when sizes differ.
            return SyncFolder(DesignsFolder, DesignsDirectory, true, PathKind.Project);
        }

        private bool SyncWorkOrdersFolder()
        {
            // For work orders the local copy wins when sizes differ.
            return SyncFolder(WorkOrdersFolder, WorkOrdersDirectory, false, PathKind.Project);
        }

        #region Utilities

        /// <summary>
        /// Shut down current TCC upload or download. Can take a short while to clean up
        /// everything.
        /// </summary>
        public void CancelUploadDownload()
        {
            if (workerThread != null)
            {
                // The flag is set before cancelling, so DownloadFile, once it wakes, sees the
                // cancellation and discards its temporary file.
                cancelRequested = true;
                CancelTransfer();
                Thread.Sleep(2000); //Wait for a while for the upload process to shut down cleanly...

                // If the worker has not reported syncFinished after the fixed two-second wait, it
                // is aborted.
                if (!syncFinished)
                {
                    workerThread.Abort();                   
                }
            } 
        }

        /// <summary>
        /// Sends one mkdir request for all given TCC directories and retries the whole batch up to
        /// five times in total (ntry values 0 through 4 pass the check, 5 breaks), returning false
        /// if none succeed. Entries ending in "!" or in the transfer control file name are left
        /// out, and an empty remaining list returns true without any call.
        /// </summary>
        private bool CreateRemoteDirectories(List<string> TCCDirs)
        {
            List<string> vList = new List<string>(50);
            int ntry = 0;
            // mkDirSucceeded is cleared once here, not before each attempt.
            mkDirSucceeded = false;

            foreach (string strg in TCCDirs)
            {
                // Only strg is lowercased, so the comparison with ctrlfilename ignores case only
                // when that name is itself lowercase.
                if (strg.ToLower().EndsWith("!") || strg.ToLower().EndsWith(TCCTransferCtrl.ctrlfilename))
                    continue;
                vList.Add(strg);
            }

            if (vList.Count() <= 0)
                return true;

            while ( true )
            {
                if (ntry++ > 4) break;

 #pragma warning disable
                FilesystemApi.BeginMkDir(apiSession, filespace.FilespaceId, vList, new AsyncCallback(OnMkDirCompleted), null);
 #pragma warning restore
                while (!mkDirDone.WaitOne()) ;
                // Resetting the event makes the next attempt wait for its own completion.
                mkDirDone.Reset();
      
                if (mkDirSucceeded)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts a TCC path with forward slashes into a local path, or returns null if a segment
        /// would leave the base. Paths containing ProjectLocationPath go under ParentProjectPath;
        /// all others must begin with SiteRootPath plus "/" and go under the site settings
        /// FilePath. Only the prefix length is removed, not checked, so Substring throws when fq is
        /// shorter than that prefix.
        /// </summary>
        private String ResolveLocalPath(String fq)
        {
            String res;
            if (fq.Contains(SiteDirNames.ProjectLocationPath))
            {
                String basename = GeoPath + "/";
                // When GeoPath plus "/" is longer than fq, the length of ProjectLocationPath is
                // used as the prefix instead; for example, a 12-character GeoPath gives a
                // 13-character prefix, so an 11-character fq falls back.
                if (basename.Length > fq.Length)
                {
                    basename = SiteDirNames.ProjectLocationPath;
                }

                String rel = fq.Substring(basename.Length);
                if (!StaysBelowBase(rel))
                {
                    return null;
                }
                res = ParentProjectPath + rel;
                res = res.Replace("/", GetTCCDirSeparator);
            }
            else
            {
                res = fq.Substring((SiteRootPath + "/").Length);
                // A rooted remainder is rejected because Path.Combine would then drop the FilePath
                // base and return the remainder alone.
                if (!StaysBelowBase(res) || Path.IsPathRooted(res))
                {
                    return null;
                }
                res = res.Replace("/", GetTCCDirSeparator);
                res = Path.Combine(Brimeto.SCS900.Framework.Settings.AllSiteSettings.Instance.FilePath, res);
            }
            return res;
        }

        /// <summary>
        /// Returns false when any segment, split on either slash, contains ".." and is made only of
        /// dots and spaces, such as ".." or " ... ". A segment like "a..b" or "." passes, while
        /// "x/../y" fails at its second segment.
        /// </summary>
        private static bool StaysBelowBase(String rel)
        {
            foreach (String segment in rel.Split('/', '\\'))
            {
                if (segment.IndexOf("..") >= 0 && segment.Trim(' ', '.').Length == 0)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion //Utilities

        #region TCC High Level Methods

        /// <summary>
        /// Downloads one remote file to a temporary file, then moves it over the local target and
        /// stamps it with the remote times. Returns false when the download fails to start, is
        /// cancelled or fails, the path cannot be mapped, or a file operation throws. Each failure
        /// before the move deletes the temporary file and ignores any error from that delete.
        /// </summary>
        private bool DownloadFile(ArchiveEntry remoteFile)
        {
            newFileCallback(remoteFile.Name);

            // Define a local temporary name for this file
            string localName = Path.GetTempFileName();
            // Cleared before starting, so a success left over from a previous file is not read
            // after the wait.
            this.downloadSucceeded = false;

            // Download the selected file from TCC
            bool downloadSuccessful = BeginDownload(remoteFile.Name, localName, this.progressHandler);
            if (!downloadSuccessful)
            {
                try
                {
                    File.Delete(localName);
                }
                catch (Exception)
                {
                }

                return false;
            }

            // Wait until the file is successfully downloaded 
            while (!this.downloadDone.WaitOne()) ;
            this.downloadDone.Reset();          

            // Abandon if user cancelled or file transfer failed 
            if (this.cancelRequested || !this.downloadSucceeded)
            {
                try
                {
                    File.Delete(localName);
                }
                catch(Exception)
                {
                }

                return false;
            }

            // Compute final file name
            string localFileName = ResolveLocalPath(remoteFile.Name);
            if (localFileName == null)
            {
                try
                {
                    File.Delete(localName);
                }
                catch (Exception)
                {
                }

                return false;
            }

            // Move the downloaded file to the "final" location, if there's an 
            // existing file it will be overwritten
            try
            {
                // The existing target is deleted first because File.Move fails when the
                // destination already exists.
                if (File.Exists(localFileName))
                    File.Delete(localFileName);

                File.Move(localName, localFileName);

                // Remote times are treated as UTC, and the creation time is passed for both of the
                // last two arguments.
                DateTime modTime = DateTime.SpecifyKind(remoteFile.Modified, DateTimeKind.Utc);
                DateTime createTime = DateTime.SpecifyKind(remoteFile.Created, DateTimeKind.Utc);
                FileTimeUpdater.SetFileTimes(localFileName, modTime, createTime, createTime);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private void ScanDirectory(DirectoryInfo dir, string path)
        {
            // Passes path as both string arguments of CopyFolderTree.
            CopyFolderTree(dir, path, path);
        }

        #endregion
    }
}
