using System;
using System.Collections.Generic;
using TCC2.API;
using TCC2.API.Filesystem;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;
using System.IO;
using System.Threading;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Resources.Strings;

namespace Brimeto.SCS900.TccCE
{
    /// <summary>
    /// Class to handle TCC connection, upload, download
    /// </summary>
    public partial class TccArchiver
    {
        const string DataDriveName = "D";
        const string WorkDriveName = "W";
        const string DesignsFolderName = "Designs";
        const string ReportsFolderName = "Reports";
        const string TemplatesFolderName = "Templates";
        const string OutputFolderName = "Output";

        const string WorkOrdersFolderName = "Work Orders";
        const string SCS900DataFolderName = "Brimeto SCS900 Data";
        const string GeoDataFolderName = "Brimeto GeoData";
        const string ArchiveFolderName = "Archive";
        #region private members
        // TCC session
        private global::TCC2.API.Session apiSession;

        private FilespaceData filespace = null;
        private GetFile getFile = null;
        private PutFileResult lastPutFileResult = null;

        private IDirFolder rootFolder = null;
        private IDirFolder siteFolder = null;
        private IDirFolder geoDataFolder = null;
        private IDirFolder settingsFolder = null;

        private List<string> remoteDirectoriesToCreate = new List<string>(50);

        private List<string> directoriesToCreate = new List<string>(50);

        private List<FileInfo> filesToUpload = new List<FileInfo>(50);

        private Dictionary<TCCConflict, bool> conflicts = new Dictionary<TCCConflict, bool>(10);

        private List<TccArchiver.ArchiveEntry> filesToDownload = new List<TccArchiver.ArchiveEntry>(50);

        private List<FileInfo> tccControlFiles = new List<FileInfo>();

        private List<FileInfo> controllerControlFiles = new List<FileInfo>();

        /// <summary>
        /// Paths read from the sync record file
        /// </summary>
        private List<string> syncRecordPaths = null;

        private DirectoryInfo archiveDirectory = null;

        private ManualResetEvent uploadDone = new ManualResetEvent(false);

        private bool downloadSucceeded = false;
        private bool uploadSucceeded = false;

        private ManualResetEvent downloadDone = new ManualResetEvent(false);

        private ManualResetEvent mkDirDone = new ManualResetEvent(false);

        private bool cancelRequested = false;
        private bool syncFinished = false;

        private Thread workerThread;

        // Application logger
        private IApplicationLogger logger;

        // Application
        private IApplication application;

        private string[] ignoredExtensions;

        private bool mkDirSucceeded = false;
        #endregion //private members

        #region delegates
        /// <summary>
        /// Event handler event for currently downloading file updates
        /// </summary>
        private EventHandler<ProgressEventArgs> progressHandler;

        private TccArchiver.OnNewFile newFileCallback;

        private TccArchiver.OnProcessComplete processCompleteCallback = null;
        #endregion //delegates

        private bool currentSiteFilesEffected = false;
        private string currentSite;
        private string designOrWoName;
        private TccArchiver.SyncTypes syncType;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="application">application</param>
        /// <param name="logger">application logger</param>
        public TccArchiver(IApplication application, IApplicationLogger logger)
        {
            ignoredExtensions = new string[] { ArchiveFolderName, DesignsFolderName, GeoDataFolderName, OutputFolderName, ReportsFolderName, SCS900DataFolderName, TemplatesFolderName, WorkOrdersFolderName };

            this.application = application;
            this.logger = logger;

            if (this.application.IsOptionInstalled(AppModuleOption.TCC.OPTION_ID))
            {
                string url = String.Empty;
                try
                {
                    url = this.application.GetOptionValue(AppModuleOption.TCC.OPTION_ID).Trim();
                }
                catch (Exception)
                {
                    url = String.Empty;
                }

                if (url == String.Empty)
                {
                    // default of TCC url if user field is blank
                    url = "https://ws-snvtest.brimetocloud.com";
                }

                apiSession = new global::TCC2.API.Session(url);
            }
            else
            {
                // Session initialization with TCC URL
                apiSession = new global::TCC2.API.Session(TccArgs.BaseUrl);
            }
        }

        #region Credentials
        /// <summary>
        /// Try to create TCC connection
        /// </summary>
        /// <returns>True: if TCC session connected, False: if there is a problem</returns>
        private bool TryOpenSession()
        {
            try
            {
                // Return false if connection information is not filled out yet
                if (TccArgs.Org.Value.ToString().Length == 0 || TccArgs.Password.Value.ToString().Length == 0)
                {
                    return false;
                }

                // If TCC session is already opened, just return true
                if (apiSession.IsOpened)
                {
                    return true;
                }

                // Get Login and Organization information
                string login = TccArgs.GetTCCUserName(application);
                string org = TccArgs.Org.Value.ToString();

                // Open session to access TCC
                apiSession.Timeout = -1;
                apiSession.Open(login, org, TccArgs.Password.Value.ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region customer sync
        /// <summary>
        /// Access TCC and make sure customer information is correct
        /// </summary>
        /// <returns>True: if looking up the correct filespace is successful</returns>
        private bool FindFilespace()
        {
            // Filespace already found
            if (filespace != null)
            {
                return true;
            }

            if (!apiSession.IsOpened)
            {
                return false;
            }

            // Get a list of filespaces
            GetFilespacesResult res = global::TCC2.API.Filesystem.FilesystemApi.GetFilespaces(apiSession);

            string org = TccArgs.Org.Value.ToString();

            // Find a filespace to sync
            int filespaceIndex = 0;
            while (filespaceIndex < res.Filespaces.Length)
            {
                FilespaceData candidate = res.Filespaces[filespaceIndex];
                //  The filespace to use for TCC access is the one matching the Sync File Space option and the organization

                if (string.Compare( candidate.ShortName, TccArgs.SyncFileSpace.Value.ToString(), true) == 0)
                {
                    if (string.Compare( candidate.OrgShortName, org, true) == 0)
                    {
                        filespace = candidate;
                        return true;
                    }
                }

                filespaceIndex++;
            }

            // Could not find the exact filespace to sync to TCC
            return false;
        }
        #endregion

        #region set archive path
        /// <summary>
        /// Sets the path to the archive directory
        /// </summary>
        public DirectoryInfo ArchiveDirectory
        {
            set
            {
                archiveDirectory = value;
            }
        }
        #endregion //set archive path

        #region Work order and Design project folders sync
        /// <summary>
        /// Callback after listing the site folder on TCC
        /// </summary>
        /// <param name="result">IAyncResult associated with the BeginDir call</param>
        private void OnSiteFolderListed(IAsyncResult result)
        {
            if (!result.IsCompleted)
            {
                return;
            }

            bool succeeded = false;
            siteFolder = null;
            try
            {
                siteFolder = FilesystemApi.EndDir(apiSession, result).ContentAsFolder;
                succeeded = true;
            }
            catch (TccException e)
            {
                if (string.Compare(e.ErrorId, TCCErrorConstants.errIdSrvItemNotFound, true) == 0 ||
                    string.Compare(e.ErrorId, TCCErrorConstants.errIdSrvPermissionDenied, true) == 0)
                {
                    // TCC error: not found or do not have permission, nothing to fetch
                    succeeded = true;
                }
                else
                {
                    succeeded = false;
                }
            }
            catch (InvalidOperationException e)
            {
                if (string.Compare(e.Message, TccArgs.EXCEPTION_DATABASE_STATE, true) == 0)
                {
                    // TCC error: doesn't exist
                    succeeded = true;
                }
                else
                {
                    succeeded = false;
                }
            }
            catch (Exception)
            {
                succeeded = false;
            }
            finally
            {
                if (!succeeded)
                {
                    // Clear current site for TCC processing
                    this.CurrentSite = "";
                    if (result.AsyncState != null)
                    {
                        (result.AsyncState as TccArchiver.OnProcessComplete).Invoke(succeeded);
                    }
                }
                else
                {
                    // Continue with GeoData refresh
                    RefreshTCCGeoData(result.AsyncState as TccArchiver.OnProcessComplete);
                }
            }
        }

        /// <summary>
        /// Callback after listing the GeoData folder on TCC
        /// </summary>
        /// <param name="result">IAyncResult associated with the BeginDir call</param>
        private void OnGeoDataFolderListed(IAsyncResult result)
        {
            if (!result.IsCompleted)
            {
                return;
            }

            bool succeeded = false;
            geoDataFolder = null;
            try
            {
                geoDataFolder = FilesystemApi.EndDir(apiSession, result).ContentAsFolder;
                succeeded = true;
            }
            catch (TccException e)
            {
                if (string.Compare(e.ErrorId, TCCErrorConstants.errIdSrvItemNotFound, true) == 0 ||
                    string.Compare(e.ErrorId, TCCErrorConstants.errIdSrvPermissionDenied, true) == 0)
                {
                    // TCC error: not found or do not have permission, nothing to fetch
                    succeeded = true;
                }
                else
                {
                    succeeded = false;
                }
            }
            catch (InvalidOperationException e)
            {
                if (string.Compare(e.Message, TccArgs.EXCEPTION_DATABASE_STATE, true) == 0)
                {
                    // TCC error: doesn't exist
                    succeeded = true;
                }
                else
                {
                    succeeded = false;
                }
            }
            catch (Exception)
            {
                succeeded = false;
            }
            finally
            {
                if (result.AsyncState != null)
                {
                    (result.AsyncState as TccArchiver.OnProcessComplete).Invoke(succeeded);
                }
            }
        }
        #endregion //Work order and Design project folders sync

        #region sync root checks
        /// <summary>
        /// Checks whether the directory lies below the site root path
        /// </summary>
        private bool IsUnderSyncRoot(DirectoryInfo directory)
        {
            if (LocalSitePath.Length > directory.FullName.Length)
            {
                return false;
            }

            return string.Compare(LocalSitePath, directory.FullName.Substring(0, LocalSitePath.Length), true) == 0;
        }

        /// <summary>
        /// Checks whether the file lies below the site root path
        /// </summary>
        private bool IsFileUnderSyncRoot(FileInfo file)
        {
            if (LocalSitePath.Length > file.FullName.Length)
            {
                return false;
            }

            return string.Compare(LocalSitePath, file.FullName.Substring(0, LocalSitePath.Length), true) == 0;
        }

        /// <summary>
        /// Checks whether a file is a candidate for the current sync
        /// </summary>
        private bool IsSyncCandidate(FileInfo file)
        {
            bool isCandidate = IsFileUnderSyncRoot(file);

            if (SyncType == TccArchiver.SyncTypes.design || SyncType == TccArchiver.SyncTypes.workorder)
            {
                isCandidate = false;
            }

            return isCandidate;
        }

        /// <summary>
        /// Checks whether a directory is the one being synced
        /// </summary>
        private bool IsSyncDirectory(DirectoryInfo directory)
        {
            bool isSyncDirectory = IsUnderSyncRoot(directory);

            if (SyncType == TccArchiver.SyncTypes.design)
            {
                DirectoryInfo designDirectory = FindDesignDirectory(DesignOrWOName);
                isSyncDirectory = isSyncDirectory && designDirectory != null &&
                    string.Compare(designDirectory.FullName, directory.FullName, true) == 0;
            }
            else if (SyncType == TccArchiver.SyncTypes.workorder)
            {
                DirectoryInfo workOrderDirectory = FindWorkOrderDirectory(DesignOrWOName);
                isSyncDirectory = isSyncDirectory && workOrderDirectory != null &&
                    string.Compare(workOrderDirectory.FullName, directory.FullName, true) == 0;
            }

            return isSyncDirectory;
        }
        #endregion //sync root checks

        #region deletion support

        /// <summary>
        /// Get a list of files that need to be deleted from tcc and the local SCS
        /// </summary>
        /// <returns>gets all files that have been deleted</returns>
        public List<FileInfo> GetDeletedFiles()
        {
            //  list of FileInfos to delete after the sync up
            List<FileInfo> deletedFiles = new List<FileInfo>(10);

            FileInfo syncRecord = null;
            try
            {
                syncRecord = new FileInfo(Path.Combine(AllSiteSettings.Instance.FilePath, TccArgs.SyncRecordFileName));
            }
            catch (Exception)
            {
                return deletedFiles;
            }

            if (!syncRecord.Exists)
            {
                //  no sync record, nothing deleted
                return deletedFiles;
            }

            //  read the sync record into a list of strings
            LoadSyncRecords(syncRecord);

            if (this.syncRecordPaths.Count > 0)
            {
                foreach (string curFile in this.syncRecordPaths)
                {
                    FileInfo deleteMe = null;

                    try
                    {
                        deleteMe = new FileInfo(curFile);
                    }
                    catch (Exception) { }

                    if (deleteMe == null) { continue; }

                    //  check file still exists
                    if (!deleteMe.Exists) { continue; }

                    IDirFile remObject = FindFileByPath(ToLibraryPath(curFile));

                    //  check it isn't up on tcc
                    if (remObject != null)
                    {
                        continue;
                    }

                    //  Skip this file since it is not part of this sync
                    if (!IsSyncCandidate(deleteMe))
                    {
                        continue;
                    }

                    deletedFiles.Add(deleteMe);
                }
            }

            return deletedFiles;
        }

        /// <summary>
        ///  reads the paths from the sync record file
        /// </summary>
        /// <param name="site_track">the site track file</param>
        private void LoadSyncRecords(FileInfo site_track)
        {
            if (syncRecordPaths == null)
            {
                syncRecordPaths = new List<string>(100);
            }

            syncRecordPaths.Clear();

            StreamReader reader = site_track.OpenText();

            while (!reader.EndOfStream)
            {
                syncRecordPaths.Add(reader.ReadLine().Trim());
            }

            reader.Close();
        }
        #endregion

    }
}
