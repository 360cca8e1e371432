using System.Drawing;

namespace CybeFen.Properties
{
    /// <summary>
    /// The images the designers name, read from the same embedded PNG files that App.GetImage
    /// loads ("CybeFen.Images.&lt;name&gt;.png").
    /// </summary>
    internal class Resources
    {
        private static Bitmap GetBitmap(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("CybeFen.Images." + name + ".png"))
            using (var bitmap = new Bitmap(stream))
            {
                // A copy, so the image does not depend on the closed stream.
                return new Bitmap(bitmap);
            }
        }

        internal static Bitmap fennedor_32 => GetBitmap("fennedor_32");

        internal static Bitmap settings_16 => GetBitmap("settings_16");

        internal static Bitmap decrypt_16 => GetBitmap("decrypt_16");

        internal static Bitmap decrypt_32 => GetBitmap("decrypt_32");
    }
}
