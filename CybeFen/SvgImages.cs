/*
 * Gives shared access to the SVG images embedded in the assembly. They are loaded once on first
 * use and rendered on demand at any requested size.
 */
using DevExpress.Utils;
using System.Drawing;

namespace CybeFen
{
    public class SvgImages
    {
        static SvgImages _instance;
        SvgImageCollection _imageCollection;

        public static SvgImages Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SvgImages();
                    // Loads the resources under the CybeFen.Images prefix from the assembly that
                    // contains EncryptForm.
                    _instance._imageCollection = SvgImageCollection.FromResources("CybeFen.Images", typeof(EncryptForm).Assembly);
                }
                return _instance;
            }
        }

        public static Image GetImage(string name, System.Drawing.Size size)
        {
            // Renders the named image at the given size from the shared collection.
            return Instance._imageCollection.GetImage(name, size);
        }
    }
}
