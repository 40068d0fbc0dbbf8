/*
 * Shows one download-or-upload choice for each file conflict held by the shared
 * TccSyncTask.CurrentTcc archiver, then writes the choices back into it. OnCreatePanel walks the
 * conflicts in enumeration order and adds a divider, the local file name and a two-button group
 * for each, keeping the groups in m_radioButtons in that same order. OnValidateData pairs the i-th
 * group with the i-th conflict, stores true for download or false for upload, and queues .ctb
 * files for the controller or the TCC archive. Both methods read the static CurrentTcc, so it and
 * its conflicts must exist before the panel is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.TccCE;
using Brimeto.SCS900.UI;

internal class ConflictResolutionTask : WorkflowPanelTask
{
    /// <summary>
    /// Holds one group per conflict; position i is matched to Conflicts.ElementAt(i) in
    /// OnValidateData, so it is cleared on every build to keep stale groups out of the pairing.
    /// </summary>
    List<IGCRadioButtonGroupControl> m_radioButtons = new List<IGCRadioButtonGroupControl>(10); 

	public ConflictResolutionTask(IWorkflowArgs args) : base(args)
	{
	}

    public override NLSmartString TaskName
    {	
        get
		{
			return SCS900Strings.Menu_TCC;
		}
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        IGCRadioButtonGroupControl rb = null;

        m_radioButtons.Clear();

        // With no archiver or no conflict collection there is nothing to list, so false is
        // returned before any control is added.
        if (TccSyncTask.CurrentTcc == null)
            return false;
        if (TccSyncTask.CurrentTcc.Conflicts == null)
            return false;

        var conflictLabel = UIFactory.CreateStaticTextControl();
        conflictLabel.IsMultiLine = true;
        conflictLabel.StaticText = SCS900Strings.Lbl_FileConflict;
        panel.AddControl(conflictLabel);

        foreach (var conflict in TccSyncTask.CurrentTcc.Conflicts)
        {
            var bmpControl = UIFactory.CreateBitmapControl();
            bmpControl.SetBitmap(UIFactory.GetWorkflowDividerImage(), false, string.Empty);
            bmpControl.Size = bmpControl.SmartBitmap.Size;
            panel.AddControl(bmpControl);

            conflictLabel = UIFactory.CreateStaticTextControl();
            conflictLabel.StaticText = NLSmartString.FromFixedText(conflict.Key.LocalFile.Name);
            panel.AddControl(conflictLabel);

            rb = UIFactory.CreateRadioButtonGroupControl();
            panel.AddControl(rb);

            m_radioButtons.Add(rb);
            rb.AddRadioButton(SCS900Strings.Lbl_Download);
            rb.AddRadioButton(SCS900Strings.Lbl_Upload);
            // Index 0 is Download, so each conflict defaults to download unless the user picks
            // Upload.
            rb.SelectedIndex = 0;
        }

        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = NLSmartString.Empty;

        if (TccSyncTask.CurrentTcc == null)
        {
            errorMsg = NLSmartString.Empty;
            return false;
        }

        var conflicts = TccSyncTask.CurrentTcc.Conflicts;

        if (conflicts == null || conflicts.Count <= 0)
        {
            errorMsg = NLSmartString.Empty;
            return false;
        }

        // A count mismatch would make the positional pairing unreliable, so validation fails with
        // an empty message.
        if (m_radioButtons.Count != conflicts.Count)
        {
            errorMsg = NLSmartString.Empty;
            return false;
        }

        // If an exception occurs partway, conflicts before it are already updated and queued,
        // later ones keep their earlier values, and validation still returns true.
        try
        {
            int i = 0;
            foreach (var rb in m_radioButtons)
            {
                bool download;
                if (rb.SelectedIndex == 0)
                    download = true;
                else
                    download = false;

                // set selected file conflict value
                var item = conflicts.ElementAt(i);
                conflicts[item.Key] = download;

                // queue the file for the controller or the TCC archive
                var file = item.Key.LocalFile;
                
                // ToLower makes the match case-insensitive, so "Plan.CTB" is queued; files with
                // other extensions only get their conflict value set.
                if (file.Name.ToLower().EndsWith(".ctb"))
                {
                    if (download)
                    {
                        TccSyncTask.CurrentTcc.AddControlFileToArchiveOnController(file);
                    }
                    else
                    {
                        TccSyncTask.CurrentTcc.AddControlFileToArchiveOnTCC(file);
                    }
                }

                ++i;
            }
        }
        catch (Exception)
        {
        }

        // Ignore any errors
        return true;
    }

    /// <summary>
    /// All work happens in OnValidateData, so there is nothing left to do here.
    /// </summary>
    protected override bool OnAction()
	{
        return true;
	}
}
