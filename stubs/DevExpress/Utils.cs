// Stand-in for DevExpress.Utils (appearance objects, enums, key shortcut) and DevExpress.Utils.Svg: the members the
// add-in's forms assign or call. Appearance values only style a control: they are kept and not drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DevExpress.Utils.Svg;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { Default, True, False }
    public enum WordWrap { Default, Wrap, NoWrap }
    public enum ToolTipAnchor { Default, Cursor, Object }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public class TextOptions
    {
        public WordWrap WordWrap { get; set; }
    }

    public class AppearanceObject
    {
        public Color BackColor { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();
    }

    public class SerializableAppearanceObject : AppearanceObject
    {
    }

    public class KeyShortcut
    {
        public KeyShortcut(Keys key) => Key = key;
        public Keys Key { get; }
    }

    /// <summary>The SVG images embedded in an assembly under a resource name prefix, by file name without extension.</summary>
    public class SvgImageCollection
    {
        readonly Dictionary<string, SvgImage> _images = new Dictionary<string, SvgImage>(StringComparer.OrdinalIgnoreCase);

        public static SvgImageCollection FromResources(string prefix, Assembly assembly)
        {
            var collection = new SvgImageCollection();
            foreach (var name in assembly.GetManifestResourceNames())
            {
                if (!name.StartsWith(prefix + ".", StringComparison.Ordinal) || !name.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                    continue;
                using (var stream = assembly.GetManifestResourceStream(name))
                    collection._images[name.Substring(prefix.Length + 1, name.Length - prefix.Length - 5)] = SvgImage.FromStream(stream);
            }
            return collection;
        }

        /// <summary>The named image rendered at the given size; null when the collection has no such image.</summary>
        public Image GetImage(string name, Size size) => _images.TryGetValue(name, out var image) ? image.Render(size) : null;
    }
}

namespace DevExpress.Utils.Svg
{
    /// <summary>An SVG document; rendering gives a transparent bitmap of the asked size (the art is not drawn).</summary>
    [TypeConverter(typeof(SvgImageConverter))]
    public class SvgImage
    {
        public string Xml { get; private set; }

        public static SvgImage FromStream(Stream stream)
        {
            using (var reader = new StreamReader(stream))
                return new SvgImage { Xml = reader.ReadToEnd() };
        }

        public Image Render(Size size) => new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
    }

    /// <summary>Reads an SvgImage from its document text or bytes (as a designer resource entry stores it).</summary>
    public class SvgImageConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || sourceType == typeof(byte[]) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
                return SvgImage.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            if (value is byte[] bytes)
                return SvgImage.FromStream(new MemoryStream(bytes));
            return base.ConvertFrom(context, culture, value);
        }
    }
}
