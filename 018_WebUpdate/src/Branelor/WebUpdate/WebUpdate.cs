/*
 * Fetches a software list from the configured address, picks the entry for the configured software
 * name, then downloads and parses that entry's update-info XML into an UpdateInfo stamped with the
 * installed version given to the constructor. Both downloads go through CreateWebClient, which
 * uses the proxy held by the shared settings. When a download fails because the proxy requires
 * authentication, the user is asked for proxy settings. Those settings are written back into the
 * settings object and the process-wide default proxy, and the same download is retried. The dialog
 * methods show the result and forward every dialog's download-finished event through this object's
 * own event.
 */
#region Using Directives

using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

using Branelor.WebUpdate.Dialog;
using CaldaNor;

#endregion //Using Directives

namespace Branelor.WebUpdate;

public class WebUpdate
{
    #region Public Events

    /// <summary>
    /// Raised whenever any dialog opened by this object reports a finished download, with the
    /// dialog's sender and arguments passed through unchanged.
    /// </summary>
    public event EventHandler<FileDownloadFinishedEventArgs> EvtDownloadFinished;

    #endregion //Public Events

    #region Private Members

    /// <summary>
    /// Parsed with VersionString.Parse only when update info is read, so a malformed value surfaces
    /// as a failed check rather than failing in the constructor.
    /// </summary>
    private readonly string _ReferenceVersion;
    /// <summary>
    /// When false, every download failure is rethrown at once as a WebException and the proxy
    /// prompt is never shown.
    /// </summary>
    private readonly bool   _ShowProxyErrors;
    /// <summary>
    /// Shared and mutable: a confirmed proxy prompt replaces its Proxy, which every later web
    /// client picks up.
    /// </summary>
    private readonly WebUpdateSettings _Settings;

    /// <summary>
    /// Relays each dialog's event, so callers subscribe once here rather than to every dialog
    /// created.
    /// </summary>
    private void _OnEvtDownloadFinished(object sender, FileDownloadFinishedEventArgs e)
    {
        EvtDownloadFinished?.Invoke(sender, e);
    }

    #endregion //Private Members

    #region Public Interface

    public WebUpdateSettings Settings => _Settings;

    public WebUpdate(WebUpdateSettings settings, string currentVersion, bool showProxyErrors = true)
    {
        _ReferenceVersion = currentVersion;
        _ShowProxyErrors = showProxyErrors;
        _Settings = settings;
    }

    /// <summary>
    /// Checks the update server for updates and returns the update information.
    /// </summary>
    /// <returns>the update info retrieved from the update server.</returns>
    public async Task<UpdateInfo> CheckForUpdate()
    {
        // Null means the list had no entry for this software, which ends in the exception below.
        SoftwareUrlFile urlFile = await RetrieveSoftwareUrlFile().ConfigureAwait(false);
        if (urlFile != null)
        {
            // The key is known to exist here because RetrieveSoftwareUrlFile only returns a file
            // that contains it.
            UpdateInfo updateInfo = await RetrieveUpdateInfo(urlFile.Urls[_Settings.SoftwareName]).ConfigureAwait(false);
            return updateInfo;
        }

        throw new WebException("Get SoftwareInfo.xml returned null!");
    }

    /// <summary>
    /// Shows a dialog and checks for updates.
    /// </summary>
    /// <param name="d">The d.</param>
    /// <returns></returns>
    public async Task ShowDialogAndCheck(IUpdateCheckDialog d = null)
    {
            // The dialog is shown before the check starts, so it is visible while the downloads
            // run.
            IUpdateCheckDialog dialog = DialogFactory.SelectDialog(Settings, d);
            dialog.EvtFileDownloadFinished += _OnEvtDownloadFinished;
            dialog.Show();
            try
            {
                // StartNew with an async delegate yields a Task<Task<UpdateInfo>>, and awaiting it
                // returns only the inner task, which is awaited next. ConfigureAwait(true) returns
                // both continuations to the caller's UI context before the dialog is touched.
                Task<UpdateInfo> checkTask = await Task.Factory.StartNew(CheckForUpdate).ConfigureAwait(true);
                UpdateInfo info = await checkTask.ConfigureAwait(true);
                dialog.Initialize(info, false, false, "");
            }
            catch (Exception e)
            {
                // Any failure, including the missing-entry exception, is handed to the already
                // visible dialog with the error flag and message instead of being rethrown.
                dialog.Initialize(null, false, true, e.Message);
            }
    }

    /// <summary>
    /// Shows the dialog with check result.
    /// </summary>
    /// <param name="info">The information.</param>
    /// <param name="modal">if set to <c>true</c> [modal].</param>
    /// <param name="d">The d.</param>
    /// <returns></returns>
    public bool ShowDialogWithCheckResult(UpdateInfo info, bool modal = false, IUpdateCheckDialog d = null)
    {
        IUpdateCheckDialog dialog = DialogFactory.SelectDialog(Settings, d);
        dialog.EvtFileDownloadFinished += _OnEvtDownloadFinished;
        // Initialized before being shown, so the dialog opens with the result already in place.
        dialog.Initialize(info, modal, false, "");
        // Only the modal path reports the dialog's result; the non-modal path always returns true.
        if(modal)
            return dialog.ShowDialog();
        dialog.Show();
        return true;
    }


    /// <summary>
    /// Retrieves the software url file.
    /// </summary>
    /// <returns></returns>
    public async Task<SoftwareUrlFile> RetrieveSoftwareUrlFile()
    {
        try
        {
            // A new client is created and disposed per attempt, so a retry after a proxy prompt
            // gets a client carrying the updated proxy.
            using (IWebClient client = CreateWebClient())
            {
                string urlString = await client.DownloadStringTaskAsync(Settings.SoftwarePathUrl).ConfigureAwait(false);
                SoftwareUrlFile file = _ConvertToSoftwareUrlFile(urlString);
                // If the list parses but has no entry for this software, control falls through to
                // the final null return.
                if (file.Urls.ContainsKey(Settings.SoftwareName))
                    return file;
            }
        }
        catch (WebException e)
        {
            if (!_ShowProxyErrors)
                throw new WebException("Fehler beim Suchen nach Programmaktualisierungen.\n" + e.Message);
            // True only when the user confirmed new proxy settings; the whole download is then
            // retried, so repeated proxy-authentication failures prompt again until the user
            // cancels or the request succeeds.
            if (_IsProxyAuthenticationError(e))
            {
                SoftwareUrlFile file = await RetrieveSoftwareUrlFile().ConfigureAwait(false);
                return file;
            }
            throw new WebException("Fehler beim Suchen nach Programmaktualisierungen.\n" + e.Message);
        }
        catch(Exception e)
        {
            // Parse errors and other failures are also wrapped as WebException, so callers only
            // see that type.
            throw new WebException($"Fehler beim Suchen nach Programmaktualisierungen.\n{e.Message}");
        }
        return null;
    }

    /// <summary>
    /// Converts to a software url file.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns></returns>
    private SoftwareUrlFile _ConvertToSoftwareUrlFile(string data)
    {
        var softwareUrlFile = new SoftwareUrlFile();
        softwareUrlFile.ReadFromString(data);
        return softwareUrlFile;
    }


    /// <summary>
    /// Retrieves the Update information from the update server, determined by the specefied software url.
    /// </summary>
    /// <param name="urls">The URLS.</param>
    /// <returns></returns>
    private async Task<UpdateInfo> RetrieveUpdateInfo(SoftwareUrlFile.SoftwareUrls urls)
    {
        try
        {
            using (IWebClient client = CreateWebClient())
            {
                // The update-info address comes from the selected list entry, not from the
                // settings.
                string data = await client.DownloadStringTaskAsync(urls.UpdateInfo.ToString()).ConfigureAwait(false);
                var info = new UpdateInfo();
                using (var reader = new StringReader(data))
                {
                    // Reads the UpdateInfo child of the document's root element, not the root
                    // itself.
                    XElement rootElement = XElement.Load(reader).Element("UpdateInfo");
                    info.Read(rootElement);
                }
                info.SoftwareUrls = urls;
                // A malformed installed version throws here and is rewrapped by the general catch
                // below.
                info.ReferenceVersion = VersionString.Parse(_ReferenceVersion);
                return info;
            }
        }
        catch (WebException e)
        {
            if (!_ShowProxyErrors)
                throw new WebException("Failed to check for update. Got exception: " + e.Message);
            if(_IsProxyAuthenticationError(e))
            {
                // Same retry as in RetrieveSoftwareUrlFile: a fresh client with the newly entered
                // proxy downloads the same address again.
                UpdateInfo info = await RetrieveUpdateInfo(urls).ConfigureAwait(false);
                return info;
            }
            throw new WebException("Failed to check for update. Got exception: " + e.Message);
        }
        catch(Exception e)
        {
            throw new WebException("Failed to check for update. Got exception: " + e.Message);
        }
    }
    
    /// <summary>
    /// Not a pure test: on a proxy-authentication status it opens a modal proxy dialog, pre-filled
    /// from the current settings, and on OK stores the entered proxy before returning true to
    /// request a retry. Any other status, a non-HTTP response or a cancelled dialog returns false.
    /// </summary>
    private bool _IsProxyAuthenticationError(WebException e)
    {
        WebExceptionStatus status = e.Status;
        if (status == WebExceptionStatus.ProtocolError)
        {
            var response = e.Response as HttpWebResponse;
            if (response != null)
            {
                if(response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    var dlg = new ProxySettingsDialog();
                    if(Settings.Proxy != null)
                        dlg.LoadProxy(Settings.Proxy);
                    if(DialogResult.OK == dlg.ShowDialog())
                    {
                        Settings.Proxy = dlg.Proxy;
                        // Replacing the process-wide default also affects other requests in the
                        // application that rely on the default proxy.
                        WebRequest.DefaultWebProxy = Settings.Proxy;
                        return true;
                    }
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Creates a new web client based no the selected WebUpdateSettings.
    /// </summary>
    /// <returns></returns>
    protected virtual IWebClient CreateWebClient()
    {
        // Virtual, so a subclass can supply another IWebClient. The proxy is read from the
        // settings at creation time, which lets a retry use newly entered credentials.
        IWebClient client = new UpdateWebClient();
        client.Proxy = Settings.Proxy;
        return client;
    }

    #endregion //Public Interface
}
