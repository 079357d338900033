/*
 * Computes per-ROI image metrics for an inline measurement from camera frames, reading and writing
 * static buffers held on IdInlineProcessing. GatherRoiData cuts each ROI out of the row-major
 * frame, brings it to a common layout, and derives ESF, MTF and per-row edge positions from it.
 * GatherTransmissionData cuts out the transmission ROIs and one measurement area. The later calls
 * turn these buffers into sharpness, haze, waviness and transmission percentages, comparing them
 * with tare data. The tare data has to exist before a measurement pass, and per-image results are
 * indexed by imageCount and then by ROI.
 */
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Business.Errors;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    public static class IdInlineCalculations
    {
        /// <summary>
        /// Scratch state for CalculateSharpness and its helpers: it rebuilds _idFunction and
        /// _xValues and then sets the bounds, in that order, under _sharpnessLock, because the
        /// per-ROI Parallel.For in CalculateSharpnessAndHazePercentages calls it from several
        /// threads at once.
        /// </summary>
        private static double[] _idFunction = Array.Empty<double>();

        private static double[] _xValues = Array.Empty<double>();

        /// <summary>
        /// The half-open index window [_lowerBoundIndex, _upperBoundIndex) that
        /// CalculateSharpnessPercentage sums over. FindRangeOfIdData only overwrites a bound when
        /// it finds a qualifying x value, so otherwise the bound keeps its earlier value (0 at
        /// start).
        /// </summary>
        private static int _lowerBoundIndex, _upperBoundIndex;

        private static readonly object _sharpnessLock = new object();

        /// <summary>
        /// This method is used to gather the Roi data from the measurement buffer
        /// </summary>
        public static void GatherRoiData(int[] inputBuffer, int imageCount, IdtxDevice currentDevice)
        {
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiRawData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiEsfData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiMtfData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiSharpnessData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(currentDevice.RoiLocations);
            try
            {
                // Each ROI buffer is flat and holds RoiHeight groups of RoiWidth values.
                int roiDataSize = IdInlineProcessing.RoiWidth * IdInlineProcessing.RoiHeight;
                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiCount =>
                {
                    int counter = 0;
                    int count = 0;
                    IdInlineProcessing.RoiRawData![roiCount] = new int[roiDataSize];
                    // RoiLocations[roi] holds [x, y, code], and the code picks how the pixels are
                    // read. All four branches fill the buffer with the same RoiHeight-by-RoiWidth
                    // count of values.
                    if (currentDevice.RoiLocations[roiCount][2] == 1)
                    {
                        // Code 1 copies RoiHeight rows of RoiWidth pixels starting at (x, y). The
                        // frame is row-major, so column c of row r sits at r*CameraWidth + c; with
                        // CameraWidth 1000, x 200 and y 50, the first row is copied from index
                        // 50200.
                        for (int i = currentDevice.RoiLocations[roiCount][1]; i < currentDevice.RoiLocations[roiCount][1] + IdInlineProcessing.RoiHeight; i++)
                        {
                            Array.Copy(inputBuffer, (i * IdInlineProcessing.CameraWidth + currentDevice.RoiLocations[roiCount][0]), IdInlineProcessing.RoiRawData[roiCount], IdInlineProcessing.RoiWidth * count, IdInlineProcessing.RoiWidth);
                            count++;
                        }
                        return;
                    }
                    else if (currentDevice.RoiLocations[roiCount][2] == 2)
                    {
                        // Code 2 starts each row RoiWidth pixels left of x. Reversing the whole
                        // flat buffer afterwards flips the ROI both left-right and top-bottom.
                        for (int i = currentDevice.RoiLocations[roiCount][1]; i < currentDevice.RoiLocations[roiCount][1] + IdInlineProcessing.RoiHeight; i++)
                        {
                            Array.Copy(inputBuffer, (i * IdInlineProcessing.CameraWidth + currentDevice.RoiLocations[roiCount][0] - IdInlineProcessing.RoiWidth), IdInlineProcessing.RoiRawData[roiCount], IdInlineProcessing.RoiWidth * count, IdInlineProcessing.RoiWidth);
                            count++;
                        }
                        Array.Reverse(IdInlineProcessing.RoiRawData[roiCount]);
                        return;
                    }
                    else if (currentDevice.RoiLocations[roiCount][2] == 3)
                    {
                        // Code 3 walks columns leftwards from x and reads each column downwards
                        // from y over RoiWidth rows, so image columns become buffer rows.
                        for (int col = currentDevice.RoiLocations[roiCount][0]; col > currentDevice.RoiLocations[roiCount][0] - IdInlineProcessing.RoiHeight; col--)
                        {
                            for (int j = currentDevice.RoiLocations[roiCount][1]; j < currentDevice.RoiLocations[roiCount][1] + IdInlineProcessing.RoiWidth; j++)
                            {
                                IdInlineProcessing.RoiRawData[roiCount].SetValue(inputBuffer[(j * IdInlineProcessing.CameraWidth) + col], counter);
                                counter++;
                            }
                        }
                        return;
                    }
                    else if (currentDevice.RoiLocations[roiCount][2] == 4)
                    {
                        // Code 4 walks columns rightwards from x and reads each column upwards
                        // from y.
                        for (int col = currentDevice.RoiLocations[roiCount][0]; col < currentDevice.RoiLocations[roiCount][0] + IdInlineProcessing.RoiHeight; col++)
                        {
                            for (int j = currentDevice.RoiLocations[roiCount][1]; j > currentDevice.RoiLocations[roiCount][1] - IdInlineProcessing.RoiWidth; j--)
                            {
                                IdInlineProcessing.RoiRawData[roiCount].SetValue(inputBuffer[(j * IdInlineProcessing.CameraWidth) + col], counter);
                                counter++;
                            }
                        }
                    }
                });

                // ESF and MTF both come from the raw ROI, so this loop needs the extraction loop
                // above to have finished.
                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiCount =>
                {
                    IdInlineProcessing.RoiEsfData![roiCount] = MtfCalculations.Calculate_ESF(IdInlineProcessing.RoiRawData[roiCount]);
                    IdInlineProcessing.RoiMtfData![roiCount] = MtfCalculations.Calculate_MTF(IdInlineProcessing.RoiRawData[roiCount]);
                });

                // Files the current MTF set under this image's index, where
                // CalculateSharpnessAndHazePercentages later reads it.
                IdInlineProcessing.RoiSharpnessData![imageCount] = IdInlineProcessing.RoiMtfData;

                // RoiPosMaxData is replaced on every call, so it holds only the latest image's
                // edge positions; Calculate_Waviness reads it.
                IdInlineProcessing.RoiPosMaxData = new double[IdInlineProcessing.NumberOfIdRois][];
                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiCount =>
                {
                    IdInlineProcessing.RoiPosMaxData[roiCount] = MtfCalculations.CalculatePosMax(IdInlineProcessing.RoiEsfData[roiCount]);
                });

                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiCount =>
                {
                    // Replaces outliers more than 50 from the mean. The test uses avgPos, fixed
                    // before the loop, while the replacement value is recomputed from the array as
                    // modified so far. For [0, 0, 0, 120] the mean is 30, the band is -20 to 80,
                    // and 120 becomes 30.
                    double avgPos = IdInlineProcessing.RoiPosMaxData[roiCount].Average();
                    for (int i = 0; i < IdInlineProcessing.RoiPosMaxData[roiCount].Length; i++)
                    {
                        if (IdInlineProcessing.RoiPosMaxData[roiCount][i] > avgPos + 50.0 || IdInlineProcessing.RoiPosMaxData[roiCount][i] < avgPos - 50.0)
                        {
                            IdInlineProcessing.RoiPosMaxData[roiCount][i] = IdInlineProcessing.RoiPosMaxData[roiCount].Average();
                        }
                    }
                });

            }
            catch
            {
                //do nothing - for stopping measurement in middle of taking image  
            }
        }

        public static void GatherTransmissionData(int[] inputBuffer, int imageCount, IdtxDevice currentDevice)
        {
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiTransmittanceMeasurementData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(currentDevice.TransmissionRoiLocations);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(currentDevice.MeasurementAreaSizeData);
            try
            {
                IdInlineProcessing.RoiTransmittanceMeasurementData![imageCount] = new int[IdInlineProcessing.NumberOfTransRois][];
                Parallel.For(0, IdInlineProcessing.NumberOfTransRois, roiCount =>
                {
                    int count = 0;
                    // Every transmission ROI except the last is a TransRoiSize square at
                    // TransmissionRoiLocations [x, y]. The last one is the measurement area, read
                    // from MeasurementAreaSizeData as [x, y, width, height].
                    if (roiCount != IdInlineProcessing.NumberOfTransRois - 1)
                    {
                        IdInlineProcessing.RoiTransmittanceMeasurementData![imageCount][roiCount] = new int[IdInlineProcessing.TransRoiSize * IdInlineProcessing.TransRoiSize];
                        for (int i = currentDevice.TransmissionRoiLocations[roiCount][1]; i < currentDevice.TransmissionRoiLocations[roiCount][1] + IdInlineProcessing.TransRoiSize; i++)
                        {
                            Array.Copy(inputBuffer, (i * IdInlineProcessing.CameraWidth + currentDevice.TransmissionRoiLocations[roiCount][0]), IdInlineProcessing.RoiTransmittanceMeasurementData![imageCount][roiCount], IdInlineProcessing.TransRoiSize * (count), IdInlineProcessing.TransRoiSize);
                            count++;
                        }
                    }
                    else
                    {
                        // The doubles are truncated to ints, and the area is copied row by row
                        // like the square ROIs, with its width as the row length.
                        IdInlineProcessing.RoiTransmittanceMeasurementData![imageCount][roiCount] = new int[(int)currentDevice.MeasurementAreaSizeData[2] * (int)currentDevice.MeasurementAreaSizeData[3]];
                        for (int i = (int)currentDevice.MeasurementAreaSizeData[1]; i < (int)currentDevice.MeasurementAreaSizeData[1] + (int)currentDevice.MeasurementAreaSizeData[3]; i++)
                        {
                            Array.Copy(inputBuffer, (i * IdInlineProcessing.CameraWidth + (int)currentDevice.MeasurementAreaSizeData[0]), IdInlineProcessing.RoiTransmittanceMeasurementData![imageCount][roiCount], (int)currentDevice.MeasurementAreaSizeData[2] * (count), (int)currentDevice.MeasurementAreaSizeData[2]);
                            count++;
                        }
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one ROI's sharpness percentage: a loss curve of its MTF against the tare MTF,
        /// averaged over the x range between 5 and 10.
        /// </summary>
        private static double CalculateSharpness(double[] inputData, double[] calibrationData, IdtxDevice currentDevice)
        {
            lock (_sharpnessLock)
            {
                // Each point is 1 minus measured over tare, so 0.8 against a tare of 1.0 gives 0.2
                // loss, and equal values give 0. Both arrays must be at least as long as
                // inputData.
                _idFunction = new double[inputData.Length];
                for (int i = 0; i < inputData.Length; i++)
                {
                    _idFunction.SetValue((1.0 - (inputData[i] / calibrationData[i])), i);
                }

                // The x axis must be rebuilt for this input's length before the bounds are
                // searched, and the bounds must be set before the percentage is taken.
                CalculateXValues(inputData, "MTF", currentDevice);
                FindRangeOfIdData();
                return CalculateSharpnessPercentage();
            }
        }

        /// <summary>
        /// This method utilizes the Edge Spread Function data to calculate the haze percentages
        /// </summary>
        public static double[] CalculateHaze(double[][,] inputData, bool tare, IdtxDevice currentDevice)
        {
            // Copies each ROI's 2D ESF into row arrays so that the per-row windows below can be
            // averaged.
            double[][][] data = new double[IdInlineProcessing.NumberOfIdRois][][];
            for (int roiCount = 0; roiCount < IdInlineProcessing.NumberOfIdRois; roiCount++)
            {
                data[roiCount] = new double[IdInlineProcessing.RoiHeight][];
                for (int j = 0; j < IdInlineProcessing.RoiHeight; j++)
                {
                    data[roiCount][j] = new double[IdInlineProcessing.RoiWidth];
                    for (int k = 0; k < IdInlineProcessing.RoiWidth; k++)
                    {
                        data[roiCount][j][k] = inputData[roiCount][j, k];
                    }
                }
            }

            // Window sizes come from millimetres times PixelsPerMm, truncated. With PixelsPerMm 40
            // and RoiWidth 100, rangeWidth is 10 and the offset is 7, so the back window covers x
            // 58 to 67 and the fore window x 33 to 42, 10 values each.
            int rangeWidth = (int)(currentDevice.PixelsPerMm * 0.25);
            var forehazeRange = new double[IdInlineProcessing.NumberOfIdRois][][];
            var backhazeRange = new double[IdInlineProcessing.NumberOfIdRois][][];
            for (int roiCount = 0; roiCount < IdInlineProcessing.NumberOfIdRois; roiCount++)
            {
                backhazeRange[roiCount] = new double[IdInlineProcessing.RoiHeight][];
                forehazeRange[roiCount] = new double[IdInlineProcessing.RoiHeight][];
                var backStartPosition = (IdInlineProcessing.RoiWidth / 2) + (int)(currentDevice.PixelsPerMm * 0.18);
                var foreStartPosition = (IdInlineProcessing.RoiWidth / 2) - (int)(currentDevice.PixelsPerMm * 0.18);
                for (int yPos = 0; yPos < IdInlineProcessing.RoiHeight; yPos++)
                {
                    backhazeRange[roiCount][yPos] = new double[rangeWidth];
                    forehazeRange[roiCount][yPos] = new double[rangeWidth];
                    int backhazeIndex = 0;
                    int forehazeIndex = 0;
                    for (int x = 0; x < IdInlineProcessing.RoiWidth; x++)
                    {
                        // The back window starts just right of the centre offset and the fore
                        // window ends just left of it. Each yields exactly rangeWidth values only
                        // while it stays inside the ROI width.
                        if ((x > backStartPosition) && (x <= (backStartPosition + rangeWidth)))
                        {
                            backhazeRange[roiCount][yPos][backhazeIndex] = data[roiCount][yPos][x];
                            backhazeIndex++;
                        }

                        if ((x < foreStartPosition) && (x >= (foreStartPosition - rangeWidth)))
                        {
                            forehazeRange[roiCount][yPos][forehazeIndex] = data[roiCount][yPos][x];
                            forehazeIndex++;
                        }
                    }
                }
            }

            double[] hazeValues = new double[IdInlineProcessing.NumberOfIdRois];
            // A tare pass stores the mean edge contrast per ROI in RoiHazeTareData and returns
            // null. Measurement passes divide by that stored value.
            if (tare)
            {
                IdInlineProcessing.RoiHazeTareData = new double[IdInlineProcessing.NumberOfIdRois];
                for (int roiCount = 0; roiCount < IdInlineProcessing.NumberOfIdRois; roiCount++)
                {
                    for (int yPos = 0; yPos < IdInlineProcessing.RoiHeight; yPos++)
                    {
                        // Row contrast is (back − fore) / (back + fore) on the window means; the
                        // sum over rows is then divided by RoiHeight to give the mean.
                        IdInlineProcessing.RoiHazeTareData[roiCount] += (backhazeRange[roiCount][yPos].Average() - forehazeRange[roiCount][yPos].Average())
                            / (backhazeRange[roiCount][yPos].Average() + forehazeRange[roiCount][yPos].Average());
                    }

                    IdInlineProcessing.RoiHazeTareData[roiCount] /= IdInlineProcessing.RoiHeight;
                }

                return null;
            }

            // Only a measurement needs the tare contrast that a tare pass produces.
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiHazeTareData);

            for (int roiCount = 0; roiCount < IdInlineProcessing.NumberOfIdRois; roiCount++)
            {
                for (int yPos = 0; yPos < IdInlineProcessing.RoiHeight; yPos++)
                {
                    hazeValues[roiCount] += (backhazeRange[roiCount][yPos].Average() - forehazeRange[roiCount][yPos].Average())
                            / (backhazeRange[roiCount][yPos].Average() + forehazeRange[roiCount][yPos].Average());
                }

                // Haze is the mean row contrast scaled so that the tare contrast maps to 100. A
                // contrast of 0.3 against a tare of 0.6 gives 50.
                hazeValues[roiCount] = hazeValues[roiCount] / IdInlineProcessing.RoiHeight * (100 / IdInlineProcessing.RoiHazeTareData[roiCount]);
            }

            return hazeValues;
        }

        private static double CalculateSharpnessPercentage()
        {
            double idSum = 0.0;
            // Sums the loss curve over the window set by FindRangeOfIdData; the upper index is
            // excluded.
            for (int i = _lowerBoundIndex; i < _upperBoundIndex; i++)
            {
                idSum += _idFunction[i];
            }

            // Turns the mean loss into a percentage: a sum of 0.4 over 2 points gives 100 − 20 =
            // 80. Results above 101 or below 0 are reported as 0.
            double percentage = 100.0 - (100.0 * (idSum / (_upperBoundIndex - _lowerBoundIndex)));
            if (percentage > 101.0 || percentage < 0.0)
            {
                percentage = 0.0;
            }

            return percentage;
        }

        /// <summary>
        /// This method calculates the sharpness and haze percentages from the MTF and ESF data
        /// </summary>
        public static void CalculateSharpnessAndHazePercentages(int imageCount, IdtxDevice device)
        {
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiSharpnessPercentages);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiSharpnessData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiSharpnessTareData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiEsfData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiHazePercentages);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiRawIdPercentages);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(device.AstmCorrectionPoints);
            // A new array per image; the parallel loop writes one slot per ROI, so the threads
            // never share a slot.
            IdInlineProcessing.RoiSharpnessPercentages![imageCount] = new double[IdInlineProcessing.NumberOfIdRois];
            Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiCount =>
            {
                IdInlineProcessing.RoiSharpnessPercentages![imageCount][roiCount] = CalculateSharpness(IdInlineProcessing.RoiSharpnessData![imageCount][roiCount], IdInlineProcessing.RoiSharpnessTareData![roiCount], device);
            });

            // Called with tare false, so it returns one value per ROI, computed against the haze
            // tare stored earlier.
            double[]? tempHazeValues = CalculateHaze(IdInlineProcessing.RoiEsfData!, false, device);
            IdInlineProcessing.RoiHazePercentages![imageCount] = new double[IdInlineProcessing.NumberOfIdRois];
            IdInlineProcessing.RoiRawIdPercentages![imageCount] = new double[IdInlineProcessing.NumberOfIdRois];

            Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiCount =>
            {
                // The raw value is 100 minus the tare-scaled contrast. When AstmEnabled is off,
                // RoiHazePercentages for this image stays all zeros.
                IdInlineProcessing.RoiRawIdPercentages[imageCount][roiCount] = 100.0 - tempHazeValues![roiCount];
                if (IdInlineConfiguration.AstmEnabled)
                {
                    int foundPos1 = 0;
                    int foundPos2 = 0;
                    double[] posOfSets = new double[10];
                    int sets = 0;
                    double prevSet = -1000.0;
                    // Counts the leading sets whose first column keeps rising. Entries equal to
                    // 1000.0 are passed over without updating prevSet, and the count stops at the
                    // first value not above the last real one or at the end of the array.
                    while (device.AstmCorrectionPoints![sets][0] > prevSet || device.AstmCorrectionPoints[sets][0] == 1000.0)
                    {
                        if (device.AstmCorrectionPoints[sets][0] != 1000.0)
                        {
                            prevSet = device.AstmCorrectionPoints[sets][0];
                        }
                        sets++;
                        // AstmCorrectionPoints is constructed with a valid set of ASTM parameters and POM parameters, which is defaulted to parameter 4,
                        // any parameters that are not in the device manifest must have the value set to 1000.0.
                        if ((device.AstmCorrectionPoints.Count() - 1) < sets)
                        {
                            break;
                        }
                    }

                    // Finds the first set whose second column is above the raw value. If none is,
                    // foundPos1 stays 0. At most 10 offsets are stored.
                    for (int setCount = 0; setCount < sets; setCount++)
                    {
                        posOfSets[setCount] = IdInlineProcessing.RoiRawIdPercentages[imageCount][roiCount] - device.AstmCorrectionPoints[setCount][1];
                        if (posOfSets[setCount] < 0.0)
                        {
                            foundPos1 = setCount;
                            break;
                        }
                    }

                    // Picks two neighbouring sets to interpolate between. A found position above 0
                    // is paired with the set before it; position 0, whether found first or not
                    // found, pairs sets 0 and 1.
                    if (foundPos1 > 0 && foundPos1 < (posOfSets.Length - 1))
                    {
                        foundPos2 = foundPos1;
                        foundPos1--;
                    }
                    else if (foundPos1 == 0)
                    {
                        foundPos2 = foundPos1 + 1;
                    }
                    else if (foundPos1 == (posOfSets.Length - 1))
                    {
                        foundPos2 = foundPos1;
                        foundPos1--;
                    }

                    // Maps linearly from the second column to the first. For points (10, 40) and
                    // (20, 60) with a raw value of 50, slope is 10/20 = 0.5, adjacent is 10, and
                    // the result is 15.
                    var tan = Math.Abs(device.AstmCorrectionPoints[foundPos1][1] - device.AstmCorrectionPoints[foundPos2][1]);
                    var slope = Math.Abs(device.AstmCorrectionPoints[foundPos1][0] - device.AstmCorrectionPoints[foundPos2][0]) / tan;
                    var adjacent = IdInlineProcessing.RoiRawIdPercentages[imageCount][roiCount] - device.AstmCorrectionPoints[foundPos1][1];
                    var extrapolatedPos = (slope * adjacent) + device.AstmCorrectionPoints[foundPos1][0];
                    IdInlineProcessing.RoiHazePercentages[imageCount][roiCount] = extrapolatedPos;
                }
            });
        }

        /// <summary>
        /// This method calculates the waviness values from the input data and writes it to the class object "RoiWavinessMeasurmentData"
        /// </summary>
        public static void Calculate_Waviness(int imageCount, bool tare, IdtxDevice currentDevice)
        {
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiWavinessMeasurmentData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiWavinessTempData);
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiPosMaxData);
            // A fresh zeroed array per image; a tare pass leaves it at zero.
            IdInlineProcessing.RoiWavinessMeasurmentData![imageCount] = new double[IdInlineProcessing.NumberOfIdRois];
            var fStdDevMeasurment = new double[IdInlineProcessing.NumberOfIdRois];
            // A tare pass keeps this image's edge positions in RoiWavinessTempData and computes no
            // waviness.
            if (tare)
            {
                IdInlineProcessing.RoiWavinessTempData![imageCount] = new double[IdInlineProcessing.NumberOfIdRois][];
                IdInlineProcessing.RoiWavinessTempData[imageCount] = IdInlineProcessing.RoiPosMaxData!;
            }
            else
            {
                // Only a measurement needs the tare data that a tare pass produces.
                ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiWavinessTareData);
                ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiWavinessTareOffset);
                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiCount =>
                {
                    // The spread of the edge positions against the tare spread, minus the tare
                    // offset, in pixels; dividing by pixels per mm and multiplying by 1000 gives
                    // micrometres. A difference of 2, an offset of 0.4 and 40 px/mm give 40.
                    fStdDevMeasurment[roiCount] = Math.Abs(StdDev(IdInlineProcessing.RoiPosMaxData![roiCount]) - StdDev(IdInlineProcessing.RoiWavinessTareData![roiCount]));
                    IdInlineProcessing.RoiWavinessMeasurmentData![imageCount][roiCount] = ((fStdDevMeasurment[roiCount] - IdInlineProcessing.RoiWavinessTareOffset![roiCount]) / currentDevice.PixelsPerMm) * 1000.0;
                });
            }
        }

        /// <summary>
        /// This method calculates the transmission percentages from the transmission Tare data
        /// </summary>
        public static void CalculateTransmissionPercentages(int imageCount, IdtxDevice currentDevice)
        {
            ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineProcessing.RoiTransmissionTareData);
            // Both result buffers must exist before the per-image slot is allocated.
            if (IdInlineProcessing.RoiTransmittancePercentages == null)
            {
                throw new DeviceMeasureException($"{nameof(CalculateTransmissionPercentages)}: RoiTransmittancePercentages is null");
            }

            if (IdInlineProcessing.RoiTransmittanceMeasurementData == null)
            {
                throw new DeviceMeasureException($"{nameof(CalculateTransmissionPercentages)}: RoiTransmittanceMeasurmentData is null");
            }

            IdInlineProcessing.RoiTransmittancePercentages[imageCount] = new double[IdInlineProcessing.NumberOfTransRois];
            Parallel.For(0, IdInlineProcessing.NumberOfTransRois, roiCount =>
            {
                // Mean counts minus DarkValue, divided by the integration time, then taken as a
                // percentage of the tare rate. A mean of 1100, dark 100, time "10" and tare 200
                // give 50. The time string is parsed with the current culture on every ROI.
                IdInlineProcessing.RoiTransmittancePercentages[imageCount][roiCount] = ((IdInlineProcessing.RoiTransmittanceMeasurementData[imageCount][roiCount].Average() - currentDevice.DarkValue) / double.Parse(IdInlineProcessing.CameraIntegrationTime)) / IdInlineProcessing.RoiTransmissionTareData![roiCount] * 100;
            });
        }

        /// <summary>
        /// This method calculates the standard deviation of a given set of values
        /// </summary>
        public static double StdDev(double[] values)
        {
            // Population standard deviation, dividing by N. For [2, 4, 4, 4, 5, 5, 7, 9] the mean
            // is 5 and the result is 2; an empty array gives NaN.
            var mean = values.Sum() / values.Length;
            return Math.Sqrt(values.Cast<double>().Select(value => (value - mean) * (value - mean)).Sum() / values.Length);
        }

        /// <summary>
        /// This method finds the range of the data for the calculation of sharpness percentages
        /// </summary>
        private static void FindRangeOfIdData()
        {
            // The lower bound is the first index whose x value is above 5. With 11 points over 20
            // px/mm, x runs 0, 2, …, 20, so the lower bound is index 3 (x 6).
            for (int i = 0; i < _xValues.Length; i++)
            {
                if (_xValues[i] > 5.0)
                {
                    _lowerBoundIndex = i;
                    break;
                }
            }

            // The upper bound is the index just before the first x value above 10. In the same
            // example x 12 is at index 6, so the bound is 5 and the sum covers indices 3 and 4.
            for (int i = 0; i < _xValues.Length; i++)
            {
                if (_xValues[i] > 10.0)
                {
                    _upperBoundIndex = i - 1;
                    break;
                }
            }
        }

        /// <summary>
        /// This method calculates the X axis of the xy graph for lp/mm
        /// </summary>
        /// <param name="vector">The data to be used for the calculation of the xy values</param>
        /// <param name="plot">The name of the plot</param>
        public static double[] CalculateXValues(double[] vector, string plot, IdtxDevice currentDevice)
        {
            var valueCount = vector.Length;
            _xValues = new double[valueCount];
            int i;
            // For "MTF", x runs evenly from 0 up to PixelsPerMm across the points; each step is
            // PixelsPerMm / (count − 1). The result is also left in _xValues for
            // FindRangeOfIdData.
            if (plot == "MTF")
            {
                _xValues[0] = 0.0;
                for (i = 1; i < valueCount; i++)
                {
                    _xValues[i] = _xValues[i - 1] + currentDevice.PixelsPerMm / (valueCount - 1);
                }

                return _xValues;
            }

            // Any other plot name numbers the points 1 to count.
            for (i = 0; i < valueCount; i++)
            {
                _xValues[i] = i + 1;
            }

            return _xValues;
        }

        /// <summary>
        /// This method converts a sharpness value to a clarity value
        /// </summary>
        /// <param name="input">A double containing the clarity or sharpness calculated value</param>
        public static double Convert_Sharpness_To_Clarity(double input)
        {
            // Inputs below 1 give 0, which keeps Math.Log away from zero and negative inputs.
            // Input 1 gives 4.107, and 100 gives about 99.88.
            if (input < 1)
            {
                return 0;
            }

            return (20.797 * Math.Log(input)) + 4.107;
        }
    }
}
