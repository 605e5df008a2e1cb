namespace Cardio2D
{
partial class DlgFileNameConflict
{
	/// <summary>
	/// Erforderliche Designervariable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;

	/// <summary>
	/// Verwendete Ressourcen bereinigen.
	/// </summary>
	/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Vom Windows Form-Designer generierter Code

	/// <summary>
	/// Erforderliche Methode für die Designerunterstützung.
	/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
	/// </summary>
	private void InitializeComponent()
	{
			this.components = new System.ComponentModel.Container();
			this.buttonApply = new System.Windows.Forms.Button();
			this.buttonApplyToAll = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.radioButtonSetFileName = new System.Windows.Forms.RadioButton();
			this.radioButtonOverwrite = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxNewFileName = new System.Windows.Forms.TextBox();
			this.labelFileNameAddition = new System.Windows.Forms.Label();
			this.labelWarning = new System.Windows.Forms.Label();
			this.labelPath = new System.Windows.Forms.Label();
			this.toolTipFileName = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// buttonApply
			// 
			this.buttonApply.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonApply.Location = new System.Drawing.Point(12, 193);
			this.buttonApply.Name = "buttonApply";
			this.buttonApply.Size = new System.Drawing.Size(112, 23);
			this.buttonApply.TabIndex = 3;
			this.buttonApply.Text = "Apply";
			this.buttonApply.UseVisualStyleBackColor = true;
			this.buttonApply.Click += new System.EventHandler(this.OnButtonApply_Click);
			// 
			// buttonApplyToAll
			// 
			this.buttonApplyToAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonApplyToAll.Location = new System.Drawing.Point(134, 193);
			this.buttonApplyToAll.Name = "buttonApplyToAll";
			this.buttonApplyToAll.Size = new System.Drawing.Size(112, 23);
			this.buttonApplyToAll.TabIndex = 4;
			this.buttonApplyToAll.Text = "Apply to all MEAs";
			this.buttonApplyToAll.UseVisualStyleBackColor = true;
			this.buttonApplyToAll.Click += new System.EventHandler(this.OnButtonApplyToAllClick);
			// 
			// buttonCancel
			// 
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonCancel.Location = new System.Drawing.Point(256, 193);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(112, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(17, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(99, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "A file with the name";
			// 
			// radioButtonSetFileName
			// 
			this.radioButtonSetFileName.AutoSize = true;
			this.radioButtonSetFileName.Checked = true;
			this.radioButtonSetFileName.Location = new System.Drawing.Point(20, 94);
			this.radioButtonSetFileName.Name = "radioButtonSetFileName";
			this.radioButtonSetFileName.Size = new System.Drawing.Size(117, 17);
			this.radioButtonSetFileName.TabIndex = 0;
			this.radioButtonSetFileName.TabStop = true;
			this.radioButtonSetFileName.Text = "Set new File Name:";
			this.radioButtonSetFileName.UseVisualStyleBackColor = true;
			this.radioButtonSetFileName.CheckedChanged += new System.EventHandler(this.OnRadioButtonSetFileNameCheckedChanged);
			// 
			// radioButtonOverwrite
			// 
			this.radioButtonOverwrite.AutoSize = true;
			this.radioButtonOverwrite.Location = new System.Drawing.Point(20, 137);
			this.radioButtonOverwrite.Name = "radioButtonOverwrite";
			this.radioButtonOverwrite.Size = new System.Drawing.Size(130, 17);
			this.radioButtonOverwrite.TabIndex = 1;
			this.radioButtonOverwrite.Text = "Overwrite existing File.";
			this.radioButtonOverwrite.UseVisualStyleBackColor = true;
			this.radioButtonOverwrite.CheckedChanged += new System.EventHandler(this.OnRadioButtonOverwriteCheckedChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(17, 60);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(219, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "already exists. Please select how to proceed.";
			// 
			// textBoxNewFileName
			// 
			this.textBoxNewFileName.Location = new System.Drawing.Point(38, 114);
			this.textBoxNewFileName.Name = "textBoxNewFileName";
			this.textBoxNewFileName.Size = new System.Drawing.Size(279, 20);
			this.textBoxNewFileName.TabIndex = 2;
			this.textBoxNewFileName.TextChanged += new System.EventHandler(this.OnTextBoxNewFileNameTextChanged);
			this.textBoxNewFileName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxNewFileNameKeyDown);
			this.textBoxNewFileName.Leave += new System.EventHandler(this.OnTextBoxNewFileNameLeave);
			// 
			// labelFileNameAddition
			// 
			this.labelFileNameAddition.AutoSize = true;
			this.labelFileNameAddition.Location = new System.Drawing.Point(315, 118);
			this.labelFileNameAddition.Name = "labelFileNameAddition";
			this.labelFileNameAddition.Size = new System.Drawing.Size(50, 13);
			this.labelFileNameAddition.TabIndex = 8;
			this.labelFileNameAddition.Text = "_MEA ID";
			// 
			// labelWarning
			// 
			this.labelWarning.AutoSize = true;
			this.labelWarning.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.labelWarning.Location = new System.Drawing.Point(36, 159);
			this.labelWarning.Name = "labelWarning";
			this.labelWarning.Size = new System.Drawing.Size(253, 13);
			this.labelWarning.TabIndex = 9;
			this.labelWarning.Text = "Warning: The existing Raw Data File will be deleted!";
			// 
			// labelPath
			// 
			this.labelPath.AutoSize = true;
			this.labelPath.Location = new System.Drawing.Point(27, 38);
			this.labelPath.Name = "labelPath";
			this.labelPath.Size = new System.Drawing.Size(73, 13);
			this.labelPath.TabIndex = 10;
			this.labelPath.Text = "labelFileName";
			this.labelPath.MouseHover += new System.EventHandler(this.OnLabelPathMouseHover);
			// 
			// DlgFileNameConflict
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(380, 225);
			this.ControlBox = false;
			this.Controls.Add(this.textBoxNewFileName);
			this.Controls.Add(this.labelPath);
			this.Controls.Add(this.labelWarning);
			this.Controls.Add(this.labelFileNameAddition);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.radioButtonOverwrite);
			this.Controls.Add(this.radioButtonSetFileName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonApplyToAll);
			this.Controls.Add(this.buttonApply);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DlgFileNameConflict";
			this.Text = "Conflicting File Names";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

	}
		#endregion

		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.Button buttonApplyToAll;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton radioButtonSetFileName;
		private System.Windows.Forms.RadioButton radioButtonOverwrite;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxNewFileName;
		private System.Windows.Forms.Label labelFileNameAddition;
		private System.Windows.Forms.Label labelWarning;
		private System.Windows.Forms.Label labelPath;
		private System.Windows.Forms.ToolTip toolTipFileName;
}
}
