namespace Cardio2D
{
    partial class DlgDataAcquisitionSettings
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgDataAcquisitionSettings));
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.comboBoxSampleRate = new System.Windows.Forms.ComboBox();
            this.comboBoxRange = new System.Windows.Forms.ComboBox();
            this.textBoxResolution = new System.Windows.Forms.TextBox();
            this.textBoxChannels = new System.Windows.Forms.TextBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.comboBoxDevices = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxGain = new System.Windows.Forms.TextBox();
            this.checkBoxDigitalChannel = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxExtReference = new System.Windows.Forms.ComboBox();
            this.labelExtReference = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.checkBoxAnalog1 = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalog2 = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalog3 = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalog4 = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalog8 = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalog7 = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalog6 = new System.Windows.Forms.CheckBox();
            this.checkBoxAnalog5 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Device";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(17, 149);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(57, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Resolution";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(17, 175);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(99, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Electrode Channels";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(17, 71);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(68, 13);
            this.label7.TabIndex = 7;
            this.label7.Text = "Sample Rate";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(17, 97);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(39, 13);
            this.label8.TabIndex = 8;
            this.label8.Text = "Range";
            // 
            // comboBoxSampleRate
            // 
            this.comboBoxSampleRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSampleRate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxSampleRate.FormattingEnabled = true;
            this.comboBoxSampleRate.Location = new System.Drawing.Point(127, 67);
            this.comboBoxSampleRate.Name = "comboBoxSampleRate";
            this.comboBoxSampleRate.Size = new System.Drawing.Size(166, 21);
            this.comboBoxSampleRate.TabIndex = 1;
            // 
            // comboBoxRange
            // 
            this.comboBoxRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRange.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxRange.FormattingEnabled = true;
            this.comboBoxRange.Location = new System.Drawing.Point(127, 93);
            this.comboBoxRange.Name = "comboBoxRange";
            this.comboBoxRange.Size = new System.Drawing.Size(166, 21);
            this.comboBoxRange.TabIndex = 2;
            // 
            // textBoxResolution
            // 
            this.textBoxResolution.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxResolution.Location = new System.Drawing.Point(127, 147);
            this.textBoxResolution.Name = "textBoxResolution";
            this.textBoxResolution.ReadOnly = true;
            this.textBoxResolution.Size = new System.Drawing.Size(166, 20);
            this.textBoxResolution.TabIndex = 4;
            this.textBoxResolution.TabStop = false;
            // 
            // textBoxChannels
            // 
            this.textBoxChannels.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxChannels.Location = new System.Drawing.Point(127, 173);
            this.textBoxChannels.Name = "textBoxChannels";
            this.textBoxChannels.ReadOnly = true;
            this.textBoxChannels.Size = new System.Drawing.Size(166, 20);
            this.textBoxChannels.TabIndex = 5;
            this.textBoxChannels.TabStop = false;
            // 
            // buttonClose
            // 
            this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonClose.Location = new System.Drawing.Point(126, 421);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 7;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // comboBoxDevices
            // 
            this.comboBoxDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDevices.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxDevices.FormattingEnabled = true;
            this.comboBoxDevices.Location = new System.Drawing.Point(127, 15);
            this.comboBoxDevices.Name = "comboBoxDevices";
            this.comboBoxDevices.Size = new System.Drawing.Size(166, 21);
            this.comboBoxDevices.TabIndex = 0;
            this.comboBoxDevices.DropDown += new System.EventHandler(this.OnComboBoxDeviceDropDown);
            this.comboBoxDevices.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxDeviceSelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 123);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 15;
            this.label2.Text = "Gain";
            // 
            // textBoxGain
            // 
            this.textBoxGain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxGain.Location = new System.Drawing.Point(127, 121);
            this.textBoxGain.Name = "textBoxGain";
            this.textBoxGain.Size = new System.Drawing.Size(166, 20);
            this.textBoxGain.TabIndex = 3;
            this.textBoxGain.DoubleClick += new System.EventHandler(this.textBoxGainDoubleClick);
            this.textBoxGain.Enter += new System.EventHandler(this.textBoxGainEnter);
            this.textBoxGain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxGainKeyDown);
            this.textBoxGain.Leave += new System.EventHandler(this.textBoxGainLeave);
            // 
            // checkBoxDigitalChannel
            // 
            this.checkBoxDigitalChannel.AutoSize = true;
            this.checkBoxDigitalChannel.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.checkBoxDigitalChannel.Location = new System.Drawing.Point(126, 202);
            this.checkBoxDigitalChannel.Name = "checkBoxDigitalChannel";
            this.checkBoxDigitalChannel.Size = new System.Drawing.Size(15, 14);
            this.checkBoxDigitalChannel.TabIndex = 16;
            this.checkBoxDigitalChannel.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(17, 201);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 17;
            this.label3.Text = "Digital Channel";
            // 
            // comboBoxExtReference
            // 
            this.comboBoxExtReference.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxExtReference.Enabled = false;
            this.comboBoxExtReference.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxExtReference.FormattingEnabled = true;
            this.comboBoxExtReference.Location = new System.Drawing.Point(127, 251);
            this.comboBoxExtReference.Name = "comboBoxExtReference";
            this.comboBoxExtReference.Size = new System.Drawing.Size(166, 21);
            this.comboBoxExtReference.TabIndex = 18;
            // 
            // labelExtReference
            // 
            this.labelExtReference.AutoSize = true;
            this.labelExtReference.Location = new System.Drawing.Point(17, 255);
            this.labelExtReference.Name = "labelExtReference";
            this.labelExtReference.Size = new System.Drawing.Size(100, 13);
            this.labelExtReference.TabIndex = 19;
            this.labelExtReference.Text = "ME2100-HS32 Ref.";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(17, 227);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(76, 13);
            this.label6.TabIndex = 21;
            this.label6.Text = "Aux. Analog In";
            // 
            // checkBoxAnalog1
            // 
            this.checkBoxAnalog1.AutoSize = true;
            this.checkBoxAnalog1.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.checkBoxAnalog1.Location = new System.Drawing.Point(126, 228);
            this.checkBoxAnalog1.Name = "checkBoxAnalog1";
            this.checkBoxAnalog1.Size = new System.Drawing.Size(15, 14);
            this.checkBoxAnalog1.TabIndex = 20;
            this.checkBoxAnalog1.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalog2
            // 
            this.checkBoxAnalog2.AutoSize = true;
            this.checkBoxAnalog2.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.checkBoxAnalog2.Location = new System.Drawing.Point(147, 228);
            this.checkBoxAnalog2.Name = "checkBoxAnalog2";
            this.checkBoxAnalog2.Size = new System.Drawing.Size(15, 14);
            this.checkBoxAnalog2.TabIndex = 22;
            this.checkBoxAnalog2.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalog3
            // 
            this.checkBoxAnalog3.AutoSize = true;
            this.checkBoxAnalog3.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.checkBoxAnalog3.Location = new System.Drawing.Point(168, 228);
            this.checkBoxAnalog3.Name = "checkBoxAnalog3";
            this.checkBoxAnalog3.Size = new System.Drawing.Size(15, 14);
            this.checkBoxAnalog3.TabIndex = 23;
            this.checkBoxAnalog3.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalog4
            // 
            this.checkBoxAnalog4.AutoSize = true;
            this.checkBoxAnalog4.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.checkBoxAnalog4.Location = new System.Drawing.Point(189, 228);
            this.checkBoxAnalog4.Name = "checkBoxAnalog4";
            this.checkBoxAnalog4.Size = new System.Drawing.Size(15, 14);
            this.checkBoxAnalog4.TabIndex = 24;
            this.checkBoxAnalog4.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalog8
            // 
            this.checkBoxAnalog8.AutoSize = true;
            this.checkBoxAnalog8.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.checkBoxAnalog8.Location = new System.Drawing.Point(273, 228);
            this.checkBoxAnalog8.Name = "checkBoxAnalog8";
            this.checkBoxAnalog8.Size = new System.Drawing.Size(15, 14);
            this.checkBoxAnalog8.TabIndex = 28;
            this.checkBoxAnalog8.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalog7
            // 
            this.checkBoxAnalog7.AutoSize = true;
            this.checkBoxAnalog7.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.checkBoxAnalog7.Location = new System.Drawing.Point(252, 228);
            this.checkBoxAnalog7.Name = "checkBoxAnalog7";
            this.checkBoxAnalog7.Size = new System.Drawing.Size(15, 14);
            this.checkBoxAnalog7.TabIndex = 27;
            this.checkBoxAnalog7.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalog6
            // 
            this.checkBoxAnalog6.AutoSize = true;
            this.checkBoxAnalog6.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.checkBoxAnalog6.Location = new System.Drawing.Point(231, 228);
            this.checkBoxAnalog6.Name = "checkBoxAnalog6";
            this.checkBoxAnalog6.Size = new System.Drawing.Size(15, 14);
            this.checkBoxAnalog6.TabIndex = 26;
            this.checkBoxAnalog6.UseVisualStyleBackColor = true;
            // 
            // checkBoxAnalog5
            // 
            this.checkBoxAnalog5.AutoSize = true;
            this.checkBoxAnalog5.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.checkBoxAnalog5.Location = new System.Drawing.Point(210, 228);
            this.checkBoxAnalog5.Name = "checkBoxAnalog5";
            this.checkBoxAnalog5.Size = new System.Drawing.Size(15, 14);
            this.checkBoxAnalog5.TabIndex = 25;
            this.checkBoxAnalog5.UseVisualStyleBackColor = true;
            // 
            // DlgDataAcquisitionSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(311, 456);
            this.Controls.Add(this.checkBoxAnalog8);
            this.Controls.Add(this.checkBoxAnalog7);
            this.Controls.Add(this.checkBoxAnalog6);
            this.Controls.Add(this.checkBoxAnalog5);
            this.Controls.Add(this.checkBoxAnalog4);
            this.Controls.Add(this.checkBoxAnalog3);
            this.Controls.Add(this.checkBoxAnalog2);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.checkBoxAnalog1);
            this.Controls.Add(this.comboBoxExtReference);
            this.Controls.Add(this.labelExtReference);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.checkBoxDigitalChannel);
            this.Controls.Add(this.textBoxGain);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBoxDevices);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.textBoxChannels);
            this.Controls.Add(this.textBoxResolution);
            this.Controls.Add(this.comboBoxRange);
            this.Controls.Add(this.comboBoxSampleRate);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgDataAcquisitionSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Data Acquisition Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox comboBoxSampleRate;
        private System.Windows.Forms.ComboBox comboBoxRange;
        private System.Windows.Forms.TextBox textBoxResolution;
        private System.Windows.Forms.TextBox textBoxChannels;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.ComboBox comboBoxDevices;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxGain;
        private System.Windows.Forms.CheckBox checkBoxDigitalChannel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxExtReference;
        private System.Windows.Forms.Label labelExtReference;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox checkBoxAnalog1;
        private System.Windows.Forms.CheckBox checkBoxAnalog2;
        private System.Windows.Forms.CheckBox checkBoxAnalog3;
        private System.Windows.Forms.CheckBox checkBoxAnalog4;
        private System.Windows.Forms.CheckBox checkBoxAnalog8;
        private System.Windows.Forms.CheckBox checkBoxAnalog7;
        private System.Windows.Forms.CheckBox checkBoxAnalog6;
        private System.Windows.Forms.CheckBox checkBoxAnalog5;
    }
}
