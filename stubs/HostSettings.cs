// Stand-in for the host's settings: the file <data>/host.ini (key=value lines) and the
// site, work order and project folders below <data>/Data/Project/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Notelib.Utils;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Host
{
    public static class HostSettings
    {
        private static readonly object gate = new object();
        private static Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static string file;

        public static string DataFolder { get; private set; }

        /// <summary>Reads &lt;dataFolder&gt;/host.ini; every later Set writes it back.</summary>
        public static void Load(string dataFolder)
        {
            lock (gate)
            {
                DataFolder = Path.GetFullPath(dataFolder);
                file = Path.Combine(DataFolder, "host.ini");
                values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (!File.Exists(file))
                    return;
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && !line.TrimStart().StartsWith("#"))
                        values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public static bool Has(string key)
        {
            lock (gate) return values.ContainsKey(key);
        }

        public static string Get(string key)
        {
            string value;
            lock (gate) return values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                values[key] = value;
                File.WriteAllLines(file, values.Select(kv => kv.Key + "=" + kv.Value));
            }
        }
    }
}

namespace Brimeto.SCS900.Framework.Settings
{
    using Brimeto.SCS900.Host;

    public class AllSiteSettings : NLSettings
    {
        public static AllSiteSettings Instance { get; } = new AllSiteSettings();

        /// <summary>&lt;data&gt;/Data/Project/, ending with the separator; each site is a folder in it.</summary>
        public static string ProjectPath
        {
            get { return Path.Combine(HostSettings.DataFolder, "Data", "Project") + Path.DirectorySeparatorChar; }
        }

        public override string FilePath { get { return ProjectPath; } }

        public string Filename { get { return Path.Combine(ProjectPath, "AllSites.cfg"); } }
    }

    public class SiteSettings : NLSettings
    {
        public static SiteSettings Instance { get; } = new SiteSettings();

        public override string FilePath
        {
            get { return Path.Combine(AllSiteSettings.ProjectPath, OpenWOWorkflowArgs.SelectedSite.StringValue) + Path.DirectorySeparatorChar; }
        }
    }

    public class WOSettings : NLSettings
    {
        public static WOSettings Instance { get; } = new WOSettings();

        public bool IsValid
        {
            get { return OpenWOWorkflowArgs.SelectedSite.IsValid && OpenWOWorkflowArgs.SelectedWorkOrder.IsValid; }
        }

        public override string FilePath
        {
            get { return WorkOrderPath(OpenWOWorkflowArgs.SelectedWorkOrder.StringValue); }
        }

        public string MediaPathForWO(string wo)
        {
            return Path.Combine(WorkOrderPath(wo), "Media");
        }

        private static string WorkOrderPath(string wo)
        {
            return Path.Combine(AllSiteSettings.ProjectPath, OpenWOWorkflowArgs.SelectedSite.StringValue, Base.SCS900Constants.WORKORDER_FOLDERNAME, wo);
        }
    }
}
