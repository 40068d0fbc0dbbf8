/*
 * Shows the user the work orders, designs and finished files that TCC reported deleted, then acts
 * on that list when the panel is validated. OnCreatePanel reads the deleted directories and files
 * from the workflow args, splits the directories into designs and work orders, and builds the
 * panel with check boxes for work orders and files, all checked, while designs are listed as plain
 * text. OnValidateData drops unchecked entries from both the task's lists and the shared args
 * lists, then deletes every design and moves the remaining work orders and files into an archive
 * folder under the temp path. If any affected directory lies inside the open design or work order,
 * the user must first agree to close the site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Data;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Data.Events;
using Brimeto.SCS900.FeatureSet;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Database;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Framework.TestInterfaces;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Localization;
using Brimeto.SCS900.Manager;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using RS=Brimeto.SCS900.Resources.SCS900Strings;

class DeletedDataReviewTask : WorkflowPanelTask
{
    #region Data Members
    /// <summary>
    /// Sentinel for "no check box added"; leaving the selection indexes at this value stops the
    /// reverse loops in OnValidateData from running, so a check box group that was never created is
    /// never touched.
    /// </summary>
    private const int UNSELECTED = -1;
    private IGCCheckBoxGroupControl mCheckGroupFinished = null, mCheckGroupFileFinished = null;
    /// <summary>
    /// Each holds the index returned for the last check box added, so it is the highest valid index
    /// and the starting point for the reverse scans in OnValidateData.
    /// </summary>
    private int mFinishedSelected = UNSELECTED, mFinishedFileSelected = UNSELECTED;
    /// <summary>
    /// mListedWOs and mListedFiles keep the entries in the same order as the check boxes; the
    /// working lists are rebuilt from them on each validation so that a check box index still maps
    /// to the right entry.
    /// </summary>
    private List<DirectoryInfo> mFinishedWOs = null, mFinishedDesigns = null, mListedWOs = null;
    private List<FileInfo> mFinishedFiles = null, mListedFiles = null;
    /// <summary>
    /// Kept across validations; once set, later passes no longer wipe and recreate the temp archive
    /// folder.
    /// </summary>
    private bool mArchiveCreated = false;
    private IGCUIFactory mUIFactory = null;
    #endregion

    #region Constructors

    public DeletedDataReviewTask(IWorkflowArgs args) : base(args) { }
    #endregion

    public override NLSmartString TaskName { get { return RS.Menu_TCC; } }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        IGCStaticTextControl lblMessage;//since we will be using more than once in the following code
        IGCBitmapControl divider;

        mUIFactory = UIFactory;

        List<DirectoryInfo> dirs = Args.GetData(TccArgs.DELETED_DIRS) as List<DirectoryInfo>;
        List<FileInfo> files = Args.GetData(TccArgs.DELETED_FILES) as List<FileInfo>;

        // With nothing reported deleted the method returns false before any controls are built.
        if ((dirs == null || dirs.Count == 0) && (files == null || files.Count == 0))
            return false;

        mFinishedDesigns = TccSyncTask.CurrentTcc.ParseDesignsFromDeletes(dirs);
        mFinishedWOs = TccSyncTask.CurrentTcc.ParseWOsFromDeletes(dirs);
        mFinishedFiles = files;
        mListedWOs = new List<DirectoryInfo>(mFinishedWOs);
        // Copies are taken so the displayed order survives later removals from mFinishedFiles and
        // from the args list.
        mListedFiles = files == null ? null : new List<FileInfo>(files);
        
        //Display a note saying what data has been missing
        lblMessage = UIFactory.CreateStaticTextControl();
        lblMessage.StaticText = RS.Lbl_MissingTCCData;
        lblMessage.IsMultiLine = true;
        panel.AddControl(lblMessage); 

        divider = UIFactory.CreateBitmapControl();
        divider.SetBitmap(UIFactory.GetWorkflowDividerImage(), false, String.Empty);
        divider.Size = divider.SmartBitmap.Size;
        panel.AddControl(divider);

        // Tracks whether a section was drawn above, so a divider is added only between sections
        // and never twice in a row.
        bool divExists = false;

        if (mFinishedWOs != null && mFinishedWOs.Count > 0)
        {
            divExists = true;
            //Work Orders
            lblMessage = UIFactory.CreateStaticTextControl();
            lblMessage.StaticText = RS.Lbl_WODeleted;
            lblMessage.IsMultiLine = true;
            panel.AddControl(lblMessage);
            mCheckGroupFinished = UIFactory.CreateCheckBoxGroupControl();
            foreach (DirectoryInfo dir in mFinishedWOs)
            {
                mFinishedSelected = mCheckGroupFinished.AddCheckBox(NLSmartString.FromFixedText(dir.Name));
                // Every entry starts checked, so by default all listed work orders are archived.
                mCheckGroupFinished.SetChecked(mFinishedSelected, true);
                UIFactory.CreateStaticTextControl();
            }
            panel.AddControl(mCheckGroupFinished);
        }

        bool displayedDesDiv = false;
        if (mFinishedDesigns != null && mFinishedDesigns.Count > 0)
        {
            displayedDesDiv = true;
            if (divExists)
            {
                divider = UIFactory.CreateBitmapControl();
                divider.SetBitmap(UIFactory.GetWorkflowDividerImage(), false, String.Empty);
                divider.Size = divider.SmartBitmap.Size;
                panel.AddControl(divider);
            }
            //Display the designs which were deleted
            lblMessage = UIFactory.CreateStaticTextControl();
            lblMessage.StaticText = RS.Lbl_DesignsDeleted;
            lblMessage.IsMultiLine = true;
            panel.AddControl(lblMessage);
            // Designs get no check boxes; every listed design is deleted on validation.
            foreach (DirectoryInfo dir in mFinishedDesigns)
            {
                IGCStaticTextControl lbl = UIFactory.CreateStaticTextControl();
                lbl.StaticText = NLSmartString.FromFixedText(dir.Name);
                panel.AddControl(lbl);
            }
        }
        
        //Finished.txt file info
        if (mFinishedFiles != null && mFinishedFiles.Count > 0)
        {
            // A divider is needed if either earlier section was shown.
            if (divExists || displayedDesDiv)
            {
                divider = UIFactory.CreateBitmapControl();
                divider.SetBitmap(UIFactory.GetWorkflowDividerImage(), false, String.Empty);
                divider.Size = divider.SmartBitmap.Size;
                panel.AddControl(divider);
            }

            lblMessage = UIFactory.CreateStaticTextControl();
            lblMessage.StaticText = RS.Lbl_FileDeleted;
            lblMessage.IsMultiLine = true;
            panel.AddControl(lblMessage);
            mCheckGroupFileFinished = UIFactory.CreateCheckBoxGroupControl();
            foreach (FileInfo file in mFinishedFiles)
            {
                mFinishedFileSelected = mCheckGroupFileFinished.AddCheckBox(NLSmartString.FromFixedText(file.Name));
                mCheckGroupFileFinished.SetChecked(mFinishedFileSelected, true);
                UIFactory.CreateStaticTextControl();
            }
            panel.AddControl(mCheckGroupFileFinished);
        }
        return true;
    }

    private DirectoryInfo RemoveTrailingSlash(DirectoryInfo dir)
    {
        // Compares only the last character, case-insensitively, with a backslash; for example
        // "C:\\Site\\Des\\" becomes "C:\\Site\\Des", so later prefix comparisons line up with
        // paths that have no trailing separator.
        if(String.Compare(dir.FullName.Substring(dir.FullName.Length-1, 1), "\\", true)==0)
        {
            return new DirectoryInfo(dir.FullName.Substring(0, dir.FullName.Length - 1));
        }
        return dir;
    }

    /// <summary>
    /// Returns true when the directory is the open design's folder or the open work order's folder,
    /// or lies under either, using case-insensitive prefix matches on full paths; anything outside
    /// the site's file path returns false at once.
    /// </summary>
    private bool WillBeDeleted(DirectoryInfo dir)
    {
        DirectoryInfo selectedDesign;
        //Only directories inside the open site can affect it
        if (dir.FullName.Length < SiteSettings.Instance.FilePath.Length)
            return false;

        if (String.Compare(dir.FullName.Substring(0, SiteSettings.Instance.FilePath.Length), SiteSettings.Instance.FilePath, true) != 0)
            return false;

        if (OpenWOWorkflowArgs.SelectedDesign.StringValue.Length != 0)
        {
            selectedDesign = RemoveTrailingSlash(new DirectoryInfo((SCS900Project.GetProject(AllSiteSettings.ProjectPath).GetDesignPath(OpenWOWorkflowArgs.SelectedSite.StringValue, OpenWOWorkflowArgs.SelectedDesign.StringValue))));

            // The length check keeps Substring in range when the design path is longer than the
            // directory path.
            if (selectedDesign.FullName.Length <= dir.FullName.Length &&
                String.Compare(selectedDesign.FullName, dir.FullName.Substring(0, selectedDesign.FullName.Length), true) == 0)
                return true;
        }

        //Check if it has been selected for deletion already
        if (WOSettings.Instance.IsValid)
        {
            selectedDesign = RemoveTrailingSlash(new DirectoryInfo(WOSettings.Instance.FilePath));
            // A work order path longer than the directory means the directory cannot be inside it,
            // and the method stops here without further checks.
            if (selectedDesign.FullName.Length > dir.FullName.Length)
                return false;

            if (String.Compare(selectedDesign.FullName, dir.FullName.Substring(0, selectedDesign.FullName.Length), true) == 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// On OK, closes the files held by the current feature's map manager and records the closure in
    /// the ClosedSite parameter; on Cancel nothing is closed and false is returned.
    /// </summary>
    private bool ShowSiteWillBeClosed()
    {
        IFeature currentFeature = Args.GetData(BaseWorkflowArgs.Feature_Data) as IFeature;
        MessageBoxResultType resultType = mUIFactory.ShowMessageBox(RS.Txt_SiteWillBeClosed, MessageBoxType.OKCancel);
        if (resultType == MessageBoxResultType.OK)
        {
            SiteManagmentUtilities.CloseFiles(currentFeature.MapManager);
            SetBoolParamValue(TccArgs.ClosedSite, true);
            return true;
        }
        return false;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = NLSmartString.Empty;
        // Reset on every validation so the flag only reflects a closure made during this pass.
        SetBoolParamValue(TccArgs.ClosedSite, false);
        int selectedIndex; 
        List<DirectoryInfo> finishedDirs = Args.GetData(TccArgs.DELETED_DIRS) as List<DirectoryInfo>;
        List<FileInfo> finishedFiles = Args.GetData(TccArgs.DELETED_FILES) as List<FileInfo>;
        // Rebuilt from the displayed snapshot because an earlier validation may already have
        // removed entries, which would shift indices away from the check boxes.
        mFinishedWOs = new List<DirectoryInfo>(mListedWOs);
        if (mListedFiles != null)
            mFinishedFiles = new List<FileInfo>(mListedFiles);

        // Walks from the highest index down to zero so removing an entry never shifts the ones not
        // yet visited; with three entries and index 1 unchecked, removing it at step 1 leaves
        // index 0 in place. The same entry is also removed from the shared args list.
        for (selectedIndex = mFinishedSelected; selectedIndex >= 0; selectedIndex--)
        {
            if (!mCheckGroupFinished.IsChecked(selectedIndex))
            {
                DirectoryInfo selectedDirect = mFinishedWOs[selectedIndex];
                mFinishedWOs.Remove(selectedDirect);
                finishedDirs.Remove(selectedDirect);
            }
        }

        for (selectedIndex = mFinishedFileSelected; selectedIndex >= 0; selectedIndex--)
        {
            if (!mCheckGroupFileFinished.IsChecked(selectedIndex))
            {
                FileInfo selectedFile = mFinishedFiles[selectedIndex];
                mFinishedFiles.Remove(selectedFile);
                finishedFiles.Remove(selectedFile);
            }
        }

        //Make sure we have created the archive folder
        if(!TccSyncTask.CurrentTcc.CreateArchiveFolderIfNeeded())
        {
            errorMsg = RS.Err_UnableToArchiveDataOnTCC;
            return false;
        }

        // Ensures the close-site prompt is shown at most once across both the design and work
        // order loops.
        bool siteClosed = false;

        //Deal with designs
        if (mFinishedDesigns != null)
        {
            // Designs are handled first, so designs deleted before a cancelled prompt stay deleted
            // even though validation then fails.
            foreach (DirectoryInfo selectedDirectory in mFinishedDesigns)
            {
                //Remove directory from missing MTCC directory list
                TccSyncTask.CurrentTcc.RemoveMissingTCCDirFromList(selectedDirectory.FullName);

                //If the directory will be deleted prompt user to close all files first
                if(!siteClosed)
                {
                    if(WillBeDeleted(selectedDirectory))
                    {
                        siteClosed = true;
                        // Cancelling aborts the whole validation, leaving all later designs, work
                        // orders and files untouched.
                        if(!ShowSiteWillBeClosed())
                        {
                            return false;
                        }
                    }
                }                    

                //Delete Design
                try
                {
                    // A recursive delete; a failure is reported to the user and the loop goes on
                    // with the next design.
                    selectedDirectory.Delete(true);
                }
                catch (Exception)
                {
                    //For some reason the delete failed
                    ShowErrorMessage(RS.Err_FailedToDeleteDesignFormat(NLSmartString.FromFixedText(selectedDirectory.Name)));
                }
            }
        }

        //Deal with directories
        DirectoryInfo archiveDirectory = new DirectoryInfo(Path.Combine(Path.GetTempPath(),TccSyncTask.CurrentSiteName));
        // Archive location is the temp path joined with the current site name, shared by work
        // orders and finished files.
        if (mFinishedWOs != null && mFinishedWOs.Count > 0)
        {
            foreach (DirectoryInfo selectedDirectory in mFinishedWOs)
            {
                //Remove directory from missing MTCC directory list
                TccSyncTask.CurrentTcc.RemoveMissingTCCDirFromList(selectedDirectory.FullName);

                //If the directory will be deleted prompt user to close all files first
                if (!siteClosed)
                {
                    if (WillBeDeleted(selectedDirectory))
                    {
                        siteClosed = true;
                        if (!ShowSiteWillBeClosed())
                        {
                            return false;
                        }
                    }
                }   
            
            
                try
                {
                    if (!mArchiveCreated)
                    {
                        // On the first move of this task, any leftover archive folder from an
                        // earlier run is removed with its contents, so the archive holds only what
                        // is moved now.
                        if (archiveDirectory.Exists)
                            archiveDirectory.Delete(true);

                        archiveDirectory.Create();
                    }

                    //Archive the directory
                    mArchiveCreated = true;
                    // Each work order keeps its own folder name inside the archive; a failed move
                    // is reported and the loop continues.
                    selectedDirectory.MoveTo(Path.Combine(archiveDirectory.FullName, selectedDirectory.Name));
                }
                catch (Exception)
                {
                    ShowErrorMessage(RS.Err_FailedToDeleteWOFormat(NLSmartString.FromFixedText(selectedDirectory.Name)));
                }
            }
        }

        //Move the finished files into the archive folder
        if (mFinishedFiles != null && mFinishedFiles.Count > 0)
        {
            foreach (FileInfo selectedFiles in mFinishedFiles)
            {

                //Remove directory from missing MTCC directory list
                TccSyncTask.CurrentTcc.RemoveMissingTCCDirFromList(selectedFiles.FullName);

                try
                {
                    // Files reuse the archive created by the work order loop; only when it is
                    // missing and not yet created here is it created, without wiping anything.
                    if (!archiveDirectory.Exists)
                    {
                        if (!mArchiveCreated)
                        {
                            archiveDirectory.Create();
                            mArchiveCreated = true;
                        }
                    }

                    mArchiveCreated = true;
                    // Files are placed flat in the archive root under their own names.
                    selectedFiles.MoveTo(Path.Combine(archiveDirectory.FullName, selectedFiles.Name));
                }
                catch (Exception)
                {
                    ShowErrorMessage(RS.Err_FailedToDeleteFileFormat(NLSmartString.FromFixedText(selectedFiles.Name)));
                }
            }
        }
        
        //set the correct param value
        if (mArchiveCreated)
        {
            TccSyncTask.CurrentTcc.ArchiveDirectory = archiveDirectory;
            Args.SetData(TccArgs.ARCHIVE_DIR, archiveDirectory);
        }
        errorMsg = NLSmartString.Empty;
        return true;
    }

    /// <summary>
    /// All work happens in OnValidateData, so the action step has nothing left to do and always
    /// succeeds.
    /// </summary>
    protected override bool OnAction()
    {
        return true;
    }
}
