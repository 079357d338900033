/*
 * Computes modulation transfer function data from a rectangular ROI of pixel values whose
 * dimensions come from IdInlineProcessing. Calculate_MTF drives the pipeline: Calculate_ESF
 * reshapes the flat pixel array into rows, and adjacent-column differences turn each row into a
 * line spread. AverageVector then averages the rows into one vector, and FftConversion returns its
 * normalized spectrum magnitudes through the recursive Fft and the nested Complex type.
 * CalculatePosMax separately estimates a sub-pixel position of the largest step in every row. The
 * latest LSF and MTF vectors are kept in static fields shared by all callers.
 */
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.Sdk.Devices.Id.Business;
public class MtfCalculations
{
    /// <summary>
    /// Overwritten by every Calculate_MTF call, so they hold only the most recent result and are
    /// shared across threads.
    /// </summary>
    private static double[] _lsfVector;
    private static double[] _mtfVector;

    /// <summary>
    ///  Calculate the ESF vector.
    /// </summary>
    /// <param name="inputData"> The input data. </param>
    /// <returns> The ESF vector. </returns>
    public static double[,] Calculate_ESF(int[] inputData)
    {
        // Row-major unpacking: element (r, c) comes from index c + r * RoiWidth, so with a width
        // of 4 the pixel at row 2, column 1 is inputData[9]. inputData needs at least RoiHeight *
        // RoiWidth entries, or an IndexOutOfRangeException is thrown.
        var inputArray = new double[IdInlineProcessing.RoiHeight, IdInlineProcessing.RoiWidth];

        for (var rows = 0;
             rows < IdInlineProcessing.RoiHeight;
             rows++)
        {
            for (var cols = 0;
                 cols < IdInlineProcessing.RoiWidth;
                 cols++)
            {
                inputArray[rows, cols] = inputData[cols + (rows * IdInlineProcessing.RoiWidth)];
            }
        }

        return inputArray;
    }

    /// <summary>
    ///  Calculate the MTF vector.
    /// </summary>
    /// <param name="inputData"> The input data. </param>
    /// <returns> The MTF vector. </returns>
    public static double[] Calculate_MTF(int[] inputData)
    {
        var inputArray = Calculate_ESF(inputData);
        var intermediate = new double[IdInlineProcessing.RoiHeight, IdInlineProcessing.RoiWidth];

        for (var rows = 0;
             rows < IdInlineProcessing.RoiHeight;
             rows++)
        {
            // Each row is differentiated. The last column has no right neighbour and stays 0, so a
            // row 10, 10, 50, 50 becomes 0, 40, 0, 0.
            for (var cols = 0;
                 cols < IdInlineProcessing.RoiWidth -
                 1;
                 cols++)
            {
                intermediate[rows, cols] = inputArray[rows, cols + 1] - inputArray[rows, cols];
            }
        }

        // Averages the differentiated rows into the LSF, then transforms that single vector.
        _lsfVector = AverageVector(intermediate);
        _mtfVector = FftConversion(_lsfVector);

        return _mtfVector;
    }

    /// <summary>
    ///  Calculates the peak position for each row of the image data.
    /// </summary>
    /// <param name="inputData"> Input ROI data. </param>
    /// <returns> A double, containing info about the peak position in the image data. </returns>
    public static double[] CalculatePosMax(double[,] inputData)
    {
        int j;
        // Same adjacent differencing as Calculate_MTF, applied to an already reshaped matrix. The
        // final column again stays 0.
        var intermediate = new double[IdInlineProcessing.RoiHeight, IdInlineProcessing.RoiWidth];
        for (var rows = 0;
             rows < IdInlineProcessing.RoiHeight;
             rows++)
        {
            for (j = 0;
                 j < IdInlineProcessing.RoiWidth - 1;
                 j++)
            {
                intermediate[rows, j] = inputData[rows, j + 1] - inputData[rows, j];
            }
        }

        var position = new double[IdInlineProcessing.RoiHeight];

        try
        {
            for (var i = 0;
                 i < IdInlineProcessing.RoiHeight;
                 i++)
            {
                // maxima holds one plus the index of the best difference seen so far, starting at
                // index 0. The <= test moves ties to the later column, so differences 3, 7, 7, 2
                // end with maxima 3.
                var maxima = 1;
                for (j = 0;
                     j < IdInlineProcessing.RoiWidth - 1;
                     j++)
                {
                    if (intermediate[i, maxima - 1] < intermediate[i, j] || intermediate[i, maxima - 1] == intermediate[i, j])
                    {
                        maxima = j + 1;
                    }
                }

                // Clamping to [20, RoiWidth - 20] keeps both 20-wide windows below inside the row.
                // The upper window then reaches at most column RoiWidth - 1.
                if (maxima > IdInlineProcessing.RoiWidth - 20)
                {
                    maxima = IdInlineProcessing.RoiWidth - 20;
                }

                if (maxima < 20)
                {
                    maxima = 20;
                }

                // sum1 totals the 20 differences just left of maxima, and sum2 totals the 20
                // starting at it. Both are divided by the same numberOfElements, so that divisor
                // cancels in the ratio below.
                var numberOfElements = 6;
                var sum1 = 0.0;
                for (j = maxima - 20;
                     j < maxima;
                     j++)
                {
                    sum1 += intermediate[i, j];
                }

                sum1 /= numberOfElements;

                var sum2 = 0.0;
                for (j = maxima;
                     j < maxima + 20;
                     j++)
                {
                    sum2 += intermediate[i, j];
                }

                sum2 /= numberOfElements;

                // Shifts maxima by the left/right imbalance: equal sums give maxima itself, sum2 =
                // 0 gives maxima - 1, and sum1 = 0 gives maxima + 1. When sum1 + sum2 is 0 the
                // result is NaN or infinite, and the integer maxima is used instead.
                var temp = maxima - ((sum1 - sum2) / (sum1 + sum2));
                if (!double.IsInfinity(temp) && !double.IsNaN(temp))
                {
                    position[i] = temp;
                }
                else
                {
                    position[i] = maxima;
                }
            }
        }
        catch (Exception e)
        {
            // Any exception is logged and swallowed, and rows not yet processed keep position 0.
            RLog.Error(
                e,
                "Error in MTF calculation.");
        }

        return position;
    }

    /// <summary>
    ///  Average the array.
    /// </summary>
    /// <param name="inputArray"> The input array. </param>
    /// <returns> The averaged vector. </returns>
    public static double[] AverageVector(double[,] inputArray)
    {
        // Only the first SampleSize columns are averaged, so SampleSize must not exceed RoiWidth.
        // A column holding 2, 4 and 6 over three rows yields 4.
        var array = new double[IdInlineProcessing.SampleSize];

        for (var i = 0;
             i < IdInlineProcessing.SampleSize;
             i++)
        {
            var lsfVec = 0.0;

            for (var j = 0;
                 j < IdInlineProcessing.RoiHeight;
                 j++)
            {
                lsfVec += inputArray[j, i];
            }

            lsfVec /= IdInlineProcessing.RoiHeight;

            array[i] = lsfVec;
        }

        return array;
    }

    /// <summary>
    ///  Convert the vector to FFT.
    /// </summary>
    /// <param name="vector"> The vector. </param>
    /// <returns> The FFT. </returns>
    public static double[] FftConversion(double[] vector)
    {
        // Only the first half of the bins is kept, by integer division: 8 samples give 4 results
        // and 7 give 3.
        var numSamples = vector.Length;
        var numResults = vector.Length / 2;
        var carray = new Complex[numSamples];
        var ctemp = new Complex[numSamples];
        var resultArray = new double[numResults];

        for (var i = 0;
             i < numSamples;
             i++)
        {
            carray[i] = new Complex(
                vector[i],
                0.0);
        }

        ctemp = Fft(carray);

        for (var i = 0;
             i < numResults;
             i++)
        {
            // Magnitudes are scaled by the zero-frequency magnitude, so resultArray[0] becomes 1
            // when that magnitude is nonzero. An all-zero vector gives 0/0 and NaN throughout.
            resultArray[i] = ctemp[i].Abs() / ctemp[0].Abs();
        }

        // A vector shorter than 2 leaves resultArray empty, and this read throws
        // IndexOutOfRangeException.
        var max = resultArray[0];
        for (var i = 0;
             i < numResults;
             i++)
        {
            resultArray[i] /= max;
        }

        return resultArray;
    }

    /// <summary>
    ///  Implementation of FFT algorithm.
    /// </summary>
    /// <param name="x"> The input array. </param>
    /// <returns> Output of FFT. </returns>
    public static Complex[] Fft(Complex[] x)
    {
        // Recursive radix-2 transform: it splits the input into even- and odd-indexed halves,
        // transforms each, and combines them with twiddle factors e^(-2πij/n). The input length
        // should be a power of two so every level splits evenly.
        var n = x.Length;
        var y = new Complex[n];

        // base case
        if (n == 1)
        {
            y[0] = x[0];
            return y;
        }

        // radix 2 Cooley Tukey
        if (n % 2 != 0)
        {
            Console.WriteLine("error");
        }

        var even = new Complex[n / 2];
        for (var j = 0;
             j < n / 2;
             j++)
        {
            even[j] = x[2 * j];
        }

        Complex[] q = Fft(even), odd;

        var odd1 = new Complex[n / 2];
        for (var j = 0;
             j < n / 2;
             j++)
        {
            odd1[j] = x[(2 * j) + 1];
        }

        odd = Fft(odd1);

        // combine
        for (var j = 0;
             j < n / 2;
             j++)
        {
            // For n = 2 and j = 0 the twiddle is 1, giving y[0] = x[0] + x[1] and y[1] = x[0] -
            // x[1].
            var kth = -2 * j * Math.PI / n;
            var wk = new Complex(
                Math.Cos(kth),
                Math.Sin(kth));
            y[j] = q[j].Plus(wk.Times(odd[j]));
            y[j + (n / 2)] = q[j].Minus(wk.Times(odd[j]));
        }

        return y;
    }

    /// <summary>
    /// Immutable complex number: every operation returns a new instance and leaves both operands
    /// unchanged.
    /// </summary>
    public class Complex
    {
        private readonly double _imaginaryPart;

        private readonly double _realPart;

        public Complex(
            double real,
            double imag)
        {
            this._realPart = real;
            this._imaginaryPart = imag;
        }

        /// <summary>
        /// Declared with new, so it hides object.ToString and runs only when called through a
        /// Complex-typed reference.
        /// </summary>
        public new string ToString()
        {
            return this._realPart + " + " + this._imaginaryPart + "i";
        }

        public Complex Plus(Complex b)
        {
            var a = this;
            var real = a._realPart + b._realPart;
            var imag = a._imaginaryPart + b._imaginaryPart;
            return new Complex(
                real,
                imag);
        }

        public Complex Minus(Complex b)
        {
            var a = this;
            var real = a._realPart - b._realPart;
            var imag = a._imaginaryPart - b._imaginaryPart;
            return new Complex(
                real,
                imag);
        }

        public Complex Times(Complex b)
        {
            var a = this;
            // (a + bi)(c + di) = (ac - bd) + (ad + bc)i; for example, (1 + 2i)(3 + 4i) gives -5 +
            // 10i.
            var real = (a._realPart * b._realPart) - (a._imaginaryPart * b._imaginaryPart);
            var imaginary = (a._realPart * b._imaginaryPart) + (a._imaginaryPart * b._realPart);

            return new Complex(
                real,
                imaginary);
        }

        /// <summary>
        /// Euclidean magnitude: 3 + 4i gives 5.
        /// </summary>
        public double Abs()
        {
            return Math.Sqrt(
                (this._realPart * this._realPart) + (this._imaginaryPart * this._imaginaryPart));
        }
    }
}
