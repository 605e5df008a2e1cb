/*
 * Edits one lab book through eleven text boxes on two tab pages; the lab book is either the global
 * one or that of a single MEA. Initialize copies the stored values into the boxes, sizes the
 * file-name row, sets the colours and lock state, and only then subscribes to text, key, close and
 * controller events. A value is written back on Return (key up), on Tab (key down, which
 * ProcessDialogKey has to forward) and, for every changed box, on Close, while Escape restores the
 * stored value. SetBackColors reruns on every edit and every lab book change event and paints
 * orange each box whose text differs from the comparison lab books. Controller events lock the
 * boxes during an experiment, track added or removed MEAs and close a per-MEA dialog whose MEA is
 * removed.
 */
using Branelor.Usb;
using Branelor.Usb.CMOSMEA2DLowLevel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cardio2D
{
    /// <summary>
    /// The text boxes are the only working copy of the values: the key and close handlers write
    /// straight into settings, and there is no separate buffer to confirm or discard.
    /// </summary>
    internal class DlgLabbook : System.Windows.Forms.Form
    {
        #region Delegates

        /// <summary>
        /// Delegate types that match the handler signatures, so each handler can pass itself to
        /// Invoke and run again on the UI thread when its event arrives from another thread.
        /// </summary>
        private delegate void Delegate_OnControl_EvtAddMEA(Control.MEAEventArgs e);
        private delegate void Delegate_OnControl_EvtRemoveMEA(Control.MEAEventArgs e);
        private delegate void Delegate_OnControl_EvtStateSwitch(Control.StateSwitchEventArgs e);
        private delegate void Delegate_OnLocalSettingsLabbook_EvtPropertyChanged(object sender);
        private delegate void Delegate_OnThisSettingsLabbook_EvtPropertyChanged(object sender);

        #endregion

        #region Fields

        /// <summary>
        /// Controller that supplies the settings tree, the task state and the MEA add/remove
        /// events. Control here is not the Windows Forms Control, since it has nested MEAEventArgs
        /// and StateSwitchEventArgs types, which is why ProcessDialogKey spells out
        /// System.Windows.Forms.Control.
        /// </summary>
        private Control control;
        /// <summary>
        /// Key into control.Settings.MEAs for a per-MEA dialog; -1 in the global dialog, where it
        /// is read only in branches that the global mode never takes.
        /// </summary>
        private int meaID;
        /// <summary>
        /// The lab book this dialog writes to, either the MEA's own or the global one, chosen by
        /// the constructor and kept for the dialog's lifetime.
        /// </summary>
        private Branelor.CardioFileIO.PropertyLabBook settings;
        /// <summary>
        /// Selects the mode everywhere: which lab books SetBackColors compares with, whether Return
        /// and Tab write unchanged values, and how MEA add and remove events are handled.
        /// </summary>
        private bool isGlobalSettingsDialog;

        #endregion

        #region Constructors

        /// <summary>
        /// Opens the dialog for the MEA stored under meaID, which must be a key of
        /// control.Settings.MEAs because the indexer is read here and again in Initialize. settings
        /// is assigned before InitializeComponent and Initialize because Initialize reads it at
        /// once.
        /// </summary>
        public DlgLabbook(Control control, int meaID)
            : base()
        {
            this.isGlobalSettingsDialog = false;
            this.meaID = meaID;
            this.control = control;
            this.settings = this.control.Settings.MEAs[meaID].LabBook;
            InitializeComponent();
            this.Initialize();
        }


        /// <summary>
        /// Opens the dialog on the global lab book; meaID -1 marks that no single MEA is bound.
        /// </summary>
        public DlgLabbook(Control control)
            : base()
        {
            this.isGlobalSettingsDialog = true;
            this.meaID = -1;
            this.control = control;
            this.settings = this.control.Settings.GlobalLabBook;
            InitializeComponent();
            this.Initialize();
        }

        /// <summary>
        /// Builds a per-MEA dialog from a ControlMEA's controller and MEA key.
        /// </summary>
        public DlgLabbook(ControlMEA controlMEA)
            : this(controlMEA.Control, controlMEA.MEAID)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills the boxes from settings, adapts the MEA label and layout, sets the first colours
        /// and lock state, and subscribes last. Handlers are attached only after the text
        /// assignments, so those assignments trigger no handler and SetBackColors runs once
        /// explicitly instead. An override has to keep this order.
        /// </summary>
        protected virtual void Initialize()
        {
            //
            // Setup
            //
            this.textBoxFileName.Text = this.settings.FileName;
            this.textBoxStudyID.Text = this.settings.StudyID;
            this.textBoxCompound.Text = settings.Compound;
            this.textBoxSpecies.Text = this.settings.Species;
            this.textBoxAge.Text = this.settings.Age;
            this.textBoxComment.Text = this.settings.Comment;
            // MaxLength limits only what the user types; it does not shorten the stored comment
            // assigned just above.
            this.textBoxComment.MaxLength = Branelor.RawDataFileIO.DataIO.CommentSize;
            this.textBoxDirector.Text = this.settings.Director;
            this.textBoxScientist.Text = this.settings.Scientist;
            this.textBoxOperator.Text = this.settings.Operator;
            this.textBoxDepartment.Text = this.settings.Department;
            this.textBoxCompany.Text = this.settings.Company;

            // Only the global dialog picks between well wording and MEA wording, based on the data
            // source's channel routing; the seven routings listed get the well label and all
            // others the MEA label.
            if (this.isGlobalSettingsDialog == true)
            {
                if (this.control.Settings.DataSource.ChannelRouting == Branelor.CardioFileIO.enChannelRouting.CMOSMEA2D64R1024S1000              ||
                    this.control.Settings.DataSource.ChannelRouting == Branelor.CardioFileIO.enChannelRouting.CMOSMEA2D126R1024S1000             ||
                    this.control.Settings.DataSource.ChannelRouting == Branelor.CardioFileIO.enChannelRouting.CMOSMEA2D4096R1024S1000            ||
                    this.control.Settings.DataSource.ChannelRouting == Branelor.CardioFileIO.enChannelRouting.CMOSMEA2D26400R12000S5000          ||
                    this.control.Settings.DataSource.ChannelRouting == Branelor.CardioFileIO.enChannelRouting.CMOSMEA2D64R1024S2000              ||
                    this.control.Settings.DataSource.ChannelRouting == Branelor.CardioFileIO.enChannelRouting.CMOSMEA2D126R1024S2000             ||
                    this.control.Settings.DataSource.ChannelRouting == Branelor.CardioFileIO.enChannelRouting.CMOSMEA2D4096R1024S2000

                    )
                    this.labelMEAID.Text = "_Well ID";
                else
                    this.labelMEAID.Text = "_MEA ID";
            }
            else
            {
                // A per-MEA dialog shows the MEA's name in the label and puts it in front of the
                // window title; for example, a name M1 turns the designer title into "M1  Lab
                // Book", with two spaces.
                this.labelMEAID.Text = "_" + this.control.Settings.MEAs[meaID].MEA.Name;
                this.Text= this.control.Settings.MEAs[meaID].MEA.Name + "  " + this.Text;
            }

            // Shrinks the file-name box so that the box and the label together span the width of
            // the study ID box, then places the label right after the box. With the designer's
            // 176-pixel study box at x 78 and a 56-pixel label, the box becomes 120 wide and the
            // label moves to x 198, ending at 254 like the other boxes. The label has AutoSize
            // set, so its width is already the one for the text set above.
            this.textBoxFileName.Width = this.textBoxStudyID.Width - labelMEAID.Width;
            this.labelMEAID.Location = new System.Drawing.Point(this.textBoxFileName.Location.X + this.textBoxFileName.Width, this.labelMEAID.Location.Y);

            this.SetBackColors();

            // The boxes start locked if an experiment is already running; OnControlEvtStateSwitch
            // toggles them after that.
            this.Enable(!this.control.IsTaskRunning(enTask.Experiment));

            this.Subscribe();
        }

        /// <summary>
        /// All eleven boxes share the same three handlers, which tell the boxes apart by Name. The
        /// controller events keep the lock state and the MEA set current.
        /// </summary>
        private void Subscribe()
        {
            this.textBoxFileName.TextChanged        += OnTextBoxTextChanged;
            this.textBoxFileName.KeyUp              += OnTextBoxKeyUp;
            this.textBoxFileName.KeyDown            += OnTextBoxKeyDown;

            this.textBoxStudyID.TextChanged         += OnTextBoxTextChanged;
            this.textBoxStudyID.KeyUp               += OnTextBoxKeyUp;
            this.textBoxStudyID.KeyDown             += OnTextBoxKeyDown;

            this.textBoxCompound.TextChanged        += OnTextBoxTextChanged;
            this.textBoxCompound.KeyUp              += OnTextBoxKeyUp;
            this.textBoxCompound.KeyDown            += OnTextBoxKeyDown;

            this.textBoxSpecies.TextChanged         += OnTextBoxTextChanged;
            this.textBoxSpecies.KeyUp               += OnTextBoxKeyUp;
            this.textBoxSpecies.KeyDown             += OnTextBoxKeyDown;

            this.textBoxAge.TextChanged             += OnTextBoxTextChanged;
            this.textBoxAge.KeyUp                   += OnTextBoxKeyUp;
            this.textBoxAge.KeyDown                 += OnTextBoxKeyDown;

            this.textBoxComment.TextChanged         += OnTextBoxTextChanged;
            this.textBoxComment.KeyUp               += OnTextBoxKeyUp;
            this.textBoxComment.KeyDown             += OnTextBoxKeyDown;

            this.textBoxDirector.TextChanged        += OnTextBoxTextChanged;
            this.textBoxDirector.KeyUp              += OnTextBoxKeyUp;
            this.textBoxDirector.KeyDown            += OnTextBoxKeyDown;

            this.textBoxScientist.TextChanged       += OnTextBoxTextChanged;
            this.textBoxScientist.KeyUp             += OnTextBoxKeyUp;
            this.textBoxScientist.KeyDown           += OnTextBoxKeyDown;

            this.textBoxOperator.TextChanged        += OnTextBoxTextChanged;
            this.textBoxOperator.KeyUp              += OnTextBoxKeyUp;
            this.textBoxOperator.KeyDown            += OnTextBoxKeyDown;

            this.textBoxDepartment.TextChanged      += OnTextBoxTextChanged;
            this.textBoxDepartment.KeyUp            += OnTextBoxKeyUp;
            this.textBoxDepartment.KeyDown          += OnTextBoxKeyDown;

            this.textBoxCompany.TextChanged         += OnTextBoxTextChanged;
            this.textBoxCompany.KeyUp               += OnTextBoxKeyUp;
            this.textBoxCompany.KeyDown             += OnTextBoxKeyDown;

            this.buttonClose.Click                  += OnButtonCloseClick;

            this.control.EvtStateSwitch             += OnControlEvtStateSwitch;
            this.control.EvtAddMEA                  += OnControlEvtAddMEA;
            this.control.EvtRemoveMEA               += OnControlEvtRemoveMEA;

            // Changes made to settings elsewhere only recolour the boxes; the box texts are not
            // refreshed from it.
            this.settings.EvtPropertyChanged        += OnThisSettingsLabbookEvtPropertyChanged;

            // In the global dialog the MEA lab books are the comparison values, so a change in any
            // of them has to recolour the boxes; MEAs added later are subscribed in
            // OnControlEvtAddMEA.
            if (this.isGlobalSettingsDialog == true)
            {
                foreach (KeyValuePair<int, Branelor.CardioFileIO.SettingsMEA> pair in this.control.Settings.MEAs)
                    pair.Value.LabBook.EvtPropertyChanged   += OnLocalSettingsLabbookEvtPropertyChanged;
            }
        }

        /// <summary>
        /// Detaches from the controller and lab book events, which would otherwise keep calling
        /// into this form after it has closed. The text box and button handlers stay attached
        /// because they belong to the form's own controls. Both closing paths call this before
        /// Close, and OnFormClosed calls it for any other way of closing.
        /// </summary>
        private void Unsubscribe()
        {
            this.control.EvtStateSwitch             -= OnControlEvtStateSwitch;
            this.control.EvtAddMEA                  -= OnControlEvtAddMEA;
            this.control.EvtRemoveMEA               -= OnControlEvtRemoveMEA;

            this.settings.EvtPropertyChanged        -= OnThisSettingsLabbookEvtPropertyChanged;

            if (this.isGlobalSettingsDialog == true)
            {
                foreach (KeyValuePair<int, Branelor.CardioFileIO.SettingsMEA> pair in this.control.Settings.MEAs)
                    pair.Value.LabBook.EvtPropertyChanged   -= OnLocalSettingsLabbookEvtPropertyChanged;
            }
        }

        /// <summary>
        /// Locks or unlocks only the eleven text boxes; Close stays usable and still writes any box
        /// whose text differs from settings.
        /// </summary>
        private void Enable(bool enable)
        {
            this.textBoxFileName.Enabled            = enable;
            this.textBoxStudyID.Enabled             = enable;
            this.textBoxCompound.Enabled            = enable;
            this.textBoxSpecies.Enabled             = enable;
            this.textBoxAge.Enabled                 = enable;
            this.textBoxComment.Enabled             = enable;
            this.textBoxDirector.Enabled            = enable;
            this.textBoxScientist.Enabled           = enable;
            this.textBoxOperator.Enabled            = enable;
            this.textBoxDepartment.Enabled          = enable;
            this.textBoxCompany.Enabled             = enable;
        }

        /// <summary>
        /// Event handler gets called by the textboxes when the corresponding text changes. The backcolors of the textboxes are updated
        /// to indicate which displayed texts differ from the compared lab book values.
        /// </summary>
        private void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            SetBackColors(); 
        }

        /// <summary>
        /// The form treats Tab as a navigation key before the focused box raises KeyDown. This
        /// override therefore finds the focused text box, passes it a synthetic Tab KeyDown so its
        /// value is committed, and then lets the base move focus as usual. Shift+Tab arrives as a
        /// combined keyData value, is not equal to Keys.Tab and so is not forwarded.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Tab)
            {
                TextBox source = null;

                // Only direct children of exact type TextBox are matched, General page first and
                // Study page second; Focused is true only for the control that holds keyboard
                // focus.
                foreach (System.Windows.Forms.Control control in this.tabPageGeneral.Controls)
                {
                    if (control.GetType() == typeof(TextBox) && control.Focused == true)
                    {
                        source = (TextBox)control;
                        break;
                    }
                }

                if (source == null)
                {
                    foreach (System.Windows.Forms.Control control in this.tabPageStudy.Controls)
                    {
                        if (control.GetType() == typeof(TextBox) && control.Focused == true)
                        {
                            source = (TextBox)control;
                            break;
                        }
                    }
                }

                // When no text box has focus, for example while Close has focus, Tab only moves
                // focus.
                if (source != null)
                    OnTextBoxKeyDown(source, new KeyEventArgs(Keys.Tab));
            }

            // The commit above has already run, so the base call can move focus away without
            // losing the typed value.
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Commits on Return and reverts on Escape for the box that raised the event, matched by
        /// Name. In a per-MEA dialog the value is written only if the text differs; in the global
        /// dialog it is always written, so the lab book setter runs even for an unchanged value.
        /// Escape sets the box back to the stored value, and the TextChanged that follows recolours
        /// it.
        /// </summary>
        private void OnTextBoxKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (this.textBoxFileName.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Return && (this.settings.FileName != this.textBoxFileName.Text || this.isGlobalSettingsDialog == true))
                    this.settings.FileName = this.textBoxFileName.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxFileName.Text = this.settings.FileName;
            }
            else if (this.textBoxStudyID.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Return && (this.settings.StudyID != this.textBoxStudyID.Text || this.isGlobalSettingsDialog == true))
                    this.settings.StudyID = this.textBoxStudyID.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxStudyID.Text = this.settings.StudyID;
            }
            else if (this.textBoxCompound.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Return && (this.settings.Compound != this.textBoxCompound.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Compound = this.textBoxCompound.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxCompound.Text = this.settings.Compound;
            }
            else if (this.textBoxSpecies.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Return && (this.settings.Species != this.textBoxSpecies.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Species = this.textBoxSpecies.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxSpecies.Text = this.settings.Species;
            }
            else if (this.textBoxAge.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Return && (this.settings.Age != this.textBoxAge.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Age = this.textBoxAge.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxAge.Text = this.settings.Age;
            }
            else if (this.textBoxComment.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                // The comment box is multiline, so Shift+Return is left out and does not commit,
                // while plain Return does.
                if (e.KeyCode == Keys.Return && e.Shift == false && (this.settings.Comment != this.textBoxComment.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Comment = this.textBoxComment.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxComment.Text = this.settings.Comment;
            }
            else if (this.textBoxDirector.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Return && (this.settings.Director != this.textBoxDirector.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Director = this.textBoxDirector.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxDirector.Text = this.settings.Director;
            }
            else if (this.textBoxScientist.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Return && (this.settings.Scientist != this.textBoxScientist.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Scientist = this.textBoxScientist.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxScientist.Text = this.settings.Scientist;
            }
            else if (this.textBoxOperator.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Return && (this.settings.Operator != this.textBoxOperator.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Operator = this.textBoxOperator.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxOperator.Text = this.settings.Operator;
            }
            else if (this.textBoxDepartment.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Return && (this.settings.Department != this.textBoxDepartment.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Department = this.textBoxDepartment.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxDepartment.Text = this.settings.Department;
            }
            else if (this.textBoxCompany.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Return && (this.settings.Company != this.textBoxCompany.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Company = this.textBoxCompany.Text;
                else if(e.KeyCode == Keys.Escape)
                    this.textBoxCompany.Text = this.settings.Company;
            }
        }

        /// <summary>
        /// Same pattern as OnTextBoxKeyUp but commits on Tab, and a Tab reaches it only through the
        /// synthetic event from ProcessDialogKey. Escape is handled here as well, so one press
        /// reverts the box on key down and again on key up, both times to the same stored value.
        /// </summary>
        private void OnTextBoxKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (this.textBoxFileName.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.FileName != this.textBoxFileName.Text || this.isGlobalSettingsDialog == true))
                    this.settings.FileName = this.textBoxFileName.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxFileName.Text = this.settings.FileName;
            }
            else if (this.textBoxStudyID.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.StudyID != this.textBoxStudyID.Text || this.isGlobalSettingsDialog == true))
                    this.settings.StudyID = this.textBoxStudyID.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxStudyID.Text = this.settings.StudyID;
            }
            else if (this.textBoxCompound.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.Compound != this.textBoxCompound.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Compound = this.textBoxCompound.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxCompound.Text = this.settings.Compound;
            }
            else if (this.textBoxSpecies.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.Species != this.textBoxSpecies.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Species = this.textBoxSpecies.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxSpecies.Text = this.settings.Species;
            }
            else if (this.textBoxAge.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.Age != this.textBoxAge.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Age = this.textBoxAge.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxAge.Text = this.settings.Age;
            }
            else if (this.textBoxComment.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.Comment != this.textBoxComment.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Comment = this.textBoxComment.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxComment.Text = this.settings.Comment;
            }
            else if (this.textBoxDirector.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.Director != this.textBoxDirector.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Director = this.textBoxDirector.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxDirector.Text = this.settings.Director;
            }
            else if (this.textBoxScientist.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.Scientist != this.textBoxScientist.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Scientist = this.textBoxScientist.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxScientist.Text = this.settings.Scientist;
            }
            else if (this.textBoxOperator.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.Operator != this.textBoxOperator.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Operator = this.textBoxOperator.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxOperator.Text = this.settings.Operator;
            }
            else if (this.textBoxDepartment.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.Department != this.textBoxDepartment.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Department = this.textBoxDepartment.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxDepartment.Text = this.settings.Department;
            }
            else if (this.textBoxCompany.Name == ((System.Windows.Forms.Control)sender).Name)
            {
                if (e.KeyCode == Keys.Tab && (this.settings.Company != this.textBoxCompany.Text || this.isGlobalSettingsDialog == true))
                    this.settings.Company = this.textBoxCompany.Text;
                else if (e.KeyCode == Keys.Escape)
                    this.textBoxCompany.Text = this.settings.Company;
            }

            // Recolours after a possible commit: a commit changes settings but not the box text,
            // so TextChanged would not have run.
            SetBackColors();
        }

        /// <summary>
        /// Recomputes every box's colour from scratch: orange when its text differs from a
        /// comparison value, the window colour otherwise. The comparison is with each selected
        /// MEA's lab book in the global dialog and with the global lab book in a per-MEA dialog, so
        /// this.settings is never itself the reference.
        /// </summary>
        private void SetBackColors()
        {
            // A name can be added once for each MEA that differs; the duplicates are harmless
            // because the colouring step only asks Contains.
            List<string> changedTextboxNamesBeforeGlobalDlgSaved = new List<string>();

            //
            // Collects the names of the textboxes whose text differs from the compared lab book values: those of every selected MEA
            // in the global dialog, those of the global lab book otherwise.
            //
            if (this.isGlobalSettingsDialog == true)
            {
                foreach (KeyValuePair<int, Branelor.CardioFileIO.SettingsMEA> pair in this.control.Settings.MEAs)
                {
                    // Unselected MEAs never cause orange. Example: two selected MEAs store Age
                    // "P3" and "P5" and the box shows "P3"; the second MEA adds an entry, so Age
                    // turns orange. With no MEA selected the list stays empty and every box keeps
                    // the window colour.
                    if (pair.Value.MEA.Selected == true)
                    {
                        if (this.textBoxAge.Text != pair.Value.LabBook.Age)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxAge.Name);
                        if (this.textBoxComment.Text != pair.Value.LabBook.Comment)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxComment.Name);
                        if (this.textBoxCompany.Text != pair.Value.LabBook.Company)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxCompany.Name);
                        if (this.textBoxCompound.Text != pair.Value.LabBook.Compound)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxCompound.Name);
                        if (this.textBoxDepartment.Text != pair.Value.LabBook.Department)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxDepartment.Name);
                        if (this.textBoxDirector.Text != pair.Value.LabBook.Director)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxDirector.Name);
                        if (this.textBoxFileName.Text != pair.Value.LabBook.FileName)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxFileName.Name);
                        if (this.textBoxOperator.Text != pair.Value.LabBook.Operator)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxOperator.Name);
                        if (this.textBoxScientist.Text != pair.Value.LabBook.Scientist)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxScientist.Name);
                        if (this.textBoxSpecies.Text != pair.Value.LabBook.Species)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxSpecies.Name);
                        if (this.textBoxStudyID.Text != pair.Value.LabBook.StudyID)
                            changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxStudyID.Name);
                    }
                }
            }
            else
            {
                // Here orange marks where this MEA's box differs from the global lab book, even
                // when the box matches the MEA's own stored value.
                if (this.textBoxAge.Text != this.control.Settings.GlobalLabBook.Age)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxAge.Name);
                if (this.textBoxComment.Text != this.control.Settings.GlobalLabBook.Comment)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxComment.Name);
                if (this.textBoxCompany.Text != this.control.Settings.GlobalLabBook.Company)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxCompany.Name);
                if (this.textBoxCompound.Text != this.control.Settings.GlobalLabBook.Compound)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxCompound.Name);
                if (this.textBoxDepartment.Text != this.control.Settings.GlobalLabBook.Department)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxDepartment.Name);
                if (this.textBoxDirector.Text != this.control.Settings.GlobalLabBook.Director)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxDirector.Name);
                if (this.textBoxFileName.Text != this.control.Settings.GlobalLabBook.FileName)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxFileName.Name);
                if (this.textBoxOperator.Text != this.control.Settings.GlobalLabBook.Operator)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxOperator.Name);
                if (this.textBoxScientist.Text != this.control.Settings.GlobalLabBook.Scientist)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxScientist.Name);
                if (this.textBoxSpecies.Text != this.control.Settings.GlobalLabBook.Species)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxSpecies.Name);
                if (this.textBoxStudyID.Text != this.control.Settings.GlobalLabBook.StudyID)
                    changedTextboxNamesBeforeGlobalDlgSaved.Add(this.textBoxStudyID.Name);
            }
            //
            // Change the backcolors appropriately
            //
            this.textBoxAge.BackColor           = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxAge.Name)) ? Color.Orange : SystemColors.Window;
            this.textBoxComment.BackColor       = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxComment.Name)) ? Color.Orange : SystemColors.Window;
            this.textBoxCompany.BackColor       = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxCompany.Name)) ? Color.Orange : SystemColors.Window;
            this.textBoxCompound.BackColor      = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxCompound.Name)) ? Color.Orange : SystemColors.Window;
            this.textBoxDepartment.BackColor    = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxDepartment.Name)) ? Color.Orange : SystemColors.Window;
            this.textBoxDirector.BackColor      = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxDirector.Name)) ? Color.Orange : SystemColors.Window;
            this.textBoxFileName.BackColor      = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxFileName.Name)) ? Color.Orange : SystemColors.Window;
            this.textBoxOperator.BackColor      = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxOperator.Name)) ? Color.Orange : SystemColors.Window;
            this.textBoxScientist.BackColor     = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxScientist.Name)) ? Color.Orange : SystemColors.Window;
            this.textBoxSpecies.BackColor       = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxSpecies.Name)) ? Color.Orange : SystemColors.Window;
            this.textBoxStudyID.BackColor       = (changedTextboxNamesBeforeGlobalDlgSaved.Contains(this.textBoxStudyID.Name)) ? Color.Orange : SystemColors.Window;
        }

        /// <summary>
        /// May arrive off the UI thread; Invoke runs the handler again on the UI thread and blocks
        /// until it returns. Only the Experiment task counts: Starting locks the boxes, Finished
        /// unlocks them, and other states leave them as they are.
        /// </summary>
        private void OnControlEvtStateSwitch(Control.StateSwitchEventArgs e)
        {
            if (this.InvokeRequired == true)
                this.Invoke(new Delegate_OnControl_EvtStateSwitch(OnControlEvtStateSwitch), e);
            else if (e.Task == enTask.Experiment)
            {
                if (e.TaskState == enTaskState.Starting)
                    Enable(false);
                else if (e.TaskState == enTaskState.Finished)
                    Enable(true);
            }
        }

        /// <summary>
        /// In the global dialog the new MEA's lab book is subscribed and the colours are
        /// recomputed, since that MEA now takes part in the comparison when selected. A per-MEA
        /// dialog ignores the event.
        /// </summary>
        private void OnControlEvtAddMEA(Control.MEAEventArgs e)
        {
            if (this.InvokeRequired == true)
                this.Invoke(new Delegate_OnControl_EvtAddMEA(OnControlEvtAddMEA), e);
            else
            {
                if (this.isGlobalSettingsDialog == true)
                {
                    e.CtrlMEA.Settings.LabBook.EvtPropertyChanged += OnLocalSettingsLabbookEvtPropertyChanged;
                    SetBackColors();
                }
            }
        }

        /// <summary>
        /// The global dialog detaches from the removed MEA's lab book and recolours. A per-MEA
        /// dialog closes itself when its own MEA is removed, unsubscribing first; this path does
        /// not go through OnButtonCloseClick, so box texts not yet committed are not written.
        /// </summary>
        private void OnControlEvtRemoveMEA(Control.MEAEventArgs e)
        {
            if (this.InvokeRequired == true)
                this.Invoke(new Delegate_OnControl_EvtRemoveMEA(OnControlEvtRemoveMEA), e);
            else
            {
                if (this.isGlobalSettingsDialog == true)
                {
                    e.CtrlMEA.Settings.LabBook.EvtPropertyChanged -= OnLocalSettingsLabbookEvtPropertyChanged;
                    SetBackColors();
                }
                else
                {
                    if (e.CtrlMEA.MEAID == this.meaID)
                    {
                        this.Unsubscribe();
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Raised by settings, possibly from another thread; only the colours are refreshed, and
        /// the box texts keep what the user typed.
        /// </summary>
        private void OnThisSettingsLabbookEvtPropertyChanged(object sender)
        {
            if (this.InvokeRequired == true)
                this.Invoke(new Delegate_OnThisSettingsLabbook_EvtPropertyChanged(OnThisSettingsLabbookEvtPropertyChanged), sender);
            else
                SetBackColors();
        }

        /// <summary>
        /// Raised by any MEA lab book the global dialog has subscribed to; it recolours because
        /// those lab books are the global dialog's comparison values.
        /// </summary>
        private void OnLocalSettingsLabbookEvtPropertyChanged(object sender)
        {
            if (this.InvokeRequired == true)
                this.Invoke(new Delegate_OnLocalSettingsLabbook_EvtPropertyChanged(OnLocalSettingsLabbookEvtPropertyChanged), sender);
            else
                SetBackColors();
        }

        /// <summary>
        /// Writes every box whose text differs into settings and then closes. Unlike Return and Tab
        /// in the global dialog, unchanged values are not written here. Notify is switched off
        /// before the writes and on again after all eleven, so the writes run as one block between
        /// the two.
        /// </summary>
        protected virtual void OnButtonCloseClick(object sender, EventArgs e)
        {
            this.settings.Notify = false;

            if (this.settings.FileName != this.textBoxFileName.Text)
                this.settings.FileName = this.textBoxFileName.Text;

            if (this.settings.StudyID != this.textBoxStudyID.Text)
                this.settings.StudyID = this.textBoxStudyID.Text;

            if (this.settings.Compound != this.textBoxCompound.Text)
                this.settings.Compound = this.textBoxCompound.Text;

            if (this.settings.Species != this.textBoxSpecies.Text)
                this.settings.Species = this.textBoxSpecies.Text;

            if (this.settings.Age != this.textBoxAge.Text)
                this.settings.Age = this.textBoxAge.Text;

            if (this.settings.Comment != this.textBoxComment.Text)
                this.settings.Comment = this.textBoxComment.Text;

            if (this.settings.Director != this.textBoxDirector.Text)
                this.settings.Director = this.textBoxDirector.Text;

            if (this.settings.Scientist != this.textBoxScientist.Text)
                this.settings.Scientist = this.textBoxScientist.Text;

            if (this.settings.Operator != this.textBoxOperator.Text)
                this.settings.Operator = this.textBoxOperator.Text;

            if (this.settings.Department != this.textBoxDepartment.Text)
                this.settings.Department = this.textBoxDepartment.Text;

            if (this.settings.Company != this.textBoxCompany.Text)
                this.settings.Company = this.textBoxCompany.Text;

            this.settings.Notify = true;

            // Colours are refreshed before closing. Unsubscribe then runs before Close, so no
            // controller or lab book event reaches the closing form.
            this.SetBackColors();

            this.Unsubscribe();
            this.Close();
        }

        /// <summary>
        /// Detaches from the controller and lab book events however the form was closed, for
        /// example through the window's close box.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            this.Unsubscribe();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Disposes the designer components only on an explicit Dispose, when disposing is true,
        /// not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer Code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TabControl tab;
        /// <summary>
        /// ProcessDialogKey searches the direct children of this page first for the focused box.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageGeneral;
        /// <summary>
        /// Its Click is wired in Subscribe to OnButtonCloseClick, which commits and then closes.
        /// </summary>
        protected System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        protected System.Windows.Forms.TextBox textBoxCompany;
        protected System.Windows.Forms.TextBox textBoxDepartment;
        protected System.Windows.Forms.TextBox textBoxOperator;
        protected System.Windows.Forms.TextBox textBoxScientist;
        protected System.Windows.Forms.TextBox textBoxDirector;
        /// <summary>
        /// ProcessDialogKey searches this page second, only when no box on the General page has
        /// focus.
        /// </summary>
        protected System.Windows.Forms.TabPage tabPageStudy;
        protected System.Windows.Forms.TextBox textBoxStudyID;
        protected System.Windows.Forms.TextBox textBoxComment;
        protected System.Windows.Forms.TextBox textBoxAge;
        protected System.Windows.Forms.TextBox textBoxSpecies;
        private System.Windows.Forms.TextBox textBoxCompound;
        private System.Windows.Forms.Label label13;
        /// <summary>
        /// Initialize overwrites this box's designer width to make room for labelMEAID.
        /// </summary>
        protected System.Windows.Forms.TextBox textBoxFileName;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Holds placeholder text; Initialize replaces the text and places the label after the
        /// file-name box.
        /// </summary>
        private System.Windows.Forms.Label labelMEAID;

        /// <summary>
        /// Builds the two tab pages and the close button but attaches no event handlers; Subscribe
        /// does that after Initialize has loaded the values. StartPosition is Manual, so the form
        /// appears at whatever Location the caller sets.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgLabbook));
            this.tab = new System.Windows.Forms.TabControl();
            this.tabPageStudy = new System.Windows.Forms.TabPage();
            this.textBoxFileName = new System.Windows.Forms.TextBox();
            this.labelMEAID = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxCompound = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.textBoxComment = new System.Windows.Forms.TextBox();
            this.textBoxAge = new System.Windows.Forms.TextBox();
            this.textBoxSpecies = new System.Windows.Forms.TextBox();
            this.textBoxStudyID = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.textBoxCompany = new System.Windows.Forms.TextBox();
            this.textBoxDepartment = new System.Windows.Forms.TextBox();
            this.textBoxOperator = new System.Windows.Forms.TextBox();
            this.textBoxScientist = new System.Windows.Forms.TextBox();
            this.textBoxDirector = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.tab.SuspendLayout();
            this.tabPageStudy.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.SuspendLayout();
            // 
            // tab
            // 
            this.tab.Controls.Add(this.tabPageStudy);
            this.tab.Controls.Add(this.tabPageGeneral);
            this.tab.Location = new System.Drawing.Point(12, 12);
            this.tab.Name = "tab";
            this.tab.SelectedIndex = 0;
            this.tab.Size = new System.Drawing.Size(268, 268);
            this.tab.TabIndex = 0;
            // 
            // tabPageStudy
            // 
            this.tabPageStudy.Controls.Add(this.textBoxFileName);
            this.tabPageStudy.Controls.Add(this.labelMEAID);
            this.tabPageStudy.Controls.Add(this.label3);
            this.tabPageStudy.Controls.Add(this.textBoxCompound);
            this.tabPageStudy.Controls.Add(this.label13);
            this.tabPageStudy.Controls.Add(this.textBoxComment);
            this.tabPageStudy.Controls.Add(this.textBoxAge);
            this.tabPageStudy.Controls.Add(this.textBoxSpecies);
            this.tabPageStudy.Controls.Add(this.textBoxStudyID);
            this.tabPageStudy.Controls.Add(this.label12);
            this.tabPageStudy.Controls.Add(this.label11);
            this.tabPageStudy.Controls.Add(this.label10);
            this.tabPageStudy.Controls.Add(this.label9);
            this.tabPageStudy.Location = new System.Drawing.Point(4, 22);
            this.tabPageStudy.Name = "tabPageStudy";
            this.tabPageStudy.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageStudy.Size = new System.Drawing.Size(260, 242);
            this.tabPageStudy.TabIndex = 2;
            this.tabPageStudy.Text = "Study";
            this.tabPageStudy.UseVisualStyleBackColor = true;
            //
            // textBoxFileName
            //
            this.textBoxFileName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxFileName.Location = new System.Drawing.Point(78, 12);
            this.textBoxFileName.Name = "textBoxFileName";
            this.textBoxFileName.Size = new System.Drawing.Size(125, 20);
            this.textBoxFileName.TabIndex = 0;
            //
            // labelMEAID
            //
            this.labelMEAID.AutoSize = true;
            this.labelMEAID.Location = new System.Drawing.Point(202, 14);
            this.labelMEAID.Name = "labelMEAID";
            this.labelMEAID.Size = new System.Drawing.Size(56, 13);
            this.labelMEAID.TabIndex = 17;
            this.labelMEAID.Text = "_[MEA ID]";
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 14);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(54, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "File Name";
            // 
            // textBoxCompound
            // 
            this.textBoxCompound.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxCompound.Location = new System.Drawing.Point(78, 64);
            this.textBoxCompound.Name = "textBoxCompound";
            this.textBoxCompound.Size = new System.Drawing.Size(176, 20);
            this.textBoxCompound.TabIndex = 2;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(10, 66);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(58, 13);
            this.label13.TabIndex = 8;
            this.label13.Text = "Compound";
            // 
            // textBoxComment
            // 
            this.textBoxComment.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxComment.Location = new System.Drawing.Point(13, 165);
            this.textBoxComment.Multiline = true;
            this.textBoxComment.Name = "textBoxComment";
            this.textBoxComment.Size = new System.Drawing.Size(241, 71);
            this.textBoxComment.TabIndex = 5;
            // 
            // textBoxAge
            // 
            this.textBoxAge.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxAge.Location = new System.Drawing.Point(78, 116);
            this.textBoxAge.Name = "textBoxAge";
            this.textBoxAge.Size = new System.Drawing.Size(176, 20);
            this.textBoxAge.TabIndex = 4;
            // 
            // textBoxSpecies
            // 
            this.textBoxSpecies.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxSpecies.Location = new System.Drawing.Point(78, 90);
            this.textBoxSpecies.Name = "textBoxSpecies";
            this.textBoxSpecies.Size = new System.Drawing.Size(176, 20);
            this.textBoxSpecies.TabIndex = 3;
            // 
            // textBoxStudyID
            // 
            this.textBoxStudyID.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxStudyID.Location = new System.Drawing.Point(78, 38);
            this.textBoxStudyID.Name = "textBoxStudyID";
            this.textBoxStudyID.Size = new System.Drawing.Size(176, 20);
            this.textBoxStudyID.TabIndex = 1;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(10, 149);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(51, 13);
            this.label12.TabIndex = 3;
            this.label12.Text = "Comment";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(10, 118);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(26, 13);
            this.label11.TabIndex = 2;
            this.label11.Text = "Age";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(10, 92);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(45, 13);
            this.label10.TabIndex = 1;
            this.label10.Text = "Species";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(10, 40);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(45, 13);
            this.label9.TabIndex = 0;
            this.label9.Text = "StudyID";
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.textBoxCompany);
            this.tabPageGeneral.Controls.Add(this.textBoxDepartment);
            this.tabPageGeneral.Controls.Add(this.textBoxOperator);
            this.tabPageGeneral.Controls.Add(this.textBoxScientist);
            this.tabPageGeneral.Controls.Add(this.textBoxDirector);
            this.tabPageGeneral.Controls.Add(this.label8);
            this.tabPageGeneral.Controls.Add(this.label7);
            this.tabPageGeneral.Controls.Add(this.label6);
            this.tabPageGeneral.Controls.Add(this.label5);
            this.tabPageGeneral.Controls.Add(this.label4);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(260, 242);
            this.tabPageGeneral.TabIndex = 1;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // textBoxCompany
            // 
            this.textBoxCompany.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxCompany.Location = new System.Drawing.Point(78, 116);
            this.textBoxCompany.Name = "textBoxCompany";
            this.textBoxCompany.Size = new System.Drawing.Size(176, 20);
            this.textBoxCompany.TabIndex = 15;
            // 
            // textBoxDepartment
            // 
            this.textBoxDepartment.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxDepartment.Location = new System.Drawing.Point(78, 90);
            this.textBoxDepartment.Name = "textBoxDepartment";
            this.textBoxDepartment.Size = new System.Drawing.Size(176, 20);
            this.textBoxDepartment.TabIndex = 14;
            // 
            // textBoxOperator
            // 
            this.textBoxOperator.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxOperator.Location = new System.Drawing.Point(78, 64);
            this.textBoxOperator.Name = "textBoxOperator";
            this.textBoxOperator.Size = new System.Drawing.Size(176, 20);
            this.textBoxOperator.TabIndex = 13;
            // 
            // textBoxScientist
            // 
            this.textBoxScientist.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxScientist.Location = new System.Drawing.Point(78, 38);
            this.textBoxScientist.Name = "textBoxScientist";
            this.textBoxScientist.Size = new System.Drawing.Size(176, 20);
            this.textBoxScientist.TabIndex = 12;
            // 
            // textBoxDirector
            // 
            this.textBoxDirector.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxDirector.Location = new System.Drawing.Point(78, 12);
            this.textBoxDirector.Name = "textBoxDirector";
            this.textBoxDirector.Size = new System.Drawing.Size(176, 20);
            this.textBoxDirector.TabIndex = 11;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(10, 118);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(51, 13);
            this.label8.TabIndex = 7;
            this.label8.Text = "Company";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(10, 92);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(62, 13);
            this.label7.TabIndex = 6;
            this.label7.Text = "Department";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(10, 66);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(48, 13);
            this.label6.TabIndex = 5;
            this.label6.Text = "Operator";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(10, 40);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(47, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Scientist";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(10, 14);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(44, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Director";
            // 
            // buttonClose
            // 
            this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonClose.Location = new System.Drawing.Point(108, 290);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // DlgLabbook
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(294, 320);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.tab);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgLabbook";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Lab Book";
            this.tab.ResumeLayout(false);
            this.tabPageStudy.ResumeLayout(false);
            this.tabPageStudy.PerformLayout();
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
