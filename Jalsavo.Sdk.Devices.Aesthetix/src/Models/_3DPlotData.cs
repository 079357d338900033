/*
 * Holds a flat float height array with Columns, Rows and scaling fields. Only HeightData is set by
 * the constructor; the other fields keep their defaults until assigned.
 */
namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

public class _3DPlotData
{
    public bool CropOccured = false;

    public int Columns;
    public int Rows;

    public float[] HeightData;

    public int NumericType;

    public float DataUnit;

    public int AlgoType;

    public double MinValue;

    public double MaxValue;

    public double PixelSizeX;

    public double PixelSizeY;

    public _3DPlotData(float[] heightData)
    {
        HeightData = heightData;
    }
}
