/*
 * Drives the update-check dialog. ShowUpdateInfo takes the result of an update check and switches
 * the bound texts, release-note list and button captions into one of three modes: error, up to
 * date, or newer version available. The two commands read the stored UpdateInfo. One opens the
 * product website in the shell; the other saves the newest setup file through a single WebClient,
 * and the same command cancels while a download runs. WebClient progress and completion events
 * feed DownloadPercentage and reset the download state, and a successful download is reported
 * outward through DownloadFinished with the chosen local path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;

using WpfTools.MVVM;
using WpfTools;
using CaldaNor;


namespace Branelor.WebUpdate.Dialog
{
  /// <summary>
  /// ViewModel for the WPF dialog
  /// </summary>
  class UpdateCheckDialogViewModel : ViewModelBase
  {
    #region Public attributes

    /// <summary>
    /// Bound to the download button: executing it starts a download, or cancels the running one
    /// while downloadInProgress is set.
    /// </summary>
    public ICommand CmdDownloadFile { get; set; }

    public ICommand CmdWebsite { get; set; }
    #endregion

    #region Public properties

    public string UpdateResultText
    {
      get { return updateResultText; }
      set
      {
        updateResultText = value;
        OnChanged("UpdateResultText");
      }
    }

    public string UpdateMessageText
    {
      get { return updateMessageText; }
      set
      {
        updateMessageText = value;
        OnChanged("UpdateMessageText");
      }
    }

    /// <summary>
    /// ShowUpdateMode fills this list in place, so this setter's notification does not fire then.
    /// The dialog code-behind rebuilds its release-note views whenever a change with this name is
    /// raised.
    /// </summary>
    public List<VersionInfo> ReleaseNotes
    {
      get { return releaseNotes; }
      set
      {
        releaseNotes = value;
        OnChanged("ReleaseNotes");
      }
    }

    public bool ShowDownloadPanel
    {
      get { return showDownloadPanel; }
      set
      {
        showDownloadPanel = value;
        OnChanged("ShowDownloadPanel");
      }
    }

    public int DownloadPercentage
    {
      get { return downloadPercentage; }
      set
      {
        downloadPercentage = value;
        OnChanged("DownloadPercentage");
      }
    }

    public string DownloadFileNameDisplay
    {
      get { return downloadFileNameDisplay; }
      set
      {
        downloadFileNameDisplay = value;
        OnChanged("DownloadFileNameDisplay");
      }
    }

    public bool ShowReleaseNotes
    {
      get { return showReleaseNotes; }
      set
      {
        showReleaseNotes = value;
        OnChanged("ShowReleaseNotes");
      }
    }

    /// <summary>
    /// Only ShowUpdateMode sets this, and only to true, when the newest setup file has an absolute
    /// URI; no code here sets it back to false. It is separate from CmdDownloadFileCanExecute,
    /// which accepts any non-null URI.
    /// </summary>
    public bool CanDownload
    {
      get { return downloadAllowed; }
      set
      {
        downloadAllowed = value;
        OnChanged("CanDownload");
      }
    }

    public string DownloadButtonString
    {
      get { return downloadButtonString; }
      set
      {
        downloadButtonString = value;
        OnChanged("DownloadButtonString");
      }
    }

    public string CloseButtonString
    {
      get { return closeButtonString; }
      set
      {
        closeButtonString = value;
        OnChanged("CloseButtonString");
      }
    }

    public string VersionLabelString
    {
      get { return versionLabelString; }
      set
      {
        versionLabelString = value;
        OnChanged("VersionLabelString");
      }
    }
    #endregion

    #region Events

    public event EventHandler<FileDownloadFinishedEventArgs> DownloadFinished;
    #endregion

    #region Private properties

    private string updateResultText;

    private string updateMessageText;

    private bool showReleaseNotes;

    private List<VersionInfo> releaseNotes = new List<VersionInfo>();

    private bool showDownloadPanel;

    private int downloadPercentage;

    private string downloadFileNameDisplay;

    private UpdateInfo updateInfo;

    private WebUpdateSettings webUpdateSettings;

    private bool downloadAllowed;

    private string downloadButtonString;

    /// <summary>
    /// True between DownloadFileAsync and the completion event; it decides whether the download
    /// command starts or cancels.
    /// </summary>
    private bool downloadInProgress;

    /// <summary>
    /// The chosen target path, kept so the completion handler can report it in DownloadFinished.
    /// </summary>
    private string localSaveFile;

    /// <summary>
    /// Created once, with its handlers attached a single time in the constructor, and used for
    /// every download.
    /// </summary>
    private WebClient webClient;

    private string closeButtonString;

    private string versionLabelString;

    #endregion

    #region Constructor

    public UpdateCheckDialogViewModel()
    {
      this.UpdateResultText = "";
      this.UpdateMessageText = "";
      this.VersionLabelString = "";
      this.DownloadButtonString = "Download";
      this.CloseButtonString = "Close";

      webClient = new WebClient();
      webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
      webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;

      CmdDownloadFile = new ActionCommand(
              (x) => CmdDownloadFileExecute(x),
              (x) => CmdDownloadFileCanExecute(x));
      CmdWebsite = new ActionCommand(
              (x) => CmdWebsiteExecute(x),
              (x) => CmdWebsiteCanExecute(x));
    }
    #endregion

    #region Private methods

    #region Button-Handling

    /// <summary>
    /// Open the software website via Shell
    /// </summary>
    /// <param name="dummy">not used</param>
    private void CmdWebsiteExecute(object dummy)
    {
      // Nothing happens before ShowUpdateInfo has stored an update info.
      if (!(this.updateInfo is null))
      {
        Uri website = this.updateInfo.SoftwareUrls.Website;
        // CmdWebsiteCanExecute accepts any non-null Uri, so relative addresses and schemes other
        // than http and https reach this point. They get an error message and are not handed to
        // the shell.
        if (!website.IsAbsoluteUri ||
          (website.Scheme != Uri.UriSchemeHttp && website.Scheme != Uri.UriSchemeHttps))
        {
          System.Windows.Forms.MessageBox.Show(
            "Starting the website failed: the address is not a web address.", "An error ocurred",
            MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
        string startString = website.ToString();
        try
        {
          Process.Start(startString);
        }
        catch (Exception ex)
        {
          System.Windows.Forms.MessageBox.Show(
            "Starting the website failed: " + ex.Message, "An error ocurred",
            MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }

    private bool CmdWebsiteCanExecute(object dummy)
    {
      // The ?. steps make this false, without a NullReferenceException, while updateInfo or its
      // SoftwareUrls is null, as in error mode with no info.
      return this.updateInfo?.SoftwareUrls?.Website is Uri;
    }

    private void CmdDownloadFileExecute(object dummy)
    {
      string downloadFolderPath = CaldaNor.KnownFolders.GetPath(CaldaNor.KnownFolder.Downloads);
      try
      {
        if (this.downloadInProgress)
        {
          // CancelAsync ends the transfer asynchronously. The state reset and the 'Download
          // canceled' message come later from WebClient_DownloadFileCompleted with Cancelled set.
          this.webClient.CancelAsync();
        }
        else
        {
          if (!(this.updateInfo is null))
          {
            Uri setupFileUri = this.updateInfo.NewestVersion.SetupFile;
            // LocalPath drops query and fragment, so a setup URI whose path is /files/setup.msi
            // proposes setup.msi as the file name.
            string setupFileName = Path.GetFileName(setupFileUri.LocalPath);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = downloadFolderPath;
            saveFileDialog.FileName = setupFileName;
            saveFileDialog.Title = "Download update file..";
            saveFileDialog.Filter = @"MSI Setup-Files|*.msi|EXE Setup-Files|*.exe|ZIP-Files|*.zip|All Files (*.*)|*.*";
            // If the user cancels the save dialog, no state changes and nothing is downloaded.
            if (System.Windows.Forms.DialogResult.OK == saveFileDialog.ShowDialog())
            {
              this.ShowDownloadPanel = true;
              this.localSaveFile = saveFileDialog.FileName;
              this.DownloadFileNameDisplay = StringTools.ShortenPathname(this.localSaveFile, 80);
              this.DownloadButtonString = "Cancel";
              // The flag and caption are set before DownloadFileAsync, so the next press of the
              // same button cancels instead of starting a second transfer.
              this.downloadInProgress = true;
              this.webClient.DownloadFileAsync(setupFileUri, this.localSaveFile);
            }
          }
        }
      }
      catch (Exception ex)
      {
        System.Windows.Forms.MessageBox.Show(
          "Start download failed: " + ex.Message, "An error ocurred",
          MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private bool CmdDownloadFileCanExecute(object dummy)
    {
      return this.updateInfo?.NewestVersion?.SetupFile is Uri;
    }

    private void WebClient_DownloadFileCompleted(object sender,
      AsyncCompletedEventArgs eventArgs)
    {
      // State is reset first in every outcome, so the button reads Download again whether the
      // transfer succeeded, failed or was cancelled.
      this.downloadInProgress = false;
      this.ShowDownloadPanel = false;
      this.DownloadButtonString = "Download";
      // A cancelled transfer goes to the second branch even if Error is also set. Only a transfer
      // that is neither cancelled nor failed reaches the last branch.
      if (!eventArgs.Cancelled && !(eventArgs.Error is null))
      {
        System.Windows.Forms.MessageBox.Show(
          "Download failed: " + eventArgs.Error.Message,
          "",
          MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      else if (eventArgs.Cancelled)
      {
        System.Windows.Forms.MessageBox.Show(
          "Download canceled",
          "",
          MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      else
      {
        // This is the only path that raises DownloadFinished; the dialog forwards it and sets a
        // true DialogResult when modal.
        this.DownloadFinished?.Invoke(this, new FileDownloadFinishedEventArgs(this.localSaveFile));
      }
    }

    private void WebClient_DownloadProgressChanged(object sender,
      DownloadProgressChangedEventArgs eventArgs)
    {
      // The WebClient percentage is passed through unchanged.
      this.DownloadPercentage = eventArgs.ProgressPercentage;
    }
    #endregion

    /// <summary>
    /// Set the data update information and the appropriate message texts.
    /// </summary>
    /// <param name="updateInfo">New information on the update version</param>
    /// <param name="settings">Settings for the update</param>
    /// <param name="modal">True, if the dialog is shown modal</param>
    /// <param name="hasError">True, if the update check failed</param>
    /// <param name="message">Message to show in case of an error</param>
    public void ShowUpdateInfo(UpdateInfo updateInfo, WebUpdateSettings settings,
      bool modal, bool hasError = false, string message = "")
    {
      // Stored before the mode choice, so both command predicates and the mode methods see the new
      // values.
      this.webUpdateSettings = settings;
      this.updateInfo = updateInfo;

      // Error mode is tested first, so updateInfo may be null when hasError is true;
      // HasNewerVersion is not called then.
      if (hasError)
      {
        ShowErrorMode(message);
        return;
      }

      if (updateInfo.HasNewerVersion())
      {
        ShowUpdateMode(updateInfo, modal);
      }
      else
      {
        ShowNoUpdateMode();
      }
    }

    /// <summary>
    /// Show GUI for error mode
    /// </summary>
    /// <param name="message">Message to show</param>
    private void ShowErrorMode(string message)
    {
      this.UpdateResultText = "Update failed";
      this.UpdateMessageText = message;
      this.VersionLabelString = "";
      this.ShowReleaseNotes = false;
      // Forces WPF to re-query every command's CanExecute, because updateInfo changed without any
      // user input that would trigger that.
      CommandManager.InvalidateRequerySuggested();
    }

    private void ShowNoUpdateMode()
    {
      string updateResult = SoftwareName.Get(this.webUpdateSettings.SoftwareName) +
        " is up to date!";
      this.UpdateResultText = updateResult;
      this.UpdateMessageText = "";
      this.VersionLabelString = "";
      this.ShowReleaseNotes = false;
      CommandManager.InvalidateRequerySuggested();
    }

    private void ShowUpdateMode(UpdateInfo updateInfo, bool modal)
    {
      // shorter names
      VersionInfo newestVersion = updateInfo.NewestVersion;

      string updateResult = "Update " + SoftwareName.Get(this.webUpdateSettings.SoftwareName) +
           " to new version ";
      // A non-empty CustomMessage replaces the three-line default instructions.
      if (!string.IsNullOrEmpty(newestVersion.CustomMessage))
      {
        this.UpdateMessageText = newestVersion.CustomMessage;
      }
      else
      {
        this.UpdateMessageText = "Click 'Download' for getting the newest version." + Environment.NewLine +
          "Click 'Details' to check the list of changes." + Environment.NewLine +
          "Click 'Close' to continue with unchanged current version.";
      }
      this.UpdateResultText = updateResult;
      // set version readable
      string versionLabel = "Version " + newestVersion.Version?.ToString();
      // If Version is null, the ?. yields null and the label reads just "Version ".
      this.VersionLabelString = versionLabel;
      // sort release notes by version descending
      this.ReleaseNotes.Clear();
      // Ordered newest first, so the first view the dialog builds is the newest release.
      foreach (VersionInfo versionInfo in
        updateInfo.GetNewerVersions().OrderByDescending(x => x.Version))
      {
        this.ReleaseNotes.Add(versionInfo);
      }
      // The list was cleared and refilled directly, bypassing the ReleaseNotes setter, so the
      // change is announced here.
      OnChanged("ReleaseNotes");
      // also display release notes
      this.ShowReleaseNotes = true;
      // In modal use, closing means skipping the update, hence the different caption.
      if (modal)
      {
        this.CloseButtonString = "Skip update";
      }
      else
      {
        this.CloseButtonString = "Close";
      }
      // A relative or missing setup URI leaves CanDownload unchanged.
      if (newestVersion.SetupFile is Uri)
      {
        if (newestVersion.SetupFile.IsAbsoluteUri)
        {
          this.CanDownload = true;
        }
      }
    }
  }
  #endregion
}
