/*
 * Each enMapParameter value maps to an IMapParameter class that bundles, for one kind of map
 * value, a unit string, default min, max and contour-interval texts, a time-stamp mode and the
 * numeric settings of a dialog. Create picks the class through a switch and returns a new
 * instance, whose readonly fields are set only in its constructor. Values move between the types
 * as long integers. Parse turns text into such a long and the ToString overloads turn a long or
 * double back into text. ConvertToDialogUnit and ConvertFromDialogUnit rescale that long to and
 * from the whole-number scale the dialog works in.
 */
using System;
using System.Globalization;

namespace IxvoVex
{
    public static class MapParameter
    {
        /// <summary>
        /// Every call builds a fresh object, so callers never share an instance through this
        /// factory.
        /// </summary>
        public static IMapParameter Create(enMapParameter param)
        {
            switch (param)
            {
                case enMapParameter.FieldPotential:
                    return new FieldPotentialParameter();

                case enMapParameter.Latency:
                    return new LatencyParameter();

                case enMapParameter.Count:
                    return new CountParameter();

                case enMapParameter.Impedance:
                    return new ImpedanceParameter();
            }
            // Reached for any enum value without a case, including integers cast to enMapParameter
            // that match no named member.
            throw new ArgumentOutOfRangeException(nameof(param), param, null);
        }
    }

    /// <summary>
    /// Describes field-potential values. Text parsing and formatting go through
    /// CaldaNor.Convert.Voltage with the fixed second argument -9, and the dialog scale is a factor
    /// of 1000 coarser.
    /// </summary>
    public class FieldPotentialParameter : IMapParameter
    {
        #region --- construction and destruction ---

        public FieldPotentialParameter()
        {
            _unit     = "µV";
            _parameter   = enMapParameter.FieldPotential;
            _defaultMax  = "1000µV";
            _defaultMin  = "-1000µV";
            _defaultContourInterval = "100µV";
            _defaultTimeStamp       = enShowTimeStamp.µs;
            _dialogMin = -15000;
            _dialogIncrement = 10;
            // The property below hands out this same list reference, so a caller that edits the
            // list changes what every later read of this instance sees.
            _dialogContourIntervals = MapCreatorDlgIni.ContourIntervalVoltage;
        }

        #endregion

        #region --- public    ---

        public string    Unit              => _unit;

        public enMapParameter Parameter    => _parameter;

        public string    DefaultMax        => _defaultMax;

        public string    DefaultMin        => _defaultMin;

        public string    DefaultContourInterval => _defaultContourInterval;

        public enShowTimeStamp DefaultTimeStamp => _defaultTimeStamp;

        public decimal   DialogIncrement   => _dialogIncrement;

        public decimal   DialogMinimum     => _dialogMin;

        public System.Collections.Generic.List<string> DialogContourIntervals => _dialogContourIntervals;

        /// <summary>
        /// Inverse of ToString(long), since both pass -9. Text such as DefaultMax goes through here
        /// before it is scaled with ConvertToDialogUnit.
        /// </summary>
        public long Parse(string value)
        { 
            return CaldaNor.Convert.Voltage(value, -9);
        }

        public string ToString(long value)
        { 
            return CaldaNor.Convert.Voltage(value, -9);
        }

        /// <summary>
        /// Formats with this parameter's own Unit string.
        /// </summary>
        public string ToString(double value)
        {
            return ToString(value, Unit);
        }

        public string ToString(double value, string unit)
        {
            // The double is rounded half away from zero before the cast to long, so 2.5 becomes 3
            // and -2.5 becomes -3 rather than being truncated.
            return CaldaNor.Convert.Voltage((long)System.Math.Round(value, System.MidpointRounding.AwayFromZero), unit, -9); 
        }

        /// <summary>
        /// The cast truncates toward zero, so 1999 gives 1 and -1500 gives -1.
        /// </summary>
        public long ConvertToDialogUnit(long value)
        {
            return (long)(value * 0.001);
        }

        /// <summary>
        /// Not an exact inverse of ConvertToDialogUnit: 1999 goes to 1 and comes back as 1000, so
        /// the dropped remainder is lost.
        /// </summary>
        public long ConvertFromDialogUnit(long value)
        {
            return value * 1000;
        }

        #endregion

        #region --- private   ---

        private readonly string _defaultContourInterval;
        private readonly enShowTimeStamp _defaultTimeStamp;
        private readonly enMapParameter _parameter;
        private readonly string _defaultMax;
        private readonly string _defaultMin;
        private readonly string _unit;
        private readonly decimal _dialogMin;
        private readonly decimal _dialogIncrement;
        private readonly System.Collections.Generic.List<string> _dialogContourIntervals;

        #endregion
    }

    /// <summary>
    /// Describes latency values. Text goes through CaldaNor.Convert.Time, and the dialog works in
    /// units 1000 times coarser than the parsed long.
    /// </summary>
    public class LatencyParameter : IMapParameter
    {
        #region --- construction and destruction ---

        public LatencyParameter()
        {
            _unit     = "ms";
            _parameter   = enMapParameter.Latency;
            _defaultMin      = "0ms";
            _defaultMax      = "500ms";
            _defaultContourInterval = "50ms";
            _defaultTimeStamp       = enShowTimeStamp.hhmmss_µs;
            _dialogIncrement        = 1;
            _dialogMin = 0;
            _dialogContourIntervals = MapCreatorDlgIni.ContourIntervalTime;
        }

        #endregion

        #region --- public    ---

        public string Unit => _unit;

        public enMapParameter Parameter => _parameter;

        public string DefaultMax => _defaultMax;

        public string DefaultMin => _defaultMin;

        public string DefaultContourInterval => _defaultContourInterval;

        public enShowTimeStamp DefaultTimeStamp => _defaultTimeStamp;

        public decimal DialogIncrement => _dialogIncrement;

        public decimal DialogMinimum => _dialogMin;

        public System.Collections.Generic.List<string> DialogContourIntervals => _dialogContourIntervals;

        public long Parse(string value)
        {
            return CaldaNor.Convert.Time(value);   // Returns µs
        }

        public string ToString(long value)
        {
             return CaldaNor.Convert.Time(value);
        }
        public string ToString(double value)
        {
            return ToString(value, Unit);
        }

        public string ToString(double value, string unit)
        {
            // Rounds half away from zero, for example 12.5 to 13, before the time converter
            // formats it.
            return CaldaNor.Convert.Time((long)System.Math.Round(value, System.MidpointRounding.AwayFromZero), unit);  
        }
        public long ConvertToDialogUnit(long value)
        {
            // Truncates, so 500000 becomes 500 and 1999 becomes 1.
            return (long)(value * 0.001);   // µs -> ms
        }

        public long ConvertFromDialogUnit(long value)
        {
            // Multiplying back restores only whole dialog steps: 1 becomes 1000 again, not the
            // original 1999.
            return value * 1000;            // ms -> µs
        }

        #endregion

        #region --- private   ---

        private readonly string _defaultContourInterval;
        private readonly enShowTimeStamp _defaultTimeStamp;
        private readonly enMapParameter _parameter;
        private readonly string _defaultMax;
        private readonly string _defaultMin;
        private readonly string _unit;
        private readonly decimal _dialogMin;
        private readonly decimal _dialogIncrement;
        private readonly System.Collections.Generic.List<string> _dialogContourIntervals;

        #endregion
    }

    /// <summary>
    /// Describes plain counts. Unit is empty, text is parsed and printed as bare integers, and the
    /// dialog scale equals the stored scale, with no factor.
    /// </summary>
    public class CountParameter : IMapParameter
    {
        #region --- construction and destruction ---

        public CountParameter()
        {
            _unit     = "";
            _parameter   = enMapParameter.Count;
            _defaultMax  = "10000000";
            _defaultMin  = "0";
            _defaultContourInterval = "1000000";
            _defaultTimeStamp       = enShowTimeStamp.hhmmss_µs;
            _dialogIncrement        = 1;
            _dialogMin = 0;
            _dialogContourIntervals = MapCreatorDlgIni.ContourIntervalCount;
        }

        #endregion

        #region --- public    ---

        public string Unit => _unit;

        public enMapParameter Parameter => _parameter;

        public string DefaultMax => _defaultMax;

        public string DefaultMin => _defaultMin;

        public string DefaultContourInterval => _defaultContourInterval;

        public enShowTimeStamp DefaultTimeStamp => _defaultTimeStamp;

        public decimal DialogIncrement => _dialogIncrement;

        public decimal DialogMinimum => _dialogMin;

        public System.Collections.Generic.List<string> DialogContourIntervals => _dialogContourIntervals;

        public long Parse(string value)
        {
            // long.Parse uses the current culture and throws FormatException for text that is not
            // a whole number, and OverflowException past the long range.
            return long.Parse(value);
        }

        public string ToString(long value)
        {
            // The result of ToString(long) is the value's default string, so Parse(ToString(n))
            // gives back n.
            return value.ToString();
        }
        public string ToString(double value)
        {
            return ToString(value, Unit);
        }

        public string ToString(double value, string unit)
        {
            // Rounds half away from zero, for example 7.5 to 8, then casts to int and formats with
            // the invariant culture, so the digits do not depend on the user's locale.
            return ((int)System.Math.Round(value, System.MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }

        public long ConvertToDialogUnit(long value)
        {
            // Identity mapping: dialog values and stored values coincide, so no precision is lost
            // in either direction.
            return value;   // Count ~ Count dialog
        }

        public long ConvertFromDialogUnit(long value)
        {
            return value;   // Count dialog ~ Count
        }

        #endregion


        #region --- private   ---

        private readonly string _defaultContourInterval;
        private readonly enShowTimeStamp _defaultTimeStamp;
        private readonly enMapParameter _parameter;
        private readonly string _defaultMax;
        private readonly string _defaultMin;
        private readonly string _unit;
        private readonly decimal _dialogMin;
        private readonly decimal _dialogIncrement;
        private readonly System.Collections.Generic.List<string> _dialogContourIntervals;

        #endregion
    }

    /// <summary>
    /// Describes impedance values. Text goes through CaldaNor.Convert.Resistance with all spaces
    /// removed, and the dialog scale is 1000 times coarser than the parsed long.
    /// </summary>
    public class ImpedanceParameter : IMapParameter
    {
        #region --- construction and destruction ---

        public ImpedanceParameter()
        {
            _unit         = "Ohm";
            _parameter    = enMapParameter.Impedance;
            _defaultMax   = "150kOhm";
            _defaultMin   = "0Ohm";
            _defaultContourInterval = "15kOhm";
            _defaultTimeStamp = enShowTimeStamp.Off;
            // The dialog steps by 50 from a minimum of 0, unlike the other parameters' steps of 1
            // or 10.
            _dialogIncrement = 50;
            _dialogMin = 0;
            _dialogContourIntervals = MapCreatorDlgIni.ContourIntervalImpedance;
        }

        #endregion

        #region --- public    ---

        public string Unit => _unit;

        public enMapParameter Parameter => _parameter;

        public string DefaultMax => _defaultMax;

        public string DefaultMin => _defaultMin;

        public string DefaultContourInterval => _defaultContourInterval;

        public enShowTimeStamp DefaultTimeStamp => _defaultTimeStamp;

        public decimal DialogIncrement => _dialogIncrement;

        public decimal DialogMinimum => _dialogMin;

        public System.Collections.Generic.List<string> DialogContourIntervals => _dialogContourIntervals;

        public long Parse(string value)
        { 
            // Spaces are stripped first, so "150 kOhm" and "150kOhm" reach the converter as the
            // same text.
            return CaldaNor.Convert.Resistance(value.Replace(" ", ""));  // Returns Ohm
        }

        public string ToString(long value)
        {
            // Spaces are removed from the converter's output as well, matching the space-free form
            // of the defaults set in the constructor.
            return CaldaNor.Convert.Resistance(value).Replace(" ", "");
        }

        public string ToString(double value)
        {
            return ToString(value, Unit);
        }

        public string ToString(double value, string unit)
        {
            // Rounds half away from zero, for example 99.5 to 100, and formats with the fixed unit
            // text "Ohm", then removes spaces like ToString(long) does.
            return CaldaNor.Convert.Resistance((long)System.Math.Round(value, System.MidpointRounding.AwayFromZero), "Ohm").Replace(" ", ""); 
        }

        public long ConvertToDialogUnit(long value)
        {
            // Truncates: 150000 becomes 150, and 15999 becomes 15.
            return (long)(value * 0.001);   // Ohm -> kOhm
        }

        public long ConvertFromDialogUnit(long value)
        {
            // Gives back whole multiples of 1000 only, so 15 becomes 15000 even if the value was
            // 15999 before conversion.
            return value * 1000;            // kOhm -> Ohm
        }

        #endregion

        #region --- private   ---

        private readonly string _defaultContourInterval;
        private readonly enShowTimeStamp _defaultTimeStamp;
        private readonly enMapParameter _parameter;
        private readonly string _defaultMax;
        private readonly string _defaultMin;
        private readonly string _unit;
        private readonly decimal _dialogMin;
        private readonly decimal _dialogIncrement;
        private readonly System.Collections.Generic.List<string> _dialogContourIntervals;

        #endregion
    }
}
