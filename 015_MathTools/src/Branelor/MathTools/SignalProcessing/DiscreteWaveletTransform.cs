namespace Branelor.MathTools.SignalProcessing {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MathNetHelpers;
    using MathNet.Numerics.LinearAlgebra;

    using Complex = System.Numerics.Complex;

    /// <summary>
    /// Compute the Discrete Wavelet Transform (DWT) and its inverse transform
    /// for given input.
    /// </summary>
    public class DiscreteWaveletTransform {
        /// <summary>
        /// An enum describing the type of wavelet transform used when computing
        /// the DWT.
        /// </summary>
        public enum Type
        {
            Haar,
            Daub4,
            Daub6,      //!< @brief Daubechies 6-tap wavelet.
            Daub8,      //!< @brief Daubechies 8-tap wavelet.
        };

        public enum SignalLengthPreconditioning {
            /// <summary>
            /// Add zeros to the end of the signal until the signal
            /// has sufficient legth for the decomposition level.
            /// </summary>
            ZeroPadding,
            /// <summary>
            /// Add the last signal value to the end signal until the signal has sufficieint length.
            /// </summary>
            LastValuePadding
        }

        /// <summary>
        /// A store of DWT scaling coefficients.
        /// </summary>
        /// A dictionary to store the (scaling) coefficients of different types of
        /// Discrete Wavelet Transform. Keys are the enum variants from the nested
        /// Type enum.
        public static Dictionary<Type, double[]> DwtScalingCoefficients =
            new Dictionary<Type, double[]> {
                {Type.Haar, new[] { 0.7071067811865475,  0.7071067811865475} },
                {Type.Daub4, new[]{0.482962913145,
                                0.836516303738,
                                0.224143868042,
                                -0.129409522551} },
                {Type.Daub6, new[]{0.33267055295,
                                0.806891509311,
                                0.459877502118,
                                -0.13501102001,
                                -0.085441273882,
                                0.035226291882} },
                {Type.Daub8, new[]{0.230377813309,
                                0.714846570553,
                                0.63088076793,
                                -0.027983769417,
                                -0.187034811719,
                                0.030841381836,
                                0.032883011667,
                                -0.010597401785} },
            };

        public static (double[] scalingCoeff, double[] waveletCoeff) GetScalingAndWaveletCoefficients(Type waveletType) {
            var scalingCoeff = DwtScalingCoefficients[waveletType];
            var waveletCoeff = DwtScalingCoefficients[waveletType].Reverse().Select((c, i) => (i % 2 != 0) ? -c : c).ToArray();
            return (scalingCoeff, waveletCoeff);
        }

        /// <summary>
        /// Scaling and wavelet coefficients of the given wavelet type as row vectors.
        /// </summary>
        private static (Vector<Double> C, Vector<Double> D) GetForegroundAndBackground(Type waveletType) {
            var C = DwtScalingCoefficients[waveletType].ToVector();
            var D = DwtScalingCoefficients[waveletType]
                .Reverse()
                .Select((c, i) => (i % 2 != 0) ? -c : c)
                .ToArray()
                .ToVector();
            return (C, D);
        }

        /// <summary>
        /// Backend for both forward transforms.
        ///
        /// Computes the requested number of decomposition levels of a signal
        /// whose length is 2^levels, using circular padding at the edges.
        /// </summary>
        /// <param name="signal">Signal of length 2^levels</param>
        /// <param name="waveletType"></param>
        /// <param name="levels">log_2 of the signal length</param>
        /// <param name="decompLevel">Levels of decomposition to compute</param>
        private static Result ForwardBackend(double[] signal, Type waveletType, int levels, int decompLevel) {
            var (C, D) = GetForegroundAndBackground(waveletType);
            int coefficientsLength = signal.Length - (1 << (levels - decompLevel));
            var correlationResult = MathNet.Numerics.LinearAlgebra.CreateVector.Dense<double>(signal.Length + coefficientsLength);
            var newC = MathNet.Numerics.LinearAlgebra.CreateVector.Dense<double>(coefficientsLength);
            correlationResult.SetSubVector(0, signal.Length, signal.ToVector());

            int current_n = signal.Length;
            int readOffset = 0;
            int detailOffset = 0;
            int writeOffset = readOffset + current_n;
            for (int l = 0; l < decompLevel; ++l) {
                // wave correlation between scale and wavelet coefficients,
                // allowing wrap around, downsampled by two.
                for (int temp_n = 0, i = 0; temp_n < current_n; temp_n += 2, ++i) {
                    for (int j = 0; j < C.Count; ++j) {
                        /* We use circular padding to update */
                        correlationResult[writeOffset + i] += C[j] * correlationResult[readOffset + (j + temp_n) % current_n];
                        newC[detailOffset + i] += D[j] * correlationResult[readOffset + (j + temp_n) % current_n];
                    }
                }

                readOffset = writeOffset;
                current_n >>= 1;
                writeOffset = readOffset + current_n;
                detailOffset += current_n;
            }
            return new Result(waveletType, correlationResult.SubVector(signal.Length, coefficientsLength), newC, decompLevel, current_n);
        }


        /// <summary>
        /// A structure to store the results of the DWT decomposition.
        /// </summary>
        public class Result {
            public DiscreteWaveletTransform.Type WaveletType {
                get {
                    return waveletType;
                }
            }

            public int Levels {
                get {
                    return levels;
                }
            }

            public int SignalLength {
                get {
                    return numberOfLastLevelCoefficients << Levels;
                }
            }

            /// <summary>
            /// The coarsest approximation followed by the detail coefficients
            /// of every level, from the coarsest to the finest.
            /// </summary>
            public double[] Decomposition {
                get {
                    var concatenatedVec = MathNet.Numerics.LinearAlgebra.CreateVector.Dense<Double>(hiddenCoefficients.Count + numberOfLastLevelCoefficients);
                    var temp = GetLevelVector(levelCoefficients, 0);
                    int offset = 0;
                    concatenatedVec.SetSubVector(0, temp.Count, temp);
                    offset = temp.Count;
                    for (int i = 0; i < Levels; ++i) {
                        temp = GetLevelVector(hiddenCoefficients, i);
                        concatenatedVec.SetSubVector(offset, temp.Count, temp);
                        offset += temp.Count;
                    }

                    return concatenatedVec.ToArray();
                }
            }

            public Result(Type waveletType, Vector<Double> approximations, Vector<Double> details, int levels, int numberOfLastLevelCoefficients) {
                this.waveletType = waveletType;
                this.levels = levels;
                this.levelCoefficients = approximations;
                this.hiddenCoefficients = details;
                this.numberOfLastLevelCoefficients = numberOfLastLevelCoefficients;
            }

            private int GetConcatenatedVectorLength() {
                return (int)((1L << Levels) * levelCoefficients.Count / ((1L << Levels) - 1L));
            }

            private Vector<double> GetLevelVector(Vector<Double> coeffLevelConcat, int level) {
                if (level >= Levels || level < 0) {
                    throw new ArgumentOutOfRangeException(String.Format("Requesting level {0} from DWT Result with {1} levels.",
                                                                        level, Levels - 1));
                }

                var itemsInLevel = numberOfLastLevelCoefficients << level;
                var offset = coeffLevelConcat.Count - ((1 << level + 1) - 1) * numberOfLastLevelCoefficients;
                return coeffLevelConcat.SubVector(offset, itemsInLevel);

            }

            /// <summary>
            /// Detail (wavelet) coefficients of the given level.
            /// </summary>
            /// <param name="level">The decomposition level</param>
            /// <exception>
            /// ArgumentOutOfRangeException when level too great.
            /// </exception>
            public double[] DetailCoefficients(int level) => GetLevelVector(hiddenCoefficients, level).ToArray();

            /// <summary>
            /// Approximation (scaling) coefficients of the given level.
            /// </summary>
            /// <param name="level">The decomposition level</param>
            public double[] ApproximationCoefficients(int level) => GetLevelVector(levelCoefficients, level).ToArray();

            private readonly Vector<Double> levelCoefficients;
            private readonly Vector<Double> hiddenCoefficients;
            private int numberOfLastLevelCoefficients;
            private readonly DiscreteWaveletTransform.Type waveletType;
            private readonly int levels;
        }

        /// <summary>
        /// For given DWT Type compute levels numbers such an array representation
        /// of the transform will consume exactly 2^l items. The signal length
        /// has to be a power of two.
        /// </summary>
        public static Result ForwardPowerOfTwo(double[] signal, Type waveletType, int? decompLevel = null) {
            int levels = (int)System.Math.Log(signal.Length, (double)2);
            var log2Rounded = 1 << levels;

            if (log2Rounded != signal.Length) {
                throw new ArgumentOutOfRangeException(String.Format("Given signal length {0} is not 2^x. I cannot unambigously compute the order of decompisition, please provide one yourself.", 
                                                                    signal.Length));
            }

            int usedDecompLevel = levels;
            if (decompLevel.HasValue) {
                usedDecompLevel = decompLevel.Value;
            }

            if (decompLevel.HasValue && (decompLevel.Value <= 0 || decompLevel.Value > levels)) {
                throw new ArgumentOutOfRangeException(String.Format("Given decomposition level {0} parameter is too high (log_2 (signal.Length) is {1})", decompLevel, levels));
            }

            return ForwardBackend(signal, waveletType, levels, usedDecompLevel);
        }

        /// <summary>
        /// Obtain Discrete Wavelet Transform of the input signal.
        /// </summary>
        public static Result Forward(double[] signal, Type waveletType,
                                     SignalLengthPreconditioning preCond = SignalLengthPreconditioning.ZeroPadding,
                                     int? decompLevel = null) {
            // Copy only upwards the cieling. Copy previous element to pad if neccessary.

            int levels = (int)System.Math.Ceiling(System.Math.Log(signal.Length, (double)2));
            var log2Rounded = 1 << levels;

            var paddedSignal = signal;

            // Do some padding if needed.
            if (signal.Length < log2Rounded) {
                paddedSignal = new double[log2Rounded];
                Array.Copy(signal, paddedSignal, length: signal.Length);

                double valueToPad = 0;
                if (preCond == SignalLengthPreconditioning.LastValuePadding) {
                    valueToPad = signal[signal.Length - 1];
                }

                for (var padded = signal.Length; 
                         padded < paddedSignal.Length; 
                         ++padded) {
                    paddedSignal[padded] = valueToPad;
                }
            }

            int usedDecompLevel = levels;
            if (decompLevel.HasValue) {
                usedDecompLevel = decompLevel.Value;
            }

            if (decompLevel.HasValue && (decompLevel.Value <= 0 || decompLevel.Value > levels)) {
                throw new ArgumentOutOfRangeException(String.Format("Given decomposition level {0} parameter is too high (log_2 (signal.Length) is {1})", decompLevel, levels));
            }

            return ForwardBackend(paddedSignal, waveletType, levels, usedDecompLevel);
        }

        public static double[] Backward(Result dwt) {
            var (C, D) = GetForegroundAndBackground(dwt.WaveletType);

            var temp_C_backup = MathNet.Numerics.LinearAlgebra.CreateVector.Dense<double>(dwt.SignalLength);

            // Coefficients of the finest level
            var a = dwt.ApproximationCoefficients(dwt.Levels - 1).ToVector();
            var d = dwt.DetailCoefficients(dwt.Levels - 1).ToVector();

            // filter and sum
            for (int i = 0; i < a.Count; i++) {
                for (int j = 0; j < C.Count; ++j) {
                    temp_C_backup[(2 * i + j) % temp_C_backup.Count] +=
                        C[j] * a[i];
                    temp_C_backup[(2 * i + j) % temp_C_backup.Count] +=
                        D[j] * d[i];
                }
            }

            return temp_C_backup.AsArray();
        }

        public static double[] BackwardDecomposition(double[] decomposition, Type wtType, int decompLevel) {
            int levels = (int)Math.Log(decomposition.Length, (double)2);
            if (decomposition.Length != 1 << levels) {
                throw new ArgumentOutOfRangeException(string.Format("Decomposition length {0} is not 2^j", decomposition.Length));
            }

            if (decompLevel <= 0 || decompLevel > levels) {
                throw new ArgumentOutOfRangeException(string.Format("Given param decompLevel {0} should be less than or equal to &2^{1}", decompLevel, levels));
            }

            Vector<double> coarseLevel = decomposition.ToVector();
            var (C, D) = GetForegroundAndBackground(wtType);

            int coarseLevelLength = decomposition.Length >> decompLevel;
            Vector<double> currentLevel = coarseLevel.SubVector(0, coarseLevelLength);
            for (int level = 0; level < decompLevel; ++level) {
                int hiddenLength = coarseLevelLength << level;
                var a = currentLevel;
                var d = coarseLevel.SubVector(hiddenLength, hiddenLength);
                currentLevel = CreateVector.Dense<double>(hiddenLength << 1);

                for (int i = 0; i < hiddenLength; i++) {
                    for (int j = 0; j < C.Count; ++j) {
                        currentLevel[(2 * i + j) % currentLevel.Count] +=
                            C[j] * a[i];
                        currentLevel[(2 * i + j) % currentLevel.Count] +=
                            D[j] * d[i];
                    }
                }
            }
            return currentLevel.AsArray();
        }
    }
}
