/*
 * Window code-behind that shows the update-check result through its UpdateCheckDialogViewModel
 * DataContext and offers it through IUpdateCheckDialog. Initialize hands the check result to the
 * view model and listens to it. A ReleaseNotes change rebuilds one VersionReleaseNotesWpf view per
 * version in ReleaseNotesPanel, and DownloadFinished is forwarded as EvtFileDownloadFinished. The
 * modal flag, set only by ShowDialog, decides whether closing paths also set DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using Branelor.WebUpdate;

namespace Branelor.WebUpdate.Dialog
{
  public partial class UpdateCheckDialogWpf : IUpdateCheckDialog
  {
    #region Private members

    private readonly WebUpdateSettings webUpdateSettings;
    private List<VersionReleaseNotesWpf> viewList;
    /// <summary>
    /// WPF allows DialogResult only on a window opened with ShowDialog, so each DialogResult
    /// assignment here is guarded by this flag.
    /// </summary>
    private bool modal;

    #endregion

    #region Events

    public event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;

    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public UpdateCheckDialogWpf(WebUpdateSettings settings)
    {
      this.webUpdateSettings = settings;
      this.InitializeComponent();
      this.viewList = new List<VersionReleaseNotesWpf>();
    }
    #endregion

    #region Public functions

    /// <summary>
    /// Wrapper for MVVM viewer
    /// </summary>
    public void Initialize(UpdateInfo info, bool modal, bool hasError = false, string message = "")
    {
      UpdateCheckDialogViewModel viewModel = this.DataContext as UpdateCheckDialogViewModel;
      if (viewModel != null)
      {
        // Subscribed before ShowUpdateInfo, so the ReleaseNotes notification raised inside it
        // builds the views. If DataContext is not the view model, Initialize does nothing.
        viewModel.PropertyChanged += ViewModel_PropertyChanged;

        viewModel.ShowUpdateInfo(info, this.webUpdateSettings, modal, hasError, message);

        viewModel.DownloadFinished += ViewModelEvtFileDownloadFinished;
      }
    }

    /// <summary>
    /// Wrapper
    /// </summary>
    /// <returns>Dialog result</returns>
    public bool ShowDialog()
    {
      this.modal = true;
      bool? result = base.ShowDialog();
      return result == true;
    }

    #endregion

    #region Event handlers

    private void ViewModelEvtFileDownloadFinished(object sender,
      FileDownloadFinishedEventArgs e)
    {
      if (this.modal)
      {
        // Setting DialogResult on a modal WPF window closes it, and ShowDialog then returns true.
        this.DialogResult = true;
      }
      EvtFileDownloadFinished?.Invoke(this, e);
    }

    /// <summary>
    /// Initializing the new list of object in the dockpanel
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="e">Event data</param>
    private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "ReleaseNotes")
      {
        // empty view list 
        foreach (VersionReleaseNotesWpf view in this.viewList)
        {
          this.ReleaseNotesPanel.Children.Remove(view);
        }
        this.viewList.Clear();

        UpdateCheckDialogViewModel viewModel = this.DataContext as UpdateCheckDialogViewModel;
        if (viewModel != null)
        {
          foreach (VersionInfo info in viewModel.ReleaseNotes)
          {
            // create add the new version info dialog
            VersionReleaseNotesWpf view = new VersionReleaseNotesWpf();
            // The third argument is true only for the first view added; the fourth is true when
            // the update level is anything but Regular.
            view.Initialize(
              info.Version, info.ReleaseNotes, this.viewList.Count == 0,
              info.UpdateLevel != VersionInfo.enUpdateLevel.Regular);
            // Docking each view to the top stacks them in list order, so the view model's
            // descending sort puts the newest version uppermost.
            DockPanel.SetDock(view, Dock.Top);
            this.ReleaseNotesPanel.Children.Add(view);
            this.viewList.Add(view);
          }
        }
      }
    }

    private void ButtonClose_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      if (this.modal)
      {
        // Makes ShowDialog return false; a non-modal window is only closed.
        this.DialogResult = false;
      }
      Close();
    }
    #endregion

    void IUpdateCheckDialog.Show()
    {
      this.Show();
    }

    void IUpdateCheckDialog.Close()
    {
      this.Close();
    }

  }
}
