using System;
using System.IO;
using TCC2.API;
using TCC2.API.Filesystem;
using Brimeto.SCS900.Data;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.Notelib;
using Brimeto.Notelib.Utils;
using System.Threading;

namespace Brimeto.SCS900.TccCE
{
    /// <summary>
    /// The SCS900 Brimeto Connect Adapter 
    /// </summary>
	public partial class TccArchiver
    {
        #region Delegates

        public delegate void OnNewFile(string currentFile);
        public delegate void OnProcessComplete(bool success);

        #endregion

        #region private methods
        private bool SyncSystemFolder()
        {
            QueueDirectoryChanges();

            bool success = SyncFolder(TemplatesFolder, SiteTemplatesDirectory, true, PathKind.Extended);

            if (!success)
            {
                return false;
            }

            ScanFolderRecursive(BackupsFolder, SiteBackupsDirectory);

            return success;
        }

        private bool PrepareWorkOrderSync()
        {
            CheckFilePathFolder();
            RecordMissingSiteFolder();
            CheckWorkOrdersFolder();

            if (!SyncFolder(FindWorkOrderFolder(DesignOrWOName), FindWorkOrderDirectory(DesignOrWOName), false, PathKind.Extended))
            {
                return false;
            }

            return true;
        }

        private bool PrepareDesignSync()
        {
            CheckFilePathFolder();
            RecordMissingSiteFolder();
            CheckDesignsFolder();

            return SyncFolder(FindDesignFolder(DesignOrWOName), FindDesignDirectory(DesignOrWOName), true, PathKind.Extended);
        }

        private void RecordMissingSiteFolder()
        {
            if (CurrentSite.Length > 0)
            {
                DirectoryInfo siteDirectoryOnController = new DirectoryInfo(System.IO.Path.Combine(AllSiteSettings.Instance.FilePath, CurrentSite));
                if (null == siteFolder)
                {
                    AddPendingDirectory(SiteRootPath + StringDecoder.Decode("", 61566) + CurrentSite);
                }

                if (!siteDirectoryOnController.Exists)
                {
                    directoriesToCreate.Add(siteDirectoryOnController.FullName);
                }
            }
        }

        private string ParentProjectPath
        {
            get
            {
                string currentFolderName;
                string currentFilePath;

                currentFilePath = AllSiteSettings.ProjectPath;

                currentFolderName = currentFilePath.Substring(0,currentFilePath.Length - 1);
                return currentFolderName.Substring(0, currentFolderName.LastIndexOf(Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar;
            }
        }

        private DirectoryInfo FindProjectDirectory()
        {
            DirectoryInfo designOrWOPathInfo = new DirectoryInfo(ParentProjectPath);

            if(designOrWOPathInfo.Exists)
            {
                return designOrWOPathInfo;
            }

            return null;
        }

        private bool StartSiteSyncThread(EventHandler<ProgressEventArgs> handler, OnNewFile onNewFile, OnProcessComplete onProcessComplete)
        {
            progressHandler = handler;
            newFileCallback = onNewFile;
            processCompleteCallback = onProcessComplete;

            FlushPendingDirectories();
            CreateQueuedDirectories();

            workerThread = new Thread(new ThreadStart(Synchronize));
            workerThread.Start();

            return true;
        }

        private bool StartWorkOrderSyncThread(EventHandler<ProgressEventArgs> handler, OnNewFile onNewFile, OnProcessComplete onProcessComplete)
        {
            progressHandler = handler;
            newFileCallback = onNewFile;
            processCompleteCallback = onProcessComplete;

            FlushPendingDirectories();
            CreateQueuedDirectories();

            workerThread = new Thread(new ThreadStart(Synchronize));
            workerThread.Start();

            return true;
        }

        private bool StartDesignSyncThread(EventHandler<ProgressEventArgs> handler, OnNewFile onNewFile, OnProcessComplete onProcessComplete)
        {
            progressHandler = handler;
            newFileCallback = onNewFile;
            processCompleteCallback = onProcessComplete;

            FlushPendingDirectories();
            CreateQueuedDirectories();

            workerThread = new Thread(new ThreadStart(Synchronize));
            workerThread.Start();

            return true;
        }

        #endregion

        #region public methods
        public void AddControlFileToArchiveOnTCC(System.IO.FileInfo sFile)
        {
            tccControlFiles.Add(sFile);
        }

        public void AddControlFileToArchiveOnController(System.IO.FileInfo sFile)
        {
            controllerControlFiles.Add(sFile);
        }

        public enum SyncTypes
        {
            site = 0,
            workorder = 1,
            design = 2,
            geoData = 3,
            allsites = 4,
        };

        #endregion

        private enum PathKind
        {
            Standard = 0,
            Compact = 1,
            Extended = 2,
            Absolute, CurrentUser, CurrentUserCurrentSite, Raw, Project, Download, Directory, Site, Design,
        }

        // Suffixes (lower case) of files kept in the sync record, and the local separator of TCC paths
        private const string GPS_EXTEN = ".gps";
        private const string CSCEF_FILE = ".cscef";
        private string GetTCCDirSeparator { get { return Path.DirectorySeparatorChar.ToString(); } }

        /// <summary>
        /// Stream wrapper that forwards every call to an inner stream.
        /// </summary>
        private class DelegatingStream : Stream
        {
            private Stream innerStream;

            private Stream InnerStream
            {
                get { return innerStream; }
                set { innerStream = value; }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DelegatingStream"/> class.
            /// </summary>
            /// <param name="stream">The stream.</param>
            public DelegatingStream(Stream stream)
            {
                InnerStream = stream;
            }

            public override bool CanRead
            {
                get { return InnerStream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return InnerStream.CanSeek; }
            }

            public override bool CanTimeout
            {
                get { return InnerStream.CanTimeout; }
            }

            public override bool CanWrite
            {
                get { return InnerStream.CanWrite; }
            }

            public override long Length
            {
                get { return InnerStream.Length ; }
            }

            public override long Position
            {
                get { return InnerStream.Position; }
                set { InnerStream.Position = value; }
            }

            public override int ReadTimeout
            {
                get
                {
                    return InnerStream.ReadTimeout;
                    }
                set
                {
                    InnerStream.ReadTimeout = value;
                }
            }

            public override int WriteTimeout
            {
                get
                {
                    return InnerStream.WriteTimeout;
                }
                set
                {
                    InnerStream.WriteTimeout = value;
                }
            }

            /// <summary>
            /// Begins the read.
            /// </summary>
            /// <param name="buffer">The buffer.</param>
            /// <param name="offset">The offset.</param>
            /// <param name="count">The count.</param>
            /// <param name="callback">The callback.</param>
            /// <param name="state">The state.</param>
            /// <returns></returns>
            public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                return InnerStream.BeginRead(buffer, offset, count, callback, state);
            }

            /// <summary>
            /// Begins the write.
            /// </summary>
            /// <param name="buffer">The buffer.</param>
            /// <param name="offset">The offset.</param>
            /// <param name="count">The count.</param>
            /// <param name="callback">The callback.</param>
            /// <param name="state">The state.</param>
            /// <returns></returns>
            public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
            {
                return InnerStream.BeginWrite(buffer, offset, count, callback, state);
            }


            /// <summary>
            /// Closes this instance.
            /// </summary>
            public override void Close()
            {
                InnerStream.Close();
            }

            /// <summary>
            /// When overridden in a derived class, releases the unmanaged resources used by the <see cref="T:System.IO.Stream"></see> and optionally releases the managed resources.
            /// </summary>
            /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
            protected override void Dispose(bool disposing)
            {
                if (InnerStream != null)
                {
                    InnerStream.Dispose();
                    InnerStream = null;
                }
            }

            /// <summary>
            /// Waits for the pending asynchronous read to complete.
            /// </summary>
            /// <param name="asyncResult">The async result.</param>
            /// <returns></returns>
            public override int EndRead(IAsyncResult asyncResult)
            {
                return InnerStream.EndRead(asyncResult);
            }

            /// <summary>
            /// Ends the asynchronous write.
            /// </summary>
            /// <param name="asyncResult">The async result.</param>
            public override void EndWrite(IAsyncResult asyncResult)
            {
                InnerStream.EndWrite(asyncResult);
            }

            /// <summary>
            /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
            /// </summary>
            /// <exception cref="T:System.IO.IOException">
            /// An I/O error occurs.
            /// </exception>
            public override void Flush()
            {
                InnerStream.Flush();
            }

            /// <summary>
            /// Reads the specified buffer.
            /// </summary>
            /// <param name="buffer">The buffer.</param>
            /// <param name="offset">The offset.</param>
            /// <param name="count">The count.</param>
            /// <returns></returns>
            public override int Read(byte[] buffer, int offset, int count)
            {
                return InnerStream.Read(buffer, offset, count);
            }

            /// <summary>
            /// Reads the byte.
            /// </summary>
            /// <returns></returns>
            public override int ReadByte()
            {
                return InnerStream.ReadByte();
            }

            /// <summary>
            /// Seeks the specified offset.
            /// </summary>
            /// <param name="offset">The offset.</param>
            /// <param name="origin">The origin.</param>
            /// <returns></returns>
            public override long Seek(long offset, SeekOrigin origin)
            {
                return InnerStream.Seek(offset, origin);
            }

            /// <summary>
            /// Sets the length.
            /// </summary>
            /// <param name="value">The value.</param>
            public override void SetLength(long value)
            {
                InnerStream.SetLength(value);
            }

            /// <summary>
            /// Writes the specified buffer.
            /// </summary>
            /// <param name="buffer">The buffer.</param>
            /// <param name="offset">The offset.</param>
            /// <param name="count">The count.</param>
            public override void Write(byte[] buffer, int offset, int count)
            {
                InnerStream.Write(buffer,offset,count);
            }

            /// <summary>
            /// Writes the byte.
            /// </summary>
            /// <param name="value">The value.</param>
            public override void WriteByte(byte value)
            {
                InnerStream.WriteByte(value);
            }

            /// <summary>
            /// Returns a string that represents the current object.
            /// </summary>
            /// <returns>
            /// A string that represents the current object.
            /// </returns>
            public override string ToString()
            {
                return InnerStream == null ? string.Empty : InnerStream.ToString();
            }
        }

        /// <summary>
        /// Timestamps and name of an archived file.
        /// </summary>
        private class ArchiveEntry
        {
            private DateTime createdTime;
            private DateTime modifiedTime;
            private string fileName;

            /// <summary>
            /// Gets the created time.
            /// </summary>
            /// <value>The created time.</value>
            public DateTime Created
            {
                get { return createdTime; }
            }

            /// <summary>
            /// Gets the modified time.
            /// </summary>
            /// <value>The modified time.</value>
            public DateTime Modified
            {
                get { return modifiedTime; }
            }

            /// <summary>
            /// Gets the file name.
            /// </summary>
            /// <value>The file name.</value>
            public string Name
            {
                get { return fileName; }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ArchiveEntry"/> class.
            /// </summary>
            /// <param name="created">The created time.</param>
            /// <param name="modified">The modified time.</param>
            /// <param name="name">The file name.</param>
            public ArchiveEntry(DateTime created,DateTime modified, string name)
            {
                createdTime = created;
                modifiedTime = modified;
                fileName = name;
            }
        }
    }

    /// <summary>Transfer-control file, whose folder is not created on TCC</summary>
    internal static class TCCTransferCtrl
    {
        public const string ctrlfilename = "transfer.ctrl";
    }

    /// <summary>Part of a TCC path that marks the project (GeoData) area</summary>
    internal static class SiteDirNames
    {
        public const string ProjectLocationPath = "/Brimeto GeoData";
    }
}
