/*
 * Picks one of three translations by language, falling back to Czech, and keeps the current UI
 * language and its number-formatting culture. Apply sets both and writes each public static
 * LocalizedText field of Texts into the application resources under the key prefix plus the field
 * name, for XAML. It then raises Changed so that texts built in code can refresh. Apply needs
 * Application.Current to exist.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace MelleTro
{
    /// <summary>Text ve všech jazycích rozhraní.</summary>
    internal sealed class LocalizedText
    {
        private readonly string czech;
        private readonly string english;
        private readonly string chinese;

        public LocalizedText(string czech, string english, string chinese)
        {
            this.czech = czech;
            this.english = english;
            this.chinese = chinese;
        }

        /// <summary>
        /// Any value other than English or Chinese, Czech included, returns the Czech text.
        /// </summary>
        public string In(UiLanguage language) => language switch
        {
            UiLanguage.English => english,
            UiLanguage.Chinese => chinese,
            _ => czech
        };

        /// <summary>
        /// Reads Localization.Current on each call, so the same instance returns a different string
        /// after Apply.
        /// </summary>
        public override string ToString() => In(Localization.Current);

        /// <summary>
        /// Formats the arguments with the current language's culture; for example, 1.5 becomes
        /// "1,5" under cs-CZ.
        /// </summary>
        public string Format(params object[] args) => string.Format(Localization.Culture, ToString(), args);
    }

    internal static class Localization
    {
        /// <summary>Aktuální jazyk rozhraní.</summary>
        public static UiLanguage Current { get; private set; }

        /// <summary>Kultura, podle které se formátují čísla v textech aktuálního jazyka.</summary>
        public static CultureInfo Culture { get; private set; } = CultureOf(UiLanguage.Czech);

        public static event EventHandler Changed;

        /// <summary>Předpona klíčů, pod kterými jsou texty uložené v prostředcích aplikace (pro XAML).</summary>
        public const string ResourcePrefix = "Text.";

        /// <summary>
        /// Collected once by reflection. Only fields whose type is exactly LocalizedText are
        /// included.
        /// </summary>
        private static readonly FieldInfo[] TextFields = typeof(Texts)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(field => field.FieldType == typeof(LocalizedText))
            .ToArray();

        /// <summary>
        /// Current and Culture change before the resources are rewritten and before Changed fires,
        /// so handlers already see the new language.
        /// </summary>
        public static void Apply(UiLanguage language)
        {
            Current = language;
            Culture = CultureOf(language);
            var resources = Application.Current.Resources;
            foreach (var field in TextFields)
                resources[ResourcePrefix + field.Name] = ((LocalizedText)field.GetValue(null)).In(language);

            // Texty skládané v kódu se musejí obnovit zvlášť.
            Changed?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>Kód jazyka pro uložení do konfigurace.</summary>
        public static string CodeOf(UiLanguage language) => language switch
        {
            UiLanguage.English => "en",
            UiLanguage.Chinese => "zh",
            _ => "cs"
        };

        /// <summary>
        /// Matching ignores case, so "EN" gives English, and an unknown code gives null. The code
        /// must not be null, because ToLowerInvariant is called on it.
        /// </summary>
        public static UiLanguage? FromCode(string code) => code.ToLowerInvariant() switch
        {
            "cs" => UiLanguage.Czech,
            "en" => UiLanguage.English,
            "zh" => UiLanguage.Chinese,
            _ => null
        };

        /// <summary>
        /// Czech is the fallback, which matches the initial value of Culture.
        /// </summary>
        private static CultureInfo CultureOf(UiLanguage language) => CultureInfo.GetCultureInfo(language switch
        {
            UiLanguage.English => "en-GB",
            UiLanguage.Chinese => "zh-CN",
            _ => "cs-CZ"
        });
    }
}
