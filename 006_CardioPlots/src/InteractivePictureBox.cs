namespace CardioPlots
{
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Windows.Forms;

	/// <summary>
	/// COntrol (derived from PictureBox) for displaying temporoporal data for
	/// selecting the interesting channels as e.g. input to ECG and heat maps.
	/// </summary>
	public class InteractivePictureBox : PictureBox 
	{
		#region Events
		/// <summary>
		/// Event handler for the event when the mouse hovers over a channel's image.
		/// </summary>
		/// <param name="sender">Who has triggered the event.</param>
		/// <param name="e">Corresponding parameters of the event.</param>
		public delegate void EnterPatchEventHandler(object sender, EnterPatchEventArgs e);
		/// <summary>
		/// Event handler for the event when the mouse stops hovering over a channel's image.
		/// </summary>
		/// <param name="sender">Who has triggered the event.</param>
		/// <param name="e">Corresponding parameters of the event.</param>
		public delegate void LeavePatchEventHandler(object sender, LeavePatchEventArgs e);
		/// <summary>
		/// Event handler for the event where one channel is selected.
		/// </summary>
		/// <param name="sender">Who has triggered the event.</param>
		/// <param name="e">Corresponding parameters of the event.</param>
		public delegate void SinglePatchEventHandler(object sender, SinglePatchEventArgs e);
		/// <summary>
		/// Event handler for the event where multiple channels are selected.
		/// </summary>
		/// <param name="sender">Who has triggered the event.</param>
		/// <param name="e">Corresponding parameters of the event.</param>
		public delegate void MultiPatchEventHandler(object sender, MultiPatchEventArgs e);

		/// <summary>
		/// Event which is fired whenever the mouse hovers over one of the defined channels.
		/// </summary>
		public event EnterPatchEventHandler EvtEnterPatch;
		/// <summary>
		/// Event which is fired whenever the mouse stops hovering over one of the defined channels.
		/// </summary>
		public event LeavePatchEventHandler EvtLeavePatch;
		/// <summary>
		/// Event which is fired wheen only a single channel is selected.
		/// </summary>
		public event SinglePatchEventHandler EvtSinglePatch;
		/// <summary>
		/// Event which is fired when multiple channels are selected.
		/// </summary>
		public event MultiPatchEventHandler EvtMultiPatch;
		#endregion

		#region Properties
		private Dictionary<int, NMAPatch> _patches = new Dictionary<int,NMAPatch>();
		private List<int> _selPatches = new List<int>();
		private int _selPatch = -1;

		/// <summary>
		/// Indicating what selection mode the control is currently on.
		/// </summary>
		public enSelectionMode SelectionMode { get; set; }
		/// <summary>
		/// Property which holds the timestamp of the displayed time.
		/// </summary>
		public long CurrentTimeStamp { get; set; }
		/// <summary>
		/// enables or disables sensitiveness of the events (for displaying the view only)
		/// </summary>
		public bool EnablePatches { get; set; }
		/// <summary>
		/// Property holding the currently selected channel (patch).
		/// </summary>
		public int SelectedPatch
		{
			get
			{
				return _selPatch;
			}
			set
			{
				_selPatch = value;
				SelectPatch(value);
			}
		}
		/// <summary>
		/// Property holding all currently selectedd channels (patches).
		/// </summary>
		public List<int> SelectedPatches
		{
			get
			{
				return _selPatches;
			}
			set
			{
				_selPatches = value;
				SelectMultiPatch();
			}
		}
		#endregion

		/// <summary>
		/// C'tor
		/// </summary>
		public InteractivePictureBox()
			: base()
		{
			DoubleBuffered = true;

			SizeMode = PictureBoxSizeMode.CenterImage;
			SelectionMode = enSelectionMode.Off;
			EnablePatches = true;
			_selPatch = -1;
		}

		/// <summary>
		/// Each channel should be defined with this method.
		/// </summary>
		/// <param name="id">Channel ID.</param>
		/// <param name="x">X position of the underlying image for correct interpretation of the displayed values.</param>
		/// <param name="y">Y position of the underlying image for correct interpretation of the displayed values.</param>
		/// <param name="width">Width of the underlying image for correct interpretation of the displayed values.</param>
		/// <param name="height">Height of the underlying image for correct interpretation of the displayed values.</param>
		public void AddPatch(int id, int x, int y, int width, int height)
		{
			NMAPatch patch = new NMAPatch();

			patch.BackColor = Color.Transparent;
			patch.Active = true;
			patch.Location = new Point(x, y);
			patch.Width = width;
			patch.Height = height;
			patch.PatchID = id;

			patch.TextAlign = ContentAlignment.MiddleCenter;

			patch.EvtPatchEntered += Patch_EvtEntered;
			patch.EvtPatchLeft += Patch_EvtLeft;
			patch.EvtPatchClicked += Patch_EvtClicked;

			Controls.Add(patch);

			_patches.Add(id, patch);
		}
		/// <summary>
		/// This methode removes a previously defined internal channel (channel of the underlying ink panel).
		/// </summary>
		/// <param name="id">Internal channel ID.</param>
		public void RemovePatch(int id)
		{
			_patches[id].EvtPatchEntered -= Patch_EvtEntered;
			_patches[id].EvtPatchLeft -= Patch_EvtLeft;
			_patches[id].EvtPatchClicked -= Patch_EvtClicked;

			Controls.Remove(_patches[id]);
			_patches[id].Dispose();

			_patches.Remove(id);

			_selPatches.Remove(id);
		}
		/// <summary>
		/// Destroys all channel patches.
		/// </summary>
		public void RemovePatches()
		{
			foreach (var patch in _patches)
			{
				patch.Value.EvtPatchEntered -= Patch_EvtEntered;
				patch.Value.EvtPatchLeft -= Patch_EvtLeft;
				patch.Value.EvtPatchClicked -= Patch_EvtClicked;
			}
			Controls.Clear();
			foreach (var patch in _patches)
			{
				patch.Value.Dispose();
			}
			_patches.Clear();
			_selPatches.Clear();
			_selPatch = -1;
		}
		/// <summary>
		/// This method sets an underlying channel to active (or inactive) from the user's point of view.
		/// </summary>
		/// <param name="id">Internal channel ID.</param>
		/// <param name="active">Indicating state to set (active or inactive)</param>
		public void SetPatch(int id, bool active)
		{
			_patches[id].Active = active;
		}
		/// <summary>
		/// This methode is used to draw the content on top of the underlying image.
		/// </summary>
		/// <param name="bm">Bitmap digit ink values</param>
		public void SetBitmap(Bitmap bm)
		{
			this.Image = bm;

			if (SelectionMode == enSelectionMode.SinglePatch)
			{
				if (_selPatch != -1)
				{
					if (EvtEnterPatch != null)
					{
						EvtEnterPatch(this, new EnterPatchEventArgs(CurrentTimeStamp, _selPatch));
					}
				}
			}
		}
		/// <summary>
		/// This methode is called with mouse lick on a corresponding channel  patch.
		/// </summary>
		private void Patch_EvtClicked(object sender, NMAPatch.NMAEvtPatchClicked e)
		{
			if (EnablePatches == false) return;

			bool active = false;

			switch (SelectionMode)
			{
				case enSelectionMode.SinglePatch:
					if (_selPatch == e.PatchID)
					{
						_selPatch = -1;
						active = false;
					}
					else
					{
						_selPatch = e.PatchID;
						active = true;

						if (EvtEnterPatch != null)
						{
							EvtEnterPatch(this, new EnterPatchEventArgs(CurrentTimeStamp, e.PatchID));
						}
					}

					SelectPatch(_selPatch);

					if (EvtSinglePatch != null)
					{
						EvtSinglePatch(this, new SinglePatchEventArgs(CurrentTimeStamp, e.PatchID, active));
					}
					break;
				case enSelectionMode.MultiPatch:
					if (!_selPatches.Contains(e.PatchID))
					{
						_selPatches.Add(e.PatchID);
						active = true;
					}
					else
					{
						_selPatches.Remove(e.PatchID);
						active = false;
					}
					SelectMultiPatch();

					if (EvtMultiPatch != null)
					{
						EvtMultiPatch(this, new MultiPatchEventArgs(CurrentTimeStamp, _selPatches));
					}
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// This method is to be called after the mouse hovered over a channel.
		/// </summary>
		private void Patch_EvtEntered(object sender, NMAPatch.NMAEvtPatchEntered e)
		{
			if (EnablePatches == false) return;

			if (_selPatch != -1)
			{
				// There is a selected patch...
			}
			else
			{
				if (EvtEnterPatch != null)
				{
					EvtEnterPatch(this, new EnterPatchEventArgs(CurrentTimeStamp, e.PatchID));
				}
			}
		}
		/// <summary>
		/// This method is to be called after the mouse left a channel.
		/// </summary>
		private void Patch_EvtLeft(object sender, NMAPatch.NMAEvtPatchLeft e)
		{
			if (EnablePatches == false) return;

			if (_selPatch != -1)
			{
				// There is a selected patch...
			}
			else
			{
				if (EvtLeavePatch != null)
				{
					EvtLeavePatch(this, new LeavePatchEventArgs(e.PatchID));
				}
			}
		}
		/// <summary>
		/// This methode colours the selected channels (patches).
		/// </summary>
		private void SelectMultiPatch()
		{
			foreach (var patch in _patches)
			{
				patch.Value.BackColor = Color.Transparent;
				patch.Value.Text = "";
			}

			switch (SelectionMode)
			{
				case enSelectionMode.MultiPatch:
					for (int iPatch = 0; iPatch < _selPatches.Count; iPatch++)
					{
						_patches[_selPatches[iPatch]].BackColor = Color.LightGray;
						_patches[_selPatches[iPatch]].Text = iPatch.ToString();
					}
					break;
                case enSelectionMode.SinglePatch:
                    SelectPatch(_selPatch);
					break;
				default:
					break;
			}			
		}
		/// <summary>
		/// This methode colours the selected channel (patch).
		/// </summary>
		/// <param name="i_iChID"></param>
		private void SelectPatch(int i_iChID)
		{
			foreach (var patch in _patches)
			{
				patch.Value.BackColor = Color.Transparent;
				patch.Value.Text = "";
			}

			if (_patches.ContainsKey(i_iChID))
			{
				_patches[i_iChID].BackColor = Color.LightGray;
			}
		}
		/// <summary>
		/// This class defines the patches corresponding to each channel.
		/// </summary>
		private class NMAPatch : Label
		{
			#region Events

			public event PatchEnteredEventHandler EvtPatchEntered;
			public event PatchLeftEventHandler EvtPatchLeft;
			public event PatchClickedEventHandler EvtPatchClicked;

			public bool Active { get; set; }
			public int PatchID { get; set; }

			public class NMAEvtPatchClicked : EventArgs
			{
				public int PatchID { get; private set; }

				public NMAEvtPatchClicked(int i_iPatchID)
				{
					PatchID = i_iPatchID;
				}
			}
			public delegate void PatchClickedEventHandler(object sender, NMAEvtPatchClicked e);

			public class NMAEvtPatchLeft : EventArgs
			{
				public int PatchID { get; private set; }

				public NMAEvtPatchLeft(int i_iPatchID)
				{
					PatchID = i_iPatchID;
				}
			}
			public delegate void PatchLeftEventHandler(object sender, NMAEvtPatchLeft e);

			public class NMAEvtPatchEntered : EventArgs
			{
				public int PatchID { get; private set; }

				public NMAEvtPatchEntered(int i_iPatchID)
				{
					PatchID = i_iPatchID;
				}
			}

			public delegate void PatchEnteredEventHandler(object sender, NMAEvtPatchEntered e);
			#endregion

			public NMAPatch()
				: base()
			{
				Active = true;
				BackColor = Color.Transparent;
			}

			protected override void OnMouseEnter(EventArgs e)
			{
				if (Active)
				{
					if (EvtPatchEntered != null)
					{
						EvtPatchEntered(this, new NMAEvtPatchEntered(PatchID));
					}					
				}
			}

			protected override void OnMouseLeave(EventArgs e)
			{
				if (Active)
				{
					if (EvtPatchLeft != null)
					{
						EvtPatchLeft(this, new NMAEvtPatchLeft(PatchID));
					}					
				}
			}

			protected override void OnMouseClick(MouseEventArgs e)
			{
				if (Active)
				{
					if (EvtPatchClicked != null)
					{
						EvtPatchClicked(this, new NMAEvtPatchClicked(PatchID));
					}					
				}
			}
		}
		#region Enumerations
		/// <summary>
		/// Different mode in which the control can be in, regarding the selection meachanisms.
		/// </summary>
		public enum enSelectionMode
		{
			/// <summary>
			/// Multiple channels are selected at a time (for multi ECG display).
			/// </summary>
			MultiPatch = 0,
			/// <summary>
			/// Only one channel is selected at a time (for single ECG display).
			/// </summary>
			SinglePatch = 1,
			/// <summary>
			/// No selection is possible (for display things only).
			/// </summary>
			Off = 2
		}
		#endregion		

		#region Event arguments

		/// <summary>
		/// Agrument to transport information about the entered channel.
		/// </summary>
		public class EnterPatchEventArgs : EventArgs
		{
			/// <summary>
			/// Internal channel ID relevant for ECG generation.
			/// </summary>
			public int ChID { get; private set; }
			/// <summary>
			/// Current timestamp corresponding to the currently displayed images.
			/// </summary>
			public long TimeStamp { get; private set; }

			/// <summary>
			/// C'tor
			/// </summary>
			/// <param name="timeStamp">Current timestamp.</param>
			/// <param name="chID">Current internal channel ID.</param>
			public EnterPatchEventArgs(long timeStamp, int chID)
			{
				TimeStamp = timeStamp;
				ChID = chID;
			}
		}
		/// <summary>
		/// Agrument to transport information about the left channel.
		/// </summary>
		public class LeavePatchEventArgs : EventArgs
		{
			/// <summary>
			/// Internal channel ID relevant for ECG generation.
			/// </summary>
			public int ChID { get; private set; }

			/// <summary>
			/// C'tor
			/// </summary>
			/// <param name="chID">Current internal channel ID.</param>
			public LeavePatchEventArgs(int chID)
			{
				ChID = chID;
			}
		}
		/// <summary>
		/// Agrument to transport information about the selected channel.
		/// </summary>
		public class SinglePatchEventArgs : EventArgs
		{
			/// <summary>
			/// Internal channel ID relevant for ECG generation.
			/// </summary>
			public int ChID { get; private set; }
			/// <summary>
			/// Boolean for active or inactive channel.
			/// </summary>
			public bool Selected { get; private set; }
			/// <summary>
			/// Current timestamp corresponding to the currently displayed images.
			/// </summary>
			public long CurrentTimeStamp { get; private set; }

			/// <summary>
			/// C'tor
			/// </summary>
			/// <param name="timeStamp">Current timestamp.</param>
			/// <param name="chID">Current internal channel ID.</param>
			/// <param name="selected">Current internal state of channel selection.</param>
			public SinglePatchEventArgs(long timeStamp, int chID, bool selected)
			{
				CurrentTimeStamp = timeStamp;
				ChID = chID;
				Selected = selected;
			}
		}
		/// <summary>
		/// Agrument to transport information about the selected channels.
		/// </summary>
		public class MultiPatchEventArgs : EventArgs
		{
			/// <summary>
			/// Internal channel IDs (corresponding to the underlying ink panel) of the selected channels.
			/// </summary>
			public List<int> ChIDs { get; private set; }
			/// <summary>
			/// Current timestamp corresponding to the currently displayed images.
			/// </summary>
			public long CurrentTimeStamp { get; private set; }

			/// <summary>
			/// C'tor
			/// </summary>
			/// <param name="timeStamp">Current timestamp.</param>
			/// <param name="chIDs">List of selected chambels.</param>
			public MultiPatchEventArgs(long timeStamp, List<int> chIDs)
			{
				CurrentTimeStamp = timeStamp;
				ChIDs = chIDs;
			}
		}
		#endregion
	}
}
