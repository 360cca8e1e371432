/*
 * Translates UI strings from the embedded Locale resources, with English and German as the listed
 * cultures. CurrentCultureInfo starts from the OS UI language and falls back to English.
 * SetLanguage changes it and also sets the current thread's cultures and the defaults for new
 * threads. GetText and both Localize overloads read it, so lookups before SetLanguage use the
 * OS-based default.
 */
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
        private static string ResourceBaseName = typeof(I18n).Namespace + ".Resources.Locale";

        /// <summary>
        /// Built on the first lookup, not when the type loads.
        /// </summary>
        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(
            () => new ResourceManager(ResourceBaseName, typeof(I18n).GetTypeInfo().Assembly)
        );

        /// <summary>
        /// Must stay declared above CurrentCultureInfo: static initializers run in text order, and
        /// GetDefaultCultureInfo reads this list.
        /// </summary>
        public static List<CultureInfo> SupportedCultures = new List<CultureInfo>()
        {
            new CultureInfo("en"),
            new CultureInfo("de"),
        };

        public static CultureInfo CurrentCultureInfo = GetDefaultCultureInfo();

        public static void SetLanguage(string language)
        {
            // Matches on the two-letter code only, so "de" finds German. "fr" or null finds
            // nothing, and the OS UI culture is passed on instead.
            var cultureInfo = SupportedCultures.FirstOrDefault(ci => ci.TwoLetterISOLanguageName == language);
            if (cultureInfo == null)
            {
                cultureInfo = CultureInfo.InstalledUICulture;
            }

            SetLanguage(cultureInfo);
        }

        public static void SetLanguage(CultureInfo cultureInfo)
        {
            // Equality is exact, so "de-DE" does not match "de". Any unlisted culture is replaced
            // by the OS UI culture, which may itself be unlisted, so the result is not limited to
            // English or German.
            if (SupportedCultures.Any(ci => ci.Equals(cultureInfo)))
                CurrentCultureInfo = cultureInfo;
            else
                CurrentCultureInfo = CultureInfo.InstalledUICulture;

            Thread.CurrentThread.CurrentUICulture = CurrentCultureInfo;
            Thread.CurrentThread.CurrentCulture = CurrentCultureInfo;
            CultureInfo.DefaultThreadCurrentCulture = CurrentCultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = CurrentCultureInfo;
        }

        public static string GetText(string resourceId)
        {
            if (resourceId == null)
                return "";

            // The lookup falls back through parent cultures to the neutral resources. Null means
            // no culture has the key, and the key itself is shown.
            string text = resmgr.Value.GetString(resourceId, CurrentCultureInfo);
            if (text == null)
                text = resourceId;

            return text;
        }

        public static string GetTextFormat(string resourceId, params object[] args)
        {
            // A missing resource makes the key the format string, and placeholders that exceed
            // args throw FormatException.
            return string.Format(GetText(resourceId), args);
        }

        private static CultureInfo GetDefaultCultureInfo()
        {
            var osCulture = CultureInfo.InstalledUICulture;
            // For example, an OS in de-AT matches "de", while fr-FR matches nothing and gives
            // English.
            var currentCulture = SupportedCultures.FirstOrDefault(
                x => x.TwoLetterISOLanguageName == osCulture.TwoLetterISOLanguageName
            );

            if (currentCulture == null)
                currentCulture = new CultureInfo("en");
            return currentCulture;
        }

        public static string Localize(string text)
        {
            if (text == null)
                return "";

            // Only text starting with "I18N" is treated as a resource key; other text passes
            // through unchanged.
            if (text.StartsWith("I18N"))
                return GetText(text);

            return text;
        }

        public static void Localize(Control control)
        {
            control.Text = Localize(control.Text);

            if (!control.HasChildren)
                return;

            // Recurses depth-first, so every nested control's text is localized too.
            foreach (Control childControl in control.Controls.OfType<Control>())
            {
                Localize(childControl);
            }
        }
    }
}
