/*
 * Runs a full synchronisation through the shared archiver as an asynchronous command, showing each
 * new file name in the wait box while it runs. OnExecute passes three callbacks to Sync and blocks
 * until OnSyncComplete or OnCancel sets the completion event. OnFinish reports the outcome and, on
 * failure, moves any archive directory into the site folder. In every case it clears
 * TccSyncTask.CurrentTcc and the ARCHIVE_DIR argument, so the next sync needs a new archiver.
 */
using System;
using System.IO;
using System.Threading;
using TCC2.API;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.TccCE;

internal class TccSyncCommand : Brimeto.SCS900.Framework.Workflow.AsynchronousCommand
{
    protected NLManualResetEvent completionEvent = new NLManualResetEvent(false);
    private bool success;
    private WorkflowPanelTask task;

    public override bool IsCancelEnabled
    {
        get
        {
            return false;
        }
    }

    public TccSyncCommand(WorkflowPanelTask task) : base(task)
    {
        this.task = task;
    }

    protected override bool OnStart()
    {
        base.SetMessageBoxTitle(SCS900Strings.Lbl_Synchronizing);
        base.UpdateWaitMessageBox(SCS900Strings.Lbl_RetrievingTCCData);
        return true;
    }

    private void OnProgress(object sender, ProgressEventArgs e)
    {
    }

    private void OnNewFile(string fileName)
    {
        base.UpdateWaitMessageBox(NLSmartString.FromFixedText(fileName), 0);
    }

    private void OnSyncComplete(bool result)
    {
        this.success = result;
        this.completionEvent.Set();
    }

    protected override bool OnExecute()
    {
        this.success = false;
        this.completionEvent.Reset();
        // Requires TccSyncTask.CurrentTcc to be set. A false return means Sync did not start, so
        // no callback is awaited.
        if (!TccSyncTask.CurrentTcc.Sync(new EventHandler<ProgressEventArgs>(this.OnProgress), new TccArchiver.OnNewFile(this.OnNewFile), new TccArchiver.OnProcessComplete(this.OnSyncComplete)))
        {
            return false;
        }

        // The sleep runs only between waits that return false.
        while (!this.completionEvent.WaitOne())
        {
            Thread.Sleep(1);
        }

        return true;
    }

    protected override bool OnFinish()
    {
        if (this.success)
        {
            // A closed site gets no completion message. When the synced site is the one selected
            // for opening, the file-open label is appended after a separator string.
            if (!TccArgs.ClosedSite.BoolValue)
            {
                if (TccSyncTask.CurrentSiteName == OpenWOWorkflowArgs.SelectedSite.StringValue)
                {
                    string message = SCS900Strings.Msg_SynchonizationCompleted.ToString() + StringDecoder.Decode("", 59781) + SCS900Strings.Lbl_FileOpen.ToString();
                    base.ShowInfoMessage(NLSmartString.FromFixedText(message));
                }
                else
                {
                    base.ShowInfoMessage(SCS900Strings.Msg_SynchonizationCompleted);
                }
            }
        }
        else
        {
            if (!this.IsCancelled)
            {
                base.ShowErrorMessage(SCS900Strings.Lbl_ErrorDownloadingData);
            }

            // On failure, an existing archive directory is moved under the site's folder inside
            // AllSiteSettings.Instance.FilePath. Any exception, including one from a value that is
            // not a DirectoryInfo, is ignored, which leaves the directory where it was.
            object archiveDir = base.Args.GetData(TccArgs.ARCHIVE_DIR);
            if (archiveDir != null)
            {
                try
                {
                    DirectoryInfo directory = archiveDir as DirectoryInfo;
                    if (directory.Exists)
                    {
                        string sitePath = Path.Combine(AllSiteSettings.Instance.FilePath, TccSyncTask.CurrentSiteName);
                        directory.MoveTo(Path.Combine(sitePath, StringDecoder.Decode("", 58115)));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        TccSyncTask.CurrentTcc = null;
        base.Args.SetData(TccArgs.ARCHIVE_DIR, null);
        return true;
    }

    protected override bool OnCancel()
    {
        base.UpdateWaitMessageBox(SCS900Strings.Wait_Cancelling);
        // Asks the archiver to stop, waits two seconds and then releases the OnExecute wait with
        // success still false.
        TccSyncTask.CurrentTcc.CancelUploadDownload();
        Thread.Sleep(2000);
        this.completionEvent.Set();

        return true;
    }
}
