using System;

namespace CaldaNor {

  public static class Convert {

    private const int somePrecisoon = -12;

    //Time
    public const long h2min = 60; // h
    public const long min2s = 60; // min

    public const long s2ns  = (long)1E9;
    public const long s2µs  = (long)1E6;
    public const long s2ms  = (long)1E3;

    public const long ms2ns = (long)1E6;
    public const long ms2µs = (long)1E3;

    public const long µs2ns = (long)1E3;
    public const long µs2DotNetTick = 10;
    public const decimal µs2sDec  = 0.000001m;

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
      decimal inputVal = Math.Abs(val);
      decimal fract = inputVal;

      int fractionExponent;
      for (fractionExponent = 0; fractionExponent != somePrecisoon; fractionExponent--) {
        if ((fract - Math.Truncate(fract)) <= 0) { break; }
        if (fractionExponent <= truncExp) { break; }

        fract = 10 * fract;
      }
      long intVal = decimal.ToInt64(fract);

      if (val >= new decimal(0, 0, 0, false, 1)) {
        return new Tuple<long, int>(intVal, fractionExponent);
      } else {
        return new Tuple<long, int>(-intVal, fractionExponent);
      }
    }

    // ************* time


    public static double GetSamplingPeriodInMicroSeconds(int sampleRate) {
      return 1E6 / sampleRate;
    }

    public static double GetSamplingPeriodInMicroSeconds(decimal sampleRate) {
      return ((double)1E6 / ((double)sampleRate));
    }

    public static long GetSamplesPerMicroSecond(decimal microSecond, int sampleRate) {
      return (long)Math.Floor(µs2sDec * microSecond * (decimal)sampleRate);
    }



    // ***************** distance

    public static int Distance(string value) {
      int resInt;
      var res = TryConvertDistance(value, out resInt);
      if (!res.IsOK()) {
        throw new System.ArgumentException(res.Message);
      }
      return resInt;
    }

    public static ResultTuple TryConvertDistance(string value, out int distance) {
      string[] splitted = value.Split(' ');
      if (splitted.Length != 2) {
        distance = 0;
        return ResultTuple.CreateFailTuple("Cannot convert Distance." +
          " The string representation has to consist of two parts.");
      }
      if (!int.TryParse(splitted[0], out distance)) {
        return ResultTuple.CreateFailTuple("Cannot convert Distance." +
          " The string representation has to consist of two parts.");
      }
      if (splitted[1] == "\u00B5m") {
      } else if (splitted[1] == "mm") {
        distance = distance * 1000;
      } else if (splitted[1] == "cm") {
        distance = distance * 10000;
      } else if (splitted[1] == "m") {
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
      if (distanceInMicrons == 0) {
        distance = distanceInMicrons + "\u00B5m";
      } else if (distanceInMicrons % 1000000 == 0) {
        distanceInMicrons /= 1000000;
        distance = distanceInMicrons + "m";
      } else {
        if (distanceInMicrons % 10000 == 0) {
          distanceInMicrons /= 10000;
          distance = distanceInMicrons + "cm";
        } else {
          if (distanceInMicrons % 1000 == 0) {
            distanceInMicrons /= 1000;
            distance = distanceInMicrons + "mm";
          } else {
            distance = distanceInMicrons + "\u00B5m";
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
      frequency = -1;
      string[] splitted = f.Split(' ');
      if (splitted.Length != 2) {
        return ResultTuple.CreateFailTuple("Cannot convert Frequency." +
          " The string representation has to consist of two parts.");
      }
      if (!int.TryParse(splitted[0], out frequency)) {
        return ResultTuple.CreateFailTuple("Cannot convert Frequency." +
          " The string representation has to consist of two parts.");
      }
      if (splitted[1] == "Hz") {
      } else if (splitted[1] == "kHz") {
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
      if (f >= 1000) {
        if (f >= 1000000) {
          return ResultTuple.CreateFailTuple("Error parsing frequency. Frequency is too high");
        }
        frequency = (f / 1000).ToString() + "kHz";
      } else {
        frequency = f.ToString() + "Hz";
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

    public static ResultTuple TryConvertTime(string t, out long time) {
      long factor = 1;
      if(t.Contains("+")) {
        t = t.Replace("+", String.Empty);
        factor = 2;
      }
      string[] splitted = t.Split(' ');
      if (splitted.Length != 2) {
        time = 0;
        return ResultTuple.CreateFailTuple("Cannot convert Time." +
          " The string representation has to consist of two parts.");
      }
      if (!long.TryParse(splitted[0], out time)) {
        return ResultTuple.CreateFailTuple("Cannot convert Time." +
          " The string representation has to consist of two parts.");
      }
      if (splitted[1] == "ps") {
        // time in pico seconds, nothing to do
      } else if (splitted[1] == "ns") {
        time = time * 1000L;
      } else if (splitted[1] == "\u00B5s") {
        time = time * 1000000L;
      } else if (splitted[1] == "ms") {
        time = time * 60000000L;
      } else if (splitted[1] == "s") {
        time = time * 3600000000L;
      } else {
        return ResultTuple.CreateFailTuple("Cannot convert Time." +
          " Time unit not recognized.");
      }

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

    public static ResultTuple TryConvertTime(long t, out string timeString) {
      long time = t;
      int i = 0;
      for (; time >= 1000 && i < 2; time /= 1000, ++i) {
        if (time % 1000 != 0)
          break;
      }
      timeString = String.Empty;
      if (i == 0) {
        timeString = (time).ToString() + "ps";
      } else if (i == 1) {
        timeString = (time).ToString() + "ns";
      } else if (i == 2) {
        i = 0;
        for (; time >= 60 && i < 3; time /= 60, ++i) {
          if (time % 60 != 0)
            break;
        }
        if (i == 0) {
          timeString = (time).ToString() + "\u00B5s";
        } else if (i == 1) {
          timeString = (time).ToString() + "ms";
        } else if (i == 2) {
          timeString = (time).ToString() + "s";
        }
      }

      return ResultTuple.CreateOkTuple();
    }

    /// <summary>
    /// Converts <paramref name="t"/> from <see cref="long"/> into a <see cref="string"/>.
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
        timeString = t.ToString() + "ps";
      } else if (unit == "ns") {
        t /= 1000;
        timeString = t.ToString() + "ns";
      } else if (unit == "\u00B5s") {
        t /= 1000 * 1000;
        timeString = t.ToString() + "\u00B5s";
      } else if (unit == "ms") {
        t /= 1000 * 1000 * 60;
        timeString = t.ToString() + "ms";
      } else {
        return ResultTuple.CreateFailTuple("Unrecognized unit");
      }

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

    public static ResultTuple TryConvertVoltage(string v, out long voltage, int exponent = -9) {
      long factor = 1;
      if (v.Contains("+")) {
        v = v.Replace("+", String.Empty);
        factor = 2;
      }
      string[] splitted = v.Split(' ');
      if (splitted.Length != 2) {
        voltage = 0;
        return ResultTuple.CreateFailTuple("Cannot convert Voltage." +
          " The string representation has to consist of two parts.");
      }
      if (!long.TryParse(splitted[0], out voltage)) {
        return ResultTuple.CreateFailTuple("Cannot convert Voltage." +
          " The string representation has to consist of two parts.");
      }
      if (splitted[1] == "pV") {
        voltage = (long)(voltage * Math.Pow(10, -12 - exponent));
      } else if (splitted[1] == "nV") {
        voltage = (long)(voltage * Math.Pow(10, -9 - exponent));
      } else if (splitted[1] == "\u00B5V") {
        voltage = (long)(voltage * Math.Pow(10, -6 - exponent));
      } else if (splitted[1] == "mV") {
        voltage = (long)(voltage * Math.Pow(10, -3 - exponent));
      } else if (splitted[1] == "V") {
        voltage = (long)(voltage * Math.Pow(10, -exponent));
      } else {
        return ResultTuple.CreateFailTuple("Cannot convert Voltage." +
          " Voltage unit not recognized.");
      }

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
      
      if (normalization < 0) {
        v = v * (long)Math.Pow(10, (3 + (exponent % 3)));
        exponent -= 3 + (exponent % 3);
      } else if (exponent > 0) {
        v *= (long)Math.Pow(10, exponent);
        exponent = 0;
      }

      long voltage = v;
      int j = 0;
      for (; Math.Abs(voltage) >= 1000 && j < (-exponent / 3); voltage /= 1000, ++j) {
        if (voltage % 1000 != 0) {
          break;
        }
      }
      int voltageOrderOfMag = exponent + 3 * j;
      if (voltageOrderOfMag < -12) {
        voltageString = "";
        return ResultTuple.CreateFailTuple("Voltage not defined.");
      } else if (voltageOrderOfMag == -12) {
        voltageString = (voltage).ToString() + "pV";
      } else if (voltageOrderOfMag == -9) {
        voltageString = (voltage).ToString() + "nV";
      } else if (voltageOrderOfMag == -6) {
        voltageString = (voltage).ToString() + "\u00B5V";
      } else if (voltageOrderOfMag == -3) {
        voltageString = (voltage).ToString() + "mV";
      } else {
        voltageString = (voltage).ToString() + "V";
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
        v = (long)(v * Math.Pow(10, exponent + 12));
        voltageString = (v).ToString() + "pV";
      } else if (unit == "nV") {
        v = (long)(v * Math.Pow(10, exponent + 9));
        voltageString = (v).ToString() + "nV";
      } else if (unit == "\u00B5V") {
        v = (long)(v * Math.Pow(10, exponent + 6));
        voltageString = (v).ToString() + "\u00B5V";
      } else if (unit == "mV") {
        v = (long)(v * Math.Pow(10, exponent + 3));
        voltageString = (v).ToString() + "mV";
      } else if (unit == "V") {
        v = (long)(v * Math.Pow(10, exponent));
        voltageString = (v).ToString() + "V";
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
      long factor = 1;
      if (resistance.Contains("+")) {
        resistance = resistance.Replace("\u2126", String.Empty);
        factor = 2;
      }
      resistance = resistance.Trim();
      string[] splitted = resistance.Split(' ');
      if (splitted.Length != 2) {
        resistanceInOhm = 0;
        return ResultTuple.CreateFailTuple("Cannot convert Resistance." +
          " The string representation has to consist of two parts.");
      }
      if (!long.TryParse(splitted[0], out resistanceInOhm)) {
        return ResultTuple.CreateFailTuple("Cannot convert Resistance." +
          " The string representation has to consist of two parts.");
      }
      if (splitted[1] == "\u2126") {
        resistanceInOhm = resistanceInOhm * factor;
      } else if (splitted[1] == "k\u2126") {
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
      if (resistance < 1000) {
        resistanceString = resistance.ToString() + "\u2126";
      } else if (resistance < (1000 * 1000)) {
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
      // return the value with the desired
      if (unit == "\u2126") {
        resistanceString = resistance.ToString() + "\u2126";
      } else if (unit == "k\u2126") {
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

    public static ResultTuple TryConvertDose(string dose, out long doseInPicoMole) {
      string[] splitted = dose.Split(' ');
      if (splitted.Length != 2) {
        doseInPicoMole = 0;
        return ResultTuple.CreateFailTuple("Cannot convert Dose." +
          " The string representation has to consist of two parts.");
      }
      if (!long.TryParse(splitted[0], out doseInPicoMole)) {
        return ResultTuple.CreateFailTuple("Cannot convert Dose." +
          " The string representation has to consist of two parts.");
      }
      if (splitted[1] == "pmol") {
      } else if (splitted[1] == "nmol") {
        doseInPicoMole = doseInPicoMole * 1000;
      } else if (splitted[1] == "µmol") {
        doseInPicoMole = doseInPicoMole * 1000000;
      } else if (splitted[1] == "mmol") {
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
      for (; Math.Abs(dose) >= 1000 && i < 3; dose /= 1000, ++i) {
        if (dose % 1000 != 0)
          break;
      }
      doseString = String.Empty;
      if (i == 0)
        doseString = (dose).ToString() + "pmol";
      else if (i == 1) {
        doseString = (dose).ToString() + "nmol";
      } else if (i == 2) {
        doseString = (dose).ToString() + "\u00B5mol";
      } else if (i == 3) {
        doseString = (dose).ToString() + "mmol";
      }

      return ResultTuple.CreateOkTuple();
    }
  }
}
