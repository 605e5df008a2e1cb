/*
 * The Windows Forms side of the update check: the web client and dialog interfaces WebUpdate works
 * with, the factory that picks the dialog of the configured style, the Forms update dialog, and the
 * two small classes the main program's "Check for Updates" uses: WebUpdateDialog (the check) and
 * FileDownload (the download of the setup file), both over WebUpdate.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CaldaNor;

namespace Branelor.WebUpdate
{
    /// <summary>
    /// The web client WebUpdate downloads with.
    /// </summary>
    public interface IWebClient : IDisposable
    {
        IWebProxy Proxy { get; set; }

        Task<string> DownloadStringTaskAsync(string uri);
    }
}

namespace Branelor.WebUpdate.Dialog
{
    /// <summary>
    /// A dialog that shows the result of an update check.
    /// </summary>
    public interface IUpdateCheckDialog
    {
        event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;

        void Initialize(UpdateInfo info, bool modal, bool hasError = false, string message = "");

        void Show();

        void Close();

        bool ShowDialog();
    }

    /// <summary>
    /// Picks the dialog of the configured style.
    /// </summary>
    public static class DialogFactory
    {
        public static IUpdateCheckDialog SelectDialog(WebUpdateSettings settings, IUpdateCheckDialog dialog)
        {
            if (dialog != null)
                return dialog;
            if (settings.DialogStyle == WebUpdateSettings.enDialogStyle.WPF)
                return CreateWpfDialog(settings);
            return new UpdateCheckDialogForms(settings);
        }

        // Apart, so that a runtime without WPF never compiles a method that names WPF types.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IUpdateCheckDialog CreateWpfDialog(WebUpdateSettings settings)
        {
            return new UpdateCheckDialogWpf(settings);
        }
    }

    /// <summary>
    /// The update dialog in Windows Forms: result, version, message and release notes, with Download, Website and
    /// Close (Skip update when modal).
    /// </summary>
    public class UpdateCheckDialogForms : Form, IUpdateCheckDialog
    {
        private readonly WebUpdateSettings settings;
        private readonly Label labelResult = new Label { Dock = DockStyle.Top, Height = 30, Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold) };
        private readonly Label labelVersion = new Label { Dock = DockStyle.Top, Height = 20 };
        private readonly Label labelMessage = new Label { Dock = DockStyle.Top, Height = 50 };
        private readonly TextBox textBoxReleaseNotes = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly Button buttonDownload = new Button { Text = "Download", Enabled = false };
        private readonly Button buttonWebsite = new Button { Text = "Website", Enabled = false };
        private readonly Button buttonClose = new Button { Text = "Close" };
        private UpdateInfo info;

        public event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;

        public UpdateCheckDialogForms(WebUpdateSettings settings)
        {
            this.settings = settings;
            Text = "Check for Updates";
            Size = new Size(480, 360);
            labelResult.Text = "Checking for updates...";
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new System.Windows.Forms.Control[] { buttonClose, buttonWebsite, buttonDownload });
            Controls.Add(textBoxReleaseNotes);
            Controls.Add(labelMessage);
            Controls.Add(labelVersion);
            Controls.Add(labelResult);
            Controls.Add(buttons);
            buttonClose.Click += (s, e) => Close();
            buttonWebsite.Click += OnButtonWebsiteClick;
            buttonDownload.Click += OnButtonDownloadClick;
        }

        public void Initialize(UpdateInfo info, bool modal, bool hasError = false, string message = "")
        {
            this.info = info;
            string name = SoftwareName.Get(settings.SoftwareName);
            buttonClose.Text = modal ? "Skip update" : "Close";
            if (hasError)
            {
                labelResult.Text = "Update failed";
                labelMessage.Text = message;
                return;
            }
            buttonWebsite.Enabled = info.SoftwareUrls?.Website != null;
            if (info.HasNewerVersion())
            {
                VersionInfo newest = info.NewestVersion;
                labelResult.Text = "Update " + name + " to new version";
                labelVersion.Text = "Version " + newest.Version + " (installed: " + info.ReferenceVersion + ")";
                labelMessage.Text = string.IsNullOrEmpty(newest.CustomMessage) ? "Click 'Download' for getting the newest version." : newest.CustomMessage;
                foreach (VersionInfo version in info.GetNewerVersions())
                    textBoxReleaseNotes.AppendText("Version " + version.Version + Environment.NewLine + version.ReleaseNotes + Environment.NewLine + Environment.NewLine);
                buttonDownload.Enabled = newest.SetupFile != null;
            }
            else
            {
                labelResult.Text = name + " is up to date!";
            }
        }

        bool IUpdateCheckDialog.ShowDialog()
        {
            return ShowDialog() == DialogResult.OK;
        }

        private void OnButtonWebsiteClick(object sender, EventArgs e)
        {
            try
            {
                Process.Start(info.SoftwareUrls.Website.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Starting the website failed: " + ex.Message, "An error ocurred", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnButtonDownloadClick(object sender, EventArgs e)
        {
            FileDownload download = new FileDownload { DialogText = "Downloading " + Path.GetFileName(info.NewestVersion.SetupFile.LocalPath) };
            download.DownloadFileFinished += (s, args) => EvtFileDownloadFinished?.Invoke(this, args);
            if (download.StartDownload(info.NewestVersion.SetupFile, this) == DialogResult.OK)
                DialogResult = DialogResult.OK;
        }
    }

    /// <summary>
    /// The update check of a program: is a newer version on the update server, and where is its setup file.
    /// The list of the update server is the setting "SoftwarePathUrl" of the program's configuration file, else
    /// WebUpdateSettings' default.
    /// </summary>
    public class WebUpdateDialog
    {
        /// <summary>
        /// The result when a check is already running.
        /// </summary>
        public static readonly DialogResult WU_NOT_READY = (DialogResult)100;

        private static bool checkRunning;

        public string AppProduct { get; set; }

        public string Parameter { get; set; }

        /// <summary>
        /// The setup file of the newest version after a successful check, or null when the program is up to date.
        /// </summary>
        public Uri PatchFile { get; private set; }

        /// <summary>
        /// The settings of the check: which program and where the update server's list is.
        /// </summary>
        public WebUpdateSettings Settings { get; private set; }

        /// <summary>
        /// Checks for a newer version of the product than the running program's; OK when the check succeeded.
        /// </summary>
        public async Task<DialogResult> StartUpdate(string product, string parameter, IWin32Window owner)
        {
            if (checkRunning)
                return WU_NOT_READY;
            checkRunning = true;
            try
            {
                AppProduct = product;
                Parameter = parameter;
                if (Settings == null)
                {
                    Settings = new WebUpdateSettings((SoftwareName.enSoftwareName)Enum.Parse(typeof(SoftwareName.enSoftwareName), product));
                    Settings.SoftwarePathUrl = ConfigurationManager.AppSettings["SoftwarePathUrl"] ?? Settings.SoftwarePathUrl;
                }
                UpdateInfo info = await new WebUpdate(Settings, Application.ProductVersion).CheckForUpdate().ConfigureAwait(true);
                PatchFile = info.HasNewerVersion() ? info.NewestVersion.SetupFile : null;
                return DialogResult.OK;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Update check failed: " + ex.Message);
                return DialogResult.Abort;
            }
            finally
            {
                checkRunning = false;
            }
        }
    }

    /// <summary>
    /// Downloads a file into the user's Downloads folder in a modal progress dialog.
    /// </summary>
    public class FileDownload
    {
        public string DialogText { get; set; } = "Downloading...";

        /// <summary>
        /// The folder the files go to.
        /// </summary>
        public string DownloadFolder { get; set; } = KnownFolders.GetPath(KnownFolder.Downloads);

        public event EventHandler<FileDownloadFinishedEventArgs> DownloadFileFinished;

        /// <summary>
        /// Downloads the file; OK when it arrived, Cancel when the user stopped it, Abort on an error.
        /// </summary>
        public DialogResult StartDownload(Uri file, IWin32Window owner)
        {
            Directory.CreateDirectory(DownloadFolder);
            string target = Path.Combine(DownloadFolder, Path.GetFileName(file.LocalPath));
            using (Form form = new Form { Text = DialogText, Size = new Size(400, 120), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            using (WebClient client = new WebClient())
            {
                ProgressBar progress = new ProgressBar { Dock = DockStyle.Top, Height = 25 };
                Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
                form.Controls.Add(progress);
                form.Controls.Add(cancel);
                cancel.Click += (s, e) => client.CancelAsync();
                // The client reports on a pool thread; the dialog takes the reports on its own thread.
                client.DownloadProgressChanged += (s, e) => form.BeginInvoke((Action)(() => progress.Value = e.ProgressPercentage));
                client.DownloadFileCompleted += (s, e) => form.BeginInvoke((Action)(() =>
                {
                    if (e.Cancelled)
                        form.DialogResult = DialogResult.Cancel;
                    else if (e.Error != null)
                        form.DialogResult = DialogResult.Abort;
                    else
                    {
                        DownloadFileFinished?.Invoke(this, new FileDownloadFinishedEventArgs(target));
                        form.DialogResult = DialogResult.OK;
                    }
                }));
                form.Shown += (s, e) =>
                {
                    SynchronizationContext context = SynchronizationContext.Current;
                    SynchronizationContext.SetSynchronizationContext(null);
                    client.DownloadFileAsync(file, target);
                    SynchronizationContext.SetSynchronizationContext(context);
                };
                return form.ShowDialog(owner);
            }
        }

        public void OpenDlFolder()
        {
            try
            {
                Process.Start(DownloadFolder);
            }
            catch (Win32Exception ex)
            {
                MessageBox.Show("The download folder can't be opened: " + ex.Message);
            }
        }
    }
}
