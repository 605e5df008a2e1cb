/*
 * Shows the target path and proposed file name, then reports the user's choice through FileName
 * and ApplyToAll once the dialog closes with DialogResult.OK. The constructor stores the path and
 * name and keeps a copy of the original name, and Initialize fills in the controls. Edits in the
 * text box reach the stored name only on Leave or Return. Both apply buttons refuse the "set new
 * name" choice while the stored name still equals the original; otherwise they record the scope
 * and close.
 */
namespace Cardio2D
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Branelor.FormsTools;

	/// <summary>
	/// This dialog is invoked on file name conflicts when saving recordings.<br/>
	/// It lets the user enter a new file name or decide to overwrite the existing file.
	/// </summary>
	internal partial class DlgFileNameConflict : Form
	{
		private string path = "";
		private string oldFileName = "";
		private string fileName = "";

		private bool applyToAll = false;
		private enArrayDenomination arrayDenomination;

		public enum enArrayDenomination
		{
			MEA,
			Well
		}

		#region Properties

		/// <summary>
		/// Gets a value indicating the requested file name.
		/// </summary>
		/// <value>The file name.</value>
		public string FileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// Gets a value indicating whether the setting should be applied to all MEAs / Wells which have problems.
		/// </summary>
		/// <value>True if the setting applies to all MEAs / Wells.</value>
		public bool ApplyToAll
		{
			get { return applyToAll; }
		}

		#endregion

		public DlgFileNameConflict(string path, string fileName, enArrayDenomination arrayDenomination)
		{
			this.path = path;
			this.fileName = fileName;
			// Kept only for the comparison in the apply handlers, which detects that no new name
			// was given.
			oldFileName = string.Copy(fileName);
			this.arrayDenomination = arrayDenomination;
			// Initialize changes controls, so it must run after InitializeComponent has created
			// them.
			this.InitializeComponent();
			this.Initialize();
		}

		/// <summary>
		/// Initializes the GUI.
		/// </summary>
		private void Initialize()
		{
			this.labelPath.Font = new Font(this.labelPath.Font, FontStyle.Italic);
			// The width left for the path runs from the label's left edge to the right client
			// edge. The italic font is set first because the shortening measures the text with the
			// label's font.
			this.labelPath.Text = StringTools.PathShorten(path, this.ClientSize.Width - this.labelPath.Location.X, this.labelPath.Font);

			this.radioButtonSetFileName.Checked = true;
			this.radioButtonOverwrite.Checked = false;
			this.textBoxNewFileName.Text = fileName;
			labelWarning.ForeColor = Color.DarkGray;
			labelWarning.Font = new Font(labelWarning.Font, FontStyle.Regular);

			if ( arrayDenomination == enArrayDenomination.Well )
			{
				buttonApplyToAll.Text = "Apply to all Wells";
				labelFileNameAddition.Text = "_Well ID";
			}
			else
			{
				buttonApplyToAll.Text = "Apply to all MEAs";
				labelFileNameAddition.Text = "_MEA ID";
			}
		}

		private void OnRadioButtonSetFileNameCheckedChanged(object sender, System.EventArgs e)
		{
			this.labelWarning.ForeColor = Color.DarkGray;
			labelWarning.Font = new Font(labelWarning.Font, FontStyle.Regular);
			this.textBoxNewFileName.Enabled = true;
		}

		private void OnRadioButtonOverwriteCheckedChanged(object sender, System.EventArgs e)
		{
			this.labelWarning.ForeColor = Color.Red;
			labelWarning.Font = new Font(labelWarning.Font, FontStyle.Bold);
			this.textBoxNewFileName.Enabled = false;
		}

		private void OnTextBoxNewFileNameTextChanged(object sender, System.EventArgs e)
		{
			// Hier keinen Text kopieren, da sonst beim der Falscheingabe das "Enter", welches die Falscheingabe entfernen soll, in die Änderung mit hineingenommen wird.
		}

		private void OnTextBoxNewFileNameKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if ( e.KeyCode == Keys.Return )
			{
				// Return commits the text the same way leaving the box does, so the name can be
				// confirmed without moving focus.
				this.OnTextBoxNewFileNameLeave(sender, e);
				this.textBoxNewFileName.SelectAll();
			}
		}

		private void OnTextBoxNewFileNameLeave(object sender, System.EventArgs e)
		{
			// An empty entry is refused and the box is reset to the last committed name, so
			// fileName never becomes empty through this path.
			if ( this.textBoxNewFileName.Text == "" )
			{
				System.Windows.Forms.MessageBox.Show("Please enter a valid file name.");
				this.textBoxNewFileName.Text = fileName;
				this.textBoxNewFileName.Focus();
			}
			else
			{
				fileName = this.textBoxNewFileName.Text;
			}
		}

		private void OnButtonApply_Click(object sender, System.EventArgs e)
		{
			// The check uses the committed fileName, not the raw box text. Example: the dialog
			// opens with "rec1" and the name is still "rec1", so it shows the message and stays
			// open. With "Overwrite" checked, the same name passes.
			if ( this.radioButtonSetFileName.Checked && this.oldFileName == this.fileName )
			{
				System.Windows.Forms.MessageBox.Show("You selected \"Set new File Name\" without entering a new file name.\nPlease change selection or enter a new file name.");
				this.textBoxNewFileName.Focus();
				return;
			}
			else
			{
				if ( this.radioButtonOverwrite.Checked )
					fileName = oldFileName;
				applyToAll = false;
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void OnButtonApplyToAllClick(object sender, System.EventArgs e)
		{
			if ( this.radioButtonSetFileName.Checked && this.oldFileName == this.fileName )
			{
				System.Windows.Forms.MessageBox.Show("You selected \"Set new File Name\" without entering a new file name.\nPlease change selection or enter a new file name.");
				this.textBoxNewFileName.Focus();
				return;
			}
			else
			{
				// This handler differs from the single apply only in this flag. The caller reads
				// it through ApplyToAll.
				if ( this.radioButtonOverwrite.Checked )
					fileName = oldFileName;
				applyToAll = true;
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void OnButtonCancelClick(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void OnLabelPathMouseHover(object sender, System.EventArgs e)
		{
			// The label text differs from the path only when PathShorten has cut it, so the full
			// path appears only then.
			if ( this.labelPath.Text != this.path )
			{
				this.toolTipFileName.Show(this.path, this.labelPath);
			}
		}
	}
}
