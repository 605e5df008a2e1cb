/*
 * Holds the configuration a WebUpdate reads on every check: which software entry to look up, where
 * the software list is downloaded from, which dialog style to use and which proxy its web clients
 * use. In the shown code only Proxy changes at runtime, when WebUpdate stores proxy settings the
 * user confirmed.
 */
#region Using Directives

using System.Net;

#endregion //Using Directives

namespace Branelor.WebUpdate;

public class WebUpdateSettings
{
    #region Public Constants

    /// <summary>
    /// Used as the list address unless SoftwarePathUrl is reassigned after construction.
    /// </summary>
    public const string DefaultSoftwarePathUrl = "https://download.example/download_data/software/SoftwareInfo.xml";

    #endregion //Public Constants

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="WebUpdateSettings"/> class.
    /// </summary>
    /// <param name="softwareName">The name of the software.</param>
    public WebUpdateSettings(SoftwareName.enSoftwareName softwareName)
    {
        _SoftwareName = softwareName;
        SoftwarePathUrl = DefaultSoftwarePathUrl;
        // Windows Forms dialogs are the default style.
        DialogStyle = enDialogStyle.Forms;
        // Captures the default proxy as it is at construction; reassigning
        // WebRequest.DefaultWebProxy later does not change this setting.
        Proxy = WebRequest.DefaultWebProxy;
    }

    #endregion //Constructor

    /// <summary>
    /// The settings carrying this style are handed to DialogFactory.SelectDialog whenever WebUpdate
    /// opens a dialog.
    /// </summary>
    public enum enDialogStyle
    {
        Forms,
        WPF,
        Custom
    }

    #region Private Members

    /// <summary>
    /// Fixed per settings object; it is the key WebUpdate looks up in the downloaded software list.
    /// </summary>
    private readonly SoftwareName.enSoftwareName _SoftwareName;
    private string _XmlPath;
    private WebUpdateSettings.enDialogStyle _DialogStyle;
    /// <summary>
    /// Replaced by WebUpdate after a confirmed proxy prompt and assigned to each new web client.
    /// </summary>
    private IWebProxy _Proxy;

    #endregion //Private Members

    #region Interface

    /// <summary>
    /// Gets the name of the software.
    /// </summary>
    /// <value>
    /// The name of the software.
    /// </value>
    public SoftwareName.enSoftwareName SoftwareName => _SoftwareName;

    /// <summary>
    /// Gets or sets the url of the software info file.
    /// </summary>
    /// <value>
    /// The url of the software info file.
    /// </value>
    public string SoftwarePathUrl
    {
        get
        {
            return _XmlPath;
        }
        set
        {
            _XmlPath = value;
        }
    }

    /// <summary>
    /// Gets or sets the dialog style.
    /// </summary>
    /// <value>
    /// The dialog style.
    /// </value>
    public enDialogStyle DialogStyle
    {
        get
        {
            return _DialogStyle;
        }
        set
        {
            _DialogStyle = value;
        }
    }
    /// <summary>
    /// Gets or sets the proxy.
    /// </summary>
    /// <value>
    /// The proxy.
    /// </value>
    public IWebProxy Proxy
    {
        get
        {
            return _Proxy;
        }
        set
        {
            _Proxy = value;
        }
    }

    #endregion //Interface
}
