/*
 * Creates the shared archiver and refreshes its root data on a worker thread, holding the
 * synchronous command until that finishes. It then records the log-on state on the owning task. If
 * TccSyncTask.CurrentTcc already exists, the refresh is skipped and counted as a success.
 */
using System.Threading;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.TccCE;

internal class TccRootRefreshCommand : Brimeto.SCS900.Framework.Workflow.SynchronousCommand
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

    public TccRootRefreshCommand(TccSyncTask task) : base(task)
    {
        this.task = task;
    }

    private void OnRefreshComplete(bool result)
    {
        this.success = result;
        this.completionEvent.Set();
    }

    private void RefreshRootData()
    {
        // Runs on the worker thread started in OnExecute and passes RefreshTCCRootData's result to
        // the completion callback.
        this.OnRefreshComplete(TccSyncTask.CurrentTcc.RefreshTCCRootData());
    }

    protected override bool OnExecute()
    {
        if (TccSyncTask.CurrentTcc != null)
        {
            this.success = true;
            return true;
        }

        IApplication application = this.task.GetUIFactory().Application;
        // The archiver is stored in the shared static before the refresh runs. It stays set even
        // when the refresh fails, so a later run takes the early return above.
        TccSyncTask.CurrentTcc = new TccArchiver(application, application.GetApplicationLogger(StringDecoder.Decode("", 63427)));
        this.success = false;
        this.completionEvent.Reset();
        base.SetMessageBoxTitle(SCS900Strings.Lbl_Synchronizing);
        base.UpdateWaitMessageBox(SCS900Strings.Lbl_RetrievingTCCData);
        // The refresh runs on its own thread while this thread blocks on the event that
        // OnRefreshComplete sets.
        new Thread(new ThreadStart(this.RefreshRootData)).Start();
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
