using System;

namespace Branelor.CardioTools
{
    /// <summary>
    /// This class provides static functions for QT correction which can be used as reference or as standalone object/function.
    /// </summary>
    public static class QTCorrection
    {
        private static double CorrectBazett(double x, double y)
        {
            return x / Math.Sqrt(y);
        }

        private static double CorrectFramingham(double x, double y)
        {
            return x + 0.154 * (1.0 - y);
        }
        private static double CorrectFridericia(double x, double y)
        {
            return x / Math.Pow(y, 1.0 / 3.0);
        }

        private static double CorrectHodge(double x, double y)
        {
            return x + 0.105 * (1.0 / y - 1.0);
        }

        /// <summary>
        /// NOTE: The QT Interval must be passed as time [microseconds] and the mean IBI must be passed as time [microseconds] too. The output is a value for the corrected QT Interval in the unit defined by the QT Correction Nethod.
        /// </summary>
        public static double CorrectQT(long qtInterval, double meanIBI, enQTCorrectionProcedure qtCorrectionProcedure)
        {
            switch (qtCorrectionProcedure)
            {
                case enQTCorrectionProcedure.Bazett:
                    return QTCorrection.CorrectBazett((double)qtInterval / 1000000.0, meanIBI / 1000000.0);
                case enQTCorrectionProcedure.Framingham:
                    return QTCorrection.CorrectFramingham((double)qtInterval / 1000000.0, meanIBI / 1000000.0);
                case enQTCorrectionProcedure.Fridericia:
                    return QTCorrection.CorrectFridericia((double)qtInterval / 1000000.0, meanIBI / 1000000.0);
                case enQTCorrectionProcedure.Hodge:
                    return QTCorrection.CorrectHodge((double)qtInterval / 1000000.0, meanIBI / 1000000.0);
                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// This function delivers the string for the output unit of the QT correction output based on the selected correction methed.
        /// </summary>
        /// <param name="qtCorrectionProcedure">Type of procedure used for the QT correction</param>
        public static string GetOutputUnit(enQTCorrectionProcedure qtCorrectionProcedure)
        {
            switch (qtCorrectionProcedure)
            {
                case enQTCorrectionProcedure.Bazett:
                    return "QTc[s]";
                case enQTCorrectionProcedure.Framingham:
                    return "QTc[s]";
                case enQTCorrectionProcedure.Fridericia:
                    return "QT/RR^0.33";
                case enQTCorrectionProcedure.Hodge:
                    return "QTc[s]";
                default:
                    return "";
            }
        }
    }
}
