using System.Windows.Forms;

namespace IxvoVex
{
	/// <summary>
	/// Number field that shows its unit after the value (the map settings' minimum and maximum).
	/// CardioPlots has the same control; IxvoVex can't use it, since CardioPlots depends on IxvoVex through CardioFileIO.
	/// </summary>
	public class NumericUpDownUnit : NumericUpDown
	{
		private string _unit = "";

		/// <summary>
		/// Gets or sets the control unit.
		/// </summary>
		public string Unit
		{
			get { return _unit; }
			set { _unit = value; UpdateEditText(); }
		}

		protected override void UpdateEditText() => Text = Value.ToString() + " " + _unit;

		protected override void ValidateEditText()
		{
			string text = Text.Trim();
			if (_unit != "" && text.EndsWith(_unit))
			{
				text = text.Remove(text.Length - _unit.Length).TrimEnd();
			}
			if (decimal.TryParse(text, out decimal value) && value >= Minimum && value <= Maximum)
			{
				Value = value;
			}
			UpdateEditText();
		}
	}

	/// <summary>
	/// Number field for the map scale factor that shows the resulting map size in pixels.
	/// </summary>
	public class NumericUpDownSize : NumericUpDown
	{
		public int ValueScaleFactor
		{
			get { return (int)Value; }
			set { Value = value; }
		}

		public int ValueMinWidth { get; set; }

		public int ValueMinHeight { get; set; }

		protected override void UpdateEditText()
		{
			Text = (ValueMinWidth * ValueScaleFactor).ToString() + " x " + (ValueMinHeight * ValueScaleFactor).ToString();
		}
	}
}
