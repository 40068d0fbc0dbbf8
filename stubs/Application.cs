// Stand-in for the host application: options, internet check, logger, main form, service
// container with the heartbeat client, and the date and time formatters.
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Host;

namespace Brimeto.SCS900.Framework
{
    public enum LoggingLevels { Informational }

    public enum EventServiceStatuses { Disabled, Enabled }

    public interface IEventServicesClient
    {
        EventServiceStatuses Status { get; }
        event Action<IEventServicesClient> StatusChanged;
        void Start();
        void Stop();
        int SuccessiveFailedAttemptsCount { get; }
        DateTime? LastSyncAttemptTime { get; }
        NLSmartString LastError { get; }
        DateTime? TimeLastSuccessfulEventUpload { get; }
    }
}

namespace Brimeto.SCS900.Framework.Application
{
    public interface IApplicationLogger
    {
        void Log(LoggingLevels level, string entry);
    }

    public interface IApplication
    {
        bool CheckForInternetConnection(object options, bool showUI);
        ServiceContainer ServiceContainer { get; }
        Form MainForm { get; }
        IApplicationLogger GetApplicationLogger(string name);
        bool IsOptionInstalled(string optionId);
        string GetOptionValue(string optionId);
    }

    public static class AppModuleOption
    {
        public static class TCC
        {
            public const string OPTION_ID = "TCC";
        }
    }

    /// <summary>The host's services; the heartbeat client is there when host.ini has a heartbeat state.</summary>
    public class ServiceContainer
    {
        private readonly HeartbeatClient heartbeat = new HeartbeatClient();

        public T Resolve<T>() where T : class
        {
            return typeof(T) == typeof(IEventServicesClient) && HostSettings.Has("heartbeat") ? heartbeat as T : null;
        }
    }

    /// <summary>The application over the data folder of HostSettings.</summary>
    public class HostApplication : IApplication
    {
        private Form mainForm;

        public ServiceContainer ServiceContainer { get; } = new ServiceContainer();

        /// <summary>A hidden form with a window handle, created on the first call's thread.</summary>
        public Form MainForm
        {
            get
            {
                if (mainForm == null)
                {
                    mainForm = new Form();
                    mainForm.CreateControl();
                }
                return mainForm;
            }
        }

        /// <summary>Whether the TCC server folder named in host.ini can be reached.</summary>
        public bool CheckForInternetConnection(object options, bool showUI)
        {
            string server = HostSettings.Get("tcc_server");
            return server.Length > 0 && Directory.Exists(server);
        }

        public IApplicationLogger GetApplicationLogger(string name) { return new StandardErrorLogger(name); }

        public bool IsOptionInstalled(string optionId)
        {
            return optionId == AppModuleOption.TCC.OPTION_ID && HostSettings.Get("tcc_server").Length > 0;
        }

        public string GetOptionValue(string optionId)
        {
            return IsOptionInstalled(optionId) ? HostSettings.Get("tcc_server") : string.Empty;
        }

        private class StandardErrorLogger : IApplicationLogger
        {
            private readonly string name;

            public StandardErrorLogger(string name) { this.name = name; }

            public void Log(LoggingLevels level, string entry) { Console.Error.WriteLine("log " + name + " " + level + ": " + entry); }
        }
    }

    /// <summary>The heartbeat (status reporting) client; its state lives in host.ini.</summary>
    internal class HeartbeatClient : IEventServicesClient
    {
        public event Action<IEventServicesClient> StatusChanged;

        public EventServiceStatuses Status
        {
            get { return HostSettings.Get("heartbeat") == "Enabled" ? EventServiceStatuses.Enabled : EventServiceStatuses.Disabled; }
        }

        public int SuccessiveFailedAttemptsCount
        {
            get
            {
                int count;
                return int.TryParse(HostSettings.Get("heartbeat_failures"), out count) ? count : 0;
            }
        }

        public DateTime? LastSyncAttemptTime { get { return Time("heartbeat_last_attempt"); } }

        public NLSmartString LastError { get { return NLSmartString.FromFixedText(HostSettings.Get("heartbeat_last_error")); } }

        public DateTime? TimeLastSuccessfulEventUpload { get { return Time("heartbeat_last_success"); } }

        public void Start() { SetStatus(EventServiceStatuses.Enabled); }

        public void Stop() { SetStatus(EventServiceStatuses.Disabled); }

        private void SetStatus(EventServiceStatuses status)
        {
            HostSettings.Set("heartbeat", status.ToString());
            if (StatusChanged != null)
                StatusChanged(this);
        }

        private static DateTime? Time(string key)
        {
            DateTime time;
            return DateTime.TryParse(HostSettings.Get(key), CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ? time : (DateTime?)null;
        }
    }
}

namespace Brimeto.SCS900.Framework.Converter
{
    public enum DateFormatTypes { DateMMDDYYYY }

    public enum TimeFormatTypes { kTimeHHMMAMPM }

    public class Formatters
    {
        public static Formatters Instance { get; } = new Formatters();

        public DateTimeFormatter GetDateFormatter(DateFormatTypes type) { return new DateTimeFormatter("MM/dd/yyyy"); }

        public DateTimeFormatter GetTimeFormatter(TimeFormatTypes type) { return new DateTimeFormatter("hh:mm tt"); }
    }

    public class DateTimeFormatter
    {
        private readonly string format;

        public DateTimeFormatter(string format) { this.format = format; }

        public NLSmartString ToString(DateTime value)
        {
            return NLSmartString.FromFixedText(value.ToString(format, CultureInfo.InvariantCulture));
        }
    }
}
