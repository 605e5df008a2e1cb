/*
 * Converts physical quantities between whole-number base values and text with units: distance in
 * µm, frequency in Hz, time in µs, voltage in units of 10^exponent V (nV by default), resistance
 * in Ω and dose in pM. Every string parser first calls SplitValue to separate an optional span
 * prefix, a leading whole number and a unit suffix, then scales the number by the unit. Most
 * formatters go the other way and divide by 1000 (or 60 for time) while the division is exact, so
 * they pick the largest unit that still gives a whole number. Each Try method reports failure
 * through a ResultTuple, and its non-Try twin throws ArgumentException with that message. The
 * class holds no mutable state, only constants.
 */
using System;

namespace CaldaNor {

  public static class Convert {

    /// <summary>
    /// Lowest exponent DecimalFractionToLongExp reaches, so it scales by at most twelve decimal
    /// places.
    /// </summary>
    private const int somePrecisoon = -12;

    //Time
    public const long h2min = 60; // h
    public const long min2s = 60; // min

    /// <summary>
    /// Integer factors are exact because each literal is a whole power of ten well inside the long
    /// range.
    /// </summary>
    public const long s2ns  = (long)1E9;
    public const long s2µs  = (long)1E6;
    public const long s2ms  = (long)1E3;

    public const long ms2ns = (long)1E6;
    public const long ms2µs = (long)1E3;

    public const long µs2ns = (long)1E3;
    public const long µs2DotNetTick = 10;
    public const decimal µs2sDec  = 0.000001m;

    /// <summary>
    /// Equals the number of .NET ticks in one second, since a tick is 100 ns; this is consistent
    /// with µs2DotNetTick being 10 ticks per µs.
    /// </summary>
    public const long DotNetTick = 10000000;
    public const double s2nsDbl = 1E9;
    public const decimal s2nsDec = 1000000000m;
    
    public const double s2µsDbl = 1E6;
    public const decimal s2µsDec = 1000000m;
    
    public const double s2msDbl = 1E3;
    public const decimal s2msDec = 1000m;
    
    public const double ms2nsDbl = 1E6;
    public const decimal ms2nsDec = 1000000.0m;
    
    public const double ms2µsDbl = 1E3;
    public const decimal ms2µsDec = 1000.0m;
    
    public const double µs2nsDbl = 1E3;
    public const decimal µs2nsDec = 1000m;
    
    public const double µs2s = 1E-6;
    
    public const double µs2ms = 1E-3;
    public const decimal µs2msDec = 0.001m;
    
    //Voltage & Current

    public const double nV2V = (double)1E-9;
    public const double nV2mV = (double)1E-6;
    public const double nV2µV = (double)1E-3;

    public const long V2nV = (long)1E9;
    public const long mV2nV = (long)1E6;
    public const long µV2nV = (long)1E3;

    public const double pV2V = (double)1E-12;
    public const double pV2mV = (double)1E-9;
    public const double pV2µV = (double)1E-6;
    public const double pV2nV = (double)1E-3;

    public const long V2pV = (long)1E12;
    public const long mV2pV = (long)1E9;
    public const long µV2pV = (long)1E6;
    public const long nV2pV = (long)1E3;

    public const decimal V2PicoVDec = 1000000000000m;
    public const decimal MilliV2PicoVDec = 1000000000m;
    public const decimal MicroV2PicoVDec = 1000000m;
    public const decimal NanoV2PicoVDec = 1000m;

    /// <summary>
    /// These casts are evaluated at compile time and are exact, because each decimal value is a
    /// whole number below long.MaxValue.
    /// </summary>
    public const long         V2PicoV       = (long)V2PicoVDec;
    public const long         MilliV2PicoV  = (long)MilliV2PicoVDec;
    public const long         MicroV2PicoV  = (long)MicroV2PicoVDec;
    public const long         NanoV2PicoV   = (long)NanoV2PicoVDec;

    // Gain

    public const int Gain2mGainI = 1000;
    public const decimal mGain2GainDec = 0.001m;
    public const double mGain2Gain = 1E-3;
    public const long Gain2mGain = 1000;

    // Resistance

    public const long kOhm2Ohm = 1000;
    public const double ohm2kOhm = 1E-3;

    // ************* helper functions

    public static Tuple<long, int> DecimalFractionToLongExp(decimal val, int truncExp=int.MinValue) {
      // Scaling works on the magnitude, and the sign is restored at the end, so the result is
      // (digits, exponent) with val ≈ digits × 10^exponent.
      decimal inputVal = Math.Abs(val);
      decimal fract = inputVal;

      int fractionExponent;
      // The loop multiplies by ten until no fraction is left, the exponent reaches truncExp, or it
      // reaches somePrecisoon. For example, 1.25 becomes 12.5 and then 125 and returns (125, -2).
      // With truncExp = -1 it stops at 12.5.
      for (fractionExponent = 0; fractionExponent != somePrecisoon; fractionExponent--) {
        if ((fract - Math.Truncate(fract)) <= 0) { break; }
        if (fractionExponent <= truncExp) { break; }

        fract = 10 * fract;
      }
      // ToInt64 drops any fraction that is left over, so in the truncExp = -1 example above 12.5
      // becomes 12.
      long intVal = decimal.ToInt64(fract);

      // This compares against a decimal zero with scale 1, which equals 0, so zero and positive
      // values keep a positive sign, and (−1.25) returns (−125, −2).
      if (val >= new decimal(0, 0, 0, false, 1)) {
        return new Tuple<long, int>(intVal, fractionExponent);
      } else {
        return new Tuple<long, int>(-intVal, fractionExponent);
      }
    }

    /// <summary>
    /// Splits a value string such as "5 ms", "5ms", "±5 ms" or "+-4096 mV" into its number and its unit.
    /// A leading "±", "+-" or "+" gives the factor 2 (the whole span of a symmetric range).
    /// </summary>
    private static ResultTuple SplitValue(string text, string quantity, out long number, out string unit, out long factor) {
      // The out values are set before any early return, so callers may read them even when the
      // result is a failure.
      factor = 1;
      number = 0;
      unit = String.Empty;
      text = text.Trim();
      // "+-" is checked before "+" so that the longer prefix is removed whole. Only one prefix is
      // stripped.
      foreach (string prefix in new[] { "\u00B1", "+-", "+" }) {
        if (text.StartsWith(prefix)) {
          text = text.Substring(prefix.Length).TrimStart();
          factor = 2;
          break;
        }
      }
      // The number is one optional minus followed by ASCII-style digits only, so "1.5 ms" gives
      // number 1 and unit ".5 ms", which the callers then reject as an unknown unit.
      int end = text.StartsWith("-") ? 1 : 0;
      while (end < text.Length && char.IsDigit(text[end])) {
        end++;
      }
      // This also fails on an empty number (text such as "ms" or "-") and on digit runs too long
      // for a long.
      if (!long.TryParse(text.Substring(0, end), out number)) {
        return ResultTuple.CreateFailTuple("Cannot convert " + quantity + "." +
          " The string representation has to start with a whole number.");
      }
      // For example, "+-4096 mV" ends as number 4096, unit "mV", factor 2, and "5ms" ends as 5,
      // "ms", factor 1.
      unit = text.Substring(end).Trim();
      return ResultTuple.CreateOkTuple();
    }

    // ************* time


    public static double GetSamplingPeriodInMicroSeconds(int sampleRate) {
      // Double division, so 20000 Hz gives 50 µs, and a rate of 0 gives positive infinity instead
      // of throwing.
      return 1E6 / sampleRate;
    }

    public static double GetSamplingPeriodInMicroSeconds(decimal sampleRate) {
      return ((double)1E6 / ((double)sampleRate));
    }

    /// <summary>
    /// Counts the whole samples that fit into microSecond µs: 1500 µs at 20000 Hz gives
    /// floor(0.0015 × 20000) = 30. Partial samples are dropped by Floor.
    /// </summary>
    public static long GetSamplesPerMicroSecond(decimal microSecond, int sampleRate) {
      return (long)Math.Floor(µs2sDec * microSecond * (decimal)sampleRate);
    }



    // ***************** distance

    public static int Distance(string value) {
      // Throwing wrapper: the value comes from TryConvertDistance, and any failure message becomes
      // an ArgumentException.
      int resInt;
      var res = TryConvertDistance(value, out resInt);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return resInt;
    }

    public static ResultTuple TryConvertDistance(string value, out int distance) {
      long number, factor;
      string unit;
      var split = SplitValue(value, "Distance", out number, out unit, out factor);
      // The number is narrowed to int before the unit check, and the span factor from SplitValue
      // is not applied to distances.
      distance = (int)number;
      if (!split.IsOK()) {
        return split;
      }
      // The empty branch keeps µm unchanged. Both the micro sign and the ASCII "um" are accepted,
      // so "5 mm" gives 5000 and "3 cm" gives 30000.
      if (unit == "\u00B5m" || unit == "um") {
      } else if (unit == "mm") {
        distance = distance * 1000;
      } else if (unit == "cm") {
        distance = distance * 10000;
      } else if (unit == "m") {
        distance = distance * 1000000;
      } else {
        return ResultTuple.CreateFailTuple("Cannot convert Distance." +
          " Distance unit not recognized.");
      }
      return ResultTuple.CreateOkTuple();
    }
    
    public static string Distance(int v) {
      string resString;
      var res = TryConvertDistance(v, out resString);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return resString;
    }

    public static ResultTuple TryConvertDistance(int v, out string distance) {
      int distanceInMicrons = v;
      // Zero is handled first, because 0 % 1000000 is 0 and would otherwise be printed as "0 m".
      if (distanceInMicrons == 0) {
        distance = distanceInMicrons + " " + "\u00B5m";
      } else if (distanceInMicrons % 1000000 == 0) {
        distanceInMicrons /= 1000000;
        distance = distanceInMicrons + " " + "m";
      } else {
        if (distanceInMicrons % 10000 == 0) {
          distanceInMicrons /= 10000;
          distance = distanceInMicrons + " " + "cm";
        } else {
          if (distanceInMicrons % 1000 == 0) {
            distanceInMicrons /= 1000;
            distance = distanceInMicrons + " " + "mm";
          } else {
            distance = distanceInMicrons + " " + "\u00B5m";
          }
        }
      }
      return ResultTuple.CreateOkTuple();
    }

    // ***************** frequency


    public static int Frequency(string f) {
      int resInt;
      var res = TryConvertFrequency(f, out resInt);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return resInt;
    }

    public static ResultTuple TryConvertFrequency(string f, out int frequency) {
      long number, factor;
      string unit;
      var split = SplitValue(f, "Frequency", out number, out unit, out factor);
      frequency = (int)number;
      if (!split.IsOK()) {
        return split;
      }
      if (unit == "Hz") {
      } else if (unit == "kHz") {
        frequency = frequency * 1000;
      } else {
        return ResultTuple.CreateFailTuple("Cannot convert Frequency." +
          " Frequency unit not recognized.");
      }
      return ResultTuple.CreateOkTuple();
    }

    public static string Frequency(int f) {
      string resString;
      var res = TryConvertFrequency(f, out resString);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return resString;
    }

    public static ResultTuple TryConvertFrequency(int f, out string frequency) {
      frequency = string.Empty;
      // Values from 1000 up to 999999 are shown in kHz using integer division, so 1500 becomes "1
      // kHz". Anything below 1000, including negatives, is shown in Hz.
      if (f >= 1000) {
        if (f >= 1000000) {
          return ResultTuple.CreateFailTuple("Error parsing frequency. Frequency is too high");
        }
        frequency = (f / 1000).ToString() + " kHz";
      } else {
        frequency = f.ToString() + " Hz";
      }
      return ResultTuple.CreateOkTuple();
    }

    // ***************** time

    public static long Time(string t) {
      long time;
      var res = TryConvertTime(t, out time);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return time;
    }

    /// <summary>
    /// Converts a time string into µs: "5 ms", "10us", "2 min", "-1 Milliseconds", or "mm:ss" / "hh:mm:ss".
    /// </summary>
    public static ResultTuple TryConvertTime(string t, out long time) {
      time = 0;
      // Colon form: each part must parse as a long, and any number of parts is accepted.
      if (t.Contains(":")) {
        foreach (string part in t.Trim().Split(':')) {
          long partValue;
          if (!long.TryParse(part, out partValue)) {
            return ResultTuple.CreateFailTuple("Cannot convert Time." +
              " Every part of hh:mm:ss has to be a whole number.");
          }
          // Each part is read in base 60, so "01:02:03" accumulates (1×60+2)×60+3 = 3723 s, and
          // "02:30" gives 150 s.
          time = time * 60 + partValue;
        }
        // The colon form always counts in seconds, so the total is multiplied into µs and no span
        // factor applies.
        time = time * s2µs;
        return ResultTuple.CreateOkTuple();
      }
      long factor;
      string unit;
      var split = SplitValue(t, "Time", out time, out unit, out factor);
      if (!split.IsOK()) {
        return split;
      }
      // ps and ns are divided with integer division, which truncates toward zero, so "1500 ns"
      // gives 1 µs. A bare number with no unit counts as µs.
      if (unit == "ps") {
        time = time / 1000000L;
      } else if (unit == "ns") {
        time = time / 1000L;
      } else if (unit == "\u00B5s" || unit == "us" || unit == "Microseconds" || unit == "") {
        // time in micro seconds, nothing to do
      } else if (unit == "ms" || unit == "Milliseconds") {
        time = time * ms2µs;
      } else if (unit == "s") {
        time = time * s2µs;
      } else if (unit == "min") {
        time = time * min2s * s2µs;
      } else if (unit == "h") {
        time = time * h2min * min2s * s2µs;
      } else {
        return ResultTuple.CreateFailTuple("Cannot convert Time." +
          " Time unit not recognized.");
      }

      // The span factor is applied after unit scaling, so "+-5 ms" gives 5 × 1000 × 2 = 10000 µs.
      time = time * factor;
      return ResultTuple.CreateOkTuple();
    }

    public static string Time(long t) {
      string timeString;
      var res = TryConvertTime(t, out timeString);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return timeString;
    }

    /// <summary>
    /// Converts a time in µs into the largest whole unit: "500 \u00B5s", "5 ms", "30 s", "2 min", "1 h".
    /// </summary>
    public static ResultTuple TryConvertTime(long t, out string timeString) {
      long time = t;
      int i = 0;
      // Up to two exact divisions by 1000 go from µs to ms to s. Any remainder stops the loop, so
      // 1500 µs stays "1500 µs".
      for (; Math.Abs(time) >= 1000 && i < 2; time /= 1000, ++i) {
        if (time % 1000 != 0)
          break;
      }
      // The minute and hour steps are only tried once the value has reached whole seconds.
      // 120000000 µs becomes 120 s and then "2 min", while 90000000 µs stops at "90 s" because 90
      // % 60 is 30.
      if (i == 2) {
        for (; Math.Abs(time) >= 60 && i < 4; time /= 60, ++i) {
          if (time % 60 != 0)
            break;
        }
      }
      timeString = (time).ToString() + " " + new[] { "\u00B5s", "ms", "s", "min", "h" }[i];

      return ResultTuple.CreateOkTuple();
    }

    /// <summary>
    /// Converts <paramref name="t"/> (in µs) from <see cref="long"/> into a <see cref="string"/>.
    /// The possible units: ms, µs, ns, ps
    /// </summary>
    /// <param name="unit">("ms" | "µs" | "ns" | "ps")</param>
    /// <returns>The time as a string with the choosen unit</returns>
    public static string Time(long t, string unit) {
      string timeString;
      var res = TryConvertTime(t, unit, out timeString);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return timeString;
    }

    public static ResultTuple TryConvertTime(long t, string unit, out string timeString) {
      timeString = String.Empty;
      // return the value with the desired
      if (unit == "ps") {
        // The input is in µs, so ps and ns multiply. Only the micro sign form "µs" is matched
        // here; "us" is rejected.
        t *= 1000 * 1000;
      } else if (unit == "ns") {
        t *= 1000;
      } else if (unit == "\u00B5s") {
      } else if (unit == "ms") {
        // Integer division truncates toward zero, so 1500 µs gives "1 ms".
        t /= 1000;
      } else {
        return ResultTuple.CreateFailTuple("Unrecognized unit");
      }
      timeString = t.ToString() + " " + unit;

      return ResultTuple.CreateOkTuple();
    }


    // ***************** voltage

    public static long Voltage(string v, int exponent = -9) {
      long voltage;
      var res = TryConvertVoltage(v, out voltage, exponent);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return voltage;
    }

    /// <summary>
    /// Converts a voltage string ("5 µV", "+-4096mV", "-1 Voltage") into units of 10^exponent V.
    /// Stimulus amplitudes in current mode ("1nA") take the same prefixes.
    /// </summary>
    public static ResultTuple TryConvertVoltage(string v, out long voltage, int exponent = -9) {
      long factor;
      string unit;
      var split = SplitValue(v, "Voltage", out voltage, out unit, out factor);
      if (!split.IsOK()) {
        return split;
      }
      // Replacements run in order. "uV" and "uA" become micro forms first, then every "A" becomes
      // "V", so current strings such as "1nA" take the same prefixes as voltages.
      unit = unit.Replace("uV", "\u00B5V").Replace("uA", "\u00B5A").Replace("A", "V");
      if (unit == "pV") {
        // Each branch scales by 10^(unitExponent − exponent), and the cast to long truncates. With
        // the default −9, "5 µV" gives 5000. With exponent −3, "500 µV" gives 0.5, which becomes
        // 0.
        voltage = (long)(voltage * Math.Pow(10, -12 - exponent));
      } else if (unit == "nV") {
        voltage = (long)(voltage * Math.Pow(10, -9 - exponent));
      } else if (unit == "\u00B5V") {
        voltage = (long)(voltage * Math.Pow(10, -6 - exponent));
      } else if (unit == "mV") {
        voltage = (long)(voltage * Math.Pow(10, -3 - exponent));
      } else if (unit == "V" || unit == "Voltage") {
        voltage = (long)(voltage * Math.Pow(10, -exponent));
      } else {
        return ResultTuple.CreateFailTuple("Cannot convert Voltage." +
          " Voltage unit not recognized.");
      }

      // The span factor is applied last, so "+-4096mV" at exponent −9 gives 4096000000 × 2 =
      // 8192000000.
      voltage = voltage * factor;
      return ResultTuple.CreateOkTuple();
    }

    public static string Voltage(long v, int exponent = -9) {
      string voltageString;
      var res = TryConvertVoltage(v, out voltageString, exponent);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return voltageString;
    }

    public static ResultTuple TryConvertVoltage(long v, out string voltageString, int exponent = -9) {
      // normalize first
      int normalization = exponent % 3;
      
      // C# remainder keeps the sign of the dividend, so −10 % 3 is −1. In that case v is
      // multiplied by 100 and the exponent becomes −12, so the exponent is always a multiple of
      // three before the prefix search. A positive exponent is folded into v, leaving the exponent
      // at 0.
      if (normalization < 0) {
        v = v * (long)Math.Pow(10, (3 + (exponent % 3)));
        exponent -= 3 + (exponent % 3);
      } else if (exponent > 0) {
        v *= (long)Math.Pow(10, exponent);
        exponent = 0;
      }

      long voltage = v;
      int j = 0;
      // The loop divides by 1000 while exact, but never past volts. For example, v = 5000 at −9
      // becomes 5 with j = 1, which is µV.
      for (; Math.Abs(voltage) >= 1000 && j < (-exponent / 3); voltage /= 1000, ++j) {
        if (voltage % 1000 != 0) {
          break;
        }
      }
      // Orders below −12 have no prefix here and fail. Order 0 falls through to the final "V"
      // branch.
      int voltageOrderOfMag = exponent + 3 * j;
      if (voltageOrderOfMag < -12) {
        voltageString = "";
        return ResultTuple.CreateFailTuple("Voltage not defined.");
      } else if (voltageOrderOfMag == -12) {
        voltageString = (voltage).ToString() + " pV";
      } else if (voltageOrderOfMag == -9) {
        voltageString = (voltage).ToString() + " nV";
      } else if (voltageOrderOfMag == -6) {
        voltageString = (voltage).ToString() + " \u00B5V";
      } else if (voltageOrderOfMag == -3) {
        voltageString = (voltage).ToString() + " mV";
      } else {
        voltageString = (voltage).ToString() + " V";
      }

      return ResultTuple.CreateOkTuple();
    }

    public static string Voltage(long v, string unit, int exponent = -9) {
      string voltageString;
      var res = TryConvertVoltage(v, unit, out voltageString, exponent);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return voltageString;
    }

    public static ResultTuple TryConvertVoltage(long v, string unit, out string voltageString, int exponent = -9) {
      voltageString = string.Empty;
      // return the value with the desired
      if (unit == "pV") {
        // The value is rescaled to the requested unit by 10^(exponent + unitOffset), and the cast
        // truncates toward zero: 1500 at −9 asked for in µV gives "1 µV". Only the micro sign form
        // of µV is accepted.
        v = (long)(v * Math.Pow(10, exponent + 12));
        voltageString = (v).ToString() + " pV";
      } else if (unit == "nV") {
        v = (long)(v * Math.Pow(10, exponent + 9));
        voltageString = (v).ToString() + " nV";
      } else if (unit == "\u00B5V") {
        v = (long)(v * Math.Pow(10, exponent + 6));
        voltageString = (v).ToString() + " \u00B5V";
      } else if (unit == "mV") {
        v = (long)(v * Math.Pow(10, exponent + 3));
        voltageString = (v).ToString() + " mV";
      } else if (unit == "V") {
        v = (long)(v * Math.Pow(10, exponent));
        voltageString = (v).ToString() + " V";
      }
      else {
        return ResultTuple.CreateFailTuple("Unit not recognized");
      }
      return ResultTuple.CreateOkTuple();
    }


    // ***************** resistance

    public static long Resistance(string resistance) {
      long resistanceInOhm;
      var res = TryConvertResistance(resistance, out resistanceInOhm);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return resistanceInOhm;
    }

    public static ResultTuple TryConvertResistance(string resistance, out long resistanceInOhm) {
      long factor;
      string unit;
      var split = SplitValue(resistance, "Resistance", out resistanceInOhm, out unit, out factor);
      if (!split.IsOK()) {
        return split;
      }
      // The text "Ohm" is mapped to U+2126, the Ohm sign. A Greek capital omega is a different
      // character and is not matched.
      unit = unit.Replace("Ohm", "\u2126");
      if (unit == "\u2126") {
        resistanceInOhm = resistanceInOhm * factor;
      } else if (unit == "k\u2126") {
        resistanceInOhm = resistanceInOhm * (factor * 1000);
      } else {
        return ResultTuple.CreateFailTuple("Cannot convert Resistance." +
          " Resistance unit not recognized.");
      }

      return ResultTuple.CreateOkTuple();
    }

    public static string Resistance(long resistance) {
      string resistanceString;
      var res = TryConvertResistance(resistance, out resistanceString);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return resistanceString;
    }

    public static ResultTuple TryConvertResistance(long resistance, out string resistanceString) {
      // Output carries no space before the unit. Negative values also fall into this branch.
      if (resistance < 1000) {
        resistanceString = resistance.ToString() + "\u2126";
      } else if (resistance < (1000 * 1000)) {
        // Rounding is to the nearest kΩ with halves away from zero, so 1500 gives "2kΩ" and 2499
        // gives "2kΩ". Values of 1000000 and above fail.
        resistanceString = ((long)Math.Round((double)resistance / (double)1000, MidpointRounding.AwayFromZero)).ToString() + "k\u2126";
      } else {
        resistanceString = String.Empty;
        return ResultTuple.CreateFailTuple("Resistance not defined.");
      }
      return ResultTuple.CreateOkTuple();
    }

    public static string Resistance(long resistance, string unit) {
      string returnString;
      var res = TryConvertResistance(resistance, unit, out returnString);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return returnString;
    }

    public static ResultTuple TryConvertResistance(long resistance, string unit, out string resistanceString) {
      unit = unit.Replace("Ohm", "\u2126");
      // return the value with the desired
      if (unit == "\u2126") {
        resistanceString = resistance.ToString() + "\u2126";
      } else if (unit == "k\u2126") {
        // Math.Round without a mode rounds halves to even, so here 2500 gives "2kΩ" and 3500 gives
        // "4kΩ", unlike the away-from-zero rounding in the overload without a unit.
        resistanceString = ((long)Math.Round((double)resistance / (double)1000)).ToString() + "k\u2126";
      } else {
        resistanceString = String.Empty;
        return ResultTuple.CreateFailTuple("Resistance unit not recognized.");
      }
      return ResultTuple.CreateOkTuple();
    }



    // ***************** dose

    public static long Dose(string dose) {
      long doseInPicoMole;
      var res = TryConvertDose(dose, out doseInPicoMole);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return doseInPicoMole;
    }

    /// <summary>
    /// Converts a dose string ("0", "1 nM", "10 µM", "3 pmol") into pM.
    /// </summary>
    public static ResultTuple TryConvertDose(string dose, out long doseInPicoMole) {
      long factor;
      string unit;
      var split = SplitValue(dose, "Dose", out doseInPicoMole, out unit, out factor);
      if (!split.IsOK()) {
        return split;
      }
      // "mol" is mapped to "M" first, then any "u" becomes the micro sign, so "3 pmol" reads as 3
      // pM and "10 uM" as 10 µM. The span factor is not applied to doses.
      unit = unit.Replace("mol", "M").Replace("u", "\u00B5");
      if (unit == "pM" || unit == "") {
      } else if (unit == "nM") {
        doseInPicoMole = doseInPicoMole * 1000;
      } else if (unit == "\u00B5M") {
        doseInPicoMole = doseInPicoMole * 1000000;
      } else if (unit == "mM") {
        doseInPicoMole = doseInPicoMole * 1000000000;
      } else {
        return ResultTuple.CreateFailTuple("Cannot convert Dose." +
          " Dose unit not recognized.");
      }

      return ResultTuple.CreateOkTuple();
    }

    public static string Dose(long v) {
      string doseString;
      var res = TryConvertDose(v, out doseString);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return doseString;
    }

    public static ResultTuple TryConvertDose(long doseInPicoMole, out string doseString) {
      long dose = doseInPicoMole;
      int i = 0;
      // Up to three exact divisions by 1000 go from pM to mM, so i always lands in 0..3 and one
      // branch below always sets the string. For example, 5000000 becomes 5 with i = 2, giving "5
      // µM".
      for (; Math.Abs(dose) >= 1000 && i < 3; dose /= 1000, ++i) {
        if (dose % 1000 != 0)
          break;
      }
      doseString = String.Empty;
      if (i == 0)
        doseString = (dose).ToString() + " pM";
      else if (i == 1) {
        doseString = (dose).ToString() + " nM";
      } else if (i == 2) {
        doseString = (dose).ToString() + " \u00B5M";
      } else if (i == 3) {
        doseString = (dose).ToString() + " mM";
      }

      return ResultTuple.CreateOkTuple();
    }
  }
}
