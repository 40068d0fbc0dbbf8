// Stand-in for the host's workflow framework: args, tasks, commands and workflows, run by WorkflowRunner.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.JobData.IssueReports;
using Brimeto.SCS900.FeatureSet;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Host;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Workflow
{
    public interface IWorkflowArgs
    {
        object GetData(string key);
        void SetData(string key, object value);
    }

    public class BaseWorkflowArgs : IWorkflowArgs
    {
        public const string Feature_Data = "Feature_Data";

        private readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public BaseWorkflowArgs()
        {
            SetData(Feature_Data, new HostFeature());
        }

        public object GetData(string key)
        {
            object value;
            return data.TryGetValue(key, out value) ? value : null;
        }

        public void SetData(string key, object value)
        {
            data[key] = value;
        }
    }

    public delegate bool ConditionChecker();

    public abstract class WorkflowPanelTask
    {
        internal ConsoleUI UI;
        internal WorkflowCommand PreCommand;
        internal Action PreCommandDone;
        internal WorkflowCommand PostCommand;
        internal bool CancelRequested;
        internal bool OkShown = true;
        internal bool CancelShown = true;
        internal NLSmartString ActionText;

        protected WorkflowPanelTask(IWorkflowArgs args)
        {
            Args = args;
        }

        public abstract NLSmartString TaskName { get; }

        protected internal IWorkflowArgs Args { get; private set; }

        protected internal abstract bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory);
        protected internal abstract bool OnValidateData(out NLSmartString errorMsg);
        protected internal abstract bool OnAction();
        protected internal virtual void OnUpdateOpenedTaskPanel() { }
        protected internal virtual void OnDestroyPanel() { }

        public IGCUIFactory GetUIFactory() { return UI; }

        protected void SetPreCommand(WorkflowCommand command, Action onFinished)
        {
            PreCommand = command;
            PreCommandDone = onFinished;
        }

        protected void SetPostCommand(WorkflowCommand command) { PostCommand = command; }

        /// <summary>Runs the command before the panel takes input again; the runner reads no cancel meanwhile.</summary>
        protected void RunCommandUntilFinish(WorkflowCommand command, Action onCancelled) { command.Run(); }

        protected void SendCancelEvent() { CancelRequested = true; }

        protected void RefreshPanelDisplay() { UI.PrintPanel(); }

        protected void SetBoolParamValue(WorkflowParam param, bool value) { param.Set(value ? "true" : "false"); }

        protected void SetParamValue(WorkflowParam param, NLSmartString value) { param.Set(value.ToString()); }

        protected void ShowOkButton(bool show) { OkShown = show; }

        protected void ShowCancelButton(bool show) { CancelShown = show; }

        protected void SetActionButtonText(NLSmartString text) { ActionText = text; }

        protected MessageBoxResultType ShowYesNoMessage(NLSmartString text) { return UI.Ask(text, MessageBoxType.YesNo); }

        protected void ShowErrorMessage(NLSmartString text) { UI.Say("error", text); }
    }

    public abstract class WorkflowCommand
    {
        protected WorkflowCommand(WorkflowPanelTask task)
        {
            Task = task;
        }

        protected WorkflowPanelTask Task { get; private set; }

        protected IWorkflowArgs Args { get { return Task.Args; } }

        public virtual bool IsCancelEnabled { get { return true; } }

        public virtual bool CanExecute { get { return true; } }

        /// <summary>The runner reads no input while a command runs, so a command is never cancelled.</summary>
        protected bool IsCancelled { get { return false; } }

        protected internal virtual bool OnStart() { return true; }
        protected internal abstract bool OnExecute();
        protected internal virtual bool OnFinish() { return true; }
        protected internal virtual bool OnCancel() { return true; }

        protected void SetMessageBoxTitle(NLSmartString title) { Task.UI.Say("title", title); }

        protected void UpdateWaitMessageBox(NLSmartString text) { Task.UI.Say("wait", text); }

        protected void UpdateWaitMessageBox(NLSmartString text, int progress) { Task.UI.Say("wait", text); }

        protected void ShowErrorMessage(NLSmartString text) { Task.UI.Say("error", text); }

        protected void ShowInfoMessage(NLSmartString text) { Task.UI.Say("info", text); }

        /// <summary>OnStart, OnExecute, then OnFinish (also after a failed OnExecute); an exception is a failure.</summary>
        internal bool Run()
        {
            if (!Guard(OnStart))
                return false;
            bool executed = Execute();
            return Guard(OnFinish) && executed;
        }

        internal virtual bool Execute() { return Guard(OnExecute); }

        internal bool Guard(Func<bool> step)
        {
            try
            {
                return step();
            }
            catch (Exception e)
            {
                Task.UI.Report(e);
                return false;
            }
        }
    }

    public abstract class AsynchronousCommand : WorkflowCommand
    {
        protected AsynchronousCommand(WorkflowPanelTask task) : base(task) { }

        public virtual bool HideCancelButton { get { return false; } }

        internal override bool Execute()
        {
            bool result = false;
            Thread worker = new Thread(() => result = Guard(OnExecute));
            worker.Start();
            worker.Join();
            return result;
        }
    }

    public abstract class SynchronousCommand : WorkflowCommand
    {
        protected SynchronousCommand(WorkflowPanelTask task) : base(task) { }
    }

    public class MultiWorkflowCommand : WorkflowCommand
    {
        private readonly WorkflowCommand[] commands;

        public MultiWorkflowCommand(WorkflowPanelTask task, params WorkflowCommand[] commands) : base(task)
        {
            this.commands = commands;
        }

        public bool ShouldIgnoreFailedCommands { get; set; }

        protected internal override bool OnExecute()
        {
            foreach (WorkflowCommand command in commands)
            {
                if (!command.Run() && !ShouldIgnoreFailedCommands)
                    return false;
            }
            return true;
        }
    }

    /// <summary>Base of the issue report upload: logs on to the issue server folder host.ini names.</summary>
    public abstract class SendCheckReportIssueToServerCommand : AsynchronousCommand
    {
        protected NLSmartString m_LastError = NLSmartString.Empty;
        protected int m_iCountReportsSent;

        protected SendCheckReportIssueToServerCommand(WorkflowPanelTask task) : base(task) { }

        protected bool CheckLogIn(out TAMIssueDataStore store, bool interactive)
        {
            string folder = HostSettings.Get("issue_server");
            store = folder.Length > 0 && Directory.Exists(folder) ? new TAMIssueDataStore(folder) : null;
            if (store == null)
                m_LastError = SCS900Strings.Err_NoNetworkAvailable;
            return store != null;
        }

        protected internal override bool OnFinish()
        {
            if (m_LastError.ToString().Length > 0)
                ShowErrorMessage(m_LastError);
            if (m_iCountReportsSent > 0)
                Task.UI.Say("issue reports sent", m_iCountReportsSent);
            return true;
        }
    }

    /// <summary>What the host's workflows share: the tasks, their links and final conditions.</summary>
    public abstract class PanelWorkflow
    {
        internal WorkflowPanelTask InitialTask;
        internal readonly List<Link> Links = new List<Link>();
        internal readonly List<Link> Finals = new List<Link>();

        protected PanelWorkflow(IWorkflowArgs args)
        {
            Args = args;
        }

        protected IWorkflowArgs Args { get; private set; }

        public abstract NLSmartString WorkflowName { get; }

        public virtual bool IsTransparentWindow { get { return false; } }

        protected internal virtual WorkflowCommand OnCreateInitialCommand(WorkflowPanelTask task) { return null; }

        protected internal virtual WorkflowCommand OnCreateFinalCommand(WorkflowPanelTask task) { return null; }

        protected void AddInitialTask(WorkflowPanelTask task) { InitialTask = task; }

        protected void SetFinalTask(WorkflowPanelTask task) { SetFinalTask(task, () => true); }

        protected void SetFinalTask(WorkflowPanelTask task, ConditionChecker condition) { Finals.Add(new Link(task, condition, null)); }

        protected void AddTaskLink(WorkflowPanelTask from, ConditionChecker condition, WorkflowPanelTask to) { Links.Add(new Link(from, condition, to)); }

        protected void AddWizard(NLSmartString name, ConditionChecker condition, WorkflowPanelTask from, WorkflowPanelTask to)
        {
            AddTaskLink(from, condition, to);
        }

        internal class Link
        {
            public readonly WorkflowPanelTask From;
            public readonly ConditionChecker Condition;
            public readonly WorkflowPanelTask To;

            public Link(WorkflowPanelTask from, ConditionChecker condition, WorkflowPanelTask to)
            {
                From = from;
                Condition = condition;
                To = to;
            }
        }
    }

    public class SingleTaskWorkflow : PanelWorkflow
    {
        protected SingleTaskWorkflow(IWorkflowArgs args, WorkflowPanelTask task) : base(args)
        {
            AddInitialTask(task);
            SetFinalTask(task);
        }

        public override NLSmartString WorkflowName { get { return NLSmartString.Empty; } }

        protected virtual void OnRightfunctionKey(object sender, EventArgs args) { }
    }
}

namespace Brimeto.SCS900.Common
{
    using Brimeto.SCS900.Framework.Workflow;

    public abstract class GPSBasePanelWorkflow : PanelWorkflow
    {
        protected GPSBasePanelWorkflow(IWorkflowArgs args) : base(args) { }
    }
}
