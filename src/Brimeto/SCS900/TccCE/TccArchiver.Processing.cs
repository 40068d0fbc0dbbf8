/*
 * Works out which files to upload, download or flag as conflicts between a local site directory
 * and its remote TCC site folder, and runs the preparation and sync steps that depend on SyncType.
 * ProcessFiles picks a Prepare step by SyncType. For sites, PrepareSiteSync calls
 * CollectSiteChanges, which fills the shared filesToUpload, filesToDownload, directoriesToCreate
 * and conflicts collections and queues remote directories through AddPendingDirectory. It then
 * syncs the other folders. Sync starts the worker for the same SyncType, and
 * RemoveMissingTCCDirFromList prunes queued remote directories and sync record paths.
 */
using System;
using System.Collections.Generic;
using TCC2.API;
using TCC2.API.Filesystem;
using System.IO;

namespace Brimeto.SCS900.TccCE
{
    public partial class TccArchiver
    {
        /// <summary>
        /// Filled only by CollectSiteChanges, which replaces the dictionary on every call. Each key
        /// is a file found on both sides that matched a conflict filter and that IsFileChanged
        /// reported as changed. The values added here are always true.
        /// </summary>
        public Dictionary<TCCConflict, bool> Conflicts
        {
            get
            {
                return conflicts;
            }
        }

        /// <summary>
        /// ProcessFiles sets this false. CollectSiteChanges also sets it false when a remote site
        /// folder exists, and sets it true when it queues a download into an existing local site
        /// directory.
        /// </summary>
        public bool CurrentSiteFilesEffected
        {
            get
            {
                return currentSiteFilesEffected;
            }
            set
            {
                currentSiteFilesEffected = value;
            }
        }

        /// <summary>
        /// Checks if there are conflicts.  This should only be done for sites
        /// </summary>
        private void CollectSiteChanges()
        {
            // Reset before the early return, so a run without a site leaves Conflicts empty
            // instead of holding the previous run's entries.
            conflicts = new Dictionary<TCCConflict, bool>(10);

            //Check for a site
            if (string.IsNullOrEmpty(CurrentSite))
                return;

            DirectoryInfo localSite = new DirectoryInfo(Path.Combine(Framework.Settings.AllSiteSettings.Instance.FilePath, CurrentSite));
            // With no remote site folder, the remote site path is queued for creation. The local
            // scan below then uploads every filtered file, because there is nothing to compare it
            // with.
            if (siteFolder == null)
            {
                AddPendingDirectory(SiteRootPath + StringDecoder.Decode("", 61566) + CurrentSite);
            }

            //Check if the site exists
            if (!localSite.Exists)
            {
                directoriesToCreate.Add(localSite.FullName);
            }

            // A local file becomes an upload candidate if any entry matches it. The first entry is
            // matched by name suffix below, not by extension.
            string[] lFilters = new string[]
            {
                StringDecoder.Decode("", 63176),
                StringDecoder.Decode("", 61615),
                StringDecoder.Decode("", 59849),
                StringDecoder.Decode("", 59463),
                StringDecoder.Decode("", 62540),
                StringDecoder.Decode("", 59384),
                StringDecoder.Decode("", 59100),
                StringDecoder.Decode("", 60381)
            };

            // Used only to decide whether a file present on both sides is recorded as a conflict.
            // Three of these entries also appear in lFilters.
            string[] lConflictFilters = new string[]
            {
                StringDecoder.Decode("", 62160),
                StringDecoder.Decode("", 61615),
                StringDecoder.Decode("", 59849),
                StringDecoder.Decode("", 59463)
            };

            if (localSite.Exists)
            {
                foreach (FileInfo localFile in localSite.GetFiles())
                {
                    bool lFilterComplete = false;

                    foreach (string lFilter in lFilters)
                    {
                        // The first filter matches when the lower-cased name ends with either
                        // decoded suffix. lFilterComplete is never cleared inside this loop, so
                        // one matching filter is enough.
                        if (lFilter == StringDecoder.Decode("", 63176))
                        {
                            if (localFile.Name.ToLower().EndsWith(StringDecoder.Decode("", 61740)) || localFile.Name.ToLower().EndsWith(StringDecoder.Decode("", 62160)))
                                lFilterComplete = true;
                        }
                        else if (string.Compare(lFilter, localFile.Extension, true) == 0)
                        {
                            lFilterComplete = true;
                        }
                    }

                    if (!lFilterComplete)
                        continue;

                    // Looks for the remote file whose resolved local path equals this file's path,
                    // ignoring case. A match clears lFilterComplete, so the file is not uploaded
                    // and at most becomes a conflict. With no match the flag stays true and the
                    // file is uploaded as new.
                    if (siteFolder != null)
                    {
                        foreach (IDirFile tccFile in siteFolder.Files)
                        {
                            if (string.Compare(localFile.FullName, ResolveLocalPath(tccFile.Name, PathKind.Site), true) != 0)
                                continue;

                            // A changed file with the last filter's extension skips this remote
                            // entry. Because this is continue, not break, lFilterComplete stays
                            // true and the file still reaches filesToUpload instead of becoming a
                            // conflict.
                            if (string.Compare(StringDecoder.Decode("", 60381), localFile.Extension, true) == 0 && IsFileChanged(tccFile, localFile))
                                continue;

                            foreach (string ext in lConflictFilters)
                            {
                                // The lower-cased name is compared with the extension exactly as
                                // decoded. A conflict also needs IsFileChanged to report a
                                // difference from the remote copy.
                                if (localFile.Name.ToLower().EndsWith(ext) && IsFileChanged(tccFile, localFile))
                                {
                                    conflicts.Add(new TCCConflict(tccFile.ModifyTime, tccFile.CreateTime,
                                        BuildRemotePath(tccFile.Name, PathKind.Site), localFile), true);
                                }
                            }

                            lFilterComplete = false;
                            break;
                        }

                        if (!lFilterComplete)
                            continue;
                    }

                    filesToUpload.Add(localFile);

                    // Files with either of these two extensions also queue a remote directory
                    // derived from their library path.
                    if (string.Compare(StringDecoder.Decode("", 61615), localFile.Extension, true) == 0 || string.Compare(StringDecoder.Decode("", 63176), localFile.Extension, true) == 0)
                    {
                        AddPendingDirectory(ToLibraryPath(localFile.FullName));
                    }
                }
            }

            // Downloads are only worked out against an existing remote site folder.
            if (siteFolder == null)
                return;
            this.CurrentSiteFilesEffected = false;

            foreach (IDirFile tccFile in siteFolder.Files)
            {
                FileInfo siteFile = new FileInfo(ResolveLocalPath(tccFile.Name, PathKind.Site));
                bool fileSimilarity = false;

                // Only remote files whose extension appears in ignoredExtensions, ignoring case,
                // go on to the download check. All other remote files are skipped.
                foreach (string ext in ignoredExtensions)
                {
                    if (string.Compare(ext, siteFile.Extension, true) == 0)
                        fileSimilarity = true;
                }

                if (!fileSimilarity)
                    continue;

                // With no local site directory, every such remote file is queued for download and
                // CurrentSiteFilesEffected stays false.
                if (!localSite.Exists)
                {
                    filesToDownload.Add(new ArchiveEntry(tccFile.ModifyTime,
                        tccFile.CreateTime, BuildRemotePath(tccFile.Name, PathKind.Site)));
                }
                else
                {
                    FileInfo[] localFiles = localSite.GetFiles();

                    // A remote file with no local counterpart keeps fileSimilarity true and is
                    // downloaded. A counterpart ending in the decoded suffix that IsFileChanged
                    // reports as changed breaks out with the flag still true. Any other
                    // counterpart sets the flag false, so nothing is downloaded.
                    foreach (FileInfo fInfo in localFiles)
                    {
                        if (string.Compare(fInfo.FullName, ResolveLocalPath(tccFile.Name, PathKind.Site), true) != 0)
                            continue;

                        if (fInfo.Name.ToLower().EndsWith(StringDecoder.Decode("", 61740)) && IsFileChanged(tccFile, fInfo))
                            break;

                        fileSimilarity = false;
                    }

                    if (fileSimilarity)
                    {
                        CurrentSiteFilesEffected = true;
                        filesToDownload.Add(new ArchiveEntry(tccFile.ModifyTime,
                            tccFile.CreateTime, BuildRemotePath(tccFile.Name, PathKind.Site)));
                    }
                }
            }
        }
        #region public methods
        /// <summary>
        /// when asking to remove only creation entries for localPath are to be removed
        /// </summary>
        /// <param name="localPath"></param>
        public void RemoveMissingTCCDirFromList(string localPath)
        {
            // Nothing has been queued, so nothing is pruned, and syncRecordPaths is left untouched
            // as well.
            if (remoteDirectoriesToCreate == null)
                return;

            // Prefix match on the library form, ignoring case, so the directory and every queued
            // entry beneath it are dropped. For example, pruning A also drops A/B, and also AB,
            // since it begins with the same text. The loop walks backwards so RemoveAt never
            // shifts an unvisited item.
            string lowerPath = ToLibraryPath(localPath);
            
            //Remove the local path reference from the different lists
            for (int pos = remoteDirectoriesToCreate.Count - 1; pos >= 0; pos--)
            {
                if (remoteDirectoriesToCreate[pos].StartsWith(lowerPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    remoteDirectoriesToCreate.RemoveAt(pos);
                }
            }

            // Sync record paths are pruned only for paths ending in the first decoded suffix or in
            // lic. They are matched against the local path itself, not its library form.
            if (!localPath.ToLower().EndsWith(StringDecoder.Decode("", 63176)) && !localPath.ToLower().EndsWith("lic"))
            {
                return;
            }

            for (int pos = syncRecordPaths.Count - 1; pos >= 0; pos--)
            {
                if (syncRecordPaths[pos].StartsWith(localPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    syncRecordPaths.RemoveAt(pos);
                }
            }
        }
        #endregion

        #region processing
        /// <summary>
        /// Synchronizes the data from TCC.
        /// </summary>
        /// <param name="onProgressChanged"></param>
        /// <param name="OnStartNewFile"></param>
        /// <param name="SyncComplete"></param>
        public bool Sync(EventHandler<ProgressEventArgs> onProgressChanged, OnNewFile OnStartNewFile, OnProcessComplete SyncComplete)
        {
            // A failed start returns false at once. A SyncType that matches none of the cases
            // starts nothing and still returns true.
            switch (SyncType)
            {
                case SyncTypes.site:
                    if (!StartSiteSyncThread(onProgressChanged, OnStartNewFile, SyncComplete))
                        return false;
                    break;
                case SyncTypes.workorder:
                    if (!StartWorkOrderSyncThread(onProgressChanged, OnStartNewFile, SyncComplete))
                        return false;
                    break;
                case SyncTypes.design:
                    if (!StartDesignSyncThread(onProgressChanged, OnStartNewFile, SyncComplete))
                        return false;
                    break;
            }

            return true;
        }

        public bool ProcessFiles(OnProcessComplete onComplete)
        {
            bool result = true;

            // Cleared first, so the flag reflects only this run's preparation.
            CurrentSiteFilesEffected = false;

            switch (SyncType)
            {
                case SyncTypes.site:
                    result = PrepareSiteSync();
                    break;
                case SyncTypes.workorder:
                    result = PrepareWorkOrderSync();
                    break;
                case SyncTypes.design:
                    result = PrepareDesignSync();
                    break;
            }

            // The callback receives the same result that is returned and runs synchronously, after
            // preparation finishes.
            if (onComplete != null)
            {
                onComplete(result);
            }

            return result;
        }

        private bool PrepareSiteSync()
        {
            // CheckFilePathFolder runs before CollectSiteChanges. Each later folder sync runs only
            // if the previous step succeeded, so the first failure returns false and leaves the
            // remaining folders unsynced.
            CheckFilePathFolder();

            CollectSiteChanges();

            if (!SyncFolder(geoDataFolder, FindProjectDirectory(), true, PathKind.Design))
                return false;

            if (!SyncDesignsFolder())
                return false;

            if (!SyncWorkOrdersFolder())
                return false;

            if (!SyncSystemFolder())
                return false;

            return true;
        }

        private void ScanFolderRecursive(IDirFolder tccFolder, DirectoryInfo localDirectory)
        {
            // A missing local directory has nothing to collect.
            if (!localDirectory.Exists)
                return;

            // With no remote folder to compare against, the whole local directory is collected.
            if (tccFolder == null)
            {
                CollectLocalFiles(localDirectory);
                return;
            }

            // Only the immediate subdirectories are compared here, and files sitting directly in
            // localDirectory are not collected on this path. A subdirectory with no remote entry
            // at the same resolved path is collected whole, and matched ones are skipped.
            foreach (DirectoryInfo lDirectory in localDirectory.GetDirectories())
            {
                bool found = false;

                foreach (IDirBaseEntry entry in tccFolder.Entries)
                {
                    if (string.Compare(lDirectory.FullName, ResolveLocalPath(entry.Name, PathKind.Site), true) != 0)
                        continue;

                    found = true;
                    break;
                }

                if (!found)
                {
                    CollectLocalFiles(lDirectory);
                }
            }
        }

        private void QueueDirectoryChanges()
        {
            // The system, templates and backups directories are handled alike. A missing local
            // directory is queued for local creation, and a null remote folder property queues a
            // remote directory. The two checks are independent, so one directory can be queued on
            // both sides.
            DirectoryInfo systemDirectory = SiteSystemDirectory;

            if (!systemDirectory.Exists)
                directoriesToCreate.Add(systemDirectory.FullName);

            if (SystemFolder == null)
                AddPendingDirectory(ToLibraryPath(systemDirectory.FullName));

            DirectoryInfo templatesDirectory = SiteTemplatesDirectory;

            if (!templatesDirectory.Exists)
                directoriesToCreate.Add(templatesDirectory.FullName);

            if (TemplatesFolder == null)
                AddPendingDirectory(ToLibraryPath(templatesDirectory.FullName));

            DirectoryInfo backupsDirectory = SiteBackupsDirectory;

            if (!backupsDirectory.Exists)
                directoriesToCreate.Add(backupsDirectory.FullName);

            if (BackupsFolder == null)
                AddPendingDirectory(ToLibraryPath(backupsDirectory.FullName));
        }
        #endregion
    }
}
