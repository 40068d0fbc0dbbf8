/*
 * Refreshes data for TccSyncTask.CurrentSiteName through the existing shared archiver and blocks
 * until its completion callback fires. It then sets the task's LoggedOn flag from the reported
 * result.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.TccCE;

internal class TccSiteSyncCommand : Brimeto.SCS900.Framework.Workflow.SynchronousCommand
{
    protected NLManualResetEvent completionEvent = new NLManualResetEvent(false);
    private bool success;
    private TccSyncTask task;

    public override bool IsCancelEnabled
    {
        get
        {
            return false;
        }
    }

    public TccSiteSyncCommand(TccSyncTask task) : base(task)
    {
        this.task = task;
    }

    private void OnRefreshComplete(bool result)
    {
        this.success = result;
        this.completionEvent.Set();
    }

    protected override bool OnExecute()
    {
        // Without an archiver no refresh happens; one must already exist, for example from
        // TccRootRefreshCommand.
        if (TccSyncTask.CurrentTcc == null)
        {
            return false;
        }

        // Resetting before the call keeps a signal left from an earlier run from ending the wait
        // early.
        this.success = false;
        this.completionEvent.Reset();
        base.SetMessageBoxTitle(SCS900Strings.Lbl_Synchronizing);
        base.UpdateWaitMessageBox(SCS900Strings.Lbl_RetrievingTCCData);
        // The archiver signals completion through OnRefreshComplete, which stores the result and
        // sets the event awaited below.
        TccSyncTask.CurrentTcc.RefreshTCCSiteData(TccSyncTask.CurrentSiteName, new TccArchiver.OnProcessComplete(this.OnRefreshComplete));
        while (!this.completionEvent.WaitOne())
        {
        }

        return true;
    }

    protected override bool OnFinish()
    {
        if (!this.success)
        {
            this.task.LoggedOn = false;
            base.ShowErrorMessage(SCS900Strings.Info_CouldNotLogOnToTCC);
        }
        else
        {
            this.task.LoggedOn = true;
        }

        return true;
    }
}
