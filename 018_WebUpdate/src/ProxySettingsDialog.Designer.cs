partial class ProxySettingsDialog
{
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.Label lbProxyAdress;
	private System.Windows.Forms.TextBox tbProxyAdress;
	private System.Windows.Forms.Label lbPort;
	private System.Windows.Forms.Label lbUser;
	private System.Windows.Forms.TextBox tbUser;
	private System.Windows.Forms.Label lbPassword;
	private System.Windows.Forms.TextBox tbPassword;
	private System.Windows.Forms.Button btOK;
	private System.Windows.Forms.Button btCancel;
	private System.Windows.Forms.CheckBox cbUseCredential;
	private System.Windows.Forms.NumericUpDown nudPort;

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	#region code: System.Windows.Forms Designer generated code

	/// <summary>
	/// This method is required for Windows Forms designer support.
	/// Do not change the method contents inside the source code editor. The Forms designer might
	/// not be able to load this method if it was changed manually.
	/// </summary>
	private void InitializeComponentManual()
	{
		this.lbProxyAdress = new System.Windows.Forms.Label();
		this.tbProxyAdress = new System.Windows.Forms.TextBox();
		this.lbPort = new System.Windows.Forms.Label();
		this.lbUser = new System.Windows.Forms.Label();
		this.tbUser = new System.Windows.Forms.TextBox();
		this.lbPassword = new System.Windows.Forms.Label();
		this.tbPassword = new System.Windows.Forms.TextBox();
		this.btOK = new System.Windows.Forms.Button();
		this.btCancel = new System.Windows.Forms.Button();
		this.cbUseCredential = new System.Windows.Forms.CheckBox();
		this.nudPort = new System.Windows.Forms.NumericUpDown();
		((System.ComponentModel.ISupportInitialize)(this.nudPort)).BeginInit();
		this.SuspendLayout();
		//
		// lbProxyAdress
		//
		this.lbProxyAdress.AutoSize = true;
		this.lbProxyAdress.Location = new System.Drawing.Point(12, 19);
		this.lbProxyAdress.Name = "lbProxyAdress";
		this.lbProxyAdress.Size = new System.Drawing.Size(48, 13);
		this.lbProxyAdress.TabIndex = 0;
		this.lbProxyAdress.Text = "Proxy:";
		//
		// tbProxyAdress
		//
		this.tbProxyAdress.Location = new System.Drawing.Point(76, 16);
		this.tbProxyAdress.Name = "tbProxyAdress";
		this.tbProxyAdress.Size = new System.Drawing.Size(155, 20);
		this.tbProxyAdress.TabIndex = 1;
		//
		// lbPort
		//
		this.lbPort.AutoSize = true;
		this.lbPort.Location = new System.Drawing.Point(237, 19);
		this.lbPort.Name = "lbPort";
		this.lbPort.Size = new System.Drawing.Size(29, 13);
		this.lbPort.TabIndex = 2;
		this.lbPort.Text = "Port:";
		//
		// lbUser
		//
		this.lbUser.AutoSize = true;
		this.lbUser.Enabled = false;
		this.lbUser.Location = new System.Drawing.Point(29, 82);
		this.lbUser.Name = "lbUser";
		this.lbUser.Size = new System.Drawing.Size(58, 13);
		this.lbUser.TabIndex = 4;
		this.lbUser.Text = "User name:";
		//
		// tbUser
		//
		this.tbUser.Enabled = false;
		this.tbUser.Location = new System.Drawing.Point(93, 79);
		this.tbUser.Name = "tbUser";
		this.tbUser.Size = new System.Drawing.Size(155, 20);
		this.tbUser.TabIndex = 5;
		//
		// lbPassword
		//
		this.lbPassword.AutoSize = true;
		this.lbPassword.Enabled = false;
		this.lbPassword.Location = new System.Drawing.Point(31, 113);
		this.lbPassword.Name = "lbPassword";
		this.lbPassword.Size = new System.Drawing.Size(56, 13);
		this.lbPassword.TabIndex = 6;
		this.lbPassword.Text = "Password:";
		//
		// tbPassword
		//
		this.tbPassword.Enabled = false;
		this.tbPassword.Location = new System.Drawing.Point(93, 110);
		this.tbPassword.Name = "tbPassword";
		this.tbPassword.Size = new System.Drawing.Size(155, 20);
		this.tbPassword.TabIndex = 7;
		this.tbPassword.UseSystemPasswordChar = true;
		//
		// btOK
		//
		this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.btOK.Location = new System.Drawing.Point(152, 143);
		this.btOK.Name = "btOK";
		this.btOK.Size = new System.Drawing.Size(83, 31);
		this.btOK.TabIndex = 8;
		this.btOK.Text = "Ok";
		this.btOK.UseVisualStyleBackColor = true;
		this.btOK.Click += new System.EventHandler(this.ButtonProxyOkClick);
		//
		// btCancel
		//
		this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btCancel.Location = new System.Drawing.Point(241, 143);
		this.btCancel.Name = "btCancel";
		this.btCancel.Size = new System.Drawing.Size(83, 31);
		this.btCancel.TabIndex = 9;
		this.btCancel.Text = "Cancel";
		this.btCancel.UseVisualStyleBackColor = true;
		this.btCancel.Click += new System.EventHandler(this.ButtonProxyCancelClick);
		//
		// cbUseCredential
		//
		this.cbUseCredential.AutoSize = true;
		this.cbUseCredential.Location = new System.Drawing.Point(15, 56);
		this.cbUseCredential.Name = "cbUseCredential";
		this.cbUseCredential.Size = new System.Drawing.Size(168, 17);
		this.cbUseCredential.TabIndex = 10;
		this.cbUseCredential.Text = "Requires user authentification";
		this.cbUseCredential.UseVisualStyleBackColor = true;
		this.cbUseCredential.CheckedChanged += new System.EventHandler(this.CbUseCredentialCheckedChanged);
		//
		// nudPort
		//
		this.nudPort.Location = new System.Drawing.Point(272, 17);
		this.nudPort.Maximum = new decimal(new int[] {
								65535,
								0,
								0,
								0});
		this.nudPort.Name = "nudPort";
		this.nudPort.Size = new System.Drawing.Size(54, 20);
		this.nudPort.TabIndex = 11;
		this.nudPort.Value = new decimal(new int[] {
								80,
								0,
								0,
								0});
		//
		// ProxySettingsDialog
		//
		this.AcceptButton = this.btOK;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.CancelButton = this.btCancel;
		this.ClientSize = new System.Drawing.Size(338, 195);
		this.Controls.Add(this.nudPort);
		this.Controls.Add(this.cbUseCredential);
		this.Controls.Add(this.btCancel);
		this.Controls.Add(this.btOK);
		this.Controls.Add(this.tbPassword);
		this.Controls.Add(this.lbPassword);
		this.Controls.Add(this.tbUser);
		this.Controls.Add(this.lbUser);
		this.Controls.Add(this.lbPort);
		this.Controls.Add(this.tbProxyAdress);
    this.Controls.Add(this.lbProxyAdress);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
    this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "ManagedWebProxyFormWin";
		this.ShowIcon = false;
    this.Text = "Proxy setting";
    ((System.ComponentModel.ISupportInitialize)(this.nudPort)).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();
	}

	#endregion
}
