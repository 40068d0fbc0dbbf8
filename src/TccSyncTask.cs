/*
 * Lets the user choose to synchronise a whole site, one work order or one design, and records that
 * choice on a TccArchiver kept in a static property that other tasks, such as the conflict panel,
 * also read. The constructor registers a refresh command to run before the panel and a
 * file-processing command to run after it. When the refresh finishes, the task either runs an
 * issue-report command (when not logged on) or loads site data. Picking an item in the sync combo
 * shows the matching work order or design combo. OnValidateData copies the choice onto CurrentTcc
 * and stores the deleted directories and files in the workflow args, where the Has... predicates
 * read them together with the archiver's conflict count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.TccCE;
using Brimeto.SCS900.UI;

internal partial class TccSyncTask : WorkflowPanelTask
{
    IGCComboBoxControl m_COMBOCONTRSync;            
	IGCComboBoxControl m_COMBOCONTRWorkOrder;
    IGCComboBoxControl m_COMBOCONTRDesigns;         
	IGCComboBoxControl m_COMBOCONTRJobsites;
    /// <summary>
    /// Static, so every TccSyncTask instance and ConflictResolutionTask share one archiver, and it
    /// stays set after the panel closes.
    /// </summary>
    private static TccArchiver currentTcc;
    /// <summary>
    /// Cleared in OnCreatePanel and OnUpdateOpenedTaskPanel.
    /// </summary>
    bool isDirty = false;
    bool isRefreshPending = false;
    /// <summary>
    /// Defaults to false and is changed only through the LoggedOn setter, so OnPreCommandFinished
    /// takes the issue-report path unless the setter has run first.
    /// </summary>
    bool loggedOn;

    private static string currentSiteName;

    #region General Utility
    public IGCComboBoxControl SiteComboBox
    {
        get { return m_COMBOCONTRJobsites; }
        set { m_COMBOCONTRJobsites = value; }
    }

    public IGCComboBoxControl WorkOrderComboBox
    {
        get { return m_COMBOCONTRWorkOrder; }
        set { m_COMBOCONTRWorkOrder = value; }
    }

    public static TccArchiver CurrentTcc
    {
        get { return TccSyncTask.currentTcc; }
        set { TccSyncTask.currentTcc = value; }
    }

    public static string CurrentSiteName
    {
        get { return TccSyncTask.currentSiteName; }
        set { TccSyncTask.currentSiteName = value; }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// The pre command gets OnPreCommandFinished as its completion callback, and that callback
    /// decides between reporting issues and loading site data.
    /// </summary>
    public TccSyncTask(IWorkflowArgs args) : base(args)
	{
        SetPreCommand(new TccRootRefreshCommand(this), this.OnPreCommandFinished);
        SetPostCommand(new TccFileProcessCommand(this));
    }
    #endregion

    #region Utility Methods
    /// <summary>
    /// True if either list is non-empty, e.g. no deleted directories and one deleted file gives
    /// true. A failed "as" cast yields null, which counts as nothing deleted.
    /// </summary>
    internal bool HasDeletedFiles()
    {
        var deletedDirs =
                Args.GetData(TccArgs.DELETED_DIRS)
                    as List<System.IO.DirectoryInfo>;

        var deletedFiles =
                Args.GetData(TccArgs.DELETED_FILES)
                    as List<System.IO.FileInfo>;

        if (deletedDirs != null && deletedDirs.Count > 0)
            return true;

        if (deletedFiles == null)
            return false;

        return deletedFiles.Count > 0;
    }
    /// <summary>
    /// A null archiver, null conflicts and an empty conflict collection all count as no conflicts.
    /// </summary>
    internal bool HasConflicts()
    {
        if (CurrentTcc == null)
            return false;
        if (CurrentTcc.Conflicts == null)
            return false;

        if (CurrentTcc.Conflicts.Count <= 0)
            return false;

        return true;
    }
    internal bool HasNoConflicts()
    {
        return !HasConflicts();
    }
    internal bool HasNoDeletedFiles()
    {
        return !HasDeletedFiles();
    }
    /// <summary>
    /// This method and the two below cover three of the four combinations of the two checks;
    /// CanSyncWithoutChanges is true only when both are false.
    /// </summary>
    internal bool HasDeletedFilesWithoutConflicts()
    {
        if (!HasConflicts() && HasDeletedFiles())
            return true;
        return false;
    }
    internal bool CanSyncWithoutChanges()
    {
        if (!HasConflicts() && !HasDeletedFiles())
            return true;
        return false;
    }
    internal bool HasConflictsWithoutDeletedFiles()
    {
        if (HasConflicts() && !HasDeletedFiles())
            return true;
        return false;
    }
    #endregion

    #region WorkflowPanelTask Overriden Properties
    public override NLSmartString TaskName
    {	
        get
		{
			return SCS900Strings.Menu_TCC;
		}
    }
    #endregion

    #region WorkflowPanelTask Overriden Methods

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        // Contr. Sync Combobox
       m_COMBOCONTRSync = UIFactory.CreateComboBoxControl();
        m_COMBOCONTRSync.LabelText = SCS900Strings.Lbl_Synchronize;      
        m_COMBOCONTRSync.AddItem(SCS900Strings.Lbl_Site);
       m_COMBOCONTRSync.AddItem(SCS900Strings.Lbl_Workorder);
       m_COMBOCONTRSync.AddItem(SCS900Strings.Lbl_DesignName);
       m_COMBOCONTRSync.OnSelectedItemChanged += OnCOMBOCONTRSyncSelectedItemUpdated;
        panel.AddControl(m_COMBOCONTRSync);

       // Contr. Jobsite Combobox
       m_COMBOCONTRJobsites = UIFactory.CreateComboBoxControl();
        m_COMBOCONTRJobsites.LabelText = SCS900Strings.Lbl_Site;
        // Choosing another site reloads the site data.
        m_COMBOCONTRJobsites.OnSelectedItemChanged += OnCOMBOCONTRJobsitesSelectedItemUpdated;
        panel.AddControl(m_COMBOCONTRJobsites);

        // Contr. Workorder Combobox
        m_COMBOCONTRWorkOrder = UIFactory.CreateComboBoxControl();
        m_COMBOCONTRWorkOrder.LabelText = SCS900Strings.Lbl_Workorder;      
       // Hidden until the sync combo selects work order (index 1); the design combo below waits
       // for index 2 in the same way.
       m_COMBOCONTRWorkOrder.VisibleInLayout = false;
       panel.AddControl(m_COMBOCONTRWorkOrder);
       
       // Contr. Design Combobox
        m_COMBOCONTRDesigns = UIFactory.CreateComboBoxControl();
        m_COMBOCONTRDesigns.LabelText = SCS900Strings.Lbl_DesignName;
       m_COMBOCONTRDesigns.VisibleInLayout = false;
       panel.AddControl(m_COMBOCONTRDesigns);

       // Set only after all four combos exist, because the sync handler changes the work order and
       // design combos if this assignment raises the selection event.
       m_COMBOCONTRSync.SelectedIndex = 0;

       // link up events to the panel
       panel.KeyDown += HandleKeyDown;

       isDirty = false;

        return true;
    }

    internal bool IsDirty()
    {
        return isDirty;        
    }

    internal bool IsRefreshPending()
    {
        return isRefreshPending;       
    }

    public bool LoggedOn
    {
        set { this.loggedOn = value; }
    }
    
    protected void HandleKeyDown(object sender, KeyEventArgs e)
    {
    }

    protected override void OnUpdateOpenedTaskPanel()
    {
        isDirty = false;
        isRefreshPending = false;
    }

    private void OnPreCommandFinished()
    {
        if (!loggedOn)
        {
            var reportIssuesCommand = new SendCheckReportIssuesToServerCommand(this);

            // If the report command cannot execute, the task is cancelled at once.
            if (reportIssuesCommand.CanExecute)
            {
                // Run the pre cmd until it is finished,
                // meaning the user will not be allowed to navigate away
                // from this panel until the pre cmd has finished running
                RunCommandUntilFinish(reportIssuesCommand, this.OnSyncCancelled);
            }
            else
            {
                SendCancelEvent();
            }
            return;
        }

        if (ShouldLoadSiteData())
            LoadSiteData();
    }

    private void OnCOMBOCONTRSyncSelectedItemUpdated(object sender, EventArgs e)
    {
        // The cases follow the AddItem order: 0 site, 1 work order, 2 design.
        switch (m_COMBOCONTRSync.SelectedIndex)
        {
            case 0:
                m_COMBOCONTRWorkOrder.VisibleInLayout = false;
                m_COMBOCONTRDesigns.VisibleInLayout = false;
                break;

            case 1:
                m_COMBOCONTRWorkOrder.VisibleInLayout = true;
                m_COMBOCONTRDesigns.VisibleInLayout = false;
                break;

            case 2:
                m_COMBOCONTRWorkOrder.VisibleInLayout = false;
                m_COMBOCONTRDesigns.VisibleInLayout = true;
                break;

            default:
                break;
        }

        // Redraws so the visibility changes take effect in the layout.
        RefreshPanelDisplay();
    }

    private void OnCOMBOCONTRJobsitesSelectedItemUpdated(object sender, EventArgs e)
    {
        LoadSiteData();
    }

    /// <summary>
    /// Needs CurrentTcc to be set. SyncType is assigned before the selection check, so a failed
    /// check still leaves SyncType changed. Any index outside 0–2 leaves SyncType as it was and
    /// still passes validation.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        var sync_Index = this.m_COMBOCONTRSync.SelectedIndex;

        switch (sync_Index)
        {
            case 0:
                CurrentTcc.SyncType = TccArchiver.SyncTypes.site;
                break;
            case 1:
                CurrentTcc.SyncType = TccArchiver.SyncTypes.workorder;
                if (this.m_COMBOCONTRWorkOrder.SelectedItem == null)
                {
                    // The error message is the label of the combo that is missing a selection.
                    errorMsg = SCS900Strings.Lbl_Workorder;
                    return false;
                }
                // The name is taken from the selected item's ToString.
                CurrentTcc.DesignOrWOName = this.m_COMBOCONTRWorkOrder.SelectedItem.ToString();
                break;
            case 2:
                CurrentTcc.SyncType = TccArchiver.SyncTypes.design;
                if (this.m_COMBOCONTRDesigns.SelectedItem == null)
                {
                    errorMsg = SCS900Strings.Lbl_DesignName;
                    return false;
                }
                CurrentTcc.DesignOrWOName = this.m_COMBOCONTRDesigns.SelectedItem.ToString();
                break;
        }

        // grab any deleted work orders and designs
        Args.SetData(TccArgs.DELETED_DIRS, 
            CurrentTcc.GetDeletedTccWOsOrDesigns());
        
        // grab any deleted files
        Args.SetData(TccArgs.DELETED_FILES,
                CurrentTcc.GetDeletedFiles());

        errorMsg = NLSmartString.Empty;
		return true;
    }   
    protected override bool OnAction()
	{
        // Do Nothing
        return true;
    }

    /// <summary>
    /// Passed as the cancel callback when the issue-report command runs.
    /// </summary>
    private void OnSyncCancelled()
    {
        SendCancelEvent();
    }
    #endregion
}
