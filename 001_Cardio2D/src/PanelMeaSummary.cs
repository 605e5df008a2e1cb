/*
 * Shows one MEA, identified by an integer ID, as a tile with a selection checkbox at the top and a
 * picture box below that holds a map bitmap. A user change to the checkbox raises
 * EvtMeaSelectedChanged; SetMeaSelected changes it from code with the notify flag cleared, so no
 * event is raised. The panel's back color shows the state in a margin lineWidth pixels wide around
 * the children: white when selected, translucent green when zoomed, translucent red when
 * deselected. When the panel is resized, the picture box is laid out again and EvtNewMapSize
 * reports the new size, so the owner can render a map of that size and pass it to SetMap.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cardio2D
{
    internal class PanelMeaSummary : Panel
    {
        public event Action<EvtMeaSelectedChangedEventArgs> EvtMeaSelectedChanged;
        public int ID { get; private set; }

        public string MEAName
        {
            get { return meaName; }
            set { meaName = value; checkBoxMeaSelected.Text = value; }
        }

        public bool MeaSelectionEnabled
        {
            get { return checkBoxMeaSelected.Enabled; }
            set { checkBoxMeaSelected.Enabled = value; }
        }

        /// <summary>
        /// The current picture box size, which is the space available to a map drawn for this tile.
        /// </summary>
        public Size PreferredMapSize
        {
            get { return pictureBoxCardioMap.Size; }
        }

        public event Action<EvtNewMapSizeEventArgs> EvtNewMapSize;

        /// <summary>
        /// Remembered so that SetMeaSelected can bring back the zoomed color when a deselected tile
        /// is selected again.
        /// </summary>
        private bool zoomed;
        /// <summary>
        /// Cleared only while SetMeaSelected sets the checkbox, so only changes made by the user
        /// raise EvtMeaSelectedChanged.
        /// </summary>
        private bool notify = true;

        private Color colorMeaOn = Color.White;
        private Color colorMeaZoomed = Color.FromArgb(75, Color.Green);
        private Color colorMeaOff = Color.FromArgb(50, Color.Red);
        /// <summary>
        /// Margin in pixels around and between the checkbox and the map; the state color shows
        /// through this margin.
        /// </summary>
        private const int lineWidth = 5;

        private string meaName;
        private CheckBox checkBoxMeaSelected;
        private PictureBox pictureBoxCardioMap;

        public PanelMeaSummary(int id)
        {
            ID = id;
            meaName = "MEA " + id.ToString();

            checkBoxMeaSelected = new CheckBox();
            checkBoxMeaSelected.BackColor = Color.Transparent;
            checkBoxMeaSelected.Location = new Point(lineWidth, lineWidth);
            checkBoxMeaSelected.Checked = true;
            checkBoxMeaSelected.AutoSize = true;
            checkBoxMeaSelected.Text = meaName;
            checkBoxMeaSelected.CheckedChanged += OnCheckBoxMeaSelected_CheckedChanged;

            pictureBoxCardioMap = new PictureBox();
            pictureBoxCardioMap.BackColor = System.Drawing.SystemColors.Control;
            pictureBoxCardioMap.Location = new Point(lineWidth, checkBoxMeaSelected.Bottom + lineWidth);

            // Uses the client size at construction; OnSizeChanged repeats the same sums later.
            // With a client width of 200, the map is 200 - 2*5 = 190 wide.
            pictureBoxCardioMap.Width = ClientSize.Width - 2 * lineWidth;
            pictureBoxCardioMap.Height = ClientSize.Height - checkBoxMeaSelected.Bottom - 2 * lineWidth;

            pictureBoxCardioMap.SizeMode = PictureBoxSizeMode.CenterImage;

            pictureBoxCardioMap.MouseClick += OnPictureBoxCardioMapMouseClick;

            Controls.Add(checkBoxMeaSelected);
            Controls.Add(pictureBoxCardioMap);

            SizeChanged += OnSizeChanged;
        }

        void OnPictureBoxCardioMapMouseClick(object sender, MouseEventArgs e)
        {
            // Forwards clicks on the map as clicks on the panel itself. The mouse coordinates stay
            // relative to the picture box, not the panel.
            OnMouseClick(e);
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            int width = ClientSize.Width - 2 * lineWidth;
            int height = ClientSize.Height - checkBoxMeaSelected.Bottom - 2 * lineWidth;

            // The map is laid out again and the event raised only when the computed size differs,
            // so resizes that leave the map size unchanged raise nothing.
            if (pictureBoxCardioMap.Height != height || pictureBoxCardioMap.Width != width)
            {
                pictureBoxCardioMap.Size = new Size(width, height);
                pictureBoxCardioMap.Location = new Point(lineWidth, checkBoxMeaSelected.Bottom + lineWidth);

                if (EvtNewMapSize != null) { EvtNewMapSize(new EvtNewMapSizeEventArgs(ID, pictureBoxCardioMap.Size)); }
            }
        }

        private void OnCheckBoxMeaSelected_CheckedChanged(object sender, EventArgs e)
        {
            if (notify && EvtMeaSelectedChanged != null) { EvtMeaSelectedChanged(new EvtMeaSelectedChangedEventArgs(ID, checkBoxMeaSelected.Checked)); }
        }

        public void SetMEAZoomed(bool zoomed)
        {
            // Ignored while the tile is deselected, so the red color stays and the zoomed flag
            // keeps its old value.
            if (checkBoxMeaSelected.Checked)
            {
                this.zoomed = zoomed;

                if (zoomed)
                {
                    BackColor = colorMeaZoomed;
                }
                else
                {
                    BackColor = colorMeaOn;
                }
            }
        }

        public void SetMeaSelected(bool selected)
        {
            // Setting Checked raises CheckedChanged synchronously when the value changes, so
            // notify must be false around it to keep this programmatic change from being reported.
            notify = false;
            checkBoxMeaSelected.Checked = selected;
            notify = true;

            if (selected)
            {
                pictureBoxCardioMap.Visible = true;

                if (zoomed)
                {
                    BackColor = colorMeaZoomed;
                }
                else
                {
                    BackColor = colorMeaOn;
                }
            }
            else
            {
                BackColor = colorMeaOff;
                pictureBoxCardioMap.Visible = false;
            }
        }

        public void SetMap(Bitmap map)
        {
            // The picture box centers the image without scaling it, so a map larger than
            // PreferredMapSize is cropped at its edges.
            pictureBoxCardioMap.Image = map;
        }

        public void Clear()
        {
            pictureBoxCardioMap.Image = null;
        }

        /// <summary>
        /// Carries the tile ID and the new checkbox state.
        /// </summary>
        public class EvtMeaSelectedChangedEventArgs : EventArgs
        {
            public int ID { get; private set; }
            public bool Selected { get; private set; }

            public EvtMeaSelectedChangedEventArgs(int id, bool selected)
            {
                ID = id;
                Selected = selected;
            }
        }

        /// <summary>
        /// Carries the tile ID and the new picture box size.
        /// </summary>
        public class EvtNewMapSizeEventArgs : EventArgs
        {
            public int ID { get; private set; }
            public Size MapSize { get; private set; }

            public EvtNewMapSizeEventArgs(int id, Size mapSize)
            {
                ID = id;
                MapSize = mapSize;
            }
        }
    }
}
