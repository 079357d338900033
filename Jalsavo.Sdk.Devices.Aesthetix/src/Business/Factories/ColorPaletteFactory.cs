/*
 * Builds a BitmapPalette of colorTotal transparent entries, then sets each position named in
 * indices to the color at the same position in colorsToAssign.
 */
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Factories
{
    public class ColorPaletteFactory
    {
        public static BitmapPalette CreateBitmapPalette(Color[] colorsToAssign, int[] indices, int colorTotal)
        {
            var colors = Enumerable.Repeat(Colors.Transparent, colorTotal).ToArray();
            var counter = 0;
            foreach (var index in indices)
            {
                // An index outside 0 to colorTotal - 1 throws IndexOutOfRangeException.
                colors[index] = colorsToAssign[counter];
                counter++;
            }

            return new BitmapPalette(colors);
        }
    }
}
