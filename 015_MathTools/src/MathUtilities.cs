/*
 * Holds shared numeric limits, one process-wide random source, and small helpers for complex
 * numbers.
 */
using System;
using Branelor.MathTools.Complex;

/// <summary>
///  Class for defining global constants and helper methods.
/// </summary>
internal class MathUtilities
{
    public const double SmallEpsilon = 5E-16;
    public const double LargeLimit = 1.0E+300;
    public const double SmallLimit = 1.0E-300;

    /// <summary>
    /// A single generator is created once and shared by both random helpers.
    /// </summary>
    private static Random random = new Random();

    public static double NextRandomDouble() => random.NextDouble();

    public static int NextRandomInt(int maxValue) => random.Next(maxValue);

    public static double Squared(double a) => a * a;

    /// <summary>
    /// Returns the norm of a complex number
    /// </summary>
    public static double Magnitude(Complex z)
    {
        // Scales by the larger component so the squaring cannot overflow. For 3+4i, d is 4 and the
        // ratio is 0.75, giving 4·√1.5625 = 5.
        var num = Math.Abs(z.x);
        var num2 = Math.Abs(z.y);

        // get the larger of the two
        double d;
        double num3;

        if (num2 > num)
        {
            d = num2;
            num3 = num;
        }
        else
        {
            d = num;
            num3 = num2;
        }

        // When the smaller part is zero, the larger part is returned directly. This also covers
        // 0+0i without dividing by zero.
        if (num3 == 0.0)
        {
            return d;
        }

        var num4 = num3 / d;
        return d * Math.Sqrt(1.0 + (num4 * num4));
    }

    public static Complex Conjugate(Complex z)
    {
        return new Complex(z.x, -z.y);
    }

    public static Complex SquareComplex(Complex z)
    {
        // Expands (x+iy)² into x²−y² for the real part and 2xy for the imaginary part.
        return new Complex((z.x * z.x) - (z.y * z.y), (2.0 * z.x) * z.y);
    }
}
