/*
 * Finds a root of a scalar function inside a bracketing interval. FindZero checks the borders and
 * that the sign changes between them, then zeroInterval repeats zeroStep until the bracket shrinks
 * below tolerance. Each step keeps the root between CurrentPoint and ContraPoint and takes either
 * a half-bracket step or an interpolation step. One SolverState is shared by all steps, and the
 * ZeroFindingResult collects the root, the evaluation count and any error.
 */
using System;

namespace Branelor.MathTools.Optimization
{
    public static class UnivariateNonLinearZeroFinding
    {
        private const double dmeps = 2.22e-16;

        public static ZeroFindingResult FindZero(Func<double, double> fun, double from, double to)
        {
            var result = new ZeroFindingResult();

            // The borders must be strictly increasing, and an empty or reversed interval fails
            // before the function is evaluated.
            if (from >= to)
                return RegisterError(result, ResourceStrings.ald(31790));

            var state = new SolverState();
            state.StartPoint = from;
            state.CurrentPoint = to;
            state.StartValue = fun(state.StartPoint);
            state.CurrentValue = fun(state.CurrentPoint);

            // A NaN or infinite border value stops the search with FunctionCount still at zero.
            if (!isNumber(state.StartValue) || !isNumber(state.CurrentValue))
                return RegisterError(result, "Function values at borders not detectable");

            result.FunctionCount += 2;

            if (state.StartValue == 0)
            {
                result.Result = state.StartPoint;
                return result;
            }

            if (state.CurrentValue == 0)
            {
                result.Result = state.CurrentPoint;
                return result;
            }

            // When both ends have the same sign there is no bracket, for example f(0)=1 and
            // f(1)=2.
            if ((state.StartValue > 0) == (state.CurrentValue > 0))
                return RegisterError(result, "No zero between borders");

            zeroInterval(result, fun, state);

            return result;
        }

        private static void zeroInterval(ZeroFindingResult result, Func<double, double> fun, SolverState state)
        {
            // Seeding PreviousValue with CurrentValue makes the first shiftBorders see matching
            // signs, so ContraPoint starts at the left border.
            state.PreviousValue = state.CurrentValue;
            while (state.CurrentValue != 0 && state.StartPoint != state.CurrentPoint)
            {
                if (zeroStep(fun, state))
                    break;
                // This counts the evaluation made in setupForNextRun; a converged step breaks out
                // before evaluating, so nothing is added for it.
                result.FunctionCount++;
            }
            result.Result = state.CurrentPoint;
        }

        private static bool zeroStep(Func<double, double> fun, SolverState state)
        {
            shiftBorders(state);

            // xm is half the signed distance from the best point to the opposite bracket end; eps
            // scales with |CurrentPoint| but never drops below 4.44e-16.
            var xm = 0.5 * (state.ContraPoint - state.CurrentPoint);
            var eps = 4.44e-16 * System.Math.Max(System.Math.Abs(state.CurrentPoint), 1);
            if (valuesAreZero(state, xm, eps))
                return true;
            // The step halves the bracket when the last step was already tiny or when the older
            // point's value is no smaller than the current one.
            if ((System.Math.Abs(state.PreviousStep) < eps || System.Math.Abs(state.StartValue) <= System.Math.Abs(state.CurrentValue)))
                doGoldeneBisection(state, xm);
            else
                doLinearInterpolation(state, xm, eps);

            setupForNextRun(fun, state, eps);

            return false;
        }

        private static void setupForNextRun(Func<double, double> fun, SolverState state, double eps)
        {
            // The point being left becomes StartPoint, which the next interpolation uses as its
            // second point.
            state.StartPoint = state.CurrentPoint;
            state.StartValue = state.CurrentValue;

            // A step no larger than eps is replaced by exactly eps toward ContraPoint, so every
            // iteration evaluates a new point.
            if (Math.Abs(state.StepSize) > eps)
                state.CurrentPoint += state.StepSize;
            else if (state.CurrentPoint > state.ContraPoint)
                state.CurrentPoint -= eps;
            else
                state.CurrentPoint += eps;

            state.CurrentValue = fun(state.CurrentPoint);
        }

        private static void shiftBorders(SolverState state)
        {
            // PreviousValue is the value at ContraPoint; if the new value has the same sign, the
            // sign change lies between StartPoint and CurrentPoint, so StartPoint becomes the new
            // ContraPoint and the step memory resets to the interval width.
            var fboldaboveFc = state.CurrentValue > 0;
            var fbnewaboveFc = state.PreviousValue > 0;
            if (fboldaboveFc == fbnewaboveFc)
            {
                state.ContraPoint = state.StartPoint;
                state.PreviousValue = state.StartValue;
                state.StepSize = state.CurrentPoint - state.StartPoint;
                state.PreviousStep = state.StepSize;
            }
            // The swap keeps the smaller absolute value in CurrentPoint, and the old current point
            // becomes both StartPoint and ContraPoint.
            if (Math.Abs(state.PreviousValue) >= Math.Abs(state.CurrentValue))
                return;
            state.StartPoint = state.CurrentPoint;
            state.CurrentPoint = state.ContraPoint;
            state.ContraPoint = state.StartPoint;
            state.StartValue = state.CurrentValue;
            state.CurrentValue = state.PreviousValue;
            state.PreviousValue = state.StartValue;
        }

        private static void doLinearInterpolation(SolverState state, double xm, double eps)
        {
            // With only two distinct points this is a secant step; otherwise it is an inverse
            // quadratic fit through all three. The sign of q is folded so that p is non-negative.
            double s = state.CurrentValue / state.StartValue;
            double p, q;
            if (state.StartPoint == state.ContraPoint)
            {
                p = 2 * xm * s;
                q = 1 - s;
            }
            else
            {
                q = state.StartValue / state.PreviousValue;
                double r = state.CurrentValue / state.PreviousValue;
                p = s * (2 * xm * q * (q - r) - (state.CurrentPoint - state.StartPoint) * (r - 1));
                q = (q - 1) * (r - 1) * (s - 1);
            }
            if (p > 0)
                q = -q;
            else
                p = -p;
            // The interpolated step p/q is accepted only if it stays well inside the bracket and
            // is under half the step before last; otherwise the step is xm.
            if (2 * p < 3 * xm * q - Math.Abs(eps * q) && p < Math.Abs(0.5 * state.PreviousStep * q))
            {
                state.PreviousStep = state.StepSize;
                state.StepSize = p / q;
            }
            else
            {
                state.StepSize = xm;
                state.PreviousStep = state.StepSize;
            }
        }

        private static void doGoldeneBisection(SolverState state, double xm)
        {
            state.StepSize = xm;
            state.PreviousStep = xm;
        }

        private static bool valuesAreZero(SolverState state, double xm, double eps)
        {
            if (!((Math.Abs(xm) <= eps || state.CurrentValue == 0)))
                return false;

            return true;
        }

        private static bool isNumber(double value)
        {
            return !(double.IsNaN(value) || double.IsInfinity(value));
        }

        private static ZeroFindingResult RegisterError(ZeroFindingResult result, string message)
        {
            result.HasError = true;
            result.Message = message;
            return result;
        }

        /// <summary>
        /// CurrentPoint is the best estimate, ContraPoint the opposite bracket end with its value
        /// in PreviousValue, and StartPoint the previous estimate; StepSize and PreviousStep hold
        /// the last two steps.
        /// </summary>
        private class SolverState
        {
            public double StartPoint { get; set; }
            public double CurrentPoint { get; set; }
            public double ContraPoint { get; set; }
            public double StepSize { get; set; }
            public double PreviousStep { get; set; }
            public double StartValue { get; set; }
            public double CurrentValue { get; set; }
            public double PreviousValue { get; set; }
        }
    }
}
