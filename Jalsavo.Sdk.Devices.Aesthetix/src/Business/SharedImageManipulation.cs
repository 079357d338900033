using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business;

/// <summary>
/// Turns the images the Aesthetix kernel sends into bitmaps. Each image is a 16-byte header, then
/// the pixels row by row without padding. The header holds four little-endian ints: width, height,
/// bits per pixel (8 grey or palette index, 16 grey, 24 BGR, 32 float height) and a reserved one.
/// </summary>
public static class SharedImageManipulation
{
    private const int HeaderSize = 16;
    private const double Dpi = 96;

    /// <summary>
    /// Null when the array is too short for its header.
    /// </summary>
    public static BitmapSource? Create_Image_From_Aesthetix_Byte_Array(byte[] input, BitmapPalette? palette = null)
    {
        if (input.Length < HeaderSize)
            return null;

        var bitmap = UpdateWritableBitmapPropertiesFromAesthetixByteArray(input.AsSpan(0, HeaderSize), palette, null);
        bitmap.WritePixels(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight), input, bitmap.BackBufferStride, HeaderSize);
        return bitmap;
    }

    /// <summary>
    /// Keeps the previous bitmap when it is still writable and of the size and format the header
    /// gives; otherwise makes a new one.
    /// </summary>
    public static WriteableBitmap UpdateWritableBitmapPropertiesFromAesthetixByteArray(ReadOnlySpan<byte> header, BitmapPalette? palette, WriteableBitmap? previous)
    {
        var width = BitConverter.ToInt32(header[..4]);
        var height = BitConverter.ToInt32(header[4..8]);
        var format = BitConverter.ToInt32(header[8..12]) switch
        {
            8 => palette != null ? PixelFormats.Indexed8 : PixelFormats.Gray8,
            16 => PixelFormats.Gray16,
            24 => PixelFormats.Bgr24,
            32 => PixelFormats.Gray32Float,
            var bits => throw new NotSupportedException($"Aesthetix images with {bits} bits per pixel are not supported.")
        };

        if (previous is { IsFrozen: false } && previous.PixelWidth == width && previous.PixelHeight == height && previous.Format == format)
            return previous;

        return new WriteableBitmap(width, height, Dpi, Dpi, format, palette);
    }

    /// <summary>
    /// Cuts the given number of pixels off each side.
    /// </summary>
    public static BitmapSource Crop_Image_Data(BitmapSource image, int left, int top, int right, int bottom)
    {
        return new CroppedBitmap(image, new Int32Rect(left, top, image.PixelWidth - left - right, image.PixelHeight - top - bottom));
    }

    /// <summary>
    /// The pixels as floats, row by row.
    /// </summary>
    public static float[] Get_Pixel_Data_As_Float(BitmapSource image)
    {
        var floatImage = new FormatConvertedBitmap(image, PixelFormats.Gray32Float, null, 0);
        var pixels = new float[floatImage.PixelWidth * floatImage.PixelHeight];
        floatImage.CopyPixels(pixels, floatImage.PixelWidth * sizeof(float), 0);
        return pixels;
    }

    /// <summary>
    /// Reverses the order of the rows.
    /// </summary>
    public static float[] Inverse_Data_Y_Axis(float[] data, int height)
    {
        var width = data.Length / height;
        var inverted = new float[data.Length];
        for (var row = 0; row < height; row++)
            Array.Copy(data, row * width, inverted, (height - 1 - row) * width, width);
        return inverted;
    }

    /// <summary>
    /// Decodes an encoded image (PNG, BMP, ...).
    /// </summary>
    public static ImageSource LoadImage(byte[] imageData)
    {
        var image = new BitmapImage();
        using var stream = new MemoryStream(imageData);
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        image.Freeze();
        return image;
    }
}
