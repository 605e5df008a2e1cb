/*
 * Shows one GUI item as a transparent panel with a picture box and a text label, whose content
 * comes from a table of named states. AddState fills the table. SetState copies one state's image,
 * text, colour and click flag into the controls. The Update overloads change a stored state and
 * show the new values at once. Mouse click, enter and leave on the picture box are raised again as
 * this panel's own events, filtered by the current state, and SetLayout sizes and places the two
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Cardio2D
{
    internal class PanelControlItem : Panel
    {
        private PanelControl.enGUIItem guiItem;
        private PanelControl.enGUIItemState currentGUIItemState;
        private Dictionary<PanelControl.enGUIItemState, Item> states;
        private PictureBox currentImage;
        private Label currentText;
        /// <summary>
        /// Static, so SetLayout gives every item the same width of 300, whatever the image size.
        /// </summary>
        private static int itemWidth = 300;

        public PanelControl.enGUIItem GUIItem
        {
            get
            {
                return this.guiItem;
            }
        }

        // Mouse clicks on the image are forwarded only while this is set by the current state
        public bool enableMouseClick;

        public delegate void MouseClickEventHandler(object sender, MouseEventArgs e);
        public event MouseClickEventHandler EvtMouseClick;
        public delegate void MouseEnterEventHandler(object sender, MouseEnterEventArgs e);
        public event MouseEnterEventHandler EvtMouseEnter;
        public delegate void MouseLeaveEventHandler(object sender, MouseLeaveEventArgs e);
        public event MouseLeaveEventHandler EvtMouseLeave;

        /// <summary>
        /// Holds the display values of one state, which SetState reads and the Update methods
        /// overwrite.
        /// </summary>
        private class Item
        {
            public Bitmap image;
            public string text;
            public Color textColor;
            public bool enableMouseClick;

            public Item(Bitmap img, string txt, Color textClr, bool mouseClick)
            {
                this.Update(img, txt, textClr, mouseClick);
            }

            public void Update(Bitmap img, string txt, Color textClr, bool mouseClick)
            {
                this.image = img;
                this.text = txt;
                this.textColor = textClr;
                this.enableMouseClick = mouseClick;
            }

            /// <summary>
            /// Only text and colour change here; the stored image and click flag keep their values.
            /// </summary>
            public void Update(string txt, Color textClr)
            {
                this.text = txt;
                this.textColor = textClr;
            }
        }

        public class MouseClickEventArgs : EventArgs
        {
            private MouseEventArgs mouseEventArgs;

            public MouseClickEventArgs(MouseEventArgs mouseEventArgs)
            {
                this.mouseEventArgs = mouseEventArgs;
            }

            public MouseEventArgs MouseEventArgs
            {
                get
                {
                    return this.mouseEventArgs;
                }
            }
        }
        public class MouseEnterEventArgs : EventArgs
        {
            public MouseEnterEventArgs()
            {
            }
        }
        public class MouseLeaveEventArgs : EventArgs
        {
            public MouseLeaveEventArgs()
            {
            }
        }

        public PanelControlItem(PanelControl.enGUIItem item, Point location)
        {
            this.guiItem = item;
            this.Location = location;
            this.Initialize();
        }

        private void Initialize()
        {
            // The child controls are built between SuspendLayout and ResumeLayout, so layout runs
            // once after both are added.
            this.SuspendLayout();
            this.Dock = DockStyle.None;
            this.BackColor = Color.Transparent;

            this.states = new Dictionary<PanelControl.enGUIItemState, Item>();

            this.currentImage = new PictureBox();
            this.currentImage.BackColor = Color.Transparent;
            // Only the picture box is wired, so the pointer over the label or over empty panel
            // area raises none of the three events.
            this.currentImage.MouseClick += OnMouseClickImage;
            this.currentImage.MouseEnter += OnMouseEnterImage;
            this.currentImage.MouseLeave += OnMouseLeaveImage;
            this.currentText = new Label();
            this.currentText.BackColor = Color.Transparent;
            this.currentText.TextAlign = ContentAlignment.MiddleLeft;

            this.Controls.Add(this.currentImage);
            this.Controls.Add(this.currentText);
            this.ResumeLayout();
        }

        private void OnMouseClickImage(object sender, MouseEventArgs e)
        {
            // The flag is copied from the state in SetState, so clicks are dropped while a state
            // added with mouse click disabled is shown.
            if (this.enableMouseClick)
            {
                if (this.EvtMouseClick != null)
                {
                    this.EvtMouseClick(this, e);
                }
            }
        }

        private void OnMouseEnterImage(object sender, EventArgs e)
        {
            // No enter event is raised in the Information state. Before any SetState call, the
            // field holds the enum's zero value.
            if (this.currentGUIItemState != PanelControl.enGUIItemState.Information)
            {   
                if (this.EvtMouseEnter != null)
                {
                    MouseEnterEventArgs mouseEnterEventArgs = new MouseEnterEventArgs();
                    this.EvtMouseEnter(this, mouseEnterEventArgs);
                }
            }
        }

        private void OnMouseLeaveImage(object sender, EventArgs e)
        {
            // Mirrors the enter handler, so enter and leave are raised in the same states.
            if (this.currentGUIItemState != PanelControl.enGUIItemState.Information)
            {   
                if (this.EvtMouseLeave != null)
                {
                    MouseLeaveEventArgs mouseLeaveEventArgs = new MouseLeaveEventArgs();
                    this.EvtMouseLeave(this, mouseLeaveEventArgs);
                }
            }
        }

        /// <summary>
        /// The panel height follows the image height. Example: ImageOffset 10, ImageSize 40x40 and
        /// TextOffset 5 put the image at x 10 to 50 and the label at x 55, with the label's top at
        /// 20 minus half its own height, which centres it vertically.
        /// </summary>
        public void SetLayout(int ImageOffset, Size ImageSize, int TextOffset)
        {
            this.Height = ImageSize.Height;
            this.Width = PanelControlItem.itemWidth;

            this.currentImage.Left = ImageOffset;
            this.currentImage.Top = 0;
            this.currentImage.Width = ImageSize.Width;
            this.currentImage.Height = ImageSize.Height;
            this.currentText.Left = ImageOffset + ImageSize.Width + TextOffset;
            this.currentText.Top = (this.Size.Height / 2) - (this.currentText.Height / 2);
        }

        public void AddState(PanelControl.enGUIItemState itemState, Bitmap img, string text, Color textColor, bool enableMouseClick)
        {
            // Dictionary.Add throws ArgumentException if the state was already added; use Update
            // to change an existing one.
            this.states.Add(itemState, new Item(img, text, textColor, enableMouseClick));
        }

        /// <summary>
        /// Unknown states are ignored. For a known state the label shows the new text at once, even
        /// when that state is not the one last set with SetState.
        /// </summary>
        public void Update(PanelControl.enGUIItemState itemState, string text, Color textColor)
        {
            if (this.states.ContainsKey(itemState))
            {
                this.states[itemState].Update(text, textColor);
                this.currentText.Text = text;
                this.currentText.ForeColor = textColor;
            }
        }

        public void Update(PanelControl.enGUIItemState itemState, Bitmap img, string text, Color textColor, bool enableMouseClick)
        {
            if (this.states.ContainsKey(itemState))
            {
                // The stored click flag changes, but the live enableMouseClick field only follows
                // at the next SetState for this state.
                this.states[itemState].Update(img, text, textColor, enableMouseClick);
                this.currentImage.Image = img;
                this.currentText.Text = text;
                this.currentText.ForeColor = textColor;
            }
        }

        public void SetState(PanelControl.enGUIItemState itemState)
        {
            // A state that was never added leaves the display and the current state unchanged.
            if (this.states.ContainsKey(itemState))
            {
                this.currentGUIItemState = itemState;
                this.currentImage.Image = this.states[itemState].image;
                this.currentText.Text = this.states[itemState].text;
                this.currentText.ForeColor = this.states[itemState].textColor;
                this.enableMouseClick = this.states[itemState].enableMouseClick;
            }
        }

        public void RemoveState(PanelControl.enGUIItemState itemState)
        {
            // The controls keep showing the removed state's values until another SetState call.
            if (this.states.ContainsKey(itemState))
            {
                this.states.Remove(itemState);
            }
        }
   }
}
