// Stand-in for the TCC web API: the server is a folder, <server>/<organization>/<file space>/...;
// paths are file-space relative and "/" separated. A sign-in service is not rebuilt: a session
// opens when the organization's folder exists, without a password check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace TCC2.API
{
    public class Session
    {
        private readonly string server;

        public Session(string url)
        {
            server = url;
        }

        public bool IsOpened { get; private set; }

        public int Timeout { get; set; }

        public void Open(string login, string org, string password)
        {
            if (!Path.IsPathRooted(server) || !Directory.Exists(Path.Combine(server, org)))
                throw new TccException(TCCErrorConstants.errIdSrvItemNotFound, "No organization " + org + " on " + server);
            IsOpened = true;
        }

        internal string Server { get { return server; } }
    }

    public class ProgressEventArgs : EventArgs
    {
    }

    public class TccException : Exception
    {
        public TccException(string errorId, string message) : base(message)
        {
            ErrorId = errorId;
        }

        public string ErrorId { get; private set; }
    }

    public static class TCCErrorConstants
    {
        public const string errIdSrvItemNotFound = "errIdSrvItemNotFound";
        public const string errIdSrvPermissionDenied = "errIdSrvPermissionDenied";
    }
}

namespace TCC2.API.Filesystem
{
    public class FilespaceData
    {
        public string ShortName { get; internal set; }
        public string OrgShortName { get; internal set; }

        /// <summary>The file space's folder.</summary>
        public string FilespaceId { get; internal set; }
    }

    public class GetFilespacesResult
    {
        public FilespaceData[] Filespaces { get; internal set; }
    }

    public interface IDirBaseEntry
    {
        bool IsFolder { get; }
        string Name { get; }
        DateTime ModifyTime { get; }
        DateTime CreateTime { get; }
    }

    public interface IDirFolder : IDirBaseEntry
    {
        IEnumerable<IDirFolder> Folders { get; }
        IEnumerable<IDirFile> Files { get; }
        IEnumerable<IDirBaseEntry> Entries { get; }
    }

    public interface IDirFile : IDirBaseEntry
    {
        long Size { get; }
    }

    /// <summary>A listed file or folder; its name is its path relative to the listed folder.</summary>
    internal class DirEntry : IDirFolder, IDirFile
    {
        internal readonly List<DirEntry> Children = new List<DirEntry>();

        public bool IsFolder { get; internal set; }
        public string Name { get; internal set; }
        public DateTime ModifyTime { get; internal set; }
        public DateTime CreateTime { get; internal set; }
        public long Size { get; internal set; }

        public IEnumerable<IDirFolder> Folders { get { return Children.Where(c => c.IsFolder); } }
        public IEnumerable<IDirFile> Files { get { return Children.Where(c => !c.IsFolder); } }
        public IEnumerable<IDirBaseEntry> Entries { get { return Children; } }
    }

    public class DirResult
    {
        public IDirFolder ContentAsFolder { get; internal set; }
    }

    public class PutFileResult
    {
    }

    internal static class Progress
    {
        internal static void Raise(EventHandler<ProgressEventArgs> handler, object sender)
        {
            if (handler != null)
                handler(sender, new ProgressEventArgs());
        }
    }

    /// <summary>The result of an asynchronous call: completed when its callback runs.</summary>
    internal class CallResult : IAsyncResult
    {
        private readonly ManualResetEvent done = new ManualResetEvent(false);

        public CallResult(object state) { AsyncState = state; }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }
        public object Value { get; private set; }
        public Exception Error { get; private set; }

        /// <summary>Runs the work on the thread pool, then calls back once with IsCompleted true.</summary>
        public static CallResult Start(Func<object> work, AsyncCallback callback, object state)
        {
            CallResult result = new CallResult(state);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { result.Value = work(); }
                catch (Exception e) { result.Error = e; }
                result.IsCompleted = true;
                result.done.Set();
                if (callback != null)
                    callback(result);
            });
            return result;
        }

        public static object End(IAsyncResult asyncResult)
        {
            CallResult result = (CallResult)asyncResult;
            result.done.WaitOne();
            if (result.Error != null)
                throw result.Error;
            return result.Value;
        }
    }

    public static class FilesystemApi
    {
        public static GetFilespacesResult GetFilespaces(Session session)
        {
            List<FilespaceData> spaces = new List<FilespaceData>();
            foreach (string org in Directory.GetDirectories(session.Server).OrderBy(d => d))
            {
                foreach (string space in Directory.GetDirectories(org).OrderBy(d => d))
                    spaces.Add(new FilespaceData { ShortName = Path.GetFileName(space), OrgShortName = Path.GetFileName(org), FilespaceId = space });
            }
            return new GetFilespacesResult { Filespaces = spaces.ToArray() };
        }

        public static DirResult Dir(Session session, string filespaceId, string path, bool recursive)
        {
            string folder = Locate(filespaceId, path);
            if (!Directory.Exists(folder))
                throw NotFound(path);
            DirEntry root = new DirEntry { IsFolder = true, Name = string.Empty };
            List(root, folder, string.Empty, recursive);
            return new DirResult { ContentAsFolder = root };
        }

        public static void BeginDir(Session session, string filespaceId, string path, bool recursive, AsyncCallback callback, object state)
        {
            CallResult.Start(() => Dir(session, filespaceId, path, recursive), callback, state);
        }

        public static DirResult EndDir(Session session, IAsyncResult result)
        {
            return (DirResult)CallResult.End(result);
        }

        public static void BeginMkDir(Session session, string filespaceId, List<string> paths, AsyncCallback callback, object state)
        {
            List<string> folders = paths.ToList();
            CallResult.Start(() =>
            {
                foreach (string path in folders)
                    Directory.CreateDirectory(Locate(filespaceId, path));
                return null;
            }, callback, state);
        }

        public static void EndMkDir(Session session, IAsyncResult result)
        {
            CallResult.End(result);
        }

        public static void MkDirIfNotExist(Session session, string filespaceId, string path)
        {
            Directory.CreateDirectory(Locate(filespaceId, path));
        }

        public static void Copy(Session session, string srcFilespaceId, string srcPath, string dstFilespaceId, string dstPath, bool replace)
        {
            string source = Locate(srcFilespaceId, srcPath);
            if (!File.Exists(source))
                throw NotFound(srcPath);
            File.Copy(source, Locate(dstFilespaceId, dstPath), replace);
        }

        public static PutFileResult EndPutFile(Session session, IAsyncResult result)
        {
            return (PutFileResult)CallResult.End(result);
        }

        public static void EndGetFile(Session session, IAsyncResult result)
        {
            CallResult.End(result);
        }

        /// <summary>The local path of a file-space path; a path that climbs out of the file space is not found.</summary>
        internal static string Locate(string filespaceId, string path)
        {
            string root = Path.GetFullPath(filespaceId);
            string full = Path.GetFullPath(Path.Combine(root, path.Replace('\\', '/').TrimStart('/')));
            if (full != root && !full.StartsWith(root + Path.DirectorySeparatorChar))
                throw NotFound(path);
            return full;
        }

        internal static TccException NotFound(string path)
        {
            return new TccException(TCCErrorConstants.errIdSrvItemNotFound, "Not found: " + path);
        }

        private static void List(DirEntry parent, string folder, string prefix, bool recursive)
        {
            foreach (string entry in Directory.GetFileSystemEntries(folder).OrderBy(e => e))
            {
                bool isFolder = Directory.Exists(entry);
                DirEntry child = new DirEntry
                {
                    IsFolder = isFolder,
                    Name = prefix + Path.GetFileName(entry),
                    ModifyTime = File.GetLastWriteTimeUtc(entry),
                    CreateTime = File.GetCreationTimeUtc(entry),
                    Size = isFolder ? 0 : new FileInfo(entry).Length,
                };
                parent.Children.Add(child);
                if (isFolder && recursive)
                    List(child, entry, child.Name + "/", true);
            }
        }
    }

    public class GetFile
    {
        private readonly Session session;
        private CallResult call;

        public GetFile(Session session) { this.session = session; }

        public event EventHandler<ProgressEventArgs> DownloadProgressChanged;
        /// <summary>A download sends nothing up.</summary>
        public event EventHandler<ProgressEventArgs> UploadProgressChanged { add { } remove { } }

        /// <summary>Copies the file-space file <paramref name="remotePath"/> to the local file <paramref name="localPath"/>.</summary>
        public IAsyncResult BeginCall(string remotePath, string filespaceId, string localPath, object a, object b, object c, AsyncCallback callback, object state)
        {
            call = CallResult.Start(() =>
            {
                string source = FilesystemApi.Locate(filespaceId, remotePath);
                if (!File.Exists(source))
                    throw FilesystemApi.NotFound(remotePath);
                File.Copy(source, localPath, true);
                Progress.Raise(DownloadProgressChanged, this);
                return null;
            }, callback, state);
            return call;
        }

        /// <summary>Waits for the running call to end.</summary>
        public void EndCall()
        {
            if (call != null)
                call.AsyncWaitHandle.WaitOne();
        }

        /// <summary>A call of the stand-in is a single file copy: once ended there is nothing left to abort.</summary>
        public void Abort()
        {
        }
    }

    public class PutFileItem
    {
        internal Stream Stream;
        internal string FilespaceId;
        internal string Path;

        public static PutFileItem FromStream(Stream stream, string filespaceId, string path)
        {
            return new PutFileItem { Stream = stream, FilespaceId = filespaceId, Path = path };
        }

        public DateTime CreateTime { internal get; set; }
        public DateTime ModifyTime { internal get; set; }
        public bool Replace { internal get; set; }
    }

    public class PutFile
    {
        private readonly Session session;

        public PutFile(Session session) { this.session = session; }

        public event EventHandler<ProgressEventArgs> UploadProgressChanged;

        /// <summary>Writes the item's stream to its file-space path (making its folders), with its times.</summary>
        public IAsyncResult BeginCall(PutFileItem item, object a, object b, AsyncCallback callback, object state)
        {
            return CallResult.Start(() =>
            {
                string target = FilesystemApi.Locate(item.FilespaceId, item.Path);
                if (File.Exists(target) && !item.Replace)
                    throw new TccException(TCCErrorConstants.errIdSrvPermissionDenied, "Exists: " + item.Path);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                using (FileStream file = File.Create(target))
                    item.Stream.CopyTo(file);
                File.SetCreationTimeUtc(target, item.CreateTime);
                File.SetLastWriteTimeUtc(target, item.ModifyTime);
                Progress.Raise(UploadProgressChanged, this);
                return new PutFileResult();
            }, callback, state);
        }
    }
}

namespace TCC2.API.FilesystemExtensions
{
    internal static class NamespaceMarker { }
}

namespace TCC2.API.Security
{
    internal static class NamespaceMarker { }
}
