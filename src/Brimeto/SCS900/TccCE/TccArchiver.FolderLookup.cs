/*
 * Maps site data between local disk folders under the all-site settings path and a remote folder
 * tree reached through the TCC2 API objects (rootFolder, siteFolder, settingsFolder,
 * geoDataFolder, DesignsFolder, WorkOrdersFolder). The local directory properties build a new
 * DirectoryInfo on every access from the settings path, CurrentSite and folder-name constants, so
 * they follow CurrentSite as it changes. Name lookups ignore case, and remote folder names are cut
 * to their last '/' segment before comparison. Name lists merge local directory names with remote
 * folder names, dropping case-insensitive duplicates. Remote directories are queued without
 * duplicates and created in a batch, while the async mkdir callback records success and signals a
 * wait handle.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TCC2.API;
using TCC2.API.Filesystem;
using TCC2.API.Security;

using Brimeto.SCS900.Base;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Data;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Resources.Utility;

namespace Brimeto.SCS900.TccCE
{
    public partial class TccArchiver
    {
        /// <summary>
        /// Looks only at the direct children of SystemFolder and compares the full Name, not its
        /// last segment, with FOLDER_TEST, ignoring case; null when SystemFolder is null or nothing
        /// matches.
        /// </summary>
        private IDirFolder BackupsFolder
        {
            get
            {
                IDirFolder folder = SystemFolder;
                if (null == folder) return null;

                foreach (IDirFolder f in folder.Folders)
                {
                    if (f.IsFolder && 0 == string.Compare(f.Name, SCS900Constants.FOLDER_TEST, true))
                    {
                        return f;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the text after the last '/', for example "Sites/North/Design1" gives "Design1";
        /// with no slash the whole string comes back, and a trailing slash gives an empty string.
        /// </summary>
        private string GetLastPathSegment(string s)
        {
            int n = s.LastIndexOf('/');
            if (-1 == n) return s;
            return s.Substring(n + 1);
        }

        /// <summary>
        /// Returns the first immediate subdirectory whose name matches s, ignoring case, or null
        /// when the work orders directory does not exist on disk.
        /// </summary>
        private DirectoryInfo FindWorkOrderDirectory(string s)
        {
            if (null == WorkOrdersDirectory || !WorkOrdersDirectory.Exists) return null;

            foreach (DirectoryInfo att_file in WorkOrdersDirectory.GetDirectories())
            {
                if (0 == string.Compare(att_file.Name, s, true))
                {
                    return att_file;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as FindWorkOrderDirectory, but under the current site's designs directory.
        /// </summary>
        private DirectoryInfo FindDesignDirectory(string s)
        {
            if (null == DesignsDirectory || !DesignsDirectory.Exists) return null;

            foreach (DirectoryInfo att_file in DesignsDirectory.GetDirectories())
            {
                if (0 == string.Compare(att_file.Name, s, true))
                {
                    return att_file;
                }
            }
            return null;
        }

        /// <summary>
        /// Remote folder names may carry leading path parts, so only their last segment is compared
        /// with s.
        /// </summary>
        private IDirFolder FindWorkOrderFolder(string s)
        {
            if (null == WorkOrdersFolder) return null;

            foreach (IDirFolder wo_folder in WorkOrdersFolder.Folders)
            {
                if (0 == string.Compare(GetLastPathSegment(wo_folder.Name), s, true))
                {
                    return wo_folder;
                }
            }
            return null;
        }

        private IDirFolder FindDesignFolder(string s)
        {
            if (null == DesignsFolder) return null;

            foreach (IDirFolder des_folder in DesignsFolder.Folders)
            {
                if (0 == string.Compare(GetLastPathSegment(des_folder.Name), s, true))
                {
                    return des_folder;
                }
            }
            return null;
        }

        /// <summary>
        /// Site names come from the local settings directory's subdirectories plus the remote root
        /// folder's children, merged by CollectUniqueNames.
        /// </summary>
        public bool GetUniqueSiteList(out List<string> sites)
        {
            return CollectUniqueNames(new DirectoryInfo(AllSiteSettings.Instance.FilePath), rootFolder, out sites);
        }

        /// <summary>
        /// Every site-relative directory property below is derived from this path, so all of them
        /// depend on CurrentSite.
        /// </summary>
        private string LocalSitePath
        {
            get {
                return Path.Combine(AllSiteSettings.Instance.FilePath, CurrentSite);
            }
        }

        private DirectoryInfo WorkOrdersDirectory
        {
            get
            {
                return new DirectoryInfo(Path.Combine(LocalSitePath, SCS900Constants.WORKORDER_FOLDERNAME));
            }
        }

        private DirectoryInfo SiteSystemDirectory
        {
            get
            {
                return new DirectoryInfo(Path.Combine(LocalSitePath, SCS900Constants.ATT_FOLDERNAME));
            }
        }

        /// <summary>
        /// Templates and backups both sit inside the site's system directory rather than directly
        /// under the site path.
        /// </summary>
        private DirectoryInfo SiteTemplatesDirectory
        {
            get
            {
                return new DirectoryInfo(Path.Combine(SiteSystemDirectory.FullName, SCS900Constants.JOBSITE_FOLDERNAME));
            }
        }

        private DirectoryInfo SiteBackupsDirectory
        {
            get
            {
                return new DirectoryInfo(Path.Combine(SiteSystemDirectory.FullName, SCS900Constants.JOBSITE_PSP_FOLDERNAME));
            }
        }

        private DirectoryInfo DesignsDirectory
        {
            get
            {
                return new DirectoryInfo(Path.Combine(LocalSitePath, SCS900Constants.DESIGN_FOLDERNAME));
            }
        }

        /// <summary>
        /// Local subdirectory names are added as they are, then each remote name, reduced to its
        /// last segment, is added only if no entry already in the list matches it ignoring case.
        /// For example, local "SiteA" plus remote "P/sitea" and "P/SiteB" gives ["SiteA", "SiteB"].
        /// The list is never null, and the method returns true even when neither source exists.
        /// </summary>
        private bool CollectUniqueNames(DirectoryInfo rootFolder, IDirFolder folder, out List<string> list)
        {
            string s;
            bool isFound;

            list = new List<string>(20);
            if (null != rootFolder && rootFolder.Exists)
            {
                foreach (DirectoryInfo theSite in rootFolder.GetDirectories())
                {
                    list.Add(theSite.Name);
                }
            }
            
            if (null == folder) return true;

            foreach (IDirFolder file in folder.Folders)
            {
                s = GetLastPathSegment(file.Name);

                // see if it already exists in our list, don't want duplicates
                isFound = false;
                foreach (string thesite in list)
                {
                    if (0 == string.Compare(s, thesite, true))
                    {
                        isFound = true;
                        break;
                    }
                }
                if(!isFound)
                    list.Add(s);
            }
            return true;
        }

        public bool GetUniqueDesignList(out List<string> designs)
        {
            return CollectUniqueNames(DesignsDirectory, DesignsFolder, out designs);
        }

        public bool GetUniqueWorkOrderList(out List<string> workOrders)
        {
            return CollectUniqueNames(WorkOrdersDirectory, WorkOrdersFolder, out workOrders);
        }

        /// <summary>
        /// Strips the settings path prefix and turns backslashes into slashes, so with FilePath
        /// "C:\Sites" the path "C:\Sites\North\x" becomes "/North/x"; paths outside the prefix give
        /// an empty string.
        /// </summary>
        private string ToRelativeSitePath(string s)
        {
            if (!s.StartsWith(AllSiteSettings.Instance.FilePath)) return "";
            return s.Substring(AllSiteSettings.Instance.FilePath.Length).Replace("\\", "/");
        }

        private string ToRelativePath(string s)
        {
            if( !s.StartsWith(ParentProjectPath) ) return "";

            return s.Substring(ParentProjectPath.Length).Replace("\\", "/");
        }

        /// <summary>
        /// Depth-first, pre-order search that checks the given folder before its children and
        /// returns the first folder for which "/" + Name equals s, ignoring case, so s is expected
        /// to begin with a slash.
        /// </summary>
        private IDirFolder FindFolderByPath(IDirFolder folder, string s)
        {
            if (null == folder) return null;

            string cfold = "/" + folder.Name;
            if (0 == string.Compare(cfold, s, true))
            {
                return folder;
            }

            foreach (IDirFolder svf in folder.Folders)
            {
                IDirFolder cfolder = FindFolderByPath(svf, s);
                if (null != cfolder) return cfolder;
            }
            return null;
        }

        /// <summary>
        /// Only the direct files of siteFolder are searched, and names are compared exactly and
        /// with case, unlike the folder lookups. The caller's path must extend past the site prefix
        /// and its following slash.
        /// </summary>
        private IDirFile FindFileByPath(string s)
        {
            string compName;
            if (!s.StartsWith(SiteRootPath + "/" + CurrentSite))
            {
                return null;
            }
            compName = s.Substring((SiteRootPath + "/" + CurrentSite + "/").Length);

            if (null == siteFolder) return null;

            foreach (IDirFile nextFile in siteFolder.Files)
            {
                if (nextFile.Name == compName)
                {
                    return nextFile;
                }
            }

            return null;
        }

        /// <summary>
        /// The site-specific prefix has to be tested before the bare SiteRootPath, because
        /// SiteRootPath is also a prefix of site paths and would otherwise catch them in the root
        /// branch.
        /// </summary>
        private IDirFolder ResolveFolder(string s)
        {
            if (s.StartsWith(SiteRootPath + "/" + CurrentSite))
            {
                return FindFolderByPath(siteFolder, s.Substring((SiteRootPath + "/" + CurrentSite).Length));
            }

            if (s.StartsWith(SiteRootPath))
            {
                // Prevents the Substring below from going out of range when s is exactly
                // SiteRootPath.
                if (s.Length <= SiteRootPath.Length) return null;

                if (null != rootFolder)
                {
                    // Only the root folder's direct children are compared, against the text after
                    // SiteRootPath and one separator character.
                    foreach (IDirFolder folder in rootFolder.Folders)
                    {
                        if (0 == string.Compare(folder.Name, s.Substring(SiteRootPath.Length + 1), true))
                        {
                            return folder;
                        }
                    }
                }
                return null;
            }

            if (s.StartsWith(SettingsPath))
            {
                return FindFolderByPath(settingsFolder, s.Substring(SettingsPath.Length));
            }

            if (s.StartsWith(GeoPath))
            {
                return FindFolderByPath(geoDataFolder, s.Substring(GeoPath.Length));
            }
            return null;
        }

        /// <summary>
        /// Returns without signalling mkDirDone when the operation has not completed. Any exception
        /// from EndMkDir is recorded as failure, and the flag is set before mkDirDone so a waiter
        /// reads the final result.
        /// </summary>
        private void OnMkDirCompleted(IAsyncResult ar)
        {
            if (!ar.IsCompleted) return;

            mkDirSucceeded = false;
            try
            {
                FilesystemApi.EndMkDir(apiSession, ar);
                mkDirSucceeded = true;
            }
            catch (Exception)
            {
                mkDirSucceeded = false;
            }
            mkDirDone.Set();
        }

        /// <summary>
        /// Does nothing for an empty queue and leaves clearing remoteDirectoriesToCreate to
        /// CreateRemoteDirectories or its callers.
        /// </summary>
        private void FlushPendingDirectories()
        {
            if (remoteDirectoriesToCreate.Count <= 0) return;

            CreateRemoteDirectories(remoteDirectoriesToCreate);
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and accepts folders that
        /// already exist; the queue is cleared only after every entry has been created.
        /// </summary>
        private void CreateQueuedDirectories()
        {
            foreach (string _dir in directoriesToCreate)
            {
                Directory.CreateDirectory(_dir);               
            }
            directoriesToCreate.Clear();
        }

        /// <summary>
        /// Duplicates are detected by exact, case-sensitive comparison, unlike the folder lookups,
        /// and insertion order is kept.
        /// </summary>
        private void AddPendingDirectory(string s)
        {
            // before adding, make sure we don't already have it
            int uidx;
            for(uidx=0; uidx < remoteDirectoriesToCreate.Count; uidx++)
            {
                if (s == remoteDirectoriesToCreate[uidx]) return;
            }
            remoteDirectoriesToCreate.Add(s);
        }

        /// <summary>
        /// The settings path is tested before ParentProjectPath, so a path under both maps into the
        /// site library, and a path under neither gives an empty string.
        /// </summary>
        private string ToLibraryPath(string s)
        {
            if (s.StartsWith(AllSiteSettings.Instance.FilePath))
            {
                return SiteRootPath + "/" + ToRelativeSitePath(s);
            }
            if (s.StartsWith(ParentProjectPath))
            {
                return GeoPath + "/" + ToRelativePath(s);
            }
            return "";
        }
    }
}
