namespace Cardio2D
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.splitCtrlData = new System.Windows.Forms.SplitContainer();
			this.splitCtrlControlLog = new System.Windows.Forms.SplitContainer();
			this.MenuStrip1 = new System.Windows.Forms.MenuStrip();
			this.MenuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.menuFileOpenTemplate = new System.Windows.Forms.ToolStripMenuItem();
			this.menuFileSaveTemplate = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.menuFileRestoreDefaults = new System.Windows.Forms.ToolStripMenuItem();
			this.menuFileSaveDefaults = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.menuFileExit = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuExperiment = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuToolsOffsetCorrection = new System.Windows.Forms.ToolStripMenuItem();
			this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSettingsConfiguration = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSettingsDataAcquisition = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSettingsFileLocation = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSettingsViewSummary = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuHelpHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.menuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.menuHelpUpdates = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this.splitCtrlData)).BeginInit();
			this.splitCtrlData.Panel1.SuspendLayout();
			this.splitCtrlData.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitCtrlControlLog)).BeginInit();
			this.splitCtrlControlLog.SuspendLayout();
			this.MenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitCtrlData
			// 
			this.splitCtrlData.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitCtrlData.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitCtrlData.Location = new System.Drawing.Point(0, 24);
			this.splitCtrlData.Name = "splitCtrlData";
			// 
			// splitCtrlData.Panel1
			// 
			this.splitCtrlData.Panel1.Controls.Add(this.splitCtrlControlLog);
			this.splitCtrlData.Size = new System.Drawing.Size(1272, 973);
			this.splitCtrlData.SplitterDistance = 301;
			this.splitCtrlData.TabIndex = 0;
			// 
			// splitCtrlControlLog
			// 
			this.splitCtrlControlLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitCtrlControlLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitCtrlControlLog.Location = new System.Drawing.Point(0, 0);
			this.splitCtrlControlLog.Name = "splitCtrlControlLog";
			this.splitCtrlControlLog.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitCtrlControlLog.Size = new System.Drawing.Size(301, 973);
			this.splitCtrlControlLog.SplitterDistance = 426;
			this.splitCtrlControlLog.TabIndex = 0;
			// 
			// MenuStrip1
			// 
			this.MenuStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
			this.MenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuFile,
            this.MenuExperiment,
            this.toolsToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.MenuStrip1.Location = new System.Drawing.Point(0, 0);
			this.MenuStrip1.Name = "MenuStrip1";
			this.MenuStrip1.Size = new System.Drawing.Size(1272, 24);
			this.MenuStrip1.TabIndex = 1;
			this.MenuStrip1.Text = "menuStrip1";
			// 
			// MenuFile
			// 
			this.MenuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFileOpenTemplate,
            this.menuFileSaveTemplate,
            this.toolStripSeparator2,
            this.menuFileRestoreDefaults,
            this.menuFileSaveDefaults,
            this.toolStripSeparator3,
            this.menuFileExit});
			this.MenuFile.Name = "MenuFile";
			this.MenuFile.Size = new System.Drawing.Size(37, 20);
			this.MenuFile.Text = "File";
			this.MenuFile.Click += new System.EventHandler(this.MenuFileClick);
			// 
			// menuFileOpenTemplate
			// 
			this.menuFileOpenTemplate.Name = "menuFileOpenTemplate";
			this.menuFileOpenTemplate.Size = new System.Drawing.Size(159, 22);
			this.menuFileOpenTemplate.Text = "Open Template";
			this.menuFileOpenTemplate.Click += new System.EventHandler(this.MenuFileOpenTemplateClicked);
			// 
			// menuFileSaveTemplate
			// 
			this.menuFileSaveTemplate.Name = "menuFileSaveTemplate";
			this.menuFileSaveTemplate.Size = new System.Drawing.Size(159, 22);
			this.menuFileSaveTemplate.Text = "Save Template";
			this.menuFileSaveTemplate.Click += new System.EventHandler(this.MenuFileSaveTemplateClicked);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(156, 6);
			// 
			// menuFileRestoreDefaults
			// 
			this.menuFileRestoreDefaults.Name = "menuFileRestoreDefaults";
			this.menuFileRestoreDefaults.Size = new System.Drawing.Size(159, 22);
			this.menuFileRestoreDefaults.Text = "Restore Defaults";
			this.menuFileRestoreDefaults.Click += new System.EventHandler(this.MenuFileRestoreDefaultsClicked);
			// 
			// menuFileSaveDefaults
			// 
			this.menuFileSaveDefaults.Name = "menuFileSaveDefaults";
			this.menuFileSaveDefaults.Size = new System.Drawing.Size(159, 22);
			this.menuFileSaveDefaults.Text = "Save Defaults";
			this.menuFileSaveDefaults.Click += new System.EventHandler(this.MenuFileSaveDefaultsClicked);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(156, 6);
			// 
			// menuFileExit
			// 
			this.menuFileExit.Name = "menuFileExit";
			this.menuFileExit.Size = new System.Drawing.Size(159, 22);
			this.menuFileExit.Text = "Exit";
			this.menuFileExit.Click += new System.EventHandler(this.MenuFileExitClicked);
			// 
			// MenuExperiment
			// 
			this.MenuExperiment.Name = "MenuExperiment";
			this.MenuExperiment.Size = new System.Drawing.Size(78, 20);
			this.MenuExperiment.Text = "Experiment";
			// 
			// toolsToolStripMenuItem
			// 
			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuToolsOffsetCorrection});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
			this.toolsToolStripMenuItem.Text = "Tools";
			// 
			// menuToolsOffsetCorrection
			// 
			this.menuToolsOffsetCorrection.Name = "menuToolsOffsetCorrection";
			this.menuToolsOffsetCorrection.Size = new System.Drawing.Size(165, 22);
			this.menuToolsOffsetCorrection.Text = "Offset Correction";
			this.menuToolsOffsetCorrection.Click += new System.EventHandler(this.OnMenuToolsOffsetCorrection);
			// 
			// settingsToolStripMenuItem
			// 
			this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuSettingsConfiguration,
            this.menuSettingsDataAcquisition,
            this.menuSettingsFileLocation,
            this.menuSettingsViewSummary});
			this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
			this.settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
			this.settingsToolStripMenuItem.Text = "Settings";
			this.settingsToolStripMenuItem.Click += new System.EventHandler(this.OnSettingsToolStripMenuItemClick);
			// 
			// menuSettingsConfiguration
			// 
			this.menuSettingsConfiguration.Name = "menuSettingsConfiguration";
			this.menuSettingsConfiguration.Size = new System.Drawing.Size(182, 22);
			this.menuSettingsConfiguration.Text = "Configuration";
			this.menuSettingsConfiguration.Click += new System.EventHandler(this.MenuSettingsConfigurationClick);
			// 
			// menuSettingsDataAcquisition
			// 
			this.menuSettingsDataAcquisition.Name = "menuSettingsDataAcquisition";
			this.menuSettingsDataAcquisition.Size = new System.Drawing.Size(182, 22);
			this.menuSettingsDataAcquisition.Text = "Data Acquisition";
			this.menuSettingsDataAcquisition.Click += new System.EventHandler(this.MenuSettingsDataAcquisitionClicked);
			// 
			// menuSettingsFileLocation
			// 
			this.menuSettingsFileLocation.Name = "menuSettingsFileLocation";
			this.menuSettingsFileLocation.Size = new System.Drawing.Size(182, 22);
			this.menuSettingsFileLocation.Text = "File Locations";
			this.menuSettingsFileLocation.Click += new System.EventHandler(this.MenuSettingsFileLocationsClicked);
			// 
			// menuSettingsViewSummary
			// 
			this.menuSettingsViewSummary.Checked = true;
			this.menuSettingsViewSummary.CheckOnClick = true;
			this.menuSettingsViewSummary.CheckState = System.Windows.Forms.CheckState.Checked;
			this.menuSettingsViewSummary.Name = "menuSettingsViewSummary";
			this.menuSettingsViewSummary.Size = new System.Drawing.Size(182, 22);
			this.menuSettingsViewSummary.Text = "View Summary Page";
			this.menuSettingsViewSummary.Click += new System.EventHandler(this.OnMenuSettingsViewSummaryClick);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuHelpHelp,
            this.menuHelpAbout,
            this.menuHelpUpdates});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.helpToolStripMenuItem.Text = "Help";
			// 
			// menuHelpHelp
			// 
			this.menuHelpHelp.Name = "menuHelpHelp";
			this.menuHelpHelp.Size = new System.Drawing.Size(180, 22);
			this.menuHelpHelp.Text = "Cardio2D Help";
			this.menuHelpHelp.Click += new System.EventHandler(this.MenuHelpHelpClicked);
			// 
			// menuHelpAbout
			// 
			this.menuHelpAbout.Name = "menuHelpAbout";
			this.menuHelpAbout.Size = new System.Drawing.Size(180, 22);
			this.menuHelpAbout.Text = "About Cardio2D";
			this.menuHelpAbout.Click += new System.EventHandler(this.MenuHelpAboutClicked);
			// 
			// menuHelpUpdates
			// 
			this.menuHelpUpdates.Name = "menuHelpUpdates";
			this.menuHelpUpdates.Size = new System.Drawing.Size(180, 22);
			this.menuHelpUpdates.Text = "Check for Updates";
			this.menuHelpUpdates.Click += new System.EventHandler(this.MenuHelpUpdatesClicked);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1272, 997);
			this.Controls.Add(this.splitCtrlData);
			this.Controls.Add(this.MenuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.MenuStrip1;
			this.Name = "MainForm";
			this.Text = "Cardio2D";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.splitCtrlData.Panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitCtrlData)).EndInit();
			this.splitCtrlData.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitCtrlControlLog)).EndInit();
			this.splitCtrlControlLog.ResumeLayout(false);
			this.MenuStrip1.ResumeLayout(false);
			this.MenuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.SplitContainer splitCtrlData;
        private System.Windows.Forms.MenuStrip MenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem MenuFile;
        private System.Windows.Forms.ToolStripMenuItem MenuExperiment;
        private System.Windows.Forms.SplitContainer splitCtrlControlLog;
        private System.Windows.Forms.ToolStripMenuItem menuFileOpenTemplate;
        private System.Windows.Forms.ToolStripMenuItem menuFileSaveTemplate;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem menuFileExit;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem menuSettingsDataAcquisition;
        private System.Windows.Forms.ToolStripMenuItem menuSettingsFileLocation;
        private System.Windows.Forms.ToolStripMenuItem menuFileRestoreDefaults;
        private System.Windows.Forms.ToolStripMenuItem menuFileSaveDefaults;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem menuSettingsConfiguration;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem menuHelpAbout;
        private System.Windows.Forms.ToolStripMenuItem menuHelpHelp;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem menuToolsOffsetCorrection;
        private System.Windows.Forms.ToolStripMenuItem menuSettingsViewSummary;
        private System.Windows.Forms.ToolStripMenuItem menuHelpUpdates;
    }
}
