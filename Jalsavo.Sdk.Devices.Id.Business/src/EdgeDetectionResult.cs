using System;
using System.Collections.Generic;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary>
    /// A data Structure that holds the functional result collection of the edge detection processing.
    /// </summary>

    public struct EdgeDetectionResult
    {
        /// <summary>
        /// An Array of point Coordinates in the region of the line object of the Aligns.
        /// </summary>
        public List<byte> Derivitives;
        
        /// <summary>
        /// An array of X distance positions along the line object of the Aligns.
        /// </summary>
        public List<int> XDerivitives;

        /// <summary>
        /// An array of Y distance positions along the line object of the Aligns.
        /// </summary>
        public List<int> YDerivitives;

        /// <summary>
        /// A Coordinate position for the top left corner of the sample ROI of top align set.
        /// </summary>
        public Coordinate RoiTTopLeft;
        
        /// <summary>
        /// A Coordinate position for the top right corner of the sample ROI of top align set.
        /// </summary>
        public Coordinate RoiTTopRight;

        /// <summary>
        /// A Coordinate position for the bottom left corner of the sample ROI of top align set.
        /// </summary>
        public Coordinate RoiTBottomLeft;

        /// <summary>
        /// A Coordinate position for the bottom right corner of the sample ROI of top align set.
        /// </summary>
        public Coordinate RoiTBottomRight;
        
        /// <summary>
        /// A Coordinate position for the bottom center of the sample ROI of the H1 align set.
        /// </summary>
        public Coordinate RoiH1Center;

        /// <summary>
        /// A Coordinate position for the bottom center of the sample ROI of the H2 align set.
        /// </summary>
        public Coordinate RoiH2Center;

        /// <summary>
        /// A Coordinate position for the bottom center of the sample ROI of the H3 align set.
        /// </summary>
        public Coordinate RoiH3Center;

        /// <summary>
        /// A Coordinate position for the bottom center of the sample ROI of the H4 align set.
        /// </summary>
        public Coordinate RoiH4Center;

        /// <summary>
        /// A Coordinate position for the bottom center of the sample ROI of the H5 align set.
        /// </summary>
        public Coordinate RoiH5Center;

        /// <summary>
        /// A Coordinate position for the bottom center of the sample ROI of the H6 align set.
        /// </summary>
        public Coordinate RoiH6Center;
        
        /// <summary>
        /// A Coordinate position for the bottom center of the sample ROI of the H7 align set.
        /// </summary>
        public Coordinate RoiH7Center;

        /// <summary>
        /// A Coordinate position for the right align of the sample ROI of the T0 align set.
        /// </summary>
        public Coordinate RoiT0Center;
        
        /// <summary>
        /// A Coordinate position for the right align of the sample ROI of the T1 align set.
        /// </summary>
        public Coordinate RoiT1Center;
        
        /// <summary>
        /// A Coordinate position for the right align of the sample ROI of the T2 align set.
        /// </summary>
        public Coordinate RoiT2Center;
        
        /// <summary>
        /// A Coordinate position for the right align of the sample ROI of the T3 align set.
        /// </summary>
        public Coordinate RoiT3Center;
        
        /// <summary>
        /// A Coordinate position for the right align of the sample ROI of the T4 align set.
        /// </summary>
        public Coordinate RoiT4Center;
        
        /// <summary>
        /// A Coordinate position for the right align of the sample ROI of the T5 align set.
        /// </summary>
        public Coordinate RoiT5Center;
        
        /// <summary>
        /// A Coordinate position for the right align of the sample ROI of the T6 align set.
        /// </summary>
        public Coordinate RoiT6Center;

        /// <summary>
        /// A Boolean result to denote success.
        /// </summary>
        public bool Success;

        /// <summary>
        /// A Exception created during the alignment process.
        /// </summary>
        public Exception ErrorReport;
    }
}
