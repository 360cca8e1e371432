using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace CybeFen
{
    public class I18n
    {
        private const string ResourceBaseName = "CybeFen.Resources.Locale";

        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceBaseName, typeof(I18n).GetTypeInfo().Assembly));

        public static List<CultureInfo> SupportedCultures = new List<CultureInfo>() { new CultureInfo("en"), new CultureInfo("de") };

        /// <summary>
        /// Static initializers run in textual order, so SupportedCultures above must stay declared
        /// before this line or GetDefaultCultureInfo would see null.
        /// </summary>
        public static CultureInfo CurrentCultureInfo = GetDefaultCultureInfo();

        /// <summary>
        /// Maps a two-letter code such as "de" to a supported culture. Unknown codes fall back to
        /// the installed UI culture.
        /// </summary>
        public static void SetLanguage(string language)
        {
            var culture = SupportedCultures.FirstOrDefault(ci => ci.TwoLetterISOLanguageName == language);
            if (culture == null)
            {
                culture = CultureInfo.InstalledUICulture;
            }
            SetLanguage(culture);
        }

        /// <summary>
        /// Applies the culture to the calling thread and sets the process-wide defaults, so threads
        /// started later pick it up too.
        /// </summary>
        public static void SetLanguage(CultureInfo cultureInfo)
        {
            if (SupportedCultures.Any(ci => ci == cultureInfo))
            {
                CurrentCultureInfo = cultureInfo;
            }
            else
            {
                CurrentCultureInfo = CultureInfo.InstalledUICulture;
            }

            Thread.CurrentThread.CurrentUICulture = CurrentCultureInfo;
            Thread.CurrentThread.CurrentCulture = CurrentCultureInfo;
            CultureInfo.DefaultThreadCurrentCulture = CurrentCultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = CurrentCultureInfo;
        }

        /// <summary>
        /// A missing resource yields the id itself, so an untranslated key shows up verbatim
        /// instead of blank. A null id gives "".
        /// </summary>
        public static string GetText(string resourceId)
        {
            if (resourceId == null)
            {
                return "";
            }
            string str = resmgr.Value.GetString(resourceId, CurrentCultureInfo);

            if (str == null)
            {
                str = resourceId;
            }

            return str;
        }

        /// <summary>
        /// Placeholders in the translated text must be covered by args, otherwise string.Format
        /// throws FormatException.
        /// </summary>
        public static string GetTextFormat(string resourceId, params object[] args)
        {
            return string.Format(GetText(resourceId), args);
        }

        /// <summary>
        /// Uses the OS language when it is supported and English otherwise, e.g. a French system
        /// gets "en".
        /// </summary>
        private static CultureInfo GetDefaultCultureInfo()
        {
            CultureInfo osCulture = CultureInfo.InstalledUICulture;

            CultureInfo ci = SupportedCultures.FirstOrDefault(x => x.TwoLetterISOLanguageName == osCulture.TwoLetterISOLanguageName);
            if (ci == null)
            {
                ci = new CultureInfo("en");
            }

            return ci;
        }

        /// <summary>
        /// Only texts starting with "I18N" are treated as resource ids. Any other text, including
        /// already translated text, is returned unchanged.
        /// </summary>
        public static string Localize(string text)
        {
            if (text == null)
            {
                return "";
            }

            if (text.StartsWith("I18N"))
            {
                return I18n.GetText(text);
            }
            else
            {
                return text;
            }
        }

        /// <summary>
        /// Walks the whole control tree recursively, replacing each Text that holds a resource id.
        /// </summary>
        public static void Localize(Control control)
        {
            control.Text = Localize(control.Text);

            if (control.HasChildren)
            {
                foreach (var child in control.Controls.OfType<Control>())
                {
                    Localize(child);
                }
            }
        }
    }
}
