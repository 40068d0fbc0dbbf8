/*
 * Keeps a plain-text sync record in the site settings folder, one local path per line, and uses it
 * to find work order and design folders removed from the remote library since the last sync.
 * WriteSyncRecord rebuilds that file from several sources: the syncRecordPaths list, the remote
 * designs, work orders and site root folders, pending remote directories and local templates.
 * GetDeletedTccWOsOrDesigns passes the file to LoadSyncRecords and then walks syncRecordPaths, and
 * the two Parse methods split its result by local parent directory. Transfers share apiSession and
 * filespace. Downloads start and return at once, with getFile kept for CancelTransfer, while
 * uploads block on the shared uploadDone event until it is signalled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

using TCC2.API;
using TCC2.API.Filesystem;
using TCC2.API.FilesystemExtensions;

using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Resources.Strings;

namespace Brimeto.SCS900.TccCE
{
    public partial class TccArchiver
    {
        #region public members
        /// <summary>
        /// Returns local directories listed in the sync record that still exist on disk and pass
        /// IsSyncDirectory but no longer resolve to a folder in the remote library. If the record
        /// path cannot be built, the file is missing or the list is empty, the result is an empty
        /// list rather than an exception.
        /// </summary>
        public List<DirectoryInfo> GetDeletedTccWOsOrDesigns()
        {
            List<DirectoryInfo> tccDeletes = new List<DirectoryInfo>(20);
            FileInfo syncFile = null;
            try
            {
                syncFile = new FileInfo(Path.Combine(AllSiteSettings.Instance.FilePath, 
                                    Brimeto.SCS900.Framework.WorkflowArgs.TccArgs.SyncRecordFileName));
            }
            catch
            {
                return tccDeletes;
            }
            if (!syncFile.Exists)
                return tccDeletes;

            // The loop below reads only syncRecordPaths, so this call must have filled it from the
            // file.
            LoadSyncRecords(syncFile);
            if (syncRecordPaths.Count <= 0)
                return tccDeletes;

            foreach (string folderPath in syncRecordPaths)
            {
                DirectoryInfo dirInfo = null;
                try
                {
                    // A malformed path makes the constructor throw. The empty catch leaves dirInfo
                    // null, so that entry is skipped instead of aborting the scan.
                    dirInfo = new DirectoryInfo(folderPath);
                }
                catch { }
                if (dirInfo == null)
                    continue;
                if (!dirInfo.Exists)
                    continue;
                // A non-null result means the folder still exists remotely, so it is not a delete.
                // For example, a record line for a folder present locally but gone from the
                // library resolves to null and is added, provided IsSyncDirectory also accepts it.
                IDirFolder tccFolder = ResolveFolder(ToLibraryPath(folderPath));
                if (tccFolder != null)
                    continue;
                if (!IsSyncDirectory(dirInfo))
                    continue;
                tccDeletes.Add(dirInfo);
            }
            return tccDeletes;
        }

        /// <summary>
        /// Returns the raw sync record as text, each line trimmed and ended with a newline. It is
        /// empty when the file is missing or its path cannot be built, and holds whatever was read
        /// so far if reading fails.
        /// </summary>
        public string WOAndDesignsFromLastSync
        {
            get
            {
                FileInfo syncFile = null;
                StringBuilder syncRecords = new StringBuilder();
                try
                {
                    syncFile = new FileInfo(Path.Combine(AllSiteSettings.Instance.FilePath, 
                                        Brimeto.SCS900.Framework.WorkflowArgs.TccArgs.SyncRecordFileName));
                }
                catch
                {
                    return syncRecords.ToString();
                }
                if (!syncFile.Exists)
                    return syncRecords.ToString();

                try
                {
                    StreamReader readSR = syncFile.OpenText();
                    while (!readSR.EndOfStream)
                    {
                        syncRecords.AppendLine(readSR.ReadLine().Trim());
                    }
                    readSR.Close();
                }
                catch
                {
                    return syncRecords.ToString();
                }
                return syncRecords.ToString();
            }
        }

        public string CurrentSite
        {
            get { return currentSite; }
            // Only this class can change the site; outside callers just read it.
            private set { currentSite = value; }
        }

        public string DesignOrWOName
        {
            get { return designOrWoName; }
            set { designOrWoName = value; }
        }

        public SyncTypes SyncType
        {
            get { return syncType; }
            set { syncType = value; }
        }

        /// <summary>
        /// Keeps the entries whose full path starts with the designs directory path, ignoring case.
        /// This is a plain string prefix test, so any path whose text begins with that directory
        /// path is kept.
        /// </summary>
        public List<DirectoryInfo> ParseDesignsFromDeletes(List<DirectoryInfo> tccDeletes)
        {
            List<DirectoryInfo> designDeletes = new List<DirectoryInfo>(20);
            foreach (DirectoryInfo dirInfo in tccDeletes)
            {
                if (dirInfo.FullName.StartsWith(DesignsDirectory.FullName, StringComparison.InvariantCultureIgnoreCase))
                    designDeletes.Add(dirInfo);
            }
            return designDeletes;
        }

        /// <summary>
        /// Applies the same prefix filter as ParseDesignsFromDeletes, but against the work orders
        /// directory.
        /// </summary>
        public List<DirectoryInfo> ParseWOsFromDeletes(List<DirectoryInfo> tccDeletes)
        {
            List<DirectoryInfo> woDeletes = new List<DirectoryInfo>(20);
            foreach (DirectoryInfo dirInfo in tccDeletes)
            {
                if (dirInfo.FullName.StartsWith(WorkOrdersDirectory.FullName, StringComparison.InvariantCultureIgnoreCase))
                    woDeletes.Add(dirInfo);
            }
            return woDeletes;
        }
        #endregion
        #region private members
        /// <summary>
        /// True when designfile equals, ignoring case, SiteRootPath plus a backslash plus the
        /// site-relative path of an immediate subfolder of the local designs or work orders
        /// directory. Only one level is checked, so a file inside such a folder does not match.
        /// </summary>
        private bool IsInSyncTree(string designfile)
        {
            foreach (DirectoryInfo di in DesignsDirectory.GetDirectories())
            {
                if (String.Compare(SiteRootPath + @"\" + ToRelativeSitePath(di.FullName), 
                    designfile, true).Equals(0))
                    return true;
            }
            foreach (DirectoryInfo di in WorkOrdersDirectory.GetDirectories())
            {
                if (String.Compare(SiteRootPath + @"\" + ToRelativeSitePath(di.FullName), 
                    designfile, true).Equals(0))
                    return true;
            }
            return false;
        }

        private bool HasSkippedExtension(string tccFile)
        {
            // The name is lower-cased before the suffix test, so GPS_EXTEN and CSCEF_FILE only
            // match if they are themselves lower case.
            if (tccFile.ToLower().EndsWith(GPS_EXTEN))
                return true;
            if(tccFile.ToLower().EndsWith(CSCEF_FILE))
                return true;
            return false;
        }

        /// <summary>
        /// Rewrites the sync record from scratch and reports success; any exception closes the
        /// writer and returns false. Because the old file is deleted first, a failure part way
        /// leaves a partial record or none, which GetDeletedTccWOsOrDesigns then reads as a shorter
        /// or empty list.
        /// </summary>
        private bool WriteSyncRecord()
        {
            FileInfo syncFile = null;
            StreamWriter writeSR = null;
            try
            {
                syncFile = new FileInfo(Path.Combine(AllSiteSettings.Instance.FilePath, 
                                    Brimeto.SCS900.Framework.WorkflowArgs.TccArgs.SyncRecordFileName));
                if (syncFile.Exists)
                {
                    // clean out the file
                    syncFile.Delete();
                }
                
                writeSR = syncFile.CreateText();
                // Carries earlier entries that IsSyncDirectory rejects forward, so they stay in
                // the record across syncs.
                if (syncRecordPaths != null)
                {
                    foreach (string wofile in syncRecordPaths)
                    {
                        DirectoryInfo woDirInfo = new DirectoryInfo(wofile);
                        if (!IsSyncDirectory(woDirInfo))
                        {
                            writeSR.WriteLine(woDirInfo.FullName);
                        }
                        else if (HasSkippedExtension(wofile))
                        {
                            if (!IsSyncDirectory(woDirInfo))
                                writeSR.WriteLine(woDirInfo.FullName);
                        }
                    }
                }

                // Remote design and work order folders are mapped to local absolute paths and
                // recorded only when the local directory qualifies as a sync directory. These are
                // the lines later checked for remote deletion.
                if (DesignsFolder != null)
                {
                    foreach (IDirFolder fold in DesignsFolder.Folders)
                    {
                        DirectoryInfo designDirInfo = new DirectoryInfo(ResolveLocalPath(fold.Name, PathKind.Absolute));
                        if (IsSyncDirectory(designDirInfo))
                        {
                            writeSR.WriteLine(designDirInfo.FullName);
                        }
                    }
                }

                if (WorkOrdersFolder != null)
                {
                    foreach (IDirFolder fold in WorkOrdersFolder.Folders)
                    {
                        DirectoryInfo woDirInfo = new DirectoryInfo(ResolveLocalPath(fold.Name, PathKind.Absolute));
                        if (IsSyncDirectory(woDirInfo))
                        {
                            writeSR.WriteLine(woDirInfo.FullName);
                        }
                    }
                }
                // Root-level site files are recorded only if they are sync candidates and also end
                // in one of the suffixes tested by HasSkippedExtension.
                if (CurrentSiteFolder != null)
                {
                    foreach (IDirFile fil in CurrentSiteFolder.Files)
                    {
                        FileInfo rootFileInfo = new FileInfo(ResolveLocalPath(fil.Name, PathKind.Absolute));
                        if (IsSyncCandidate(rootFileInfo))
                        {
                            if(HasSkippedExtension(rootFileInfo.FullName))
                                writeSR.WriteLine(rootFileInfo.FullName);
                        }
                    }
                }

                // Pending remote directories are written as local paths when they match a designs
                // or work orders subfolder or end in one of those suffixes; the rest are skipped.
                if (remoteDirectoriesToCreate != null)
                {
                    foreach (string designfile in remoteDirectoriesToCreate)
                    {
                        if (!IsInSyncTree(designfile))
                        {
                            if (!HasSkippedExtension(designfile))
                                continue;
                        }
                        writeSR.WriteLine(ResolveLocalPath(designfile));
                    }
                }
                // Every file directly inside the site templates directory is recorded, without
                // filtering.
                if (SiteTemplatesDirectory.Exists)
                {
                    FileInfo[] templateFileArray = SiteTemplatesDirectory.GetFiles();
                    foreach (FileInfo templateFile in templateFileArray)
                    {
                        writeSR.WriteLine(templateFile.FullName);
                    }
                }
                writeSR.Close();
            }
            catch
            {
                if (writeSR != null)
                    writeSR.Close();
                return false;
            }
            return true;
        }

        private void LogMessage(string logEntry)
        {
            // Logging is optional: with no logger the message is dropped.
            if (logger == null) { return; }
            logger.Log(LoggingLevels.Informational, logEntry);
        }

        /// <summary>
        /// Starts an asynchronous download of remoteName from the current filespace into
        /// localLocation and returns at once, with completion reported to OnGetFileComplete. The
        /// call object stays in getFile so CancelTransfer can stop it. On a synchronous failure the
        /// progress handler is detached and false is returned.
        /// </summary>
        private Boolean BeginDownload(string remoteName, string localLocation, EventHandler<ProgressEventArgs> progEventHandler)
        {
            try
            {
                // Reference the file to download with a GetFile object
                getFile = new GetFile(apiSession);
                getFile.DownloadProgressChanged += progEventHandler;
                getFile.BeginCall(remoteName,
                                   filespace.FilespaceId,
                                   localLocation,
                                   null,
                                   null,
                                   null,
                                   new AsyncCallback(OnGetFileComplete),
                                   null);
            }
            catch
            {
                getFile.DownloadProgressChanged -= progEventHandler;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uploads a local file to PutPathOnTCC in the current filespace, replacing any existing
        /// remote file, and blocks until uploadDone is signalled. A TccException is logged and
        /// gives false; any other exception is logged and rethrown.
        /// </summary>
        private Boolean BeginUpload(System.IO.FileInfo file, string PutPathOnTCC, EventHandler<ProgressEventArgs> progEventHandler)
        {
            LogMessage("Upload requested");
            // The stream is opened before the try block, so a missing or locked file throws to the
            // caller without being logged.
            Stream s = new DelegatingStream(new FileStream(file.FullName, FileMode.Open, FileAccess.Read));
            PutFileItem putItem = null;

            try
            {
                // Create a call to replace a file on the server.
                PutFile putFile = new PutFile(apiSession);

                putItem = PutFileItem.FromStream(s, filespace.FilespaceId, PutPathOnTCC);
                // Local creation and write times are sent in UTC, so the remote copy keeps the
                // local timestamps.
                putItem.CreateTime = file.CreationTime.ToUniversalTime();
                putItem.ModifyTime = file.LastWriteTime.ToUniversalTime();

                putItem.Replace = true;

                // Add a callback for progress
                putFile.UploadProgressChanged += progEventHandler;

                LogMessage("Upload item prepared");
                LogMessage("Uploading: " + file.FullName);

                // And make the non-blocking call
                putFile.BeginCall(putItem, null, null, new AsyncCallback(OnPutFileComplete), null);

                // wait for call to complete or thread to exit
                while (!uploadDone.WaitOne() && !cancelRequested)
                    System.Threading.Thread.Sleep(1);
                // Resets the event so the next upload waits for its own completion signal rather
                // than passing straight through.
                uploadDone.Reset();
            }
            catch (TccException tx)
            {
                LogMessage("TccException in UploadFile" + tx.ToString());
                return false;
            }
            catch (System.Exception ex)
            {
                LogMessage("Exception in UploadFile" + ex.ToString());
                throw;
            }
            finally
            {
                // The stream is closed only after the wait, because the upload reads from it until
                // completion.
                s.Close();
            }
            return true;
        }

        /// <summary>
        /// Stops an in-progress download only and leaves uploads alone. Errors from EndCall and
        /// Abort are swallowed, so this method never throws, even with nothing running.
        /// </summary>
        private void CancelTransfer()
        {
            try
            {
                if (getFile != null)
                {
                    getFile.EndCall();
                    getFile.Abort();
                }
            }
            catch { }
        }
        #endregion
    }
}
