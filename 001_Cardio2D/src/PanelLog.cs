/*
 * Shows the application's activity log in a read-only text box, with Clear and Save buttons on a
 * tool strip at the bottom. The constructor builds the controls, replays the events already held
 * by the control's ActivityLog, and then subscribes to its new-event and reset events. Both
 * handlers may be raised off the UI thread, so they re-enter themselves through Invoke before
 * touching the text box. UnSubscribe is public so the owner can detach the handlers. OnSizeChanged
 * keeps the text box matched to the base panel's rectDisplay.
 */
using CardioPlots;
using Branelor.CardioFileIO;
using System;
using System.Windows.Forms;

namespace Cardio2D
{
    internal class PanelLog : PanelToolStrip
    {
        /// <summary>
        /// Supplies the activity log and the application settings; the Save handler reads the
        /// initial folder from it.
        /// </summary>
        private Control control;

        private TextBox textBoxLog;
        private ToolStripButton buttonClear;
        private ToolStripButton buttonSave;

        public PanelLog(Control control)
        {
            this.control = control;

            // Initialize has to come first because it creates textBoxLog, which the event handlers
            // write into.
            Initialize();
            Subscribe(control);
        }

        private void Initialize()
        {
            DoubleBuffered = true;
            BackColor = System.Drawing.SystemColors.Control;
            Dock = DockStyle.Fill;

            PaddingControls = new System.Windows.Forms.Padding(0, 0, 0, 0);

            textBoxLog = new TextBox();
            // Left undocked because OnSizeChanged sets its size explicitly from rectDisplay.
            textBoxLog.Dock = DockStyle.None;
            textBoxLog.BackColor = System.Drawing.Color.White;
            textBoxLog.BorderStyle = BorderStyle.FixedSingle;
            textBoxLog.Location = new System.Drawing.Point(0, 0);
            textBoxLog.MaxLength = 1000000;
            textBoxLog.Multiline = true;
            textBoxLog.WordWrap = false;
            textBoxLog.Name = "textBoxLog";
            textBoxLog.ReadOnly = true;
            textBoxLog.ScrollBars = ScrollBars.Both;
            textBoxLog.TabIndex = 0;

            // The returned index selects the strip that receives items, so both buttons go into
            // this one bottom strip, in the order they are added.
            int indexToolStripBottom = AddToolStrip(DockStyle.Bottom, false);

            // clear button
            buttonClear = new ToolStripButton();
            buttonClear.Image = global::Cardio2D.Properties.Resources.toolbar_delete;
            buttonClear.ToolTipText = "Clear";
            buttonClear.Click += new EventHandler(OnButtonClear);
            AddToolStripItem(indexToolStripBottom, buttonClear);

            // save button
            buttonSave = new ToolStripButton();
            buttonSave.Image = global::Cardio2D.Properties.Resources.toolbar_save;
            buttonSave.ToolTipText = "Save";
            buttonSave.Click += new EventHandler(OnButtonSave);
            AddToolStripItem(indexToolStripBottom, buttonSave);

            Controls.Add(textBoxLog);

            // Replays events logged before this panel existed through the same handler, so they
            // get the same line format as live events.
            foreach (ActivityLog.Event e in control.ActivityLog.GetPastEvents())
            {
                OnControlActivityLogEvtNewEvent(e);
            }
        }

        private void OnButtonClear(object sender, EventArgs e)
        {
            textBoxLog.Clear();
            // Unlike a reset from the log, a manual clear leaves one line recording the clear,
            // time-stamped with the long time pattern "T".
            textBoxLog.AppendText(" <" + DateTime.Now.ToString("T") + " >  Cleared Log" + "\r\n");
        }

        private void OnButtonSave(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = control.ApplicationSettings.FileLocations.LogPath;
            saveFileDialog.Filter = "Log files (*.txt)|*.txt";

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The false argument overwrites an existing file rather than appending. Leading
                // spaces are trimmed from each line, so " < 10:00:00 >  text" is saved as "<
                // 10:00:00 >  text".
                System.IO.StreamWriter writer = new System.IO.StreamWriter(saveFileDialog.FileName, false);
                foreach (string s in textBoxLog.Lines)
                {
                    writer.WriteLine(s.TrimStart());
                }
                writer.Close();
            }
        }

        private void Subscribe(Control control)
        {
            control.ActivityLog.EvtNewEvent += OnControlActivityLogEvtNewEvent;
            control.ActivityLog.EvtReset += OnControlActivityLogEvtReset;
        }

        public void UnSubscribe(Control control)
        {
            control.ActivityLog.EvtNewEvent -= OnControlActivityLogEvtNewEvent;
            control.ActivityLog.EvtReset -= OnControlActivityLogEvtReset;
        }

        private delegate void DelegateOnControlActivityLogEvtNewEvent(ActivityLog.Event e);
        private void OnControlActivityLogEvtNewEvent(ActivityLog.Event e)
        {
            // InvokeRequired is true when the log raises the event on a thread other than the one
            // that created the panel; Invoke then runs this same method on the UI thread and waits
            // for it.
            if (InvokeRequired)
            {
                Invoke(new DelegateOnControlActivityLogEvtNewEvent(OnControlActivityLogEvtNewEvent), e);
            }
            else
            {
                textBoxLog.AppendText(" < " + e.DateTime.ToString("T") + " >  " + e.Message + "\r\n");
            }
        }

        private delegate void DelegateOnControlActivityLogEvtReset();
        private void OnControlActivityLogEvtReset()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateOnControlActivityLogEvtReset(OnControlActivityLogEvtReset));
            }
            else
            {
                // A reset from the log empties the box without the "Cleared Log" line that the
                // Clear button adds.
                textBoxLog.Clear();
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            SuspendLayout();

            // resize text box
            textBoxLog.Size = rectDisplay.Size;

            ResumeLayout();
        }
    }
}
