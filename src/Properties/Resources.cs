/*
 * Each property read calls GetBitmap, so every access decodes a new Bitmap from a PNG embedded in
 * the assembly instead of reusing one. The property name is the image's file name without its
 * extension, so a new image needs a property, an embedded PNG with exactly that name and a
 * matching call.
 */
using System.Drawing;

namespace DRAVEVIO.Tools.Busway.Properties
{
    /// <summary>
    /// The ribbon's images, embedded from Properties/Images (blank placeholders until the art is supplied).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap RunSettings => GetBitmap("RunSettings");
        internal static Bitmap add => GetBitmap("add");
        internal static Bitmap edit1 => GetBitmap("edit1");
        internal static Bitmap delete => GetBitmap("delete");
        internal static Bitmap moreSettings => GetBitmap("moreSettings");
        internal static Bitmap ok => GetBitmap("ok");
        internal static Bitmap cancel => GetBitmap("cancel");
        internal static Bitmap sketch => GetBitmap("sketch");
        internal static Bitmap apply => GetBitmap("apply");
        internal static Bitmap split => GetBitmap("split");
        internal static Bitmap unsplit => GetBitmap("unsplit");
        internal static Bitmap feedunits => GetBitmap("feedunits");
        internal static Bitmap elbows => GetBitmap("elbows");
        internal static Bitmap additionals => GetBitmap("additionals");
        internal static Bitmap tapoffunits => GetBitmap("tapoffunits");
        internal static Bitmap accessories => GetBitmap("accessories");
        internal static Bitmap options => GetBitmap("options");
        internal static Bitmap DRAVEVIOLogo => GetBitmap("DRAVEVIOLogo");

        private static Bitmap GetBitmap(string name)
        {
            // The manifest name is the folder path joined by dots, so "ok" looks for
            // DRAVEVIO.Tools.Busway.Properties.Images.ok.png, and the case must match. A PNG that
            // is not embedded under that name gives a null stream, and the Bitmap constructor then
            // throws.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("DRAVEVIO.Tools.Busway.Properties.Images." + name + ".png"));
        }
    }
}
