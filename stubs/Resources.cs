// Stand-in for the host's string resources: each resource's text is its own name; a format
// resource gives its name followed by its arguments.
using System.Linq;
using System.Runtime.CompilerServices;
using Brimeto.Notelib;

namespace Brimeto.SCS900.Resources
{
    public static class SCS900Strings
    {
        private static NLSmartString S([CallerMemberName] string name = null)
        {
            return new NLSmartString(name);
        }

        private static NLSmartString F(string name, params NLSmartString[] args)
        {
            return new NLSmartString(name + "(" + string.Join(", ", args.Select(a => a == null ? "" : a.ToString())) + ")");
        }

        public static NLSmartString Btn_Close { get { return S(); } }
        public static NLSmartString Err_BadDataReturnedFromServer { get { return S(); } }
        public static NLSmartString Err_CommunicationTimeout { get { return S(); } }
        public static NLSmartString Err_CredentialsToServerWereBad { get { return S(); } }
        public static NLSmartString Err_FailedToConnectToInternet { get { return S(); } }
        public static NLSmartString Err_NoNetworkAvailable { get { return S(); } }
        public static NLSmartString Err_NoPhotoFound { get { return S(); } }
        public static NLSmartString Err_UnableToArchiveDataOnTCC { get { return S(); } }
        public static NLSmartString Err_UnrecognizedAppErrorCode { get { return S(); } }
        public static NLSmartString Info_CouldNotLogOnToTCC { get { return S(); } }
        public static NLSmartString Lbl_DesignName { get { return S(); } }
        public static NLSmartString Lbl_DesignsDeleted { get { return S(); } }
        public static NLSmartString Lbl_DeviceId { get { return S(); } }
        public static NLSmartString Lbl_DeviceName { get { return S(); } }
        public static NLSmartString Lbl_Download { get { return S(); } }
        public static NLSmartString Lbl_ErrorDownloadingData { get { return S(); } }
        public static NLSmartString Lbl_FileConflict { get { return S(); } }
        public static NLSmartString Lbl_FileDeleted { get { return S(); } }
        public static NLSmartString Lbl_FileOpen { get { return S(); } }
        public static NLSmartString Lbl_MissingTCCData { get { return S(); } }
        public static NLSmartString Lbl_Organization { get { return S(); } }
        public static NLSmartString Lbl_Password { get { return S(); } }
        public static NLSmartString Lbl_RetrievingTCCData { get { return S(); } }
        public static NLSmartString Lbl_Site { get { return S(); } }
        public static NLSmartString Lbl_Synchronize { get { return S(); } }
        public static NLSmartString Lbl_Synchronizing { get { return S(); } }
        public static NLSmartString Lbl_Upload { get { return S(); } }
        public static NLSmartString Lbl_WODeleted { get { return S(); } }
        public static NLSmartString Lbl_Workgroup { get { return S(); } }
        public static NLSmartString Lbl_Workorder { get { return S(); } }
        public static NLSmartString Menu_TCC { get { return S(); } }
        public static NLSmartString Menu_TCCSettings { get { return S(); } }
        public static NLSmartString Msg_DeviceNameCannotBeBlank { get { return S(); } }
        public static NLSmartString Msg_DeviceNameCannotEndWithPreiod { get { return S(); } }
        public static NLSmartString Msg_OrganizationNameCanotBeBlank { get { return S(); } }
        public static NLSmartString Msg_PasswordCannotBeBlank { get { return S(); } }
        public static NLSmartString Msg_SynchonizationCompleted { get { return S(); } }
        public static NLSmartString Option_EnableStatusReporting { get { return S(); } }
        public static NLSmartString Query_ConfirmEnableHBService { get { return S(); } }
        public static NLSmartString Status_HBDisabled { get { return S(); } }
        public static NLSmartString Status_HBEnabled { get { return S(); } }
        public static NLSmartString Status_HBNoPosSinceNoCalib { get { return S(); } }
        public static NLSmartString Status_HBNotSupported { get { return S(); } }
        public static NLSmartString Task_Heartbeat { get { return S(); } }
        public static NLSmartString Txt_SiteWillBeClosed { get { return S(); } }
        public static NLSmartString Value_Today { get { return S(); } }
        public static NLSmartString Wait_Cancelling { get { return S(); } }
        public static NLSmartString Wait_CheckingForInternet { get { return S(); } }
        public static NLSmartString Wait_SyncingIssues { get { return S(); } }

        public static NLSmartString Err_FailedOpeningLockedFileFormat(NLSmartString a) { return F(nameof(Err_FailedOpeningLockedFileFormat), a); }
        public static NLSmartString Err_FailedToDeleteDesignFormat(NLSmartString a) { return F(nameof(Err_FailedToDeleteDesignFormat), a); }
        public static NLSmartString Err_FailedToDeleteFileFormat(NLSmartString a) { return F(nameof(Err_FailedToDeleteFileFormat), a); }
        public static NLSmartString Err_FailedToDeleteWOFormat(NLSmartString a) { return F(nameof(Err_FailedToDeleteWOFormat), a); }
        public static NLSmartString Err_UnexpectedWebErrorFormat(NLSmartString a) { return F(nameof(Err_UnexpectedWebErrorFormat), a); }
        public static NLSmartString Status_HBLastSuccessFormat(NLSmartString a, NLSmartString b) { return F(nameof(Status_HBLastSuccessFormat), a, b); }
        public static NLSmartString Status_HBSyncFailureFormat(NLSmartString a, NLSmartString b, NLSmartString c) { return F(nameof(Status_HBSyncFailureFormat), a, b, c); }
        public static NLSmartString Value_DateTimeSeparatedFormat(NLSmartString a, NLSmartString b) { return F(nameof(Value_DateTimeSeparatedFormat), a, b); }
        public static NLSmartString Wait_UploadingIssuesForWorkOrderFormat(NLSmartString a, NLSmartString b, NLSmartString c) { return F(nameof(Wait_UploadingIssuesForWorkOrderFormat), a, b, c); }
    }
}
