/// <summary>
/// Generalized bicubic function
/// </summary>
static class CubicInterpolator
{        
    internal static double F(double A, double B, double C, double D, double t)
    {
        double t2 = t * t;

        // Coefficients make F(0) = B and F(1) = C, since a+b+c+d sums to C; A and D bend the curve
        // between them.
        double a = D - C - A + B;
        double b = A - B - a;
        double c = C - A;
        double d = B;

        return a * t * t2 + b * t2 + c * t + d;
    }
}
