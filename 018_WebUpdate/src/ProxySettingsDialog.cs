using System;
using System.Windows.Forms;

using System.Net;

/// <summary>
/// Form with dialog for web proxy entry.
/// Besides the host, a port and a credential for proxy authentication
/// can be entered.
/// </summary>
partial class ProxySettingsDialog : Form
{
  #region Private attributes
  private WebProxy webProxy = null;
	#endregion

	#region Constructor

	public ProxySettingsDialog()
	{
		this.InitializeComponentManual();
		this.Proxy = null;
	}
	#endregion
	#region Public properties

  /// <summary>
  /// The current web proxy settings.
  /// </summary>
  public WebProxy Proxy
  {
    get { return webProxy; }
    private set { webProxy = value; }
  }
  #endregion

	#region Public methods

  /// <summary>
  /// Initialize the settings for the web proxy dialog
  /// </summary>
  /// <param name="iWebProxy">The (managed) web proxy to show</param>
  public void LoadProxy(IWebProxy iWebProxy)
  {
    this.Proxy = iWebProxy as WebProxy;

    if (this.Proxy != null && this.Proxy.Address != null)
    {
      this.tbProxyAdress.Text = this.Proxy.Address.Host;
      this.nudPort.Value = this.Proxy.Address.Port;
      this.cbUseCredential.Checked = !this.Proxy.UseDefaultCredentials;
    }
    else
    {
      this.tbProxyAdress.Text = "";
      this.nudPort.Value = 80;
      this.cbUseCredential.Checked = false;
    }
    this.tbUser.Text = "";
    this.tbPassword.Text = "";
  }
  #endregion

	#region Private methods

	void ButtonProxyOkClick(object sender, EventArgs e)
	{
		try
		{
			if (!String.IsNullOrEmpty(this.tbProxyAdress.Text))
			{
				this.webProxy = new WebProxy(this.tbProxyAdress.Text, (int)this.nudPort.Value);
			}
			else
			{
				this.webProxy = new WebProxy();
			}
			if (this.cbUseCredential.Checked)
			{
				this.webProxy.UseDefaultCredentials = false;
				this.webProxy.Credentials = new NetworkCredential(this.tbUser.Text, this.tbPassword.Text);
			}
			else
			{
				this.webProxy.UseDefaultCredentials = true;
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show("Invalid proxy settings: " + ex.Message, "Proxy setting",
          MessageBoxButtons.OK, MessageBoxIcon.Error);
			return;
		}
		this.DialogResult = DialogResult.OK;
		this.Close();
	}

	void CbUseCredentialCheckedChanged(object sender, EventArgs e)
	{
	  bool enabled = this.cbUseCredential.Checked;

		this.lbUser.Enabled = enabled;
		this.tbUser.Enabled = enabled;
		this.lbPassword.Enabled = enabled;
		this.tbPassword.Enabled = enabled;
	}

	void ButtonProxyCancelClick(object sender, EventArgs e)
	{
		this.DialogResult = DialogResult.Cancel;
		this.Close();
	}
	#endregion
}
