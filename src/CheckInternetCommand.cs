/*
 * Asynchronous command that checks for an internet connection. It shows a wait message at start
 * and an error at finish when none is found, and its cancel button is disabled and hidden.
 */
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;

// command that checks for an internet connection
internal class CheckInternetCommand : AsynchronousCommand
{
  bool m_bConnected = false;
  public override bool IsCancelEnabled
  {
    get
    {
      return false;
    }
  }
  public override bool HideCancelButton
  {
    get
    {
      return true;
    }
  }
  public CheckInternetCommand(WorkflowPanelTask task)
    : base(task)
  {
    m_bConnected = false;
  }
  protected override bool OnStart()
  {
    m_bConnected = false;
    UpdateWaitMessageBox(SCS900Strings.Wait_CheckingForInternet);
    return true;
  }

  protected override bool OnExecute()
  {
    // The result is stored here and read by OnFinish, which fails the command when it is false.
    m_bConnected = Task.GetUIFactory().Application.CheckForInternetConnection(null, false);
    return true;
  }

  protected override bool OnFinish()
  {
    if (m_bConnected)
    {
      return true;
    }
    ShowErrorMessage(SCS900Strings.Err_FailedToConnectToInternet);
    return false;
  }

  protected override bool OnCancel()
  {
    return true;
  }
}
