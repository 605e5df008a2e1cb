/*
 * Shows one bit number under a clickable box and holds that bit's trigger state. Each click on the
 * box moves the state from Ignore to RisingEdge to FallingEdge and back to Ignore, changes the box
 * image to match, and then raises EvtBitState with the bit number and the new state. The State
 * property sets the state and the image without raising the event.
 */
namespace Branelor.DigitalEventTool
{
    using Branelor.DigitalEventTool.Properties;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class UIBitState : UserControl
    {
        private Label lblBitID;
        private enBitState bitState;
        private IContainer components;
        private PictureBox picState;

        private int bitID = -1;

        /// <summary>
        /// bitID is stored before InitializeComponent runs, but it is written into the label only
        /// afterwards, because the label does not exist until InitializeComponent has created it.
        /// </summary>
        public UIBitState(int bitID)
        {
            this.bitID = bitID;
            this.InitializeComponent();
            this.lblBitID.Text = bitID.ToString();
        }

        private void picState_Click(object sender, EventArgs e)
        {
            switch (this.bitState)
            {
                case enBitState.Ignore:
                    this.picState.Image = Resources.jn;
                    this.bitState = enBitState.RisingEdge;
                    break;

                case enBitState.RisingEdge:
                    this.picState.Image = Resources.jl;
                    this.bitState = enBitState.FallingEdge;
                    break;

                case enBitState.FallingEdge:
                    this.picState.Image = null;
                    this.bitState = enBitState.Ignore;
                    break;
            }
            // The event is raised after every click, even when the stored state matched no case
            // and stayed the same. It reports the new state, so a click while in Ignore reports
            // RisingEdge.
            if (this.EvtBitState != null)
            {
                this.EvtBitState(new BitStateEventArgs(this.bitID, this.bitState));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a bordered 30 by 54 pixel control with a white 24 by 24 box at the top that
        /// centers its image, the bit label below the box, and the click handler that steps the
        /// state.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblBitID = new Label();
            this.picState = new PictureBox();
            ((ISupportInitialize)this.picState).BeginInit();
            this.SuspendLayout();
            this.lblBitID.Location = new Point(2, 0x24);
            this.lblBitID.Name = b.fp(0x2149);
            this.lblBitID.Size = new Size(0x1a, 13);
            this.lblBitID.TabIndex = 1;
            this.lblBitID.Text = b.fp(0x2140);
            this.lblBitID.TextAlign = ContentAlignment.MiddleCenter;
            this.picState.BackColor = Color.White;
            this.picState.BackgroundImageLayout = ImageLayout.None;
            this.picState.BorderStyle = BorderStyle.FixedSingle;
            this.picState.Location = new Point(2, 4);
            this.picState.Name = b.fp(0x215D);
            this.picState.Size = new Size(0x18, 0x18);
            this.picState.SizeMode = PictureBoxSizeMode.CenterImage;
            this.picState.TabIndex = 0;
            this.picState.TabStop = false;
            this.picState.Click += new EventHandler(this.picState_Click);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.BorderStyle = BorderStyle.FixedSingle;
            base.Controls.Add(this.lblBitID);
            base.Controls.Add(this.picState);
            base.Name = b.fp(0x216A);
            base.Size = new Size(30, 0x36);
            ((ISupportInitialize)this.picState).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The setter uses the same state-to-image mapping as the click cycle but raises no event,
        /// so listeners hear only about clicks.
        /// </summary>
        public enBitState State
        {
            get
            {
                return this.bitState;
            }
            set
            {
                this.bitState = value;
                switch (this.bitState)
                {
                    case enBitState.Ignore:
                        this.picState.Image = null;
                        break;

                    case enBitState.RisingEdge:
                        this.picState.Image = Resources.jn;
                        break;

                    case enBitState.FallingEdge:
                        this.picState.Image = Resources.jl;
                        break;
                }
            }
        }

        public event Action<BitStateEventArgs> EvtBitState;

        /// <summary>
        /// The property setters are private, so the bit number and state stay as they were when the
        /// event was raised.
        /// </summary>
        public class BitStateEventArgs
        {
            public BitStateEventArgs(int bitID, enBitState state)
            {
                this.BitID = bitID;
                this.State = state;
            }

            public int BitID { get; private set; }

            public enBitState State { get; private set; }
        }
    }
}
