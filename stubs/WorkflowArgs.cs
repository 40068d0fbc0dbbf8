// Stand-in for the host's workflow arguments: parameters kept in host.ini (or in memory).
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Host;

namespace Brimeto.SCS900.Framework.WorkflowArgs
{
    /// <summary>A workflow parameter: saved in host.ini under its key, or kept in memory when it has none.</summary>
    public class WorkflowParam
    {
        private readonly string key;
        private string value = string.Empty;

        public WorkflowParam(string key)
        {
            this.key = key;
        }

        public string StringValue
        {
            get { return key == null ? value : HostSettings.Get(key); }
        }

        public NLSmartString Value
        {
            get { return NLSmartString.FromFixedText(StringValue); }
        }

        public bool BoolValue
        {
            get { return string.Equals(StringValue, "true", StringComparison.OrdinalIgnoreCase); }
        }

        public bool IsValid
        {
            get { return StringValue.Length > 0; }
        }

        internal void Set(string newValue)
        {
            if (key == null)
                value = newValue;
            else
                HostSettings.Set(key, newValue);
        }
    }

    public static class TccArgs
    {
        public const string DELETED_DIRS = "TccDeletedDirs";
        public const string DELETED_FILES = "TccDeletedFiles";
        public const string ARCHIVE_DIR = "TccArchiveDir";

        public static WorkflowParam ClosedSite { get; } = new WorkflowParam(null);
        public static WorkflowParam DeviceFriendlyName { get; } = new WorkflowParam("device_name");
        public static WorkflowParam Org { get; } = new WorkflowParam("organization");
        public static WorkflowParam Password { get; } = new WorkflowParam("password");
        public static WorkflowParam SyncFileSpace { get; } = new WorkflowParam("file_space");

        public static string Workgroup { get { return HostSettings.Get("workgroup"); } }

        public static bool HasWorkgroup { get { return Workgroup.Length > 0; } }

        public static string SyncRecordFileName { get { return "TccSyncRecord.txt"; } }

        /// <summary>No built-in server: the stand-in's server is the folder host.ini names.</summary>
        public static string BaseUrl { get { return string.Empty; } }

        public static string EXCEPTION_DATABASE_STATE { get { return "The database is not in a valid state."; } }

        public static string GetDeviceId(IApplication app)
        {
            return HostSettings.Get("device_id");
        }

        public static string GetTCCUserName(IApplication app)
        {
            return DeviceFriendlyName.StringValue;
        }

        public static void SetWorkgroup(BaseWorkflowArgs args, string workgroup)
        {
            HostSettings.Set("workgroup", workgroup);
        }
    }

    public static class OpenWOWorkflowArgs
    {
        public static WorkflowParam SelectedSite { get; } = new WorkflowParam("site");
        public static WorkflowParam SelectedDesign { get; } = new WorkflowParam("design");
        public static WorkflowParam SelectedWorkOrder { get; } = new WorkflowParam("work_order");
    }

    public static class HeartbeatArgs
    {
        public static WorkflowParam Enabled { get; } = new WorkflowParam("heartbeat_enabled");
    }
}
