/*
 * Converts between strings of the form "<integer> <unit>" and integer counts of a base unit for
 * distance, frequency, time, voltage, current, dose and temperature. Each quantity has a parser
 * and a formatter. The parser splits on a single space, parses the number and scales it by a
 * factor chosen by exact, case-sensitive unit match. The formatter divides by fixed factors while
 * the division is exact, choosing the largest known unit that shows the value as a whole number.
 * Time, voltage and current also have a formatter that truncates to a unit the caller names. All
 * members are static and keep no state, so calls can come in any order.
 */
using System;

namespace Branelor.InstrumentBase
{
    /// <summary>
    /// This static class provides conversion methods for values of physical units.
    /// </summary>
    // ############################################################
    static public class Convert
    {
        // ############################################################
        #region CONSTANTS
        public const long s2µs = 1000000L;
        /// <summary>
        /// Scale factors between unit prefixes, none of them read by the methods below. Factors
        /// above one are long, so a count such as seconds times s2µs is multiplied in 64-bit range;
        /// factors below one are double.
        /// </summary>
        public const long s2ms = 1000L;
        public const long ms2µs = 1000L;

        public const double µs2s = 1e-6;
        public const double µs2ms = 1e-3;
        /// <summary>
        /// A .NET tick is 100 ns, so one microsecond is 10 ticks.
        /// </summary>
        public const long µs2DotNetTick = 10;

        public const double µV2mV = 1e-3;
        public const double nV2V = 1e-9;
        public const double nV2mV = 1e-6;
        public const double nV2µV = 1e-3;

        public const long V2nV = 1000000000L;
        public const long mV2nV = 1000000L;
        public const long mV2µV = 1000L;
        public const long µV2nV = 1000L;

        public const double µA2mA = 1e-3;
        public const double nA2A = 1e-9;
        public const double nA2mA = 1e-6;
        public const double nA2µA = 1e-3;

        public const long A2nA = 1000000000L;
        public const long mA2nA = 1000000L;
        public const long mA2µA = 1000L;
        public const long µA2nA = 1000L;

        #endregion
        // ############################################################
        #region STATICS

        #region DISTANCE
        static public int Distance(string value)
        {
            // "nm" values pass unchanged, "m" is multiplied by 1,000,000 and "um" by 1000, so "5
            // um" gives 5000. These are the same factors Distance(int) tests for, so a parsed
            // value formats back to an equal amount, although perhaps in another unit. Results are
            // int, so a count that scales past about 2.1 billion does not fit.
            int dist = -1;

            // Exactly one space is allowed. A doubled, leading or trailing space adds an empty
            // part, and the length check then throws ArgumentException.
            string[] values = value.Split(' ');
            if (values.Length != 2)
                throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {para(m), um");
            // int.Parse throws on non-numeric text. A leading minus sign is accepted.
            dist = int.Parse(values[0]);
            if (values[1] == "nm")
            { }
            else if (values[1] == "m")
                dist *= 1000000;
            else if (values[1] == "mm")
                dist *= 10000;
            else if (values[1] == "um")
                dist *= 1000;
            else
                throw new ArgumentException("Requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {para(m)m, para(μ)m}");

            return dist;
        }

        static public string Distance(int value)
        {
            // Factors are tested from largest to smallest, so a value divisible by several takes
            // the largest unit. For example, 2,000,000 gives "2 m", 7000 gives "7 um" and 7001
            // stays "7001 nm". Zero is caught first because it divides evenly by every factor and
            // would otherwise print as "0 m".
            string str = "";
            int div;

            div = value;
            if (div == 0)
            {
                str = div + " nm";
            } else
            if (div % 1000000 == 0)
            {
                div = div / 1000000;
                str = div + " m";
            } else
                if (div % 10000 == 0)
                {
                    div = div / 10000;
                    str = div + " mm";
                } else
                    if (div % 1000 == 0)
                    {
                        div = div / 1000;
                        str = div + " um";
                    } else
                        str = div + " nm";

            return str;
        }
        #endregion

        #region FREQUENCY 
        static public int Frequency(string value)
        {
            // "Hz" keeps the number and "kHz" multiplies it by 1000, so "12 kHz" gives 12000. Any
            // other unit throws, including "MHz" or a lowercase "hz".
            int freq = -1;
            string[] values = value.Split(' ');
            if (values.Length != 2)
                throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {Hz, kHz}");
            freq = int.Parse(values[0]);

            if (values[1] == "Hz")
            { }
            else
                if (values[1] == "kHz")
                {
                    freq *= 1000;
                }
                else
                    throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {Hz, kHz}");
                return freq;
        }

        static public string Frequency(int value)
        {
            // Values below 1000, including zero and negatives, print in Hz. Values up to 999,999
            // print in kHz after integer division, so 1500 gives "1 kHz". Values of 1,000,000 and
            // above throw.
            string str = "";
            if (value < 1000)
            {
                str = value + " Hz";
            } else
                if (value < 1000000)
                {
                    int div = value / 1000;
                    str = div + " kHz";
                } else
                    throw new ArgumentException("requires a value between 1000 and 999999");
            return str;
        }
        #endregion

        #region TIME 
        static public long Time(string value)
        {
            // The result is in ns. "us" is multiplied by 1000, "ms" by 1,000,000, "min" by 6e10
            // and "h" by 3.6e12, so "2 min" gives 120,000,000,000. There is no seconds unit, so "5
            // s" throws. The long range covers up to roughly 2.5 million hours.
            long time = -1;
            int multiplier = 1;

            // A "≤" anywhere is removed and the result doubled, so "≤5 ms" gives 10,000,000. The
            // mark must touch the number. In "≤ 5 ms", removal leaves a leading space, Split
            // yields three parts, and the call throws.
            if (value.Contains("≤"))
            {
                multiplier = 2;
                value = value.Replace("≤", "");
            }
            string[] values = value.Split(' ');
            if (values.Length != 2)
                throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {ns, us, ms, min, h}");
            time = long.Parse(values[0]);
            if (values[1] == "ns")
            { }
            else
                if (values[1] == "us")
                {
                    time *= 1000;
                }
                else
                    if (values[1] == "ms")
                    {
                        time *= 1000000;
                    }
                    else if (values[1] == "min")
                    {
                        time *= 60000000000L;
                    }
                    else if (values[1] == "h")
                    {
                        time *= 3600000000000L;
                    }
                    else
                        throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {ns, us, ms, min, h");

                    return time * multiplier;
        }

        static public string Time(long value)
        {
            string str = "";
            int x;

            // Divides by 1000 at most three times, stopping when the value is under 1000 or the
            // division is not exact. The step count x picks ns, us or ms, or whole seconds after
            // three steps. For example, 45,000,000 becomes 45,000 and then 45, stops at x = 2 and
            // prints "45 ms". The test has no Math.Abs, so any negative value stays in ns.
            for (x = 0; x < 3; x++)
            {
                if (value < 1000)
                    break;
                else
                    if (value % 1000 == 0)
                    {
                        value = value / 1000;
                    }
                    else
                        break;
            }

            switch (x)
            {
                case 0:
                    {
                        str = value + " ns";
                        break;
                    }
                case 1:
                    {
                        str = value + " us";
                        break;
                    }
                case 2:
                    {
                        str = value + " ms";
                        break;
                    }
                case 3:
                    {
                        // whole seconds: whole minutes or hours, else milliseconds
                        x = 0;
                        // Whole seconds go through the same scheme with base 60, at most twice.
                        // 120 s becomes "2 min", and 7200 s goes to 120 and then 2, printing "2
                        // h". 90 s and 30 s fail the first test and stay at x = 0.
                        for (; x < 2; x++)
                        {
                            if (value < 60)
                                break;
                            else
                                if (value % 60 == 0)
                                {
                                    value = value / 60;
                                }
                                else
                                    break;
                        }
                        switch (x)
                        {
                            case 0:
                                {
                                    // The value here is still whole seconds, and seconds are never
                                    // an output unit, so it is multiplied back to milliseconds: 90
                                    // s prints "90000 ms".
                                    str = value * 1000 + " ms";
                                    break;
                                }
                            case 1:
                                {
                                    str = value + " min";
                                    break;
                                }
                            case 2:
                                {
                                    str = value + " h";
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                        break;
                    }
                default:
                    break;
            }
            return str;
        }

        static public string Time(long value, string unit)
        {
            // Converts a ns count to the named unit by integer division toward zero, so 1,500,000
            // with "ms" gives "1 ms" and 999 with "us" gives "0 us". "h" is accepted by
            // Time(string) but throws here.
            string str = "";

            if (unit == "ns")
                str = value + " ns";
            else
                if (unit == "us")
                {
                    value = value / 1000;
                    str = value + " us";
                }
                else if (unit == "ms")
                {
                    value = value / 1000000;
                    str = value + " ms";
                }
                else
                    if (unit == "min")
                    {
                        value = value / 60000000000L;
                        str = value + " min";
                    }
                    else
                        throw new ArgumentException("requires a string wich is one of {ns, us, ms, min");

            return str;
        }
        #endregion

        #region VOLTAGE
        static public long Voltage(string value)
        {
            // Parsing follows Time(string). The result is in nV: "uV" is multiplied by 1000, "mV"
            // by 1e6 and "V" by 1e9, and the same "≤" doubling applies. "3 V" gives 3,000,000,000,
            // which is past the int range and is why the result is long.
            long val = -1;
            int multiplier = 1;

            if (value.Contains("≤"))
            {
                multiplier = 2;
                value = value.Replace("≤", "");
            }
            string[] values = value.Split(' ');
            if (values.Length != 2)
                throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {nV, uV, mV, V}");
            val = long.Parse(values[0]);
            if (values[1] == "nV")
            { }
            else
                if (values[1] == "uV")
                {
                    val *= 1000;
                }
                else
                    if (values[1] == "mV")
                    {
                        val *= 1000000;
                    }
                    else
                        if (values[1] == "V")
                        {
                            val *= 1000000000;
                        }
                        else
                            throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {nV, uV, mV, V");

                        return val * multiplier;
        }

        static public string Voltage(long value)
        {
            string str = "";
            int x;

            // Math.Abs lets negative values scale as well, so -2,000,000 gives "-2 mV". As an
            // example, 1,500,000,000 goes to 1,500,000 and then 1500, then stops because 1500 %
            // 1000 is 500, and prints "1500 mV". After three exact divisions the default branch
            // prints volts, so 5,000,000,000,000 gives "5000 V".
            for (x = 0; x < 3; x++)
            {
                if (Math.Abs(value) < 1000)
                    break;
                else
                    if (value % 1000 == 0)
                    {
                        value = value / 1000;
                    }
                    else
                        break;
            }

            switch (x)
            {
                case 0:
                    {
                        str = value + " nV";
                        break;
                    }
                case 1:
                    {
                        str = value + " uV";
                        break;
                    }
                case 2:
                    {
                        str = value + " mV";
                        break;
                    }
                default:
                    {
                        str = value + " V";
                        break;
                    }
            }
            return str;
        }

        static public string Voltage(long value, string unit)
        {
            // Truncates like Time(long, unit). Division rounds toward zero, so -1500 with "uV"
            // gives "-1 uV" and 999,999 with "mV" gives "0 mV".
            string str = "";

            if (unit == "nV")
                str = value + " nV";
            else
                if (unit == "uV")
                {
                    value = value / 1000;
                    str = value + " uV";
                }
                else if (unit == "mV")
                {
                    value = value / 1000000;
                    str = value + " mV";
                }
                else
                    if (unit == "V")
                    {
                        value = value / 1000000000;
                        str = value + " V";
                    }
                    else
                        throw new ArgumentException("requires a string wich is one of {nV, uV, mV, V");

            return str;
        }
        #endregion

        #region CURRENT
        static public long Current(string value)
        {
            // Mirrors Voltage(string) with ampere units, the same factors and the same "≤"
            // doubling. For example, "250 uA" gives 250,000 and "≤2 mA" gives 4,000,000.
            long val = -1;
            int multiplier = 1;

            if (value.Contains("≤"))
            {
                multiplier = 2;
                value = value.Replace("≤", "");
            }
            string[] values = value.Split(' ');
            if (values.Length != 2)
                throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {nA, uA, mA, A}");
            val = long.Parse(values[0]);
            if (values[1] == "nA")
            { }
            else
                if (values[1] == "uA")
                {
                    val *= 1000;
                }
                else
                    if (values[1] == "mA")
                    {
                        val *= 1000000;
                    }
                    else
                        if (values[1] == "A")
                        {
                            val *= 1000000000;
                        }
                        else
                            throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {nA, uA, mA, A");

                        return val * multiplier;
        }

        static public string Current(long value)
        {
            string str = "";
            int x;

            // Uses the same exact-thousands scaling as Voltage(long). For example, 4,000,000,000
            // gives "4 A", while 4,000,500 prints as "4000500 nA" because the first division
            // already leaves a remainder.
            for (x = 0; x < 3; x++)
            {
                if (Math.Abs(value) < 1000)
                    break;
                else
                    if (value % 1000 == 0)
                    {
                        value = value / 1000;
                    }
                    else
                        break;
            }

            switch (x)
            {
                case 0:
                    {
                        str = value + " nA";
                        break;
                    }
                case 1:
                    {
                        str = value + " uA";
                        break;
                    }
                case 2:
                    {
                        str = value + " mA";
                        break;
                    }
                default:
                    {
                        str = value + " A";
                        break;
                    }
            }
            return str;
        }

        static public string Current(long value, string unit)
        {
            // Truncating conversion to the named unit, as in Voltage(long, unit). An unknown unit,
            // including lowercase "a", throws ArgumentException.
            string str = "";

            if (unit == "nA")
                str = value + " nA";
            else
                if (unit == "uA")
                {
                    value = value / 1000;
                    str = value + " uA";
                }
                else if (unit == "mA")
                {
                    value = value / 1000000;
                    str = value + " mA";
                }
                else
                    if (unit == "A")
                    {
                        value = value / 1000000000;
                        str = value + " A";
                    }
                    else
                        throw new ArgumentException("requires a string wich is one of {nA, uA, mA, A");

            return str;
        }
        #endregion

        #region DOSE
        static public long Dose(string value)
        {
            // Unlike the voltage and current parsers, there is no "≤" handling. A number carrying
            // that mark, as in "≤5 mAs", reaches long.Parse and throws. The factors match current,
            // so "2 mAs" gives 2,000,000.
            long val = -1;
            string[] values = value.Split(' ');
            if (values.Length != 2)
                throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {nAs, uAs, mAs, As}");
            val = long.Parse(values[0]);

            if (values[1] == "nAs")
            { }
            else
                if (values[1] == "uAs")
                {
                    val *= 1000;
                }
                else
                    if (values[1] == "mAs")
                    {
                        val *= 1000000;
                    }
                    else
                        if (values[1] == "As")
                        {
                            val *= 1000000000;
                        }
                        else
                            throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of {nAs, uAs, mAs, As");

                        return val;
        }

        static public string Dose(long value)
        {
            string str = "";
            int x;

            // Uses the same exact-thousands scaling as Current(long), but "As" is an explicit case
            // 3. The loop never runs more than three steps, so the default branch cannot be
            // reached and the string is never left empty.
            for (x = 0; x < 3; x++)
            {
                if (Math.Abs(value) < 1000)
                    break;
                else
                    if (value % 1000 == 0)
                    {
                        value = value / 1000;
                    }
                    else
                        break;
            }

            switch (x)
            {
                case 0:
                    {
                        str = value + " nAs";
                        break;
                    }
                case 1:
                    {
                        str = value + " uAs";
                        break;
                    }
                case 2:
                    {
                        str = value + " mAs";
                        break;
                    }
                case 3:
                    {
                        str = value + " As";
                        break;
                    }
                default:
                    break;
            }
            return str;
        }
        #endregion

        #region TEMPERATURE
        static public int Temperature(string value)
        {
            // Only the number of space-separated tokens is checked; the unit text is ignored, so
            // "25 degC" and "25 K" both give 25. The "≤" doubling applies as in the voltage and
            // current parsers, so "≤25 degC" gives 50.
            int multiplier = 1;

            if (value.Contains("≤"))
            {
                multiplier = 2;
                value = value.Replace("≤", "");
            }

            string[] values = value.Split(' ');
            if (values.Length != 2)
                throw new ArgumentException("requires a string of the form NNN UM, where 'N' are digits and 'UM' is one of degC");

            // int.Parse throws on a non-numeric first token, such as a "≤" separated from the
            // number by a space that leaves an empty first part.
            return int.Parse(values[0]) * multiplier;
        }

        static public string Temperature(int value)
        {
            int x;

            for (x = 0; x < 3; x++)
            {
                if (Math.Abs(value) < 1000)
                    break;
                else
                    if (value % 1000 == 0)
                    {
                        value = value / 1000;
                    }
                    else
                        break;
            }

            return value + " degC";
        }
        #endregion
        #endregion
    }
}
