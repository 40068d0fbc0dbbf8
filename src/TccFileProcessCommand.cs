/*
 * Runs the current archiver's file processing as an asynchronous workflow command and blocks its
 * execute step until the archiver reports back. OnExecute resets the completion event, hands
 * OnProcessComplete to ProcessFiles and then waits on the event. The callback stores the result
 * and releases the wait, and OnFinish reports failure from that stored flag.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.TccCE;

internal class TccFileProcessCommand : Brimeto.SCS900.Framework.Workflow.AsynchronousCommand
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

    public TccFileProcessCommand(TccSyncTask task) : base(task)
    {
        this.task = task;
    }

    protected override bool OnStart()
    {
        base.SetMessageBoxTitle(SCS900Strings.Lbl_Synchronizing);
        base.UpdateWaitMessageBox(SCS900Strings.Lbl_RetrievingTCCData);
        return true;
    }

    private void OnProcessComplete(bool result)
    {
        this.success = result;
        this.completionEvent.Set();
    }

    protected override bool OnExecute()
    {
        // Cleared first so that any early return leaves OnFinish showing the error.
        this.success = false;
        if (TccSyncTask.CurrentTcc == null)
        {
            return false;
        }

        this.completionEvent.Reset();
        if (!TccSyncTask.CurrentTcc.ProcessFiles(new TccArchiver.OnProcessComplete(this.OnProcessComplete)))
        {
            return false;
        }

        // WaitOne has no timeout, so the loop re-waits only if it returns false. OnCancel can also
        // release the wait, which leaves success false.
        while (!this.completionEvent.WaitOne())
        {
        }

        return true;
    }

    protected override bool OnFinish()
    {
        if (!this.success)
        {
            base.ShowErrorMessage(SCS900Strings.Info_CouldNotLogOnToTCC);
        }

        return true;
    }

    protected override bool OnCancel()
    {
        completionEvent.Set();

        return true;
    }
}
