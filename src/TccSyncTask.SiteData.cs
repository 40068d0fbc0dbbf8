/*
 * Fills the site, work order and design combo boxes from CurrentTcc, and syncs the selected site
 * before listing that site's work orders and designs. Sites are listed only while none is
 * selected, so later calls keep the current choice.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;

internal partial class TccSyncTask
{
    #region Site Data
    private bool ShouldLoadSiteData()
    {
        return CurrentTcc != null;
    }

    /// <summary>
    /// Lists the sites once (selecting the open site), then refreshes the selected
    /// site's TCC data and lists its work orders and designs
    /// </summary>
    private void LoadSiteData()
    {
        List<string> names;
        if (SiteComboBox.SelectedItem == null)
        {
            CurrentTcc.GetUniqueSiteList(out names);
            // If the open site is not in the list, FindIndex gives -1, which leaves nothing
            // selected, so the check below ends the load.
            FillList(SiteComboBox, names, names.FindIndex(name => string.Compare(name, OpenWOWorkflowArgs.SelectedSite.StringValue, true) == 0));
            if (SiteComboBox.SelectedItem == null)
                return;
        }

        CurrentSiteName = SiteComboBox.SelectedItem.ToString();
        RunCommandUntilFinish(new TccSiteSyncCommand(this), this.OnSyncCancelled);

        CurrentTcc.GetUniqueWorkOrderList(out names);
        FillList(WorkOrderComboBox, names, 0);
        CurrentTcc.GetUniqueDesignList(out names);
        FillList(m_COMBOCONTRDesigns, names, 0);
    }

    private static void FillList(IGCComboBoxControl list, List<string> names, int selected)
    {
        list.Clear();
        foreach (string name in names)
            list.AddItem(NLSmartString.FromFixedText(name));
        // With no names, index 0 fails the check and becomes -1, so nothing is selected.
        list.SelectedIndex = selected < names.Count ? selected : -1;
    }
    #endregion
}
