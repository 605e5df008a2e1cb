/*
 * Shows a dialog that edits the shared configuration held by the given Control: expert mode,
 * recording, and replaying a raw data file in place of live input. The constructor builds the
 * controls first, then copies the four current values into them. The folder icon sets the replay
 * path through a file dialog. On Close, the values are written back and checked. If the check
 * fails, a message is shown and the form stays open; otherwise the configuration is saved and the
 * form closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Branelor.CardioFileIO;
using System.IO;

namespace Cardio2D
{
    internal class DlgConfiguration : Form
    {
        private Control control;

        private IContainer components;

        private CheckBox checkBoxPowerUser;
        private CheckBox checkBoxRecord;
        private CheckBox checkBoxSimulate;
        private PictureBox pictureBoxOpenFolderSimulationFile;
        private TextBox textBoxSimulationFile;
        private Button buttonClose;
        private OpenFileDialog openFileDialog;

        public DlgConfiguration(Control control)
        {
            this.control = control;
            InitializeComponent();
            // This must run after InitializeComponent, because the controls it fills are created
            // there.
            Initialize(control);
        }

        private void Initialize(Control control)
        {
            this.checkBoxPowerUser.Checked = control.Configuration.PowerUser;
            this.checkBoxRecord.Checked = control.Configuration.Record;
            this.checkBoxSimulate.Checked = control.Configuration.Simulate;
            this.textBoxSimulationFile.Text = control.Configuration.SimulateFile;
        }

        private void OnPictureBoxOpenFolderSimulationFile(Object sender, EventArgs e)
        {
            // DefaultExt is appended when the user types a file name without an extension.
            openFileDialog.DefaultExt = Branelor.CardioFileIO.RawDataFile.Extension;
            openFileDialog.Filter = "Cardio2D Raw Data (*" + RawDataFile.Extension + ")|*" + RawDataFile.Extension;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The text box is read-only, so this dialog is the user's only way to set the
                // path.
                this.textBoxSimulationFile.Text = openFileDialog.FileName;
            }
        }

        private void OnButtonCloseClick(Object sender, EventArgs e)
        {
            // Values are copied before the checks below, so a rejected path still stays in the
            // in-memory configuration; it just isn't written.
            control.Configuration.PowerUser = checkBoxPowerUser.Checked;
            control.Configuration.Record = checkBoxRecord.Checked;
            control.Configuration.Simulate = checkBoxSimulate.Checked;
            control.Configuration.SimulateFile = textBoxSimulationFile.Text;

            // An empty path is caught first to give its own message; File.Exists would also return
            // false for it.
            if (checkBoxSimulate.Checked && textBoxSimulationFile.Text.Length == 0)
            {
                MessageBox.Show("Missing Simulation File. Please select a File.");
                return;
            }
            else if (checkBoxSimulate.Checked && !File.Exists(control.Configuration.SimulateFile))
            {
                MessageBox.Show("Simulation File does not exist. Please select another File.");
                return;
            }

            // Reached only when replay is off or its file exists.
            control.Configuration.Write();

            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires the picture box and button clicks to the
        /// handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DlgConfiguration));
            this.checkBoxPowerUser = new CheckBox();
            this.checkBoxRecord = new CheckBox();
            this.checkBoxSimulate = new CheckBox();
            this.pictureBoxOpenFolderSimulationFile = new PictureBox();
            this.textBoxSimulationFile = new TextBox();
            this.buttonClose = new Button();
            this.openFileDialog = new OpenFileDialog();
            ((ISupportInitialize)this.pictureBoxOpenFolderSimulationFile).BeginInit();
            base.SuspendLayout();
            this.checkBoxPowerUser.AutoSize = true;
            this.checkBoxPowerUser.FlatStyle = FlatStyle.Flat;
            this.checkBoxPowerUser.Location = new System.Drawing.Point(25, 20);
            this.checkBoxPowerUser.Name = "checkBoxPowerUser";
            this.checkBoxPowerUser.Size = new System.Drawing.Size(78, 17);
            this.checkBoxPowerUser.TabIndex = 0;
            this.checkBoxPowerUser.Text = "Power User";
            this.checkBoxPowerUser.UseVisualStyleBackColor = true;
            this.checkBoxRecord.AutoSize = true;
            this.checkBoxRecord.FlatStyle = FlatStyle.Flat;
            this.checkBoxRecord.Location = new System.Drawing.Point(25, 44);
            this.checkBoxRecord.Name = "checkBoxRecord";
            this.checkBoxRecord.Size = new System.Drawing.Size(89, 17);
            this.checkBoxRecord.TabIndex = 1;
            this.checkBoxRecord.Text = "Record to File";
            this.checkBoxRecord.UseVisualStyleBackColor = true;
            this.checkBoxSimulate.AutoSize = true;
            this.checkBoxSimulate.FlatStyle = FlatStyle.Flat;
            this.checkBoxSimulate.Location = new System.Drawing.Point(25, 68);
            this.checkBoxSimulate.Name = "checkBoxSimulate";
            this.checkBoxSimulate.Size = new System.Drawing.Size(138, 17);
            this.checkBoxSimulate.TabIndex = 2;
            this.checkBoxSimulate.Text = "Use File as Data Source";
            this.checkBoxSimulate.UseVisualStyleBackColor = true;
            this.pictureBoxOpenFolderSimulationFile.BackgroundImage = Cardio2D.Properties.Resources.OpenFolder;
            this.pictureBoxOpenFolderSimulationFile.BackgroundImageLayout = ImageLayout.Center;
            this.pictureBoxOpenFolderSimulationFile.Location = new System.Drawing.Point(249, 90);
            this.pictureBoxOpenFolderSimulationFile.Name = "pictureBoxOpenFolderSimulationFile";
            this.pictureBoxOpenFolderSimulationFile.Size = new System.Drawing.Size(22, 22);
            this.pictureBoxOpenFolderSimulationFile.TabIndex = 15;
            this.pictureBoxOpenFolderSimulationFile.TabStop = false;
            this.pictureBoxOpenFolderSimulationFile.Click += this.OnPictureBoxOpenFolderSimulationFile;
            this.textBoxSimulationFile.BorderStyle = BorderStyle.FixedSingle;
            this.textBoxSimulationFile.Location = new System.Drawing.Point(25, 91);
            this.textBoxSimulationFile.Name = "textBoxSimulationFile";
            this.textBoxSimulationFile.ReadOnly = true;
            this.textBoxSimulationFile.Size = new System.Drawing.Size(221, 20);
            this.textBoxSimulationFile.TabIndex = 14;
            this.buttonClose.FlatStyle = FlatStyle.Flat;
            this.buttonClose.Location = new System.Drawing.Point(111, 288);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 16;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += this.OnButtonCloseClick;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.AutoSize = true;
            base.ClientSize = new System.Drawing.Size(292, 323);
            base.Controls.Add(this.buttonClose);
            base.Controls.Add(this.pictureBoxOpenFolderSimulationFile);
            base.Controls.Add(this.textBoxSimulationFile);
            base.Controls.Add(this.checkBoxSimulate);
            base.Controls.Add(this.checkBoxRecord);
            base.Controls.Add(this.checkBoxPowerUser);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "DlgConfiguration";
            base.SizeGripStyle = SizeGripStyle.Hide;
            base.StartPosition = FormStartPosition.Manual;
            this.Text = "Configuration";
            ((ISupportInitialize)this.pictureBoxOpenFolderSimulationFile).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
