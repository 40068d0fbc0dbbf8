/*
 * Shows the WOAndDesignsFromLastSync text of the shared archiver in a multi-line static text
 * control, with no OK or Cancel buttons. TccSyncTask.CurrentTcc must be non-null when the panel is
 * built, but TccSyncCommand.OnFinish clears it. Validation and action always succeed.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

internal class TccSyncSummaryTask : WorkflowPanelTask
{
    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Menu_TCC;
        }
    }

    public TccSyncSummaryTask(IWorkflowArgs args) : base(args)
    {
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        IGCStaticTextControl textControl = UIFactory.CreateStaticTextControl();
        textControl.IsMultiLine = true;
        textControl.StaticText = NLSmartString.FromFixedText(TccSyncTask.CurrentTcc.WOAndDesignsFromLastSync);
        panel.AddControl(textControl);
        base.ShowOkButton(false);
        base.ShowCancelButton(false);
        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = null;
        return true;
    }

    protected override bool OnAction()
    {
        return true;
    }
}
