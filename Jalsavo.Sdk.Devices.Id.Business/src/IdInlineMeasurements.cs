/*
 * Tares an instrument from several images and takes single-image measurements that report haze,
 * sharpness, clarity, waviness and transmission. Both methods keep their working data in static
 * arrays on IdInlineProcessing. Each first replaces those arrays with fresh ones sized for its
 * image count. It then runs auto-exposure and alignment (always for the tare, on request for a
 * measurement), fetches an image through IdInlineCommunications, processes it and hands it to
 * IdInlineCalculations, whose results the code reads back from the arrays by image and ROI index.
 * The tare reduces those arrays to per-ROI reference values stored on IdInlineProcessing. The
 * measurement averages per-ROI values by orientation and packs them into a MeasurementComponent
 * tree. Because the state is static, each call overwrites what the previous call left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Id.Business;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary>
    /// Holds no state of its own: every array it reads or writes is a static member of
    /// IdInlineProcessing, so the two methods and the calculation calls they make share data only
    /// through those fields.
    /// </summary>
    public static class IdInlineMeasurements
    {
        /// <summary>
        /// Positions in the five-element finalData array of TakeMeasurement. The first four also
        /// match the slot order of its four-element horizontal and vertical average arrays;
        /// transmission has no slot there and is set directly.
        /// </summary>
        private const int _hazeIndex = 0;
        private const int _sharpnessIndex = 1;
        private const int _clarityIndex = 2;
        private const int _wavinessIndex = 3;
        private const int _transmissionIndex = 4;

        /// <summary>
        /// Tares the instrument asynchronously using the given number of images for the taring process
        /// </summary>
        /// <param name="numberOfImages"></param>
        /// <param name="currentDevice"></param>
        /// <exception cref="DeviceMeasureException"></exception>
        public static async Task Tare_Instrument_Async(int numberOfImages, IdtxDevice currentDevice)
        {
            // The device is checked before any shared array is reset, so a missing device leaves
            // the previous tare and measurement data untouched.
            if (currentDevice == null)
            {
                throw new DeviceMeasureException("No device has been selected. Please select a device before taring the instrument.");
            }
            // The whole tare runs on a thread-pool thread. The caller's await completes only after
            // every tare array below has been written, and an exception thrown inside surfaces
            // from that await.
            await Task.Run(async () =>
            {
                //reset ESF Data
                IdInlineProcessing.RoiSharpnessData = new double[numberOfImages][][]; //Number of images, Number of ROIs, Range of samples
                IdInlineProcessing.RoiSharpnessPercentages = new double[numberOfImages][];
                IdInlineProcessing.RoiHazePercentages = new double[numberOfImages][];
                IdInlineProcessing.RoiRawIdPercentages = new double[numberOfImages][];
                IdInlineProcessing.RoiTransmittanceMeasurementData = new int[numberOfImages][][];
                IdInlineProcessing.RoiTransmissionTempData = new int[numberOfImages][][];
                IdInlineProcessing.RoiWavinessMeasurmentData = new double[numberOfImages][];
                IdInlineProcessing.RoiWavinessTempData = new double[numberOfImages][][];
                IdInlineProcessing.TransmissionTareTotalAverage = 0;

                // Unlike the arrays above, these are indexed by ID ROI only and have no image
                // dimension.
                IdInlineProcessing.RoiRawData =
                    new int[IdInlineProcessing.NumberOfIdRois][]; //These are for the ID ROIs    
                IdInlineProcessing.RoiEsfData =
                    new double[IdInlineProcessing.NumberOfIdRois][,]; //Dim1 = ROI num, Dim2 = Sample num, Dim3 = Data at sample point
                IdInlineProcessing.RoiMtfData = new double[IdInlineProcessing.NumberOfIdRois][];


                //ISO6365 Auto-Exposure + zero align
                await IdInlineProcessing.RunAutoExposure();
                // Alignment and configuration are applied after the awaited auto-exposure and
                // before the first capture, so all tare images are taken with the same settings.
                IdInlineProcessing.AlignInstrument(currentDevice);

                IdInlineConfiguration.ApplyConfigurationSettings(currentDevice);

                // Each pass captures and processes a fresh image and passes its index to the
                // calculation calls. The code after the loop expects RoiSharpnessData,
                // RoiTransmittanceMeasurementData and RoiWavinessTempData to hold an entry for
                // every image index.
                for (var imgNum = 0; imgNum < numberOfImages; imgNum++)
                {
                    // GetImageData returns a tuple, and only its first item is processed.
                    var imgData =
                        IdInlineProcessing.Process_the_Image(
                            IdInlineCommunications.GetImageData().Item1);
                    IdInlineCalculations.GatherRoiData(imgData, imgNum, currentDevice);
                    IdInlineCalculations.GatherTransmissionData(imgData, imgNum, currentDevice);
                    IdInlineCalculations.Calculate_Waviness(imgNum, tare: true, currentDevice);
                    // The inner arrays are taken over by reference, one per transmission ROI. Only
                    // the outer array for this image is new, and it gives the transmission tare
                    // one place to read every image's data.
                    IdInlineProcessing.RoiTransmissionTempData[imgNum] =
                        new int[IdInlineProcessing.NumberOfTransRois][];
                    for (var i = 0; i < IdInlineProcessing.NumberOfTransRois; i++)
                        IdInlineProcessing.RoiTransmissionTempData[imgNum][i] =
                            IdInlineProcessing.RoiTransmittanceMeasurementData[imgNum][i];
                }

                // Haze is tared once, after all images, from RoiEsfData, which has no image
                // dimension.
                IdInlineCalculations.CalculateHaze(IdInlineProcessing.RoiEsfData, tare: true, currentDevice);


                //total all the ESF file data (The distances are not important)
                double dataTotalForAverage = 0;
                // Averages the sharpness data sample by sample across images, covering only the
                // first SampleSize / 2 samples of each ID ROI. For example, values 10, 12 and 14
                // at one sample over three images give 12. With numberOfImages of 0 the division
                // yields NaN.
                IdInlineProcessing.RoiSharpnessTareData = new double[IdInlineProcessing.NumberOfIdRois][];
                for (var j = 0; j < IdInlineProcessing.NumberOfIdRois; j++)
                {
                    IdInlineProcessing.RoiSharpnessTareData[j] = new double[IdInlineProcessing.SampleSize / 2];
                    for (var i = 0; i < IdInlineProcessing.SampleSize / 2; i++)
                    {
                        for (var imgNum = 0; imgNum < numberOfImages; imgNum++)
                        {
                            dataTotalForAverage += IdInlineProcessing.RoiSharpnessData[imgNum][j][i];
                        }

                        IdInlineProcessing.RoiSharpnessTareData[j][i] = dataTotalForAverage / numberOfImages;
                        dataTotalForAverage = 0; //reset counter
                    }
                }

                #region Transmission Tare

                // Each ROI's slot first collects the sum of its per-image averages. The loop at
                // the end then turns that sum into a dark-corrected rate.
                IdInlineProcessing.RoiTransmissionTareData = new double[IdInlineProcessing.NumberOfTransRois];

                for (var imgNum = 0; imgNum < numberOfImages; imgNum++)
                {
                    for (int roiNum = 0; roiNum < IdInlineProcessing.NumberOfTransRois; roiNum++)
                    {
                        // An exception from one image and ROI, such as Average on an empty
                        // sequence, is discarded, so that term adds nothing to the sum while the
                        // divisor below stays numberOfImages.
                        try
                        {
                            IdInlineProcessing.RoiTransmissionTareData[roiNum] +=
                                IdInlineProcessing.RoiTransmissionTempData[imgNum][roiNum].Average();
                        }
                        catch
                        {
                        }
                    }
                }

                for (var i = 0; i < IdInlineProcessing.NumberOfTransRois; i++)
                {
                    // Takes the mean over images, subtracts the device's dark value and divides by
                    // the camera integration time, parsed from its string form with the current
                    // culture (a non-numeric value throws FormatException). For example, per-image
                    // averages 200 and 220 give 210; with a dark value of 10 that becomes 200, and
                    // with an integration time of "50" it becomes 4.
                    IdInlineProcessing.RoiTransmissionTareData[i] =
                        ((IdInlineProcessing.RoiTransmissionTareData[i] / numberOfImages) -
                         currentDevice.DarkValue) /
                        double.Parse(IdInlineProcessing.CameraIntegrationTime);
                }

                #endregion

                #region Waviness Tare

                // Collects, per ID ROI, the summed change in standard deviation between
                // consecutive images before it is averaged into RoiWavinessTareOffset.
                var roiWavinessTareHoldingOffset = new double[IdInlineProcessing.NumberOfIdRois];
                //Initialise waviness offset array to appropriate number
                IdInlineProcessing.RoiWavinessTareOffset = new double[IdInlineProcessing.NumberOfIdRois];
                IdInlineProcessing.RoiWavinessTareData = new double[IdInlineProcessing.NumberOfIdRois][];
                for (var imgNum = 0; imgNum < numberOfImages; imgNum++)
                {
                    for (var roiNum = 0; roiNum < IdInlineProcessing.NumberOfIdRois; roiNum++)
                    {
                        // Each ROI's tare array is sized from the first image's waviness data, and
                        // later images are added into it sample by sample.
                        if (imgNum == 0)
                        {
                            IdInlineProcessing.RoiWavinessTareData[roiNum] =
                                new double[IdInlineProcessing.RoiWavinessTempData[imgNum][roiNum].Length];
                        }

                        for (var i = 0; i < IdInlineProcessing.RoiWavinessTempData[imgNum][roiNum].Length; i++)
                        {
                            if (imgNum != 0 && i == 0)
                            {
                                // The change between consecutive images is added once per image
                                // pair, at the first sample.
                                roiWavinessTareHoldingOffset[roiNum] +=
                                    Math.Abs(
                                        IdInlineCalculations.StdDev(IdInlineProcessing
                                            .RoiWavinessTempData[imgNum][roiNum]) -
                                        IdInlineCalculations.StdDev(IdInlineProcessing
                                            .RoiWavinessTempData[imgNum - 1][roiNum]));
                            }

                            // Sums each sample across images; the division by numberOfImages below
                            // turns this into a point-by-point mean.
                            IdInlineProcessing.RoiWavinessTareData[roiNum][i] +=
                                IdInlineProcessing.RoiWavinessTempData[imgNum][roiNum][i];
                        }
                    }
                }

                // For example, standard deviations 1.0, 1.4 and 1.1 over three images sum to 0.4 +
                // 0.3 = 0.7 and give an offset of 0.35.
                for (var roiNum = 0; roiNum < IdInlineProcessing.NumberOfIdRois; roiNum++)
                {
                    // The offset is the mean change over the (numberOfImages - 1) image pairs. A
                    // single tare image has no pair, so its offset stays 0.
                    if (numberOfImages > 1)
                        roiWavinessTareHoldingOffset[roiNum] /= (numberOfImages - 1);
                    // With numberOfImages of 0 no tare array was allocated for the ROI, and this
                    // Length access throws NullReferenceException.
                    for (int i = 0; i < IdInlineProcessing.RoiWavinessTareData[roiNum].Length; i++)
                    {
                        IdInlineProcessing.RoiWavinessTareData[roiNum][i] /= numberOfImages;
                    }

                    IdInlineProcessing.RoiWavinessTareOffset[roiNum] = roiWavinessTareHoldingOffset[roiNum];
                }

                #endregion
            });
        }

        /// <summary>
        /// Captures one image and returns a result component. It holds an optional PNG of the
        /// cropped raw image, followed by an average and a per-ROI array for each quantity. The
        /// align and expose flags choose whether alignment and auto-exposure run first, and
        /// attachments chooses whether the image is included.
        /// </summary>
        public static async Task<MeasurementComponent> TakeMeasurement(
            bool align,
            bool expose,
            bool attachments,
            int delay,
            IdtxDevice device)
        {
            // A null device throws NullReferenceException here rather than DeviceMeasureException,
            // and the check runs before any shared array is reset.
            if (device.RoiLocations == null)
            {
                throw new DeviceMeasureException("No ROI locations have been set for this device. Please set the ROI locations before taking a measurement.");
            }  
            var result = new MeasurementComponent()
            {
                Name = "IdInline Result",
                Type = MeasurementTypes.Result,
                Components = new List<MeasurementComponent>()
            };
            double[] finalData = new double[5];
            // Slots 0 to 3 hold the haze, sharpness, clarity and waviness sums for ROIs of one
            // orientation; they become means after the parallel loop.
            var averagesHorizontal = new double[4];
            var averagesVertical = new double[4];
            // One lock guards both orientation arrays, because the parallel loop below can add to
            // them from several threads at once.
            var averagesLock = new Object();
            var roiSharpness = new double[IdInlineProcessing.NumberOfIdRois];
            var roiClarity = new double[IdInlineProcessing.NumberOfIdRois];
            var roiTransmission = new double[IdInlineProcessing.NumberOfTransRois];
            var roiWaviness= new double[IdInlineProcessing.NumberOfIdRois];
            var roiHaze= new double[IdInlineProcessing.NumberOfIdRois];
            // These counts are raised with Interlocked in the parallel loop and then serve as
            // divisors for the averages.
            var horzRoiCounter = 0;
            var vertRoiCounter = 0;

            //Reset all IDTX data just in case
            IdInlineProcessing.RoiSharpnessData =
                new double[1][][]; //Number of images, Number of ROIs, Range of samples
            // Everything is sized for a single image, so every calculation call below uses image
            // index 0. Unlike the tare, this also resets RoiTransmittancePercentages.
            // RoiSharpnessTareData, RoiTransmissionTareData, RoiWavinessTareData and
            // RoiWavinessTareOffset are left as the last tare set them.
            IdInlineProcessing.RoiSharpnessPercentages = new double[1][];
            IdInlineProcessing.RoiTransmittancePercentages = new double[1][];
            IdInlineProcessing.RoiTransmittanceMeasurementData = new int[1][][];
            IdInlineProcessing.RoiHazePercentages = new double[1][];
            IdInlineProcessing.RoiRawIdPercentages = new double[1][];
            IdInlineProcessing.RoiWavinessMeasurmentData = new double[1][];
            IdInlineProcessing.RoiRawData =
                new int[IdInlineProcessing.NumberOfIdRois][]; //These are for the ID ROIs    
            IdInlineProcessing.RoiEsfData =
                new double[IdInlineProcessing.NumberOfIdRois][,]; //Dim1 = ROI num, Dim2 = Sample num, Dim3 = Data at sample point
            IdInlineProcessing.RoiMtfData = new double[IdInlineProcessing.NumberOfIdRois][];
            
            
            // Any failure is logged, the local state is reset and the exception reaches the
            // caller.
            try
            {
                // When both are requested, auto-exposure runs before alignment.
                if (expose)
                    await IdInlineProcessing.RunAutoExposure();
                if (align)
                    IdInlineProcessing.AlignInstrument(device);

                var imgData =
                    IdInlineProcessing.Process_the_Image(IdInlineCommunications.GetImageData().Item1);
                IdInlineCalculations.GatherRoiData(imgData, 0, device);
                IdInlineCalculations.GatherTransmissionData(imgData, 0, device);
                // Percentages are computed only after both gather calls have run for image 0. The
                // reads below take slot 0 of RoiHazePercentages, RoiSharpnessPercentages,
                // RoiWavinessMeasurmentData and RoiTransmittancePercentages after these calls.
                IdInlineCalculations.CalculateSharpnessAndHazePercentages(0, device);
                IdInlineCalculations.Calculate_Waviness(0, tare: false, device);
                IdInlineCalculations.CalculateTransmissionPercentages(0, device);

                // ROIs are split by the code in the third element of each RoiLocations entry: 1 or
                // 2 go to the horizontal sums, 3 or 4 to the vertical sums, and any other code is
                // left out of both averages.
                Parallel.For(0, IdInlineProcessing.NumberOfIdRois, roiCounter =>
                {
                    if (device.RoiLocations[roiCounter][2] == 1 || device.RoiLocations[roiCounter][2] == 2)
                    {
                        try
                        {
                            lock (averagesLock)
                            {
                                averagesHorizontal[0] += IdInlineProcessing.RoiHazePercentages[0][roiCounter];
                                averagesHorizontal[1] +=
                                    IdInlineProcessing.RoiSharpnessPercentages[0][roiCounter];
                                averagesHorizontal[2] +=
                                    IdInlineCalculations.Convert_Sharpness_To_Clarity(
                                        IdInlineProcessing.RoiSharpnessPercentages[0][roiCounter]);
                                averagesHorizontal[3] +=
                                    IdInlineProcessing.RoiWavinessMeasurmentData[0][roiCounter];
                            }
                        }
                        catch (Exception ex)
                        {
                            RLog.Error(ex, "Error calculating averages for horizontal ROI.");
                        }

                        // The count is raised even when the sums above threw and were only logged,
                        // so such an ROI still counts in the divisor.
                        Interlocked.Increment(ref horzRoiCounter);
                    }
                    else if (device.RoiLocations[roiCounter][2] == 3 || device.RoiLocations[roiCounter][2] == 4)
                    {
                        try
                        {
                            lock (averagesLock)
                            {
                                averagesVertical[0] += IdInlineProcessing.RoiHazePercentages[0][roiCounter];
                                averagesVertical[1] +=
                                    IdInlineProcessing.RoiSharpnessPercentages[0][roiCounter];
                                averagesVertical[2] +=
                                    IdInlineCalculations.Convert_Sharpness_To_Clarity(
                                        IdInlineProcessing.RoiSharpnessPercentages[0][roiCounter]);
                                averagesVertical[3] +=
                                    IdInlineProcessing.RoiWavinessMeasurmentData[0][roiCounter];
                            }
                        }
                        catch (Exception ex)
                        {
                            RLog.Error(ex, "Error calculating averages for vertical ROI.");
                        }

                        Interlocked.Increment(ref vertRoiCounter);
                    }
                });
                // Turns the sums into means; for example, horizontal haze values 1.0 and 3.0 give
                // 2.0. If no ROI has a given orientation, its count is 0 and all four of its
                // averages become NaN (0.0 / 0).
                for (int i = 0; i < 4; i++)
                {
                    averagesVertical[i] /= vertRoiCounter;
                    averagesHorizontal[i] /= horzRoiCounter;
                }

                vertRoiCounter = 0;
                horzRoiCounter = 0;

                // Transmission is not averaged over ROIs here; it takes the value at index 6 of
                // the transmission percentages.
                finalData[_transmissionIndex] += IdInlineProcessing.RoiTransmittancePercentages[0][6];
                // An orientation adds to the result only when it is enabled in
                // IdInlineConfiguration; with neither enabled, the four values stay 0.
                if (IdInlineConfiguration.HorizontalRoisEnabled)
                {
                    finalData[_hazeIndex] += averagesHorizontal[0];
                    finalData[_sharpnessIndex] += averagesHorizontal[1];
                    finalData[_clarityIndex] += averagesHorizontal[2];
                    finalData[_wavinessIndex] += averagesHorizontal[3];
                }

                if (IdInlineConfiguration.VerticalRoisEnabled)
                {
                    finalData[_hazeIndex] += averagesVertical[0];
                    finalData[_sharpnessIndex] += averagesVertical[1];
                    finalData[_clarityIndex] += averagesVertical[2];
                    finalData[_wavinessIndex] += averagesVertical[3];
                }

                // For example, a horizontal haze of 2.0 and a vertical haze of 3.0 sum to 5.0 and
                // are halved to 2.5.
                if (IdInlineConfiguration.HorizontalRoisEnabled && IdInlineConfiguration.VerticalRoisEnabled)
                {
                    //Undo the addition for the horizontals and verticals, this averages the horizontals and verticals if both are enabled
                    finalData[_hazeIndex] /= 2;
                    finalData[_sharpnessIndex] /= 2;
                    finalData[_clarityIndex] /= 2;
                    finalData[_wavinessIndex] /= 2;
                }

                // Math.Round without a mode rounds midpoints to even. Only waviness is rounded;
                // the other averages keep full precision.
                finalData[_wavinessIndex] = Math.Round(finalData[_wavinessIndex], 1); //one decimal place

                roiClarity = new double[IdInlineProcessing.NumberOfIdRois];
                // These per-ROI results refer to the shared slot-0 arrays rather than copies of
                // them.
                roiSharpness = IdInlineProcessing.RoiSharpnessPercentages[0];
                roiTransmission = IdInlineProcessing.RoiTransmittancePercentages[0];
                roiHaze = IdInlineProcessing.RoiHazePercentages[0];
                roiWaviness = IdInlineProcessing.RoiWavinessMeasurmentData[0];
                // Only the first seven entries are converted, so NumberOfIdRois must be at least
                // 7, and entries past the seventh stay 0.
                for (int i = 0; i < 7; i++)
                {
                    roiClarity[i] += IdInlineCalculations.Convert_Sharpness_To_Clarity(
                        IdInlineProcessing.RoiSharpnessPercentages[0][i]);
                }

                // The image component is added before the measurement components, so when present
                // it is the first entry of Components. It is omitted when there is no raw buffer
                // or the crop returns null.
                if (attachments)
                {
                    if (IdInlineProcessing.RawImageBuffer != null)
                    {
                        BitmapSource img = IdInlineProcessing.CreateBitmapImageWithCrop(IdInlineProcessing.RawImageBuffer);
                        if (img != null)
                        {
                            // The cropped bitmap is encoded as a single-frame PNG in memory, and
                            // its bytes are stored in the component.
                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(img));
                            using var temp = new MemoryStream();
                            encoder.Save(temp);
                            byte[] buff = temp.ToArray();
                            result.Components.Add(new MeasurementComponent()
                            {
                                Name = "image.id",
                                Type = MeasurementTypes.FileBinaryReference,
                                Data = new FileBinaryData
                                {
                                    BinaryData = buff,
                                    MimeType = "image/png",
                                    FileIdentifier = "image"
                                }
                            });
                        }
                    }
                }
                // Each quantity is reported twice: its combined average as a Float64 component and
                // its per-ROI values as an ArrayFloat64 component, in the order haze, sharpness,
                // clarity, waviness, transmission.
                result.Components.Add(new MeasurementComponent()
                {
                    Name = "haze.id:avg",
                    Type = MeasurementTypes.Float64,
                    Data = new SingleMeasurementData
                    {
                        Value = finalData[_hazeIndex]
                    }
                });
                result.Components.Add(new MeasurementComponent()
                {
                    Name = "roi.rect.id.haze",
                    Type = MeasurementTypes.ArrayFloat64,
                    Data = new SingleMeasurementData
                    {
                        Value = roiHaze
                    }
                });
                result.Components.Add(new MeasurementComponent()
                {
                    Name = "sharpness.id:avg",
                    Type = MeasurementTypes.Float64,
                    Data = new SingleMeasurementData
                    {
                        Value = finalData[_sharpnessIndex]
                    }
                });
                result.Components.Add(new MeasurementComponent()
                {
                    Name = "roi.rect.id.sharpness",
                    Type = MeasurementTypes.ArrayFloat64,
                    Data = new SingleMeasurementData
                    {
                        Value = roiSharpness
                    }
                });
                result.Components.Add(new MeasurementComponent()
                {
                    Name = "clarity.id:avg",
                    Type = MeasurementTypes.Float64,
                    Data = new SingleMeasurementData
                    {
                        Value = finalData[_clarityIndex]
                    }
                });
                result.Components.Add(new MeasurementComponent()
                {
                    Name = "roi.rect.id.clarity",
                    Type = MeasurementTypes.ArrayFloat64,
                    Data = new SingleMeasurementData
                    {
                        Value = roiClarity
                    }
                });
                result.Components.Add(new MeasurementComponent()
                {
                    Name = "waviness.id:avg",
                    Type = MeasurementTypes.Float64,
                    Data = new SingleMeasurementData
                    {
                        Value = finalData[_wavinessIndex]
                    }
                });
                result.Components.Add(new MeasurementComponent()
                {
                    Name = "roi.rect.id.waviness",
                    Type = MeasurementTypes.ArrayFloat64,
                    Data = new SingleMeasurementData
                    {
                        Value = roiWaviness
                    }
                });
                result.Components.Add(new MeasurementComponent()
                {
                    Name = "transmission.id:avg",
                    Type = MeasurementTypes.Float64,
                    Data = new SingleMeasurementData
                    {
                        Value = finalData[_transmissionIndex]
                    }
                });
                result.Components.Add(new MeasurementComponent()
                {
                    Name = "roi.rect.id.transmission",
                    Type = MeasurementTypes.ArrayFloat64,
                    Data = new SingleMeasurementData
                    {
                        Value = roiTransmission
                    }
                });

            }
            catch (Exception ex)
            {
                // The static arrays on IdInlineProcessing are not restored; they keep whatever
                // values they held when the failure occurred.
                RLog.Error(ex, "Error taking measurement.");
                finalData = new double[5];
                averagesHorizontal = new double[4];
                averagesVertical = new double[4];
                vertRoiCounter = 0;
                horzRoiCounter = 0;
                // A bare throw keeps the original stack trace, and the caller receives no partial
                // result.
                throw;
            }

            // Reached only when every step above succeeded.
            return result;
        }
    }
}
