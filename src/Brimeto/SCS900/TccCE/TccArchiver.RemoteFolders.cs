/*
 * Handles the remote-folder side of the archiver: it reads folder listings from the filespace
 * through FilesystemApi, builds local and remote path strings from the workflow's workgroup and
 * device settings, and finishes asynchronous put and get transfers. Synchronous lookups go through
 * GetDir, which retries opening the session before requesting a listing, while the site and geo
 * refreshes start an asynchronous BeginDir and pass the caller's completion delegate as its state.
 * The transfer callbacks record the outcome in shared flags and then set uploadDone or
 * downloadDone, so a waiting thread should read those flags only after the event is set. The
 * folder properties search the cached siteFolder listing and return null while it is unset.
 */
using System;
using System.Threading;
using System.IO;

using TCC2.API;
using TCC2.API.Filesystem;
using Brimeto.SCS900.Framework;
using WorkflowArgs = Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.TccCE
{
    public partial class TccArchiver
    {
        #region Put/Get File Callbacks
        /// <summary>
        /// Ends an asynchronous put, keeping its result in lastPutFileResult; a TccException counts
        /// as a failed upload, while any other exception is logged and rethrown.
        /// </summary>
        private void OnPutFileComplete(IAsyncResult result)
        {
            // An incomplete result returns before EndPutFile, so neither the flag nor uploadDone
            // is touched.
            if (result.IsCompleted == false)
                return;
            try
            {
                LogMessage(StringDecoder.Decode("", 63215));
                lastPutFileResult = FilesystemApi.EndPutFile(apiSession, result);
                uploadSucceeded = true;
            }
            catch (TccException e)
            {
                LogMessage("File Put Result Exception:" + e.ToString());
                uploadSucceeded = false;
            }
            catch (Exception e)
            {
                LogMessage(StringDecoder.Decode("", 61662) + e.ToString());
                throw;
            }
            finally
            {
                LogMessage("File Put Result Successful!, releasing event...");
                // Because this runs in finally, the waiter is released after success, after a
                // TccException and before the rethrow of any other exception.
                uploadDone.Set();
            }
        }

        /// <summary>
        /// Ends an asynchronous get; every exception from EndGetFile is swallowed and only turns
        /// downloadSucceeded false.
        /// </summary>
        private void OnGetFileComplete(IAsyncResult result)
        {
            if (result.IsCompleted == false)
                return;
            try
            {
                try
                {
                    FilesystemApi.EndGetFile(apiSession, result);
                    downloadSucceeded = true;
                }
                catch (Exception)
                {
                    downloadSucceeded = false;
                }
            }
            finally
            {
                // The async state is taken to be the progress handler that was attached to
                // getFile, so it is detached before getFile is cleared.
                if (result.AsyncState != null)
                    getFile.UploadProgressChanged -= result.AsyncState as EventHandler<ProgressEventArgs>;

                getFile = null;
                // Set last, so downloadSucceeded and getFile are already updated when the waiting
                // thread resumes.
                downloadDone.Set();
            }
        }
        #endregion

        #region FilesystemApiBegin/Try
        /*
         * TryGetFolder traps the exceptions of the Filesystem calls and tells us what they are,
         * rather than passing them off to the .NET framework.
         */
        private bool TryGetFolder(string folderDir, out IDirFolder folder, out bool isLoggedOnThenContinueFurthur)
        {
            // Three outcomes: a listing gives true with the folder; a TccException or
            // InvalidOperationException gives true, a null folder and the flag set, meaning the
            // folder is missing; any other exception gives false with the flag clear.
            bool isSuccessfull = false;//set some falgs for our return values
            isLoggedOnThenContinueFurthur = false;

            try
            {
                // When GetDir returns null because no session or filespace was reached, this
                // dereference throws NullReferenceException, which falls to the last catch and
                // yields false.
                folder = GetDir(folderDir).ContentAsFolder;
                return true;
            }
            catch (TccException)
            {//This is thrown when the directory does not exist, so it has to be created
                folder = null;
                isLoggedOnThenContinueFurthur = true;
                isSuccessfull = true;
            }
            catch (InvalidOperationException)
            {
                folder = null;//must set object == null
                isLoggedOnThenContinueFurthur = true;
                isSuccessfull = true;
            }
            catch (Exception)
            {
                folder = null;
                isSuccessfull = false;
            }
            return isSuccessfull;
        }
        #endregion

        #region Filespaces Actions
        /// <summary>
        /// Returns true only when neither lookup fails outright; a missing root or settings folder
        /// still counts. Example: both missing gives queued root paths, null rootFolder and
        /// settingsFolder, and true.
        /// </summary>
        public bool RefreshTCCRootData()
        {
            bool isFolderFake = false;
            bool isSuccessful;
            rootFolder = null; //set it here, or else the compiler will call us on it.
            // Clearing first keeps both lists limited to what this refresh queues.
            directoriesToCreate.Clear();
            remoteDirectoriesToCreate.Clear();

            //First We want to see if the root folder exists
            isSuccessful = TryGetFolder(SiteRootPath, out rootFolder, out isFolderFake);

            // Only a missing root queues the device folders; a root that fails for another reason
            // queues nothing.
            if (isFolderFake)
                BuildRootPaths();

            if (isSuccessful && TryGetFolder(SettingsPath, out settingsFolder, out isFolderFake) == true)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true as soon as the site listing request has started; the outcome is delivered
        /// to OnSiteFolderListed, which gets OnFinishedEvent as its state.
        /// </summary>
        public bool RefreshTCCSiteData(string site, OnProcessComplete OnFinishedEvent)
        {
            CurrentSite = site;
            directoriesToCreate.Clear();
            remoteDirectoriesToCreate.Clear();

            int retries = 0;
            // Retry trace: retries is tested before incrementing, so with constant failure
            // TryOpenSession runs six times with five 500 ms sleeps, breaking when 5 > 4.
            while (TryOpenSession() == false)
            {
                if (retries++ > 4)
                    break;
                Thread.Sleep(500);
            }

            // Checked directly because the loop ends both on success and on exhausted retries.
            if (apiSession.IsOpened == false)
                return false;

            // Its result is ignored; it refreshes rootFolder, settingsFolder and the queued
            // directories before the site listing.
            RefreshTCCRootData();

            if (FindFilespace() == false)
                return false;

            try
            {
                // Cleared before the request, so folder properties stop returning the previous
                // listing from here on.
                siteFolder = null;
                FilesystemApi.BeginDir(apiSession, filespace.FilespaceId, SiteRootPath +
                    StringDecoder.Decode("", 61566) + CurrentSite, true, new AsyncCallback(OnSiteFolderListed), OnFinishedEvent);
            }
            catch (Exception )
            {
                // Covers only a failure while starting the request.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as the site refresh but for GeoPath; it neither changes CurrentSite,
        /// refreshes root data nor clears the directory lists.
        /// </summary>
        public bool RefreshTCCGeoData(OnProcessComplete OnFinishedEvent)
        {
            int retries = 0;
            while (TryOpenSession() == false)
            {
                if (retries++ > 4)
                    break;
                Thread.Sleep(500);
            }

            if (apiSession.IsOpened == false)
                return false;

            if (FindFilespace() == false)
                return false;

            try
            {
                geoDataFolder = null;
                FilesystemApi.BeginDir(apiSession, filespace.FilespaceId, GeoPath, true,
                    new AsyncCallback(OnGeoDataFolderListed), OnFinishedEvent);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        //SYNCHRONOUS METHODS TO GET FILESYSTEM INFORMATION
        /*
         * Returns the listing of the folder passed as a string, or null if no session
         * or filespace could be reached.
         */
        DirResult GetDir(string folderName)
        {
            // Same six-attempt session retry as the refresh methods, but failure yields null
            // instead of false.
            int retries = 0;
            while (TryOpenSession() == false)
            {
                if (retries++ > 4)
                    break;
                Thread.Sleep(500);
            }

            if (apiSession.IsOpened == false)
                return null;

            if (FindFilespace() == false)
                return null;

            // Unlike the refreshes, this blocks until the listing is returned.
            return FilesystemApi.Dir(apiSession, filespace.FilespaceId, folderName, false);
        }
        #endregion

        #region User strings
        string DevicePath
        {
            get
            {
                // With a workgroup the device name sits one level below it; each segment is
                // prefixed with the same decoded string.
                if (WorkflowArgs.TccArgs.HasWorkgroup)
                    return StringDecoder.Decode("", 61566) + WorkflowArgs.TccArgs.Workgroup + StringDecoder.Decode("", 61566) + WorkflowArgs.TccArgs.DeviceFriendlyName.StringValue;

                return StringDecoder.Decode("", 61566) + WorkflowArgs.TccArgs.DeviceFriendlyName.StringValue;
            }
        }

        string SiteRootPath
        {
            get
            {
                // SiteRootPath, SettingsPath and GeoPath all append a fixed suffix to DevicePath,
                // so each follows the current workgroup and device name.
                return DevicePath + StringDecoder.Decode("", 58767);
            }
        }

        string SettingsPath
        {
            get
            {
                return DevicePath + StringDecoder.Decode("", 59161);
            }
        }

        /*
         * Member Method to return the geo directory string. built using the DevicePath member
         * 
         * */
        string GeoPath
        {
            get
            {
                return DevicePath + StringDecoder.Decode("", 57395);
            }
        }
        #endregion

        #region Folder Methods
        /*
         * Builds the list of device folders that have to exist on the filespace.
         * */
        void BuildRootPaths()
        {
            // Queues every level from outermost to innermost; with a workgroup that is three
            // entries ending at SiteRootPath, without it two entries.
            if (WorkflowArgs.TccArgs.HasWorkgroup)
            {
                remoteDirectoriesToCreate.Add(StringDecoder.Decode("", 61566) + WorkflowArgs.TccArgs.Workgroup);
                remoteDirectoriesToCreate.Add(StringDecoder.Decode("", 61566) + WorkflowArgs.TccArgs.Workgroup + StringDecoder.Decode("", 61566) + WorkflowArgs.TccArgs.DeviceFriendlyName.StringValue);
                remoteDirectoriesToCreate.Add(StringDecoder.Decode("", 61566) + WorkflowArgs.TccArgs.Workgroup + StringDecoder.Decode("", 61566) + WorkflowArgs.TccArgs.DeviceFriendlyName.StringValue + StringDecoder.Decode("", 58767));
                return;
            }

            remoteDirectoriesToCreate.Add(StringDecoder.Decode("", 61566) + WorkflowArgs.TccArgs.DeviceFriendlyName.StringValue);
            remoteDirectoriesToCreate.Add(StringDecoder.Decode("", 61566) + WorkflowArgs.TccArgs.DeviceFriendlyName.StringValue + StringDecoder.Decode("", 58767));
        }
        #endregion

        #region TCC Specialty
        /*
         * ResolveLocalPath returns the local path of a file, relative to the location requested.
         * */
        string ResolveLocalPath(string directory, PathKind location)
        {
            // Starts from the configured FilePath; CurrentUser replaces it with ParentProjectPath,
            // CurrentUserCurrentSite appends CurrentSite, and Raw or any other value keeps it.
            string FilePath = Framework.Settings.AllSiteSettings.Instance.FilePath;

            switch (location)
            {
                case PathKind.CurrentUser:
                    {
                        FilePath = ParentProjectPath;
                        break;
                    }
                case PathKind.CurrentUserCurrentSite:
                    {
                        FilePath = Path.Combine(FilePath, CurrentSite);
                        break;
                    }
                case PathKind.Raw:
                    {
                        break;
                    }
            }

            // Each occurrence of the segment prefix used in remote paths is swapped for another
            // decoded string before joining, so remote-style relative paths can be mapped locally.
            return Path.Combine(FilePath, directory.Replace(StringDecoder.Decode("", 61566), StringDecoder.Decode("", 62447)));
        }

        /*
         * This method is used for creating the path of a file within the 
         * file system of TCC
         * */
        string BuildRemotePath(string directory, PathKind location)
        {
            // Starts at SiteRootPath; CurrentUser switches to GeoPath, CurrentUserCurrentSite
            // appends CurrentSite, and other values keep the root.
            string FilePath = SiteRootPath;

            switch (location)
            {
                case PathKind.CurrentUser:
                    {
                        FilePath = GeoPath;
                        break;
                    }
                case PathKind.CurrentUserCurrentSite:
                    {
                        FilePath = FilePath + StringDecoder.Decode("", 61566) + CurrentSite;
                        break;
                    }
                case PathKind.Raw:
                    {
                        break;
                    }
            }

            // The directory is always joined with the segment prefix, so it should not start with
            // one itself.
            return FilePath + StringDecoder.Decode("", 61566) + directory;
        }
        #endregion

        #region Folder Members
        IDirFolder CurrentSiteFolder
        {
            get
            {
                // Returns the cached site listing, or null before one is stored.
                if (siteFolder == null)
                    return null;

                return siteFolder;
            }
        }

        IDirFolder DesignsFolder
        {
            get
            {
                // Searches only direct children of the site listing, skipping non-folders; the
                // name match ignores case and the first match wins.
                if (siteFolder == null)
                    return null;

                foreach (IDirFolder folder in siteFolder.Folders)
                {
                    if (folder.IsFolder == false)
                        continue;

                    if (String.Compare(folder.Name, StringDecoder.Decode("", 57544), true) == 0)
                        return folder;
                }

                return null;
            }
        }

        IDirFolder WorkOrdersFolder
        {
            get
            {
                // Same case-insensitive, first-match search as DesignsFolder, for a different
                // folder name.
                if (siteFolder == null)
                    return null;

                foreach (IDirFolder folder in siteFolder.Folders)
                {
                    if (folder.IsFolder == false)
                        continue;

                    if (String.Compare(folder.Name, StringDecoder.Decode("", 58115), true) == 0)
                        return folder;
                }

                return null;
            }
        }

        IDirFolder SystemFolder
        {
            get
            {
                // Same search again; its result also anchors TemplatesFolder.
                if (siteFolder == null)
                    return null;

                foreach (IDirFolder folder in siteFolder.Folders)
                {
                    if (folder.IsFolder == false)
                        continue;

                    if (String.Compare(folder.Name, StringDecoder.Decode("", 58666), true) == 0)
                        return folder;
                }

                return null;
            }
        }

        IDirFolder TemplatesFolder
        {
            get
            {
                // Read once into a local so SystemFolder's search runs a single time; a null
                // system folder makes this return null.
                IDirFolder systemFolder = SystemFolder;

                if (systemFolder == null)
                    return null;

                foreach (IDirFolder folder in systemFolder.Folders)
                {
                    if (folder.IsFolder == false)
                        continue;

                    if (String.Compare(folder.Name, StringDecoder.Decode("", 62515), true) == 0)
                        return folder;
                }

                return null;
            }
        }
        #endregion
    }
}
