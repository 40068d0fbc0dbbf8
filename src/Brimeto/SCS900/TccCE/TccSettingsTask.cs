/*
 * Shows a panel for editing the TCC connection settings and stores them in the workflow's TCC
 * arguments once they pass validation. OnCreatePanel builds controls filled from the current
 * arguments, shows the device id read-only and locks the device name once one is stored.
 * OnValidateData checks the entered fields and writes them back to the arguments. When the
 * workgroup changes, it also deletes the sync record file in the project folder. OnAction does
 * nothing beyond reporting success.
 */
using System; 
using System.IO;
using Brimeto.SCS900.Framework.Workflow; 
using Brimeto.SCS900.Resources; 
using Brimeto.SCS900.UI; 
using WorkflowArgs = Brimeto.SCS900.Framework.WorkflowArgs;
using Settings = Brimeto.SCS900.Framework.Settings;
 
namespace Brimeto.SCS900.TccCE 
{ 
    class TccSettingsTask : WorkflowPanelTask
    {
        #region variables

        /// <summary>
        /// These controls are created in OnCreatePanel and read in OnValidateData, so validation
        /// needs the panel to have been built first.
        /// </summary>
        private IGCEditableTextControl tbOrganization;
        private IGCEditableTextControl tbPassword;
        private IGCStaticTextControl tbDeviceIdLabel;
        private IGCStaticTextControl tbDeviceIdValue;
        private IGCEditableTextControl tbDeviceName;
        private IGCEditableTextControl tbWorkgroup;

        #endregion variables

        public TccSettingsTask(IWorkflowArgs args)
			: base(args)
		{
		}
		
		public override Brimeto.Notelib.NLSmartString TaskName
		{
			get
			{ 
				return Brimeto.Notelib.NLSmartString.Empty ;
			}
		}
        protected override bool  OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
        {
            tbDeviceIdLabel = UIFactory.CreateStaticTextControl();
            tbDeviceIdLabel.StaticTextLabel = SCS900Strings.Lbl_DeviceId;
            tbDeviceIdLabel.AutoWidth = 40;
            tbDeviceIdValue = UIFactory.CreateStaticTextControl();
            tbDeviceIdValue.StaticText = Brimeto.Notelib.NLSmartString.FromFixedText(WorkflowArgs.TccArgs.GetDeviceId(GetUIFactory().Application));
            // Long ids get a wider field: a 36-character id gives width 100, and a 35-character
            // one gives 60.
            tbDeviceIdValue.AutoWidth = (tbDeviceIdValue.StaticText.ToString().Length > 35 ? 100 : 60);
            panel.AddControl(tbDeviceIdLabel);
            panel.AddControl(tbDeviceIdValue);
            tbDeviceName = UIFactory.CreateEditableTextControl();
            tbDeviceName.LabelText = SCS900Strings.Lbl_DeviceName;
            tbDeviceName.ValueText = WorkflowArgs.TccArgs.DeviceFriendlyName.Value;
            tbDeviceName.ValueWidthType = UIControlWidthType.FromInputText;
            // An already stored friendly name disables the field, so the name can be set here only
            // while it is still empty.
            if (WorkflowArgs.TccArgs.DeviceFriendlyName.StringValue.Length > 0)
            {
                tbDeviceName.Enabled = (false);
            }
            panel.AddControl(tbDeviceName);
            tbOrganization = UIFactory.CreateEditableTextControl();
            tbOrganization.LabelText = SCS900Strings.Lbl_Organization;
            tbOrganization.ValueText = WorkflowArgs.TccArgs.Org.Value;
            tbOrganization.ValueWidthType = UIControlWidthType.FromInputText;
            panel.AddControl(tbOrganization);
            tbPassword = UIFactory.CreateEditableTextControl();
            tbPassword.LabelText = SCS900Strings.Lbl_Password;
            tbPassword.ValueText = WorkflowArgs.TccArgs.Password.Value;
            tbPassword.ValueWidthType = UIControlWidthType.FromInputText;
            tbPassword.UsePasswordMask = (true);
            panel.AddControl(tbPassword);
            tbWorkgroup = UIFactory.CreateEditableTextControl();
            tbWorkgroup.LabelText = SCS900Strings.Lbl_Workgroup;
            tbWorkgroup.ValueText = Brimeto.Notelib.NLSmartString.FromFixedText(WorkflowArgs.TccArgs.Workgroup);
            tbWorkgroup.ValueWidthType = UIControlWidthType.FromInputText;
            panel.AddControl(tbWorkgroup);
            return true;
        }

        protected override bool OnValidateData(out Brimeto.Notelib.NLSmartString errorMsg)
        {
            // The empty check must come before the period check, because the last-character
            // Substring needs at least one character.
            if (tbDeviceName.ValueText.ToString().Length == 0)
            {
                errorMsg = SCS900Strings.Msg_DeviceNameCannotBeBlank;
                return (false);
            }
            // For example, "Rover1." is rejected while "Rover.1" passes.
            if (tbDeviceName.ValueText.ToString().Substring(tbDeviceName.ValueText.ToString().Length - 1) == ".")
            {
                errorMsg = SCS900Strings.Msg_DeviceNameCannotEndWithPreiod;
                return (false);
            }
            if (tbOrganization.ValueText.ToString().Length == 0)
            {
                errorMsg = SCS900Strings.Msg_OrganizationNameCanotBeBlank;
                return (false);
            }
            if (tbPassword.ValueText.ToString().Length == 0)
            {
                errorMsg = SCS900Strings.Msg_PasswordCannotBeBlank;
                return (false);
            }
            // Values are stored only after every check has passed, so a rejected entry leaves the
            // arguments unchanged; the workgroup field itself is not checked here.
            SetParamValue(WorkflowArgs.TccArgs.Org, tbOrganization.ValueText);

            // Set Password 
            SetParamValue(WorkflowArgs.TccArgs.Password, tbPassword.ValueText);

            // Set Device name value
            SetParamValue(WorkflowArgs.TccArgs.DeviceFriendlyName, tbDeviceName.ValueText);

            // Keep the previous workgroup name to detect a change
            string oldWorkgroupName = WorkflowArgs.TccArgs.Workgroup;

            // Set the new workgroup name
            WorkflowArgs.TccArgs.SetWorkgroup((BaseWorkflowArgs)Args, tbWorkgroup.ValueText.ToString());

            // The sync record path is built from the project path and the record file name whether
            // or not it ends up being used.
            string sProjectPath = Settings.AllSiteSettings.ProjectPath;

            string sPath = Path.Combine(sProjectPath, WorkflowArgs.TccArgs.SyncRecordFileName);

            // Remove the sync record after connecting to another workgroup
            if (string.Compare(WorkflowArgs.TccArgs.Workgroup, oldWorkgroupName, true) != 0)
            {
                if (File.Exists(sPath))
                {
                    try
                    {
                        // A failure to delete is caught and ignored, and validation still returns
                        // true.
                        File.Delete(sPath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            errorMsg = Brimeto.Notelib.NLSmartString.Empty;
            return (true);
        }

        /// <summary>
        /// All the work happens during validation, so the action step just reports success.
        /// </summary>
        protected override bool OnAction()
        {
            return (true);
        }
    } 
} 
