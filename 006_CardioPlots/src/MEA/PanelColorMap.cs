/*
 * Shows a colour map image beside its colour-bar legend, centred together in the display area,
 * with a bottom tool strip. Setting the map or legend resizes its picture box to match the bitmap
 * and re-runs the layout. Run/pause, settings, path-picking and record buttons do no work here;
 * each click raises EvtControl with an enCommand for the owner to act on. Copy and save render the
 * panel to a PNG or the clipboard with the tool strip hidden.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CardioPlots.Properties;
using System.Drawing.Imaging;

namespace CardioPlots.MEA
{
    public class PanelColorMap : PanelToolStrip
    {
        /// <summary>
        /// Raised for every toolbar command; each raise is skipped when no handler is attached.
        /// </summary>
        public event ControlEventHandler EvtControl;
        private PropertyPanelColorMap propGUI;
        private InteractivePictureBox ipbColorMap;
        private PictureBox pictureBoxColorBar;

        private ToolStripButton buttonSettings;
        private ToolStripButton buttonCopyToClipboard;
        private ToolStripButton buttonSave;
        /// <summary>
        /// Its Checked state is changed only through MovieRecordingOn, not by clicking, so it
        /// reflects what the owner reports.
        /// </summary>
        private ToolStripButton buttonMovieRecord;
        private ToolStripButton buttonSetPath;
        private ToolStripButton buttonRunPause;
        /// <summary>
        /// Starts true to match the Pause image and tooltip that the run/pause button is created
        /// with.
        /// </summary>
        private bool isRunning = true;

        /// <summary>
        /// Write-only; while recording, the button shows the MovieStart image with the stop tooltip
        /// and is checked, otherwise the record image and start tooltip.
        /// </summary>
        public bool MovieRecordingOn
        {
            set
            {
                if (value)
                {
                    buttonMovieRecord.Image = Resources.MovieStart;
                    buttonMovieRecord.ToolTipText = util.constant.strMovieStop;
                    buttonMovieRecord.Checked = true;
                    return;
                }

                buttonMovieRecord.Checked = false;
                buttonMovieRecord.Image = Resources.MovieRecord;
                buttonMovieRecord.ToolTipText = util.constant.strMovieStart;
            }
        }

        public ToolStripButton ButtonRunPause
        {
            get {return buttonRunPause;}
        }

        public ToolStripButton ButtonSetPropagationPath {
            get {
                return buttonSetPath;
            }
        }

        public InteractivePictureBox InteractivePictureBox {
            get {
                return ipbColorMap;
            }
        }

        public PanelColorMap(PropertyPanelColorMap propGUI)
        {
            this.propGUI = propGUI;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            DoubleBuffered = true;
            BackColor = propGUI.ViewBackColor;

            ipbColorMap = new InteractivePictureBox();
            ipbColorMap.BackColor = BackColor;
            ipbColorMap.BackgroundImageLayout = ImageLayout.Center;
            ipbColorMap.BorderStyle = BorderStyle.FixedSingle;

            //colorbar
            pictureBoxColorBar = new PictureBox();
            pictureBoxColorBar.BackColor = BackColor;
            pictureBoxColorBar.BackgroundImageLayout = ImageLayout.Center;
            pictureBoxColorBar.BorderStyle = BorderStyle.None;

            int idx = AddToolStrip(DockStyle.Bottom, false);

            buttonCopyToClipboard = new ToolStripButton();
            buttonCopyToClipboard.ToolTipText = util.constant.strCopyClipboard;
            buttonCopyToClipboard.Image = Resources.CopyToClipboard;
            buttonCopyToClipboard.Click += buttonCopyToClipboard_Click;
            AddToolStripItem(idx, buttonCopyToClipboard);

            buttonSave = new ToolStripButton();
            buttonSave.ToolTipText = util.constant.strSaveToFile;
            buttonSave.Image = Resources.Save;
            buttonSave.Click += buttonSave_Click;
            AddToolStripItem(idx, buttonSave);

            buttonSettings = new ToolStripButton();
            buttonSettings.ToolTipText = util.constant.strSettings;
            buttonSettings.Image = Resources.Settings;
            buttonSettings.Click += buttonSettings_Click;
            AddToolStripItem(idx, buttonSettings, ToolStripItemAlignment.Left);

            buttonSetPath = new ToolStripButton();
            buttonSetPath.ToolTipText = util.constant.strSetPath;
            buttonSetPath.Image = Resources.Dropper;
            buttonSetPath.Click += buttonSetPath_Click;
            AddToolStripItem(idx, buttonSetPath);

            buttonMovieRecord = new ToolStripButton();
            buttonMovieRecord.ToolTipText = util.constant.strMovieStart;
            buttonMovieRecord.Image = Resources.MovieRecord;
            buttonMovieRecord.Click += buttonMovieRecord_Click;
            AddToolStripItem(idx, buttonMovieRecord);

            buttonRunPause = new ToolStripButton();
            buttonRunPause.ToolTipText = util.constant.strPause;
            buttonRunPause.Image = Resources.Pause;
            buttonRunPause.Click += buttonMovieRunPause_Click;
            AddToolStripItem(idx, buttonRunPause, ToolStripItemAlignment.Left);

            Controls.Add(ipbColorMap);
            Controls.Add(pictureBoxColorBar);
        }

        void buttonSetPath_Click(object sender, EventArgs e)
        {
            // Unlike the record button, this button flips its own checked state, then reports the
            // new state as SetPathOn or SetPathOff.
            buttonSetPath.Checked = !buttonSetPath.Checked;
            if (buttonSetPath.Checked)
            {
                if (EvtControl != null)
                {
                    EvtControl(this, new ControlEventArgs(enCommand.SetPathOn));
                }
                return;
            }

            if (EvtControl != null)
            {
                EvtControl(this, new ControlEventArgs(enCommand.SetPathOff));
            }
        }

        void buttonMovieRunPause_Click(object sender, EventArgs e)
        {
            // Each click flips isRunning and swaps the button to offer the opposite action, then
            // reports the new state: a running view becomes paused and raises Pause, a paused one
            // raises Run.
            if (isRunning)
            {
                buttonRunPause.ToolTipText = util.constant.strRun;
                buttonRunPause.Image = Resources.Play;
                isRunning = false;

                if (EvtControl != null)
                {
                    EvtControl(this, new ControlEventArgs(enCommand.Pause));
                }
            }
            else
            {
                buttonRunPause.ToolTipText = util.constant.strPause;
                buttonRunPause.Image = Resources.Pause;
                isRunning = true;
               
                if (EvtControl != null)
                {
                    EvtControl(this, new ControlEventArgs(enCommand.Run));
                }
            }
        }

        void buttonCopyToClipboard_Click(object sender, EventArgs e)
        {
            // The tool strip is hidden so the captured image holds only the map and legend, and
            // shown again once DrawToBitmap has rendered the panel.
            bool itemsVisible = false;

            //everything must be removed from view before this!
            ToolStripVisible(itemsVisible);

            using (Bitmap bitmap = new Bitmap(Width, Height))
            {
                DrawToBitmap(bitmap, new Rectangle(0, 0, Width, Height));

                itemsVisible = true;
                ToolStripVisible(itemsVisible);

                Clipboard.SetImage(bitmap);
            }
        }

        void buttonSave_Click(object sender, EventArgs e)
        {
            bool itemsVisible = false;

            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.Filter = util.constant.strPng;
            // Returning on cancel happens before the tool strip is hidden, so it is never left
            // invisible.
            if (dlgSave.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            ToolStripVisible(itemsVisible);

            using (Bitmap bitmap = new Bitmap(Width, Height))
            {
                DrawToBitmap(bitmap, new Rectangle(0, 0, Width, Height));

                itemsVisible = true;
                ToolStripVisible(itemsVisible);

                //save image
                bitmap.Save(dlgSave.FileName, ImageFormat.Png);
            }
        }

        void buttonSettings_Click(object sender, EventArgs e)
        {
            if (EvtControl != null)
            {
                EvtControl(this, new ControlEventArgs(enCommand.Settings));
            }
        }

        private void buttonMovieRecord_Click(object sender, EventArgs e)
        {
            // The command is chosen from the state the owner last set: a checked (recording)
            // button asks to stop, an unchecked one asks to start.
            if (buttonMovieRecord.Checked)
            {
                if (EvtControl != null)
                {
                    EvtControl(this, new ControlEventArgs(enCommand.RecordOff));
                }
            }
            else
            {
                if (EvtControl != null)
                {
                    EvtControl(this, new ControlEventArgs(enCommand.RecordOn));
                }
            }
        }

        public void SetColorMap(Bitmap bm, long timeStamp)
        {
            // The time stamp is stored before the bitmap is handed over.
            ipbColorMap.CurrentTimeStamp = timeStamp;
            ipbColorMap.SetBitmap(bm);

            // Resizing and re-running the layout only when the bitmap size changes keeps both
            // images centred without relaying out on every frame.
            if (ipbColorMap.Size != bm.Size)
            {
                ipbColorMap.Width = bm.Width;
                ipbColorMap.Height = bm.Height;
                OnSizeChanged(new EventArgs());
            }
        }

        public void SetColorMapLegend(Bitmap legend)
        {
            pictureBoxColorBar.Image = legend;
            if (pictureBoxColorBar.Size != legend.Size)
            {
                pictureBoxColorBar.Width = legend.Width;
                pictureBoxColorBar.Height = legend.Height;
                OnSizeChanged(new EventArgs());
            }
        }

        /// <summary>
        /// Resets the record button to its idle look without raising any command.
        /// </summary>
        public void MovieFinished()
        {
            MovieRecordingOn = false;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Gap in pixels between the map and the colour bar.
            const int packpadding = 10;

            base.OnSizeChanged(e);

            //colormap & colorbar
            ipbColorMap.Top = (rectDisplay.Height - ipbColorMap.Height) / 2;
            // The map and bar are centred as one block. Example: a 400x300 display area, a 200x200
            // map and a 40x200 bar give map Left (400-250)/2 = 75 and Top 50, and bar Left 275+10
            // = 285.
            ipbColorMap.Left = (rectDisplay.Width - (ipbColorMap.Width + pictureBoxColorBar.Width + packpadding)) / 2;
            pictureBoxColorBar.Top = (rectDisplay.Height - pictureBoxColorBar.Height) / 2;
            pictureBoxColorBar.Left = ipbColorMap.Right + packpadding;
        }

        public class ControlEventArgs : EventArgs
        {
            public enCommand Command { get; private set; }

            public ControlEventArgs(enCommand command)
            {
                this.Command = command;
            }
        }

        public delegate void ControlEventHandler(object sender, ControlEventArgs e);

        /// <summary>
        /// Values are fixed explicitly so each command keeps its number if members are reordered.
        /// </summary>
        public enum enCommand
        {
            Settings = 0,
            Run = 1,
            Pause = 2,
            RecordOn = 3,
            RecordOff = 4,
            SetPathOn = 5,
            SetPathOff = 6,
        }
    }
}
