// Stand-in for the host's project data: site folders, job documents of work orders (plain text
// lines "point <name>" and "issue <text>[ | <photo>]"), the shape object database, the issue
// report store (a folder host.ini names), feature, constants and a tuple.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.JobData.IssueReports;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Host;

namespace Brimeto.SCS900.Base
{
    public static class SCS900Constants
    {
        public const string FOLDER_TEST = "Backups";
        public const string WORKORDER_FOLDERNAME = "Work Orders";
        public const string ATT_FOLDERNAME = "System";
        public const string JOBSITE_FOLDERNAME = "Templates";
        public const string JOBSITE_PSP_FOLDERNAME = "Backups";
        public const string DESIGN_FOLDERNAME = "Designs";
    }
}

namespace Brimeto.SCS900.Framework.Data
{
    public class Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
    }
}

namespace Brimeto.SCS900.FeatureSet
{
    public interface IFeature
    {
        object MapManager { get; }
    }

    /// <summary>The host's current feature; the stand-in holds no map files open.</summary>
    internal class HostFeature : IFeature
    {
        public object MapManager { get { return this; } }
    }
}

namespace Brimeto.SCS900.Manager
{
    public static class SiteManagmentUtilities
    {
        /// <summary>Closes the open site's files; the stand-in keeps none open, so there is nothing to close.</summary>
        public static void CloseFiles(object mapManager)
        {
        }
    }
}

namespace Brimeto.SCS900.Data.DataManagement
{
    public interface IGCPoint
    {
    }

    public interface IGCPolyline
    {
    }

    public interface IShapeObjectStore
    {
        void LoadDemoData(int nPoint, int nLines, NLExtents extents);
        void AddPoint(IGCPoint point);
        void AddPolyline(IGCPolyline polyline);
        void AddStakeoutPoint(IGCPoint point);
        void AddControlPoint(IGCPoint point);
    }

    public interface IGCJobDocument
    {
        IEnumerable<TAMIssueItem> GetCurrentTAMIssueItems();
        bool UploadIssues(TAMIssueDataStore store, string mediaPath, Action<int, int> progress, out bool noMedia);
        int GetNumberOfQueuedInspectionIssues();
        void SetNumberOfQueuedInspectionIssues(int count);
        bool OpenDocument(string path, bool readOnly);
        bool LoadShapeObjects(IShapeObjectStore store, object filter);
        InspectionDataManager InspectionDataManager { get; }
        void GenerateTAMIssueItems();
        void CloseDocument();
    }

    public class ProjectionEngine
    {
        public bool IsCalibrated() { return HostSettings.Get("calibrated") == "true"; }
    }

    public class InspectionDataManager
    {
        internal List<IGCPoint> RunObjects;

        public void InitRunObjects(List<IGCPoint> points) { RunObjects = points; }
    }

    public class SCS900ShapeObjectDB
    {
        public static SCS900ShapeObjectDB Instance { get; } = new SCS900ShapeObjectDB();

        public ProjectionEngine GetProjectionEngine() { return new ProjectionEngine(); }

        /// <summary>The open work order's job document, loaded, or null when none is open.</summary>
        public IGCJobDocument GetJobDoc()
        {
            if (!WOSettings.Instance.IsValid || !Directory.Exists(WOSettings.Instance.FilePath))
                return null;
            string path = Directory.GetFiles(WOSettings.Instance.FilePath).FirstOrDefault(f => Path.GetExtension(f).Length == 0);
            if (path == null)
                return null;
            JobDocument document = new JobDocument();
            document.OpenDocument(path, false);
            JobPointCollector points = new JobPointCollector();
            document.LoadShapeObjects(points, null);
            document.InspectionDataManager.InitRunObjects(points.Points);
            document.GenerateTAMIssueItems();
            return document;
        }

        private class JobPointCollector : IShapeObjectStore
        {
            public readonly List<IGCPoint> Points = new List<IGCPoint>();

            public void LoadDemoData(int nPoint, int nLines, NLExtents extents) { }
            public void AddPoint(IGCPoint point) { Points.Add(point); }
            public void AddPolyline(IGCPolyline polyline) { }
            public void AddStakeoutPoint(IGCPoint point) { }
            public void AddControlPoint(IGCPoint point) { }
        }
    }

    public class GCDocumentManager
    {
        public static GCDocumentManager Instance { get; } = new GCDocumentManager();

        public IGCJobDocument CreateJobDocument() { return new JobDocument(); }
    }

    /// <summary>The project of sites below a project folder.</summary>
    public class SCS900Project
    {
        private readonly string projectPath;

        private SCS900Project(string projectPath) { this.projectPath = projectPath; }

        public static SCS900Project GetProject(string projectPath) { return new SCS900Project(projectPath); }

        public string GetDesignPath(string site, string design)
        {
            return Path.Combine(projectPath, site, Base.SCS900Constants.DESIGN_FOLDERNAME, design);
        }

        public string[] GetWorkOrderPaths(string site)
        {
            string folder = Path.Combine(projectPath, site, Base.SCS900Constants.WORKORDER_FOLDERNAME);
            return Directory.Exists(folder) ? Directory.GetDirectories(folder).OrderBy(p => p).ToArray() : new string[0];
        }

        public string[] GetWorkOrderFiles(string site, string wo)
        {
            string folder = Path.Combine(projectPath, site, Base.SCS900Constants.WORKORDER_FOLDERNAME, wo);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(p => p).ToArray() : new string[0];
        }
    }

    internal class JobPoint : IGCPoint
    {
    }

    /// <summary>A work order's job document: its lines of points and queued issues.</summary>
    internal class JobDocument : IGCJobDocument
    {
        private const string PointLine = "point ";
        private const string IssueLine = "issue ";

        private string path;
        private List<string> lines = new List<string>();
        private List<TAMIssueItem> items = new List<TAMIssueItem>();

        public InspectionDataManager InspectionDataManager { get; } = new InspectionDataManager();

        public bool OpenDocument(string path, bool readOnly)
        {
            if (!File.Exists(path))
                return false;
            this.path = path;
            lines = File.ReadAllLines(path).ToList();
            return true;
        }

        public void CloseDocument()
        {
            path = null;
        }

        public bool LoadShapeObjects(IShapeObjectStore store, object filter)
        {
            foreach (string line in lines.Where(l => l.StartsWith(PointLine)))
                store.AddPoint(new JobPoint());
            return true;
        }

        public int GetNumberOfQueuedInspectionIssues()
        {
            return lines.Count(l => l.StartsWith(IssueLine));
        }

        /// <summary>Keeps the first <paramref name="count"/> queued issues and drops the others.</summary>
        public void SetNumberOfQueuedInspectionIssues(int count)
        {
            int kept = 0;
            lines = lines.Where(l => !l.StartsWith(IssueLine) || kept++ < count).ToList();
            items = items.Take(count).ToList();
            File.WriteAllLines(path, lines);
        }

        /// <summary>Makes the issue items of the queue; none before the run objects are set.</summary>
        public void GenerateTAMIssueItems()
        {
            items = new List<TAMIssueItem>();
            if (InspectionDataManager.RunObjects == null)
                return;
            foreach (string line in lines.Where(l => l.StartsWith(IssueLine)))
            {
                string[] parts = line.Substring(IssueLine.Length).Split('|');
                items.Add(new TAMIssueItem(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : string.Empty));
            }
        }

        public IEnumerable<TAMIssueItem> GetCurrentTAMIssueItems()
        {
            return items;
        }

        /// <summary>Sends every issue item to the store, then clears the queue.</summary>
        public bool UploadIssues(TAMIssueDataStore store, string mediaPath, Action<int, int> progress, out bool noMedia)
        {
            noMedia = false;
            string workOrderFolder = Path.GetDirectoryName(path);
            string workOrder = Path.GetFileName(workOrderFolder);
            string site = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(workOrderFolder)));
            for (int i = 0; i < items.Count; i++)
            {
                progress(i, items.Count);
                if (!store.Upload(site, workOrder, items[i], mediaPath))
                    noMedia = true;
            }
            SetNumberOfQueuedInspectionIssues(0);
            return true;
        }
    }
}

namespace Brimeto.SCS900.Data.JobData.IssueReports
{
    public class TAMIssueItem
    {
        public TAMIssueItem(string text, string photo)
        {
            Text = text;
            Photo = photo;
        }

        public string Text { get; private set; }
        public string Photo { get; private set; }
    }

    public enum TAMErrorCodes
    {
        None = 0,
        TAM_E_Connect,
        TAM_E_AppUpdateRequired,
        TAM_E_AddNoteFailed,
        TAM_E_UpdateNoteFailed,
        TAM_E_UpdateNoteSyncInfoFailed,
        TAM_E_RequestFail,
        TAM_E_RequestFail_Timeout,
        TAM_E_UpdateWorksheetStatusFailed,
        TAM_E_Unauthorized,
        TAM_E_WebRequestFailed,
    }

    public class TAMException : Exception
    {
        public TAMException(TAMErrorCodes code, string message) : base(message)
        {
            ErrorCode = code;
        }

        public TAMErrorCodes ErrorCode { get; private set; }
    }

    /// <summary>The issue server: a folder; each site's issues are lines of &lt;site&gt;.txt, photos beside it.</summary>
    public class TAMIssueDataStore
    {
        private readonly string folder;

        internal TAMIssueDataStore(string folder) { this.folder = folder; }

        /// <summary>Writes the issue; false when its photo is not in the media folder.</summary>
        internal bool Upload(string site, string workOrder, TAMIssueItem item, string mediaPath)
        {
            if (!Directory.Exists(folder))
                throw new TAMException(TAMErrorCodes.TAM_E_RequestFail, "The issue server cannot be reached.");
            string photo = item.Photo.Length > 0 ? Path.Combine(mediaPath, item.Photo) : null;
            bool photoFound = photo == null || File.Exists(photo);
            try
            {
                File.AppendAllText(Path.Combine(folder, site + ".txt"),
                    workOrder + ": " + item.Text + (photo == null ? "" : " [" + item.Photo + "]") + Environment.NewLine);
                if (photo != null && photoFound)
                    File.Copy(photo, Path.Combine(folder, item.Photo), true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new TAMException(TAMErrorCodes.TAM_E_WebRequestFailed, e.Message);
            }
            return photoFound;
        }
    }
}
