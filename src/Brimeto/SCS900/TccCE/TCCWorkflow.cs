/*
 * Defines the TCC synchronization workflow, which checks internet access first and then runs a
 * sync task. Conditions read from that sync task branch the flow to deleted-data review, conflict
 * resolution, a notice or a summary. Each branch is added both as a task link and as a wizard,
 * with the same condition and tasks. The final command runs a TCC sync and an issue report
 * together, and three tasks can end the workflow under their own conditions.
 */
using Brimeto.SCS900.Driver.GPS;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Common;
using Brimeto.SCS900.Framework;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.TCC2.Api;
using Brimeto.SCS900.Testing.API;
using Brimeto.SCS900.Framework.Settings;

namespace Brimeto.SCS900.TccCE
{
	public class TCCWorkflow : GPSBasePanelWorkflow
	{
	    public override NLSmartString WorkflowName
	    {
	        get
	        {
	            return SCS900Strings.Menu_TCC;
	        }
	    }

        public override bool IsTransparentWindow
        {
            get { return true; }
        }

        protected override WorkflowCommand OnCreateInitialCommand(WorkflowPanelTask task)
        {
            return new CheckInternetCommand(task);
        }

        protected override WorkflowCommand OnCreateFinalCommand(WorkflowPanelTask task)
        {
            MultiWorkflowCommand command = new MultiWorkflowCommand(task, new TccSyncCommand(task), new SendCheckReportIssuesToServerCommand(task));
            command.ShouldIgnoreFailedCommands = true;
            return command;
        }

        public TCCWorkflow(IWorkflowArgs args)
            : base(args)
		{
            // The shared static CurrentTcc is cleared before any task is built, so the tasks
            // created below see no value from an earlier run.
            TccSyncTask.CurrentTcc = null;

            TccSyncTask sync = new TccSyncTask(Args);
            DeletedDataReviewTask deletedData = new DeletedDataReviewTask(Args);
            TccSyncNoticeTask notice = new TccSyncNoticeTask(Args);
            TccSyncSummaryTask summary = new TccSyncSummaryTask(Args);
            ConflictResolutionTask conflicts = new ConflictResolutionTask(Args);

            AddInitialTask(sync);

            AddTaskLink(sync, new ConditionChecker(sync.HasDeletedFiles), deletedData);

            // Conflicts go straight to resolution only when there are no deleted files; with
            // deleted files, the review runs first and links on to conflicts under the next
            // condition.
            AddTaskLink(sync, new ConditionChecker(sync.HasConflictsWithoutDeletedFiles), conflicts);

            AddTaskLink(deletedData, new ConditionChecker(sync.HasConflicts), conflicts);

            AddTaskLink(sync, new ConditionChecker(sync.IsDirty), notice);

            AddTaskLink(sync, new ConditionChecker(sync.IsRefreshPending), summary);

            AddWizard(NLSmartString.FromFixedText(""), new ConditionChecker(sync.HasDeletedFiles)
                , sync, deletedData);

            AddWizard(NLSmartString.FromFixedText(""), new ConditionChecker(sync.HasConflictsWithoutDeletedFiles)
                , sync, conflicts);

            AddWizard(NLSmartString.FromFixedText(""), new ConditionChecker(sync.HasConflicts)
                , deletedData, conflicts);

            AddWizard(NLSmartString.FromFixedText(""), new ConditionChecker(sync.IsDirty)
                , sync, notice);

            AddWizard(NLSmartString.FromFixedText(""), new ConditionChecker(sync.IsRefreshPending)
                , sync, summary);

            // Sync ends the workflow when it can sync without changes, deleted-data review ends it
            // when there are no conflicts, and conflict resolution always ends it.
            SetFinalTask(sync, new ConditionChecker(sync.CanSyncWithoutChanges));

            SetFinalTask(deletedData, new ConditionChecker(sync.HasNoConflicts));

            SetFinalTask(conflicts);
        }
    }
}
