/*
 * Turns raw camera frames into 16-bit pixel data, WPF grayscale bitmaps, an auto-exposure setting
 * and a set of region positions on a device record, keeping all settings and results in static
 * fields shared by every caller. Process_the_Image and the bit-depth converters unpack two-byte
 * sensor words; the converters also reverse pixel order and can trim margins given by
 * ImageCropOffsets before CreateBitmapImageWithCrop wraps the result. RunAutoExposure repeatedly
 * grabs frames through IdInlineCommunications, measures the brightest pixels and adjusts the
 * integration time until readings settle. AlignInstrument grabs a frame, reverses it, runs
 * Edge_Detection to find four vertical and three horizontal grid lines, and from them derives the
 * scale, crop margins and region rectangles it writes onto the IdtxDevice. Camera geometry fields
 * such as CameraWidth, CameraHeight and CameraBitsPerPixel must match the frames, since most
 * methods index buffers by them.
 */
using Jalsavo.SeltaVex.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary>
    /// Holds no instance state: every field is a public static with no locking, so callers on
    /// different threads share and overwrite the same buffers and sizes, and AlignInstrument's
    /// writes to TransRoiSize, RoiHeight and the offsets change what later calls compute.
    /// </summary>
    public static class IdInlineProcessing
    {
        #region Properties 

        public static int[][] RoiRawData;
        public static double[] RoiHazeTareData;
        public static double[][] RoiSharpnessTareData;
        public static double[] RoiTransmissionTareData;
        public static double[][] RoiWavinessTareData;
        public static double[] RoiWavinessTareOffset;
        public static double[][,] RoiEsfData;
        public static double[][] RoiMtfData;
        public static double[][] RoiPosMaxData;
        public static double[][] RoiRawIdPercentages;
        public static double[][] RoiHazePercentages;
        public static double[][] RoiTransmittancePercentages;
        public static int[][][] RoiTransmittanceMeasurementData;
        public static double[][][] RoiSharpnessData;
        public static double[][] RoiSharpnessPercentages;
        public static double[][] RoiWavinessMeasurmentData;
        public static int[][][] RoiTransmissionTempData;
        public static double[][][] RoiSharpnessTempData;
        public static double[][][] RoiWavinessTempData;

        #endregion

        #region Raw Data

        /// <summary>
        /// Unpacks a raw frame into one int per two bytes using BitConverter, which reads each pair
        /// in the machine's byte order. The values are left unscaled, unlike
        /// Convert_To_16BitPerPixel, which shifts them up to fill 16 bits.
        /// </summary>
        public static int[] Process_the_Image(byte[] input) //BitPerPixel should ALWAYS be 16
        {
            // Integer division drops a trailing odd byte; a 1280 x 1024 frame of 2,621,440 bytes
            // gives 1,310,720 values.
            int length = input.Length / 2; // 16 bit pixel data, so shorten array by factor of 2
            int[] outputValues = new int[length];

            // Each iteration reads its own two input bytes and writes only its own output slot, so
            // the parallel loop needs no locking and keeps input order.
            Parallel.For(0, length, index =>
            {
                // Combine two bytes into one unsigned short (16-bit) value
                outputValues[index] = BitConverter.ToUInt16(input, index * 2);
            });

            return outputValues;
        }

        #endregion

        #region Image Functions

        /// <summary>
        /// Raw byte buffers shared between callers; RunAutoExposure and AlignInstrument overwrite
        /// GeneralImageBuffer with every frame they fetch.
        /// </summary>
        public static byte[] RawImageBuffer = null;
        public static byte[] MeasurementImageBuffer = null;
        public static byte[] LiveViewImageBuffer = null;
        public static byte[] GeneralImageBuffer = null;

        public static double TransmissionTareTotalAverage = 0;
        /// <summary>
        /// Crop margins read by ConvertTo16BitPerPixelWithCrop: indexes 0 and 1 remove rows, 2 and
        /// 3 remove pixels from each row.
        /// </summary>
        public static int[] ImageCropOffsets = { 0, 0, 0, 0 };

        public static bool ImagesEnabled = true;
        public static bool HighlightEdges = false;
        public static bool HighlightEdgesFilter = true;

        public static bool LiveViewActive = false;
        public static bool AllignmentAuto = true;

        /// <summary>
        /// Kept as a string because it is sent to the camera as text; RunAutoExposure parses it
        /// with int.Parse and rewrites it during its first phase.
        /// </summary>
        public static string CameraIntegrationTime = "189";
        /// <summary>
        /// Selects the unpacking shift in the converters (10, 12 or 16) and the targets in
        /// RunAutoExposure; any other value makes the converters return all zeros.
        /// </summary>
        public static int CameraBitsPerPixel = 10;
        public static int CameraBytesPerPixel = 2;
        public static int CameraWidth = 1280;
        public static int CameraHeight = 1024;
        /// <summary>
        /// Computed once when the class initialises, as 1,310,720 for the defaults; changing
        /// CameraWidth or CameraHeight later updates neither this nor RoiWidth below.
        /// </summary>
        public static int CameraPixelCount = CameraWidth * CameraHeight;
        public static readonly int Dpi = 92;
        public static int NumberOfIdRois = 7;
        public static int NumberOfTransRois = 7;
        public static int SquareSize = 4;
        public static int SampleSize = 512;
        public static int RoiHeightModifier = 2;
        /// <summary>
        /// RoiHeight and TransRoiSize are recomputed by AlignInstrument from the measured scale;
        /// the values here apply until it does so.
        /// </summary>
        public static int RoiHeight = 150;
        /// <summary>
        /// 532 pixels for the default SampleSize of 512.
        /// </summary>
        public static int RoiWidth = IdInlineProcessing.SampleSize + 20;
        public static int TransRoiSize = 250;
        public static int TransRoiSizeMod = 50;
        /// <summary>
        /// Margins kept around the grid when cropping; AlignInstrument sets each to the smaller of
        /// its Max counterpart and the room between the grid and the frame edge.
        /// </summary>
        public static int TopOffset = 137;
        public static int BottomOffset = 170;
        public static int LeftOffset = 22;
        public static int RightOffset = 22;
        public static int MaxTopOffset = 207;
        public static int MaxBottomOffset = 250;
        public static int MaxLeftOffset = 36;
        public static int MaxRightOffset = 36;

        /// <summary>
        /// Repacks two-byte pixels so the sample fills the top of a 16-bit word according to
        /// CameraBitsPerPixel, and reverses pixel order: the loop walks the input from its last
        /// pair back to its first while filling the output from the front. The output has the
        /// input's length, and for a bit depth other than 10, 12 or 16 it stays all zeros.
        /// </summary>
        public static byte[] Convert_To_16BitPerPixel(byte[] buffer)
        {
            int j = 0;
            byte[] outputValues = new byte[buffer.Length];
            if (CameraBitsPerPixel == 10)
            {   // Convert 10-bit buffer to 16-bit buffer
                // Each step reads the pair (i - 1, i) as low byte then high byte; with an even
                // length the last step has i = 1 and reads bytes 0 and 1, while with an odd length
                // byte 0 is never read and the final output byte stays zero.
                for (int i = outputValues.Length - 1; i > 0; i = i - 2)
                {
                    // These two lines shift the 10-bit value left by 6: 1023, stored as low 0xFF
                    // and high 0x03, becomes low 0xC0 and high 0xFF, that is 0xFFC0 = 65472 = 1023
                    // * 64. Bits of the high input byte above its lowest two are lost in the byte
                    // cast.
                    outputValues[j] = (byte)(buffer[i - 1] << 6);
                    outputValues[j + 1] = (byte)((buffer[i] << 6) | (buffer[i - 1] >> 2));
                    j = j + 2;
                }
            }
            else if (CameraBitsPerPixel == 12)
            {   // Convert 12-bit buffer to 16-bit buffer
                for (int i = outputValues.Length - 1; i > 0; i = i - 2)
                {
                    // Same repacking with a shift of 4: the 12-bit value 4095 (low 0xFF, high
                    // 0x0F) becomes low 0xF0 and high 0xFF, that is 65520 = 4095 * 16.
                    outputValues[j] = (byte)(buffer[i - 1] << 4);
                    outputValues[j + 1] = (byte)((buffer[i] << 4) | (buffer[i - 1] >> 4));
                    j = j + 2;
                }
            }
            else if (CameraBitsPerPixel == 16)
            {   // Convert 16-bit buffer to 16-bit buffer
                for (int i = outputValues.Length - 1; i > 0; i = i - 2)
                {
                    // Bytes are copied unchanged, so only the pixel order reverses.
                    outputValues[j] = buffer[i - 1];
                    outputValues[j + 1] = buffer[i];
                    j = j + 2;
                }
            }
            return outputValues;
        }

        /// <summary>
        /// Does the same repacking and reversal as Convert_To_16BitPerPixel but drops margins from
        /// ImageCropOffsets: index 0 shortens the output by that many whole rows, index 1 ends the
        /// walk early, and indexes 2 and 3 skip pixels at the start and end of each reversed row.
        /// The output is sized from index 0 alone, so when other offsets are non-zero the bytes
        /// after the last packed pixel stay zero.
        /// </summary>
        public static byte[] ConvertTo16BitPerPixelWithCrop(byte[] buffer)
        {
            int j = 0;
            int x = 0;
            // Example with CameraWidth 1280, CameraPixelCount 1,310,720 and offsets {10, 20, 30,
            // 40}: (1,310,720 - 12,800) * 2 = 2,595,840 bytes. The walk starts at this length
            // minus one, so the last 10 rows of the input are never read.
            byte[] outputValues = new byte[(CameraPixelCount - (CameraWidth * ImageCropOffsets[0])) * 2];
            if (CameraBitsPerPixel == 10)
            {   // Convert 10-bit buffer to 16-bit buffer
                // The walk stops once i is no longer above CameraWidth * ImageCropOffsets[1]; with
                // that offset at zero it runs down to i = 1 and covers every remaining pair.
                for (int i = outputValues.Length - 1; i > CameraWidth * ImageCropOffsets[1]; i = i - 2)
                {
                    // x counts pixels within the current reversed row and starts at 0 on the last
                    // pixel of an input row, because the start index ends a row; with offsets 30
                    // and 40 the columns x = 30 to 1239 are kept, 1210 per row.
                    if (x >= ImageCropOffsets[2] && x < CameraWidth - ImageCropOffsets[3])
                    {
                        outputValues[j] = (byte)(buffer[i - 1] << 6);
                        outputValues[j + 1] = (byte)((buffer[i] << 6) | (buffer[i - 1] >> 2));
                        j += 2;
                    }
                    // x wraps after CameraWidth pixels whether or not they were kept, so the
                    // column count stays aligned with input rows.
                    if (x == CameraWidth - 1)
                    {
                        x = 0;
                    }
                    else
                    {
                        x += 1;
                    }
                }
            }
            else if (CameraBitsPerPixel == 12)
            {   // Convert 12-bit buffer to 16-bit buffer
                for (int i = outputValues.Length - 1; i > CameraWidth * ImageCropOffsets[1]; i = i - 2)
                {
                    if (x >= ImageCropOffsets[2] && x < CameraWidth - ImageCropOffsets[3])
                    {
                        outputValues[j] = (byte)(buffer[i - 1] << 4);
                        outputValues[j + 1] = (byte)((buffer[i] << 4) | (buffer[i - 1] >> 4));
                        j = j + 2;
                    }
                    if (x == CameraWidth - 1)
                    {
                        x = 0;
                    }
                    else
                    {
                        x += 1;
                    }
                }
            }
            else if (CameraBitsPerPixel == 16)
            {   // Convert 16-bit buffer to 16-bit buffer
                for (int i = outputValues.Length - 1; i > CameraWidth * ImageCropOffsets[1]; i = i - 2)
                {
                    if (x >= ImageCropOffsets[2] && x < CameraWidth - ImageCropOffsets[3])
                    {
                        outputValues[j] = buffer[i - 1];
                        outputValues[j + 1] = buffer[i];
                        j = j + 2;
                    }
                    if (x == CameraWidth - 1)
                    {
                        x = 0;
                    }
                    else
                    {
                        x += 1;
                    }
                }
            }

            return outputValues;

        }

        /// <summary>
        /// Returns null without reading the buffer when ImagesEnabled is false; otherwise the frame
        /// goes through the cropping converter and is wrapped as a Gray16 image.
        /// </summary>
        public static BitmapSource CreateBitmapImageWithCrop(byte[] buffer)
        {
            if (ImagesEnabled)
            {
                var data = ConvertTo16BitPerPixelWithCrop(buffer);

                // Width and height shrink by the left plus right and top plus bottom offsets, and
                // the stride is two bytes per kept pixel; with a 1280 x 1024 camera and offsets
                // {10, 20, 30, 40} the image is 1210 x 994 with a 2420-byte stride, at Dpi in both
                // directions.
                BitmapSource bitmap = BitmapSource.Create(CameraWidth - (ImageCropOffsets[2] + ImageCropOffsets[3]), CameraHeight - (ImageCropOffsets[0] + ImageCropOffsets[1]), Dpi, Dpi, PixelFormats.Gray16, null, data, (CameraWidth - (ImageCropOffsets[2] + ImageCropOffsets[3])) * 2);
                // Freezing makes the bitmap read-only so it can be handed to another thread, such
                // as the WPF UI thread.
                bitmap.Freeze();
                return bitmap;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Auto Exposure

        /// <summary>
        /// Tunes the camera integration time in two phases and blocks the calling thread until both
        /// settle; the returned task is already complete and holds 0 on success or 1 after a logged
        /// exception. Brightness is the integer mean of the 10,000 highest pixel values of each
        /// frame, so a frame needs at least 10,000 pixels or the indexing throws and 1 is returned.
        /// </summary>
        public static Task<int> RunAutoExposure()
        {

            try
            {
                // Starting point and limits per bit depth: 10-bit starts at 60 with floor 1,
                // 12-bit at 10000 with floor 36 and cap 1179594. For any other depth the current
                // CameraIntegrationTime is kept, the floor stays 36, and only the phase-one cut
                // can change the time, since phase two makes no steps for such depths.
                int minIntegrationTime = 36;
                int maxIntegrationTime = 0;
                if (CameraBitsPerPixel == 10)
                {
                    CameraIntegrationTime = "60";
                    minIntegrationTime = 1;
                }
                else if (CameraBitsPerPixel == 12)
                {
                    CameraIntegrationTime = "10000";
                    minIntegrationTime = 36;
                    maxIntegrationTime = 1179594;
                }
                // The starting time is sent before the first frame so phase one measures at that
                // setting.
                IdInlineCommunications.Set_Integration_Time(CameraIntegrationTime);
                // averagesBrightness 0 against lastAverageBrightness 1,000,000 makes the first
                // stability test fail, so the loop body runs at least once; deviation is the
                // settle band (5 for 10-bit, 20 otherwise) and coolDownAmount the number of frames
                // to wait after a change (4 for 10-bit, 1 otherwise).
                int averagesBrightness = 0;
                int lastAverageBrightness = 1000000;
                int deviation = 20;
                int coolDown = 0;
                int coolDownAmount = 1;
                if (CameraBitsPerPixel == 10)
                {
                    coolDownAmount = 4;
                    deviation = 5;
                }
                coolDown = coolDownAmount;

                // Phase one loops while the new reading differs from the previous one by more than
                // deviation or while cool-down frames remain. A change resets coolDown before the
                // end-of-loop decrement, so with 4 the loop reads at least three more frames after
                // the frame that caused the change.
                while ((averagesBrightness < lastAverageBrightness - deviation) || (averagesBrightness > lastAverageBrightness + deviation) || (coolDown > 0))
                {
                    // Each frame also replaces the shared GeneralImageBuffer.
                    GeneralImageBuffer = IdInlineCommunications.GetImageData().Item1;
                    int[] data = Process_the_Image(GeneralImageBuffer);
                    lastAverageBrightness = averagesBrightness;
                    // Sorting ascending then reversing puts the brightest values first; 10,000
                    // values of at most 65535 sum to under int.MaxValue, and the division
                    // truncates.
                    Array.Sort(data);
                    Array.Reverse(data);
                    averagesBrightness = 0;
                    for (int i = 0; i < 10000; i++)
                    {
                        averagesBrightness = averagesBrightness + data[i];
                    }
                    averagesBrightness = averagesBrightness / 10000;
                    Console.WriteLine(averagesBrightness.ToString());
                    if (CameraBitsPerPixel == 10)
                    {
                        // A 10-bit reading of 800 or more is treated as saturated. The time is cut
                        // by a factor of 10 and clamped to the floor. For example, 60 becomes 6,
                        // and then 1. At the floor nothing changes, so the cool-down runs out.
                        if (averagesBrightness >= 800 && int.Parse(CameraIntegrationTime) > minIntegrationTime)
                        {
                            CameraIntegrationTime = (Math.Round(double.Parse(CameraIntegrationTime) / 10, 0)).ToString();
                            if (int.Parse(CameraIntegrationTime) <= minIntegrationTime)
                            {
                                CameraIntegrationTime = minIntegrationTime.ToString();
                            }
                            IdInlineCommunications.Set_Integration_Time(CameraIntegrationTime);
                            coolDown = coolDownAmount;
                        }
                    }
                    else
                    {
                        // Other depths use 4000 as the saturation level and 36 as the floor; from
                        // 10000 the time goes to 1000, then 100, then 36.
                        if (averagesBrightness >= 4000 && int.Parse(CameraIntegrationTime) > minIntegrationTime)
                        {
                            CameraIntegrationTime = (Math.Round(double.Parse(CameraIntegrationTime) / 10, 0)).ToString();
                            if (int.Parse(CameraIntegrationTime) <= minIntegrationTime)
                            {
                                CameraIntegrationTime = minIntegrationTime.ToString();
                            }
                            IdInlineCommunications.Set_Integration_Time(CameraIntegrationTime);
                            coolDown = coolDownAmount;
                        }
                    }
                    // Decremented every frame, so once readings stop moving the cool-down alone
                    // decides when the loop ends; it can go below zero, which the > 0 test treats
                    // like zero.
                    coolDown--;
                }
                // Proportional step. For example, at 10 bits with a time of 60 and a reading of
                // 350, the new time is 60 * 700 / 350 = 120. A dark reading of zero counts as 1.
                double integrationTime = int.Parse(CameraIntegrationTime);
                if (CameraBitsPerPixel == 10)
                {
                    integrationTime = Math.Round((700.0 / Math.Max(averagesBrightness, 1)) * integrationTime, 0, MidpointRounding.AwayFromZero);
                }
                else if (CameraBitsPerPixel == 12)
                {
                    // The 12-bit step aims at 3700 and is capped at maxIntegrationTime: for a time
                    // of 10000 and a reading of 1850 the new time is 20000. A reading of 0 gives
                    // an infinite quotient, which the cap turns into 1179594 when the current time
                    // is positive.
                    integrationTime = Math.Round((3700.0 / averagesBrightness) * integrationTime, 0, MidpointRounding.AwayFromZero);
                    if (integrationTime > maxIntegrationTime)
                    {
                        integrationTime = maxIntegrationTime;
                    }
                }
                // The step is sent as an integer string, but phase two does not write
                // CameraIntegrationTime, so after a run that field still holds the phase-one value
                // rather than the last time sent.
                IdInlineCommunications.Set_Integration_Time(((int)integrationTime).ToString());
                // Phase two reuses the same stability test, starting from phase one's last two
                // readings, and the reset cool-down makes it read at least one new frame.
                coolDown = coolDownAmount;
                while ((averagesBrightness < lastAverageBrightness - deviation) || (averagesBrightness > lastAverageBrightness + deviation) || (coolDown > 0))
                {
                    GeneralImageBuffer = IdInlineCommunications.GetImageData().Item1;
                    int[] data = Process_the_Image(GeneralImageBuffer);
                    lastAverageBrightness = averagesBrightness;
                    Array.Sort(data);
                    Array.Reverse(data);
                    averagesBrightness = 0;
                    for (int i = 0; i < 10000; i++)
                    {
                        averagesBrightness = averagesBrightness + data[i];
                    }
                    averagesBrightness = averagesBrightness / 10000;
                    Console.WriteLine(averagesBrightness.ToString());
                    if (CameraBitsPerPixel == 10)
                    {
                        // Only a reading outside 700 plus or minus deviation (695 to 705 at 10
                        // bits) triggers another proportional step and a new cool-down; inside the
                        // band the loop just waits for two consecutive readings to agree within
                        // deviation.
                        if (averagesBrightness < 700 - deviation || averagesBrightness > 700 + deviation)
                        {
                            integrationTime = Math.Round((700.0 / Math.Max(averagesBrightness, 1)) * integrationTime, 0, MidpointRounding.AwayFromZero);
                            IdInlineCommunications.Set_Integration_Time(((int)integrationTime).ToString());
                            coolDown = coolDownAmount;
                        }
                    }
                    else if (CameraBitsPerPixel == 12)
                    {
                        // The 12-bit band is 3680 to 3720.
                        if (averagesBrightness < 3700 - deviation || averagesBrightness > 3700 + deviation)
                        {
                            // Once the time equals the cap, no further steps are taken in either
                            // direction, so the loop ends when readings stop changing even if they
                            // stay outside the band.
                            if (integrationTime != maxIntegrationTime)
                            {
                                integrationTime = Math.Round((3700.0 / averagesBrightness) * integrationTime, 0, MidpointRounding.AwayFromZero);
                                if (integrationTime > maxIntegrationTime)
                                {
                                    integrationTime = maxIntegrationTime;
                                }
                                IdInlineCommunications.Set_Integration_Time(((int)integrationTime).ToString());
                                coolDown = coolDownAmount;
                            }
                        }
                    }
                    coolDown--;
                }
                // Success is reported only after phase two settles.
                return Task.FromResult(0);
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Error running auto-exposure.");
                // Any exception, such as CameraIntegrationTime failing to parse or an image
                // shorter than 10,000 pixels, ends the run with code 1 after logging; the camera
                // keeps whatever time was last sent.
                return Task.FromResult(1);
            }
        }
        #endregion

        #region Align Instrument        
        /// <summary>
        /// Measures the target grid in a fresh frame and stores scale, crop margins and region
        /// positions on the given device. Returns false for a null device, a failed edge detection,
        /// a scale below TransRoiSizeMod / 4, or any exception; when AllignmentAuto is false
        /// nothing is measured and true is returned.
        /// </summary>
        public static bool AlignInstrument(IdtxDevice currentSelectedDevice)
        {
            if (currentSelectedDevice == null)
                return false;

            try
            {
                if (AllignmentAuto)
                {
                    // Edge_Detection reads HighlightEdgesFilter, so alignment runs with the
                    // run-length filter on and leaves the flag set afterwards.
                    if (!HighlightEdgesFilter)
                    {
                        HighlightEdgesFilter = true;
                    }
                    GeneralImageBuffer = IdInlineCommunications.GetImageData().Item1;
                    // Reversing the whole row-major array rotates the frame by 180 degrees, so
                    // image index k becomes W * H - 1 - k; the position math below mirrors
                    // coordinates back with CameraWidth - x and CameraHeight - y.
                    var image = Process_the_Image(GeneralImageBuffer).Reverse().ToArray();

                    EdgeDetectionResult edgeDetectionResult = new EdgeDetectionResult();

                    // On failure the result carries Success false and the exception, and this
                    // method returns false without touching the device.
                    edgeDetectionResult = Edge_Detection(image);

                    if (edgeDetectionResult.Success)
                    {
                        if (currentSelectedDevice.MeasurementAreaSizeData == null)
                        {
                            currentSelectedDevice.MeasurementAreaSizeData = new double[4];
                        }
                        if (currentSelectedDevice.ImageCropData == null)
                        {
                            currentSelectedDevice.ImageCropData = new int[4];
                        }
                        // Scale is the span between the first and fourth vertical edges divided by
                        // 12: edges at X = 200 and 1040 give 840 / 12 = 70.
                        double roiPixelPerMm = (edgeDetectionResult.RoiTTopRight.X - edgeDetectionResult.RoiTTopLeft.X) / 12;
                        // TransRoiSizeMod / 4 is integer division and equals 12, so scales below
                        // 12 are rejected before any size or position is changed, apart from the
                        // two arrays allocated above.
                        if (roiPixelPerMm < TransRoiSizeMod/4)
                        {
                            return false;
                        }
                        // Both sizes are shared statics updated before positions are computed:
                        // scale 70 gives TransRoiSize 4 * 70 - 50 = 230 and RoiHeight 2 * 70 =
                        // 140.
                        TransRoiSize = (int)(4 * roiPixelPerMm) - TransRoiSizeMod;
                        RoiHeight = (int)(RoiHeightModifier * roiPixelPerMm);
                        double actualMeasureX = edgeDetectionResult.RoiTTopLeft.X;
                        double actualMeasureY = edgeDetectionResult.RoiTTopLeft.Y;
                        // Height and width are inclusive spans, hence the + 1: a top edge at 100
                        // and a bottom edge at 800 give 701.
                        double actualMeasureHeight = (edgeDetectionResult.RoiTBottomLeft.Y - edgeDetectionResult.RoiTTopLeft.Y) + 1;
                        double actualMeasureWidth = (edgeDetectionResult.RoiTTopRight.X - edgeDetectionResult.RoiTTopLeft.X) + 1;

                        // Each margin resolves to the smaller of its maximum and the room
                        // available: when the top edge lies above row 207, MaxTopOffset + (Y -
                        // MaxTopOffset) is just (int)Y, so Y = 150 gives 150 while Y = 300 gives
                        // 207.
                        if (edgeDetectionResult.RoiTTopLeft.Y - MaxTopOffset < 0)
                        {
                            TopOffset = MaxTopOffset + ((int)edgeDetectionResult.RoiTTopLeft.Y - MaxTopOffset);
                        }
                        else
                        {
                            TopOffset = MaxTopOffset;
                        }
                        // Bottom room is CameraHeight minus the truncated bottom edge: a bottom
                        // edge at 900 on a 1024-high frame leaves 124, below MaxBottomOffset 250,
                        // so BottomOffset becomes 124.
                        if (edgeDetectionResult.RoiTBottomLeft.Y + MaxBottomOffset > IdInlineProcessing.CameraHeight)
                        {
                            BottomOffset = MaxBottomOffset + (IdInlineProcessing.CameraHeight - (int)edgeDetectionResult.RoiTBottomLeft.Y - MaxBottomOffset);
                        }
                        else
                        {
                            BottomOffset = MaxBottomOffset;
                        }
                        // Left and right follow the same rule with 36 as the maximum: a left edge
                        // at 20 gives 20, and a right edge at 1260 on a 1280-wide frame gives 36 +
                        // (1280 - 1260 - 36) = 20.
                        if (edgeDetectionResult.RoiTTopLeft.X - MaxLeftOffset < 0)
                        {
                            LeftOffset = MaxLeftOffset + ((int)edgeDetectionResult.RoiTTopLeft.X - MaxLeftOffset);
                        }
                        else
                        {
                            LeftOffset = MaxLeftOffset;
                        }
                        if (edgeDetectionResult.RoiTTopRight.X + MaxRightOffset > IdInlineProcessing.CameraWidth)
                        {
                            RightOffset = MaxRightOffset + (IdInlineProcessing.CameraWidth - (int)edgeDetectionResult.RoiTTopRight.X - MaxRightOffset);
                        }
                        else
                        {
                            RightOffset = MaxRightOffset;
                        }

                        // Indexes 0 and 1 are vertical margins and 2 and 3 horizontal, the same
                        // split ConvertTo16BitPerPixelWithCrop applies to ImageCropOffsets.
                        // Example: Y = 100 gives TopOffset 100 and margin 0; a bottom edge at 800
                        // (height 701) gives BottomOffset 224 and 1024 - (100 + 224 + 701) = -1
                        // for index 1.
                        currentSelectedDevice.ImageCropData[0] = (int)Math.Round(actualMeasureY - TopOffset, 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.ImageCropData[1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (actualMeasureY + BottomOffset + actualMeasureHeight), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.ImageCropData[2] = (int)Math.Round(actualMeasureX - LeftOffset, 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.ImageCropData[3] = (int)Math.Round(IdInlineProcessing.CameraWidth - (actualMeasureX + RightOffset + actualMeasureWidth), 0, MidpointRounding.AwayFromZero);

                        // Negative margins, like the -1 above, are raised to zero.
                        for (int i = 0; i < currentSelectedDevice.ImageCropData.Length; i++)
                        {
                            if (currentSelectedDevice.ImageCropData[i] < 0)
                                currentSelectedDevice.ImageCropData[i] = 0;
                        }

                        // Both location tables are rebuilt each run, sized by NumberOfIdRois and
                        // NumberOfTransRois; the code below writes indexes 0 to 6 and 0 to 5, so
                        // smaller counts throw, are caught and return false after the sizes and
                        // crop data have already changed.
                        currentSelectedDevice.RoiLocations = new int[IdInlineProcessing.NumberOfIdRois][];
                        for (int j = 0; j < IdInlineProcessing.NumberOfIdRois; j++)
                        {
                            currentSelectedDevice.RoiLocations[j] = new int[3];
                        }
                        // With the default of 7 transmission slots, index 6 is allocated but left
                        // at {0, 0}.
                        currentSelectedDevice.TransmissionRoiLocations = new int[IdInlineProcessing.NumberOfTransRois][];
                        for (int j = 0; j < IdInlineProcessing.NumberOfTransRois; j++)
                        {
                            currentSelectedDevice.TransmissionRoiLocations[j] = new int[2];
                        }

                        // Each ID region is stored as [x, y, code]: the center from the rotated
                        // frame is offset by half the region size and mirrored with CameraWidth -
                        // x and CameraHeight - y. Region 0 subtracts half of RoiWidth before
                        // mirroring, so X = 400 gives 1280 - (400 - 266) = 1146.
                        currentSelectedDevice.RoiLocations[0][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiH1Center.X - (double)RoiWidth / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[0][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiH1Center.Y + (double)RoiHeight / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[0][2] = 2;

                        // Regions 1 and 2 add half of RoiWidth instead, so X = 800 gives 1280 -
                        // (800 + 266) = 214. The third values written for regions 0 to 6 are 2, 1,
                        // 1, 2, 4, 3, 4.
                        currentSelectedDevice.RoiLocations[1][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiH2Center.X + (double)RoiWidth / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[1][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiH2Center.Y + (double)RoiHeight / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[1][2] = 1;

                        currentSelectedDevice.RoiLocations[2][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiH3Center.X + (double)RoiWidth / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[2][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiH3Center.Y + (double)RoiHeight / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[2][2] = 1;

                        currentSelectedDevice.RoiLocations[3][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiH4Center.X - (double)RoiWidth / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[3][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiH4Center.Y + (double)RoiHeight / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[3][2] = 2;

                        // Regions 4 to 6 sit on the middle horizontal edge and swap the sizes,
                        // using half of RoiHeight along x and half of RoiWidth along y.
                        currentSelectedDevice.RoiLocations[4][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiH5Center.X + (double)RoiHeight / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[4][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiH5Center.Y - (double)RoiWidth / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[4][2] = 4;

                        currentSelectedDevice.RoiLocations[5][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiH6Center.X - (double)RoiHeight / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[5][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiH6Center.Y + (double)RoiWidth / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[5][2] = 3;

                        currentSelectedDevice.RoiLocations[6][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiH7Center.X + (double)RoiHeight / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[6][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiH7Center.Y - (double)RoiWidth / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.RoiLocations[6][2] = 4;

                        // Transmission regions are squares of TransRoiSize stored as [x, y]: with
                        // size 230 and T1 center (620, 300), x = 1280 - 735 = 545 and y = 1024 -
                        // 415 = 609.
                        currentSelectedDevice.TransmissionRoiLocations[0][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiT1Center.X + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.TransmissionRoiLocations[0][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiT1Center.Y + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);

                        currentSelectedDevice.TransmissionRoiLocations[1][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiT2Center.X + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.TransmissionRoiLocations[1][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiT2Center.Y + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);

                        currentSelectedDevice.TransmissionRoiLocations[2][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiT3Center.X + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.TransmissionRoiLocations[2][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiT3Center.Y + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);

                        currentSelectedDevice.TransmissionRoiLocations[3][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiT4Center.X + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.TransmissionRoiLocations[3][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiT4Center.Y + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);

                        currentSelectedDevice.TransmissionRoiLocations[4][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiT5Center.X + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.TransmissionRoiLocations[4][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiT5Center.Y + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);

                        currentSelectedDevice.TransmissionRoiLocations[5][0] = (int)Math.Round(IdInlineProcessing.CameraWidth - (edgeDetectionResult.RoiT6Center.X + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);
                        currentSelectedDevice.TransmissionRoiLocations[5][1] = (int)Math.Round(IdInlineProcessing.CameraHeight - (edgeDetectionResult.RoiT6Center.Y + (double)TransRoiSize / 2), 0, MidpointRounding.AwayFromZero);

                        // Scale and the measured grid box (left, top, width, height, in the
                        // rotated frame) are written last.
                        currentSelectedDevice.PixelsPerMm = roiPixelPerMm;
                        currentSelectedDevice.MeasurementAreaSizeData[0] = actualMeasureX;
                        currentSelectedDevice.MeasurementAreaSizeData[1] = actualMeasureY;
                        currentSelectedDevice.MeasurementAreaSizeData[2] = actualMeasureWidth;
                        currentSelectedDevice.MeasurementAreaSizeData[3] = actualMeasureHeight;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                RLog.Error(e, "Error in AlignInstrument");
                return false;
            }

            // Also reached when AllignmentAuto is false, in which case the device is left
            // unchanged.
            return true;
        }
        #endregion

        /// <summary>
        /// Finds the grid lines of the target in a row-major frame of CameraWidth x CameraHeight
        /// values: central-difference gradients, an optional run-length filter that keeps only long
        /// straight responses, grouping of surviving points into columns and rows, pruning of
        /// crowded edges, and assignment of corners and region centers from the first four vertical
        /// and first three horizontal edges. Failures inside the try, including too few edges,
        /// return Success false with the exception in ErrorReport.
        /// </summary>
        public static EdgeDetectionResult Edge_Detection(int[] imageData)
        {
            EdgeDetectionResult result = new EdgeDetectionResult();
            // Runs before the try, so an empty array throws to the caller instead of producing a
            // failed result.
            int max = imageData.Max();

            try
            {
                result.XDerivitives = new List<int>();
                result.YDerivitives = new List<int>();

                List<int> XThresholdPassed = new List<int>();
                List<int> YThresholdPassed = new List<int>();

                int pixelSampleOffset = 1;

                // XDerivitives holds |left - right| / 2 for every interior pixel, row by row,
                // giving (CameraHeight - 2) * (CameraWidth - 2) entries, 1022 * 1278 = 1,306,116
                // by default; entry k belongs to pixel row k / 1278 + 1, column k % 1278 + 1. A
                // shorter imageData throws here.
                for (int indexHeight = pixelSampleOffset; indexHeight < CameraHeight - pixelSampleOffset; indexHeight++)
                {
                    for (int indexWidth = pixelSampleOffset; indexWidth < CameraWidth - pixelSampleOffset; indexWidth++)
                    {
                        int deltaValueX = Math.Abs(imageData[indexHeight * CameraWidth + indexWidth - pixelSampleOffset] - imageData[indexHeight * CameraWidth + indexWidth + pixelSampleOffset]) / 2;
                        result.XDerivitives.Add(deltaValueX);
                    }
                }

                // YDerivitives uses the pixels above and below in the same layout, so the two
                // lists line up index by index; with 16-bit inputs each value is at most 32767.
                for (int indexHeight = pixelSampleOffset; indexHeight < CameraHeight - pixelSampleOffset; indexHeight++)
                {
                    for (int indexWidth = pixelSampleOffset; indexWidth < CameraWidth - pixelSampleOffset; indexWidth++)
                    {
                        int deltaValueY = Math.Abs(imageData[(indexHeight - pixelSampleOffset) * CameraWidth + indexWidth] - imageData[(indexHeight + pixelSampleOffset) * CameraWidth + indexWidth]) / 2;
                        result.YDerivitives.Add(deltaValueY);
                    }
                }

                // The filter only marks indexes; zeroing waits until both scans finish so each run
                // is measured on unmodified values.
                if (HighlightEdgesFilter)
                {
                    // Y responses, which mark horizontal edges, are judged along the row: non-zero
                    // values at or below 10 percent of the largest are marked for removal, and
                    // stronger ones are kept only if their run of strong neighbours is long
                    // enough.
                    int maxY = result.YDerivitives.Max();
                    int runLength = 0;
                    for (int indexWidth = 0; indexWidth < result.YDerivitives.Count(); indexWidth += 1)
                    {
                        if (result.YDerivitives[indexWidth] != 0)
                        {

                            if (result.YDerivitives[indexWidth] > maxY * 0.1)
                            {
                                int localCountY = 1;
                                runLength = 0;
                                // The backward and forward counts both start at the value itself,
                                // so localCountY is 1 plus the run back including itself plus the
                                // run forward including itself. The walk follows the flat list, so
                                // a run can continue from the end of one row into the next.
                                while (result.YDerivitives[indexWidth - runLength] > maxY * 0.1)
                                {
                                    localCountY++;

                                    runLength++;
                                    if (indexWidth - runLength <= 0)
                                        break;
                                }
                                runLength = 0;
                                while (result.YDerivitives[indexWidth + runLength] > maxY * 0.1)
                                {
                                    localCountY++;

                                    runLength++;
                                    if (indexWidth + runLength >= result.YDerivitives.Count())
                                        break;
                                }
                                // Kept only if the count reaches CameraWidth / 5, which is 256: a
                                // strong value with 100 strong neighbours on each side gives 1 +
                                // 101 + 101 = 203 and is marked.
                                if (localCountY < CameraWidth / 5)
                                { YThresholdPassed.Add(indexWidth); }
                            }
                            else
                            { YThresholdPassed.Add(indexWidth); }

                        }
                    }
                    // X responses, which mark vertical edges, are judged the same way but along
                    // the column, stepping by the derivative row width CameraWidth - 2, and still
                    // against CameraWidth / 5.
                    int maxX = result.XDerivitives.Max();
                    runLength = 0;
                    for (int indexHeight = 0; indexHeight < result.XDerivitives.Count(); indexHeight += 1)
                    {
                        if (result.XDerivitives[indexHeight] != 0)
                        {

                            if (result.XDerivitives[indexHeight] > maxX * 0.1)
                            {
                                int localCountX = 1;
                                runLength = 0;
                                while (result.XDerivitives[indexHeight - runLength * (CameraWidth - 2 * pixelSampleOffset)] > maxX * 0.1)
                                {
                                    localCountX++;

                                    runLength++;
                                    if (indexHeight - runLength * (CameraWidth - 2 * pixelSampleOffset) <= 0)
                                        break;
                                }
                                runLength = 0;
                                while (result.XDerivitives[indexHeight + runLength * (CameraWidth - 2 * pixelSampleOffset)] > maxX * 0.1)
                                {
                                    localCountX++;
                                    runLength++;
                                    if (indexHeight + runLength * (CameraWidth - 2 * pixelSampleOffset) >= result.XDerivitives.Count())
                                        break;

                                }
                                if (localCountX < CameraWidth / 5)
                                { XThresholdPassed.Add(indexHeight); }
                            }
                            else
                            { XThresholdPassed.Add(indexHeight); }

                        }
                    }
                }
                // Applied whether or not the filter ran; without it both lists are empty and every
                // non-zero gradient survives.
                foreach (var i in XThresholdPassed)
                {
                    result.XDerivitives[i] = 0;
                }
                foreach (var i in YThresholdPassed)
                {
                    result.YDerivitives[i] = 0;
                }

                // Calculate the coordinates and corresponding values
                var YPosition = new List<List<double>>();

                // Each remaining non-zero Y response becomes an (x, y) point in derivative
                // coordinates, one less than image coordinates; rounding an integer row to one
                // decimal leaves it unchanged.
                for (int indexHeight = 0; indexHeight < result.YDerivitives.Count; indexHeight++)
                {
                    double XCoordinate = indexHeight % (CameraWidth - 2 * pixelSampleOffset);
                    double RYPosition = Math.Round((double)((indexHeight / (CameraWidth - 2 * pixelSampleOffset))), 1, MidpointRounding.ToEven);
                    if (result.YDerivitives[indexHeight] != 0)
                    {
                        var coordinate = new List<double>();
                        coordinate.Add(XCoordinate);
                        coordinate.Add(RYPosition);
                        YPosition.Add(coordinate);
                    }
                }
                // X responses are turned into points the same way.
                var XPosition = new List<List<double>>();

                for (int indexHeight = 0; indexHeight < result.XDerivitives.Count; indexHeight++)
                {
                    double RXPosition = indexHeight % (CameraWidth - 2 * pixelSampleOffset);
                    double YPosition2 = Math.Round((double)((indexHeight / (CameraWidth - 2 * pixelSampleOffset))), 1, MidpointRounding.ToEven);
                    if (result.XDerivitives[indexHeight] != 0)
                    {
                        var coordinate = new List<double>();
                        coordinate.Add(RXPosition);
                        coordinate.Add(YPosition2);
                        XPosition.Add(coordinate);
                    }
                }

                List<List<double>> YGroup = new List<List<double>>();
                List<List<double>> YGroupY = new List<List<double>>();

                // A point joins a group when it lies within ErrorCoefficient of the group's first
                // point; for 1,310,720 pixels that is 52, so rows 300 and 340 fall in one group
                // while 300 and 360 start two.
                int ErrorCoefficient = CameraPixelCount / 25000;
                foreach (var entryY in YPosition)
                {
                    if (YGroupY.Count() != 0)
                    {
                        bool found = false;
                        // Every group is checked, so a point within range of several groups is
                        // added to each of them, and a point matching none starts a new group.
                        for (int i = 0; i < YGroupY.Count(); i++)
                        {
                            // Horizontal edges are grouped by y, and the y values kept in YGroupY
                            // are averaged into Yedges.
                            if (entryY[1] >= YGroupY[i][0] - ErrorCoefficient && entryY[1] <= YGroupY[i][0] + ErrorCoefficient)
                            {
                                YGroup[i].Add(entryY[0]);
                                YGroupY[i].Add(entryY[1]);
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            List<double> ytemp = new List<double>();
                            ytemp.Add(entryY[0]);
                            YGroup.Add(ytemp);
                            List<double> ytemp2 = new List<double>();
                            ytemp2.Add(entryY[1]);
                            YGroupY.Add(ytemp2);
                        }
                    }
                    else
                    {
                        List<double> ytemp = new List<double>();
                        ytemp.Add(entryY[0]);
                        YGroup.Add(ytemp);
                        List<double> ytemp2 = new List<double>();
                        ytemp2.Add(entryY[1]);
                        YGroupY.Add(ytemp2);
                    }
                }
                List<List<double>> XGroup = new List<List<double>>();
                List<List<double>> XGroupY = new List<List<double>>();

                // Vertical edges are grouped by x, and the x values in XGroup are averaged into
                // Xedges.
                foreach (var entryX in XPosition)
                {
                    if (XGroup.Count() != 0)
                    {
                        bool found = false;
                        for (int i = 0; i < XGroup.Count(); i++)
                        {
                            if (entryX[0] >= XGroup[i][0] - ErrorCoefficient && entryX[0] <= XGroup[i][0] + ErrorCoefficient)
                            {
                                XGroup[i].Add(entryX[0]);
                                XGroupY[i].Add(entryX[1]);
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            List<double> xtemp = new List<double>();
                            xtemp.Add(entryX[0]);
                            XGroup.Add(xtemp);
                            List<double> xtemp2 = new List<double>();
                            xtemp2.Add(entryX[1]);
                            XGroupY.Add(xtemp2);
                        }
                    }
                    else
                    {
                        List<double> xtemp = new List<double>();
                        xtemp.Add(entryX[0]);
                        XGroup.Add(xtemp);
                        List<double> xtemp2 = new List<double>();
                        xtemp2.Add(entryX[1]);
                        XGroupY.Add(xtemp2);
                    }
                }

                List<double> Xedges = new List<double>();
                List<double> Yedges = new List<double>();

                // Each group's mean gives one edge position; sorting orders them left to right and
                // top to bottom in the rotated frame.
                foreach (var XEdge in XGroup)
                {
                    Xedges.Add(XEdge.Average());
                }
                foreach (var YEdge in YGroupY)
                {
                    Yedges.Add(YEdge.Average());
                }
                Xedges.Sort();
                Yedges.Sort();
                List<int> indexXToRemove = new List<int>();
                List<int> indexYToRemove = new List<int>();

                // With more than four vertical edges, an edge is dropped when the gap to its right
                // is more than 20 smaller than the following gap; for the last two, the gap to the
                // left is compared with the gap before it. For [100, 110, 400, 700, 1000], 10 <
                // 290 - 20 removes 100 and nothing else, leaving four edges.
                if (Xedges.Count > 4)
                {

                    for (int i = 0; i < Xedges.Count(); i++)
                    {
                        if (i >= Xedges.Count() - 2)
                        {
                            if (Xedges[i] - Xedges[i - 1] < Xedges[i - 1] - Xedges[i - 2] - 20)
                            {
                                indexXToRemove.Add(i);
                            }

                        }
                        else if (Xedges[i + 1] - Xedges[i] < Xedges[i + 2] - Xedges[i + 1] - 20)
                        {
                            indexXToRemove.Add(i);
                        }
                    }
                    indexXToRemove.Sort();

                    // Indexes are removed from the highest down so the earlier ones stay valid.
                    for (int indexWidth = indexXToRemove.Count() - 1; indexWidth >= 0; indexWidth--)
                    {
                        Xedges.RemoveAt(indexXToRemove[indexWidth]);
                    }
                }


                // The same pruning runs on horizontal edges when there are more than three.
                if (Yedges.Count > 3)
                {

                    for (int i = 0; i < Yedges.Count(); i++)
                    {
                        if (i >= Yedges.Count() - 2)
                        {
                            if (Yedges[i] - Yedges[i - 1] < Yedges[i - 1] - Yedges[i - 2] - 20)
                            {
                                indexYToRemove.Add(i);
                            }
                        }
                        else if (Yedges[i + 1] - Yedges[i] < Yedges[i + 2] - Yedges[i + 1] - 20)
                        {
                            indexYToRemove.Add(i);
                        }
                    }

                    indexYToRemove.Sort();

                    for (int j = indexYToRemove.Count() - 1; j >= 0; j--)
                    {
                        Yedges.RemoveAt(indexYToRemove[j]);
                    }
                }

                // Fewer than four vertical or three horizontal edges throws, which the catch turns
                // into Success false; any extra edges are ignored, as only indexes 0 to 3 and 0 to
                // 2 are read.
                if (Xedges.Count < 4 || Yedges.Count() < 3)
                {
                    throw new Exception("To Few Edges Detected");
                }

                // The outer box spans the first and fourth vertical edges and the first and third
                // horizontal edges.
                result.RoiTTopLeft.X = Xedges[0];
                result.RoiTTopLeft.Y = Yedges[0];
                result.RoiTTopRight.X = Xedges[3];
                result.RoiTTopRight.Y = Yedges[0];
                result.RoiTBottomLeft.X = Xedges[0];
                result.RoiTBottomLeft.Y = Yedges[2];
                result.RoiTBottomRight.X = Xedges[3];
                result.RoiTBottomRight.Y = Yedges[2];
                // H1 to H4 sit on the two inner vertical edges, halfway down the upper and lower
                // bands; for Yedges [100, 450, 800] their y values are 275 and 625.
                result.RoiH1Center.X = Xedges[1];
                result.RoiH1Center.Y = Yedges[0] + (Yedges[1] - Yedges[0]) / 2;
                result.RoiH2Center.X = Xedges[2];
                result.RoiH2Center.Y = Yedges[0] + (Yedges[1] - Yedges[0]) / 2;
                result.RoiH3Center.X = Xedges[1];
                result.RoiH3Center.Y = Yedges[1] + (Yedges[2] - Yedges[1]) / 2;
                result.RoiH4Center.X = Xedges[2];
                result.RoiH4Center.Y = Yedges[1] + (Yedges[2] - Yedges[1]) / 2;
                // H5 to H7 sit on the middle horizontal edge, centered in each of the three
                // columns between vertical edges.
                result.RoiH5Center.X = Xedges[0] + (Xedges[1] - Xedges[0]) / 2;
                result.RoiH5Center.Y = Yedges[1];
                result.RoiH6Center.X = Xedges[1] + (Xedges[2] - Xedges[1]) / 2;
                result.RoiH6Center.Y = Yedges[1];
                result.RoiH7Center.X = Xedges[2] + (Xedges[3] - Xedges[2]) / 2;
                result.RoiH7Center.Y = Yedges[1];
                // T centers are the middles of the cells of the three-by-two grid; T0 shares the x
                // of T1 and T6 but lies on the middle horizontal edge.
                result.RoiT0Center.X = Xedges[1] + (Xedges[2] - Xedges[1]) / 2;
                result.RoiT0Center.Y = Yedges[1];
                result.RoiT1Center.X = Xedges[1] + (Xedges[2] - Xedges[1]) / 2;
                result.RoiT1Center.Y = Yedges[0] + (Yedges[1] - Yedges[0]) / 2;
                result.RoiT2Center.X = Xedges[0] + (Xedges[1] - Xedges[0]) / 2;
                result.RoiT2Center.Y = Yedges[1] + (Yedges[2] - Yedges[1]) / 2;
                result.RoiT3Center.X = Xedges[2] + (Xedges[3] - Xedges[2]) / 2;
                result.RoiT3Center.Y = Yedges[1] + (Yedges[2] - Yedges[1]) / 2;
                result.RoiT4Center.X = Xedges[0] + (Xedges[1] - Xedges[0]) / 2;
                result.RoiT4Center.Y = Yedges[0] + (Yedges[1] - Yedges[0]) / 2;
                result.RoiT5Center.X = Xedges[2] + (Xedges[3] - Xedges[2]) / 2;
                result.RoiT5Center.Y = Yedges[0] + (Yedges[1] - Yedges[0]) / 2;
                result.RoiT6Center.X = Xedges[1] + (Xedges[2] - Xedges[1]) / 2;
                result.RoiT6Center.Y = Yedges[1] + (Yedges[2] - Yedges[1]) / 2;

                int maxVal1 = result.XDerivitives.Max();
                int maxVal2 = result.YDerivitives.Max();
                result.Derivitives = new List<byte>();

                // Builds a preview of the combined gradient: each sum of an X and a Y value is at
                // most 65534 and fits in 16 bits, so the first two bytes from BitConverter hold it
                // in the machine's byte order.
                for (int indexHeight = 0; indexHeight < result.XDerivitives.Count; indexHeight++)
                {
                    byte[] temp = BitConverter.GetBytes(result.XDerivitives[indexHeight] + result.YDerivitives[indexHeight]);
                    result.Derivitives.Add(temp[0]);
                    result.Derivitives.Add(temp[1]);
                }
                // Convert_To_16BitPerPixel shifts the sums by the current CameraBitsPerPixel and
                // reverses their order; the byte pairs form a (CameraWidth - 2) x (CameraHeight -
                // 2) grid.
                result.Derivitives = Convert_To_16BitPerPixel(result.Derivitives.ToArray()).ToList();
                result.Success = true;
                return result;

            }
            catch (Exception e)
            {
                // Fields filled before the failure, such as the gradient lists, stay on the
                // returned result.
                result.Success = false;
                result.ErrorReport = e;
                return result;
            }
        }
    }
}
