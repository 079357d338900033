using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Factories;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business;

/// <summary>
/// The palettes of the kernel's overlay images: each overlay marks what was found with index 255
/// (and the cross cut overlays the partly found with 128); every other index is transparent.
/// </summary>
public static class CustomBitmapPalettes
{
    private const int ColorTotal = 256;

    public static BitmapPalette SparkleOverlayPalette { get; } = Create([Colors.Yellow], [255]);

    public static BitmapPalette ScratchOverlayPalette { get; } = Create([Colors.Red], [255]);

    public static BitmapPalette ScratchHorizontalOverlayPalette { get; } = Create([Colors.Orange], [255]);

    public static BitmapPalette ScratchVerticalOverlayPalette { get; } = Create([Colors.Magenta], [255]);

    public static BitmapPalette ShapeFromShadePalette { get; } = Create([Colors.Cyan], [255]);

    public static BitmapPalette CrossCutFullOverlayPalette { get; } = Create([Colors.Red, Colors.Orange], [255, 128]);

    public static BitmapPalette CrossCutFoundOverlayPalette { get; } = Create([Colors.LimeGreen, Colors.Yellow], [255, 128]);

    private static BitmapPalette Create(Color[] colors, int[] indices) =>
        ColorPaletteFactory.CreateBitmapPalette(colors, indices, ColorTotal);
}
