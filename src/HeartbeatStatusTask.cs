/*
 * Builds a panel for switching heartbeat status reporting on or off and showing its state. On
 * creation it resolves the event-services client from the service container if none is held yet,
 * then adds a checkbox, a status label and a red position label, and subscribes to the client's
 * StatusChanged event. OnDestroyPanel removes that handler. Clicking the checkbox starts or stops
 * the service and stores the resulting state as a workflow parameter. UpdateControls rebuilds the
 * label texts, moving to the main form's thread when needed, and refreshes the panel only if a
 * label changed after the panel was shown.
 */
using System;
using System.Drawing;
using Brimeto.SCS900.Data.DataManagement;

using Brimeto.SCS900.UI;

using Brimeto.Notelib;
using Brimeto.SCS900.Framework;
using WorkflowArgs = Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Framework.Workflow;

 
class HeartbeatStatusTask : WorkflowPanelTask
{
    #region Initialization

    /// <summary>
    /// The action button shows close text and cancel is hidden, because OnValidateData and OnAction
    /// do nothing.
    /// </summary>
    public HeartbeatStatusTask(IWorkflowArgs args)
        : base(args)
    {
        SetActionButtonText(SCS900Strings.Btn_Close);
        ShowCancelButton(false);
    }

    /// <summary>
    /// Passing true lets UpdateControls refresh the panel, since this runs only after the panel has
    /// been created.
    /// </summary>
    private void OnStatusChanged(IEventServicesClient client)
    {
        UpdateControls(true);
    }

    #endregion

    #region Implementation - WorkflowPanelTask Virtual Method Overrides

    public override NLSmartString TaskName
    {
        get { return NLSmartString.Empty; }
    }

    /// <summary>
    /// The handler is subscribed only on the call that first resolves the service, so
    /// subscribeToStatus stays false when a service is already held.
    /// </summary>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        bool subscribeToStatus = false;

        if (null == this.m_heartbeatService)
        {
            this.m_heartbeatService = UIFactory.Application.ServiceContainer.Resolve<IEventServicesClient>();

            if (null != this.m_heartbeatService)
            {
                subscribeToStatus = true;
            }
        }

        if (null != this.m_heartbeatService)
        {
            m_ItemGroup = UIFactory.CreateCheckBoxGroupControl();

            m_ItemGroup.AddCheckBox(SCS900Strings.Option_EnableStatusReporting);
            // The box is checked for any status other than Disabled.
            m_ItemGroup.SetChecked(kToggleHeartbeatButtonIndex, m_heartbeatService.Status != EventServiceStatuses.Disabled);

            m_ItemGroup.ItemClick += new ItemClickHandler(OnItemClick);

            panel.AddControl(m_ItemGroup);
            
        }
        // With no service the checkbox is skipped but both labels are still added, and
        // UpdateControls then shows the not-supported text.
        panel.AddControl(UIFactory.CreateStaticVerticalSpacerControl(30));

        m_label = UIFactory.CreateStaticTextControl();
        m_label.IsMultiLine = true;
        panel.AddControl(m_label);

        m_positionLabel = UIFactory.CreateStaticTextControl();
        m_positionLabel.IsMultiLine = true;
        m_positionLabel.TextColor = Color.Red;
        m_positionLabel.TextFontType = UIFontType.ExpandablePanelSubTitle;
        panel.AddControl(m_positionLabel);

        // False because the panel is not shown yet, so no refresh is requested.
        UpdateControls(false);

        if (subscribeToStatus)
        {
            // Hook up to the status changed event.
            m_heartbeatService.StatusChanged += OnStatusChanged;
        }

        return true;
    }

    protected override void OnDestroyPanel()
    {
        if (null != this.m_heartbeatService)
        {
            this.m_heartbeatService.StatusChanged -= OnStatusChanged;
        }

        base.OnDestroyPanel();
    }

    /// <summary>
    /// The index is not read, as the group holds one checkbox. From Disabled, the user must confirm
    /// with Yes before Start. On decline the box is unchecked and the method returns before the
    /// parameter is written. Any other status calls Stop.
    /// </summary>
    void OnItemClick(Int32 index)
    {
        EventServiceStatuses serviceStatus = this.m_heartbeatService.Status;

        if (EventServiceStatuses.Disabled == serviceStatus)
        {
            // We are not already running, so enable em up.
            MessageBoxResultType result = ShowYesNoMessage(SCS900Strings.Query_ConfirmEnableHBService);
            if (result != MessageBoxResultType.Yes)
            {
                this.m_ItemGroup.SetChecked(kToggleHeartbeatButtonIndex, false);
                return;
            }

            // Enable the heartbeat.
            this.m_heartbeatService.Start();
        }
        else
        {
            this.m_heartbeatService.Stop();
        }

        // Stores the status read back after Start or Stop, not the checkbox state.
        this.SetBoolParamValue(WorkflowArgs.HeartbeatArgs.Enabled, this.m_heartbeatService.Status != EventServiceStatuses.Disabled);
    }

    /// <summary>
    /// Shows the today text when both values fall on the same calendar date, otherwise an
    /// MM/DD/YYYY date, followed by an HH:MM AM/PM time. For example, an attempt at 09:15 seen at
    /// 14:00 the same day gives the today text and 9:15 AM.
    /// </summary>
    private NLSmartString FormatLastSyncTime(DateTime now, DateTime lastSyncAttemptTime)
    {
        Boolean isToday = now.Date == lastSyncAttemptTime.Date;

        NLSmartString dateStr = isToday ? SCS900Strings.Value_Today : Formatters.Instance.GetDateFormatter(DateFormatTypes.DateMMDDYYYY).ToString(lastSyncAttemptTime);
        NLSmartString timeStr = Formatters.Instance.GetTimeFormatter(TimeFormatTypes.kTimeHHMMAMPM).ToString(lastSyncAttemptTime);

        return SCS900Strings.Value_DateTimeSeparatedFormat(dateStr, timeStr);
    }

    /// <summary>
    /// The text is built in layers: the enabled or disabled text, then wrapped with the last error
    /// when failed attempts exceed one, so a single failure is not shown, then wrapped again with
    /// the last successful upload time.
    /// </summary>
    private void UpdateControls(Boolean panelIsAlreadyShown)
    {
        if (this.GetUIFactory().Application.MainForm.InvokeRequired)
        {
            this.GetUIFactory().Application.MainForm.Invoke(new Action( () => { UpdateControls(panelIsAlreadyShown); } ));
            return;
        }

        DateTime now = DateTime.Now;

        NLSmartString labelStr;

        if (null == this.m_heartbeatService)
        {
            labelStr = SCS900Strings.Status_HBNotSupported;
        }
        else 
        {
            if (this.m_heartbeatService.Status == EventServiceStatuses.Disabled)
            {
                labelStr = SCS900Strings.Status_HBDisabled;
            }
            else
            {
                labelStr = SCS900Strings.Status_HBEnabled;
            }

            // Report the failure
            if (this.m_heartbeatService.SuccessiveFailedAttemptsCount > 1)
            {
                NLSmartString dateText = this.FormatLastSyncTime(now, m_heartbeatService.LastSyncAttemptTime.Value);

                labelStr = SCS900Strings.Status_HBSyncFailureFormat(labelStr, m_heartbeatService.LastError, dateText);
            }

            if (this.m_heartbeatService.TimeLastSuccessfulEventUpload.HasValue)
            {
                NLSmartString dateText = this.FormatLastSyncTime(now, m_heartbeatService.TimeLastSuccessfulEventUpload.Value);

                labelStr = SCS900Strings.Status_HBLastSuccessFormat(labelStr,
                   dateText);
            }
        }

        Boolean labelsChanged = false;

        if (m_label.StaticText != labelStr)
        {
            m_label.StaticText = labelStr;
            labelsChanged = true;
        }

        Boolean isCalibrated = SCS900ShapeObjectDB.Instance.GetProjectionEngine().IsCalibrated();

        // This runs only when the hide flag equals the calibration result. It then sets the flag
        // to the opposite value, so a later call with the same calibration changes nothing.
        if (isCalibrated == this.m_positionLabel.VisibleInLayoutButHide)
        {
            this.m_positionLabel.StaticText = SCS900Strings.Status_HBNoPosSinceNoCalib;
            this.m_positionLabel.VisibleInLayoutButHide = !isCalibrated;
            labelsChanged = true;
        }

        // Without the refresh, changed text would not appear on a panel already on screen.
        if (labelsChanged && panelIsAlreadyShown)
        {
            RefreshPanelDisplay();
        }
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        // shouldn't do anything here
        errorMsg = NLSmartString.Empty;
        return true;
    }

    protected override bool OnAction()
    {
        // Shouldn't do anything here
        return true;
    }

    #endregion

    #region Implementation

    private IEventServicesClient m_heartbeatService;
    
    /// <summary>
    /// Index of the only checkbox added to the group.
    /// </summary>
    private const Int32 kToggleHeartbeatButtonIndex = 0;

    private IGCCheckBoxGroupControl m_ItemGroup;

    private IGCStaticTextControl m_positionLabel;        // For the CalibrationMessageCheck
    private IGCStaticTextControl m_label;

    #endregion
}
