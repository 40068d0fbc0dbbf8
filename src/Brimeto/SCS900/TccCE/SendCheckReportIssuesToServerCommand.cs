/*
 * Uploads queued inspection issues for the selected site's work orders to the issue server.
 * OnExecute first gets the site's work orders that hold a matching job file and logs in once. It
 * then uploads the open job document and opens each other work order's job file. For each one it
 * collects the points through PointCollector, regenerates the issue items and uploads them through
 * SendWorkOrder. SendWorkOrder turns failures into m_LastError, and m_iCountReportsSent adds up
 * the issues from each successful upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Brimeto.Notelib;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Data.JobData.IssueReports;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.TccCE
{
  #region SendCheckReportIssueToServerWorkflowCommand
  /// <summary>
  /// Extends the single-report command to walk every work order of the selected site, not just the
  /// open one.
  /// </summary>
  public class SendCheckReportIssuesToServerCommand : SendCheckReportIssueToServerCommand
  {
    #region Properties

    public override bool CanExecute
    {
      get
      {
        if (!OpenWOWorkflowArgs.SelectedSite.IsValid)
          return false;
        IGCJobDocument jobDoc = SCS900ShapeObjectDB.Instance.GetJobDoc();
        // With no open job document, or with issue items already pending in it, the command is
        // offered.
        if ((jobDoc == null) || (jobDoc.GetCurrentTAMIssueItems().ToList<TAMIssueItem>().Count != 0))
          return true;
        List<Framework.Data.Tuple<string, string>> wosAndFilePaths = GetWorkOrderPathsAndTccFileNameInCurrentSiteContainingWorkOrder();
        // Otherwise it is disabled only when exactly one work order in the site has a job file; a
        // null list or several entries keep it enabled.
        if ((wosAndFilePaths != null) && (wosAndFilePaths.Count == 1))
          return false;
        return true;
      }
    }
    #endregion

    #region Construction and destruction

    public SendCheckReportIssuesToServerCommand(WorkflowPanelTask task)
      : base(task)
    {
    }
    #endregion

    #region Methods

    /// <summary>
    /// Builds (work order ID, job file path) pairs. It returns null when no site is selected or the
    /// site has no work order folders, and an empty list when folders exist but none holds a
    /// matching file.
    /// </summary>
    private List<Framework.Data.Tuple<string, string>> GetWorkOrderPathsAndTccFileNameInCurrentSiteContainingWorkOrder()
    {
      if (!OpenWOWorkflowArgs.SelectedSite.IsValid)
        return null;
      string[] woPaths = SCS900Project.GetProject(AllSiteSettings.ProjectPath).GetWorkOrderPaths(OpenWOWorkflowArgs.SelectedSite.StringValue);
      if (woPaths.Length <= 0)
        return null;

      List<Framework.Data.Tuple<string, string>> result = new List<Framework.Data.Tuple<string, string>>();
      for (int i = 0; i < woPaths.Length; i++)
      {
        // The work order ID is the last path segment of its folder.
        string sWOID = Path.GetFileName(woPaths[i]);
        string[] woFiles = SCS900Project.GetProject(AllSiteSettings.ProjectPath).GetWorkOrderFiles(OpenWOWorkflowArgs.SelectedSite.StringValue, sWOID);
        string woFile = null;
        // If several files match the decoded extension, the last one in the array wins.
        for (int j = 0; j < woFiles.Length; j++)
        {
          string file = woFiles[j];
          string extension = Path.GetExtension(file).ToLower();
          if (extension == StringDecoder.Decode("", 62776))
            woFile = file;
        }
        if (woFile != null)
          result.Add(new Framework.Data.Tuple<string, string>(sWOID, woFile));
      }
      return result;
    }

    /// <summary>
    /// Uploads one job document's issues and shows progress in the wait box. Exceptions are caught
    /// and mapped to m_LastError, so the method returns false rather than throwing.
    /// </summary>
    private bool SendWorkOrder(string WorkOrder, IGCJobDocument jobDoc, TAMIssueDataStore tamStore)
    {
      bool retVal = false;
      try
      {
        UpdateWaitMessageBox(SCS900Strings.Wait_SyncingIssues);

        bool bNoMedia;
        retVal = jobDoc.UploadIssues(tamStore, WOSettings.Instance.MediaPathForWO(WorkOrder), (int curNumIssuesUploaded, int totalNumber) =>
        {
          // The counter is shown one-based, so with 0 of 5 done the box reads 1 of 5.
          UpdateWaitMessageBox(SCS900Strings.Wait_UploadingIssuesForWorkOrderFormat(NLSmartString.FromFixedText(WorkOrder),
                                                                                  NLSmartString.From(curNumIssuesUploaded + 1), NLSmartString.From(totalNumber)));

        }, out bNoMedia);
        // The upload can succeed even when no photo is found for the work order's media path; this
        // only shows an error and leaves the result unchanged.
        if (bNoMedia)
          ShowErrorMessage(SCS900Strings.Err_NoPhotoFound);
      }
      catch (TAMException exp)
      {
        TAMErrorCodes code = exp.ErrorCode;
        // A default error code returns false without setting m_LastError.
        if (code == default(TAMErrorCodes))
          return false;
        switch (code)
        {
          case TAMErrorCodes.TAM_E_Connect:
          case TAMErrorCodes.TAM_E_AppUpdateRequired:
          case TAMErrorCodes.TAM_E_AddNoteFailed:
          case TAMErrorCodes.TAM_E_UpdateNoteFailed:
          case TAMErrorCodes.TAM_E_UpdateNoteSyncInfoFailed:
            m_LastError = SCS900Strings.Err_UnrecognizedAppErrorCode;
            break;

          case TAMErrorCodes.TAM_E_RequestFail:
            m_LastError = SCS900Strings.Err_NoNetworkAvailable;
            break;
          case TAMErrorCodes.TAM_E_RequestFail_Timeout:
            m_LastError = SCS900Strings.Err_CommunicationTimeout;
            break;
          case TAMErrorCodes.TAM_E_UpdateWorksheetStatusFailed:
            m_LastError = SCS900Strings.Err_BadDataReturnedFromServer;
            break;
          case TAMErrorCodes.TAM_E_Unauthorized:
            m_LastError = SCS900Strings.Err_CredentialsToServerWereBad;
            break;
          case TAMErrorCodes.TAM_E_WebRequestFailed:
            // Only the web-request failure carries the exception text into the message.
            m_LastError = SCS900Strings.Err_UnexpectedWebErrorFormat(NLSmartString.FromFixedText(exp.Message));
            break;
          default:
            m_LastError = SCS900Strings.Err_UnrecognizedAppErrorCode;
            break;
        }
      }
      catch (Exception exception)
      {
        m_LastError = NLSmartString.FromFixedText(exception.Message);
      }
      return retVal;
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Returns true when there is nothing to do or the user cancelled, and false on a login, open,
    /// load or upload failure.
    /// </summary>
    protected override bool OnExecute()
    {
      List<Framework.Data.Tuple<string, string>> wosAndFilePaths = this.GetWorkOrderPathsAndTccFileNameInCurrentSiteContainingWorkOrder();
      if (wosAndFilePaths == null)
        return true; // if none valid, nothing to do...

      TAMIssueDataStore tamStore;
      // One login serves every work order in this run.
      if (CheckLogIn(out tamStore, false) == false)
        return false;

      bool bRetVal = true;
      IGCJobDocument SelectedJobDoc = null;
      // The sent count and last error are reset on each run so earlier results do not carry over.
      m_iCountReportsSent = 0;

      m_LastError = NLSmartString.Empty;
      SelectedJobDoc = SCS900ShapeObjectDB.Instance.GetJobDoc();
      if (SelectedJobDoc != null)
      {
        // For the open document, the queued count, not the generated item count, is added to the
        // total after success.
        int numOfIssueUploaded = SelectedJobDoc.GetNumberOfQueuedInspectionIssues();
        if (numOfIssueUploaded > 0)
        {
          //upload selected wo first: 1. fast; 2. this wo is currenet one and maybe user just updated any info!!
          bRetVal = SendWorkOrder(OpenWOWorkflowArgs.SelectedWorkOrder.StringValue, SelectedJobDoc, tamStore);
          if (bRetVal)
            m_iCountReportsSent += numOfIssueUploaded;
        }
      }
      //then upload other WOs
      foreach (Framework.Data.Tuple<string, string> wo in wosAndFilePaths)
      {
        // Declared outside the try so the finally can close the document whether the iteration
        // ends by continue, break or return.
        IGCJobDocument thisJobDoc = null;
        try
        {
          string sWOID = wo.Item1;
          string sPath = wo.Item2;
          if (sWOID.Equals(OpenWOWorkflowArgs.SelectedWorkOrder.StringValue)) //skip if this is the current one...
            continue;

          thisJobDoc = GCDocumentManager.Instance.CreateJobDocument();
          // A failure to open or load aborts the whole run with false; the finally still closes
          // the document.
          if (!thisJobDoc.OpenDocument(sPath, false))
          {
            m_LastError = SCS900Strings.Err_FailedOpeningLockedFileFormat(NLSmartString.FromFixedText(sPath));
            return false;
          }
          var shapeStore = new PointCollector();
          if (!thisJobDoc.LoadShapeObjects(shapeStore, null))
          {
            m_LastError = SCS900Strings.Err_FailedOpeningLockedFileFormat(NLSmartString.FromFixedText(sPath));
            return false;
          }
          int issueCount = thisJobDoc.GetNumberOfQueuedInspectionIssues();
          // Work orders with no queued issues are skipped without any upload.
          if (issueCount <= 0)
            continue;

          //must init run objects, otherwise TAM issue items will not be generated!
          thisJobDoc.InspectionDataManager.InitRunObjects(shapeStore.Points);
          thisJobDoc.GenerateTAMIssueItems();
          int numOfIssueUploaded = thisJobDoc.GetCurrentTAMIssueItems().ToList<TAMIssueItem>().Count;

          if (numOfIssueUploaded == 0) //means nothing to upload, but queued issue count is not 0
          {
            // Resets the stored queue count to match the empty item list, then moves on.
            thisJobDoc.SetNumberOfQueuedInspectionIssues(0);
            continue;
          }

          // The first failed upload breaks the loop, so the remaining work orders stay unsent and
          // false is returned.
          bRetVal = SendWorkOrder(sWOID, thisJobDoc, tamStore);
          if (bRetVal)
            m_iCountReportsSent += numOfIssueUploaded;
          else
            break;
        }
        finally
        {
          if (thisJobDoc != null)
            thisJobDoc.CloseDocument();
        }
      }
      if (IsCancelled) // If user cancelled, report success
        return true;

      return bRetVal;
    }

    #endregion

    /// <summary>
    /// Minimal shape store that keeps only the loaded points, which feed InitRunObjects; polylines,
    /// stakeout and control points are ignored.
    /// </summary>
    private class PointCollector : IShapeObjectStore
    {
      private List<IGCPoint> m_Points = new List<IGCPoint>();

      public List<IGCPoint> Points
      {
        get
        {
          return m_Points;
        }
      }

      public void LoadDemoData(int nPoint, int nLines, NLExtents extents)
      {
      }

      public void AddPoint(IGCPoint point)
      {
        m_Points.Add(point);
      }

      public void AddPolyline(IGCPolyline polyline)
      {
      }

      public void AddStakeoutPoint(IGCPoint point)
      {
      }

      public void AddControlPoint(IGCPoint point)
      {
      }
    }
  }
    #endregion //SendCheckReportsToServerWorkflowCommand
}
