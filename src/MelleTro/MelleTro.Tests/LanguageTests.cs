/*
 * Tests the language stored in patcher.cfg in Config.GameDir, the base directory of the test run,
 * and the texts in each language. The file is shared between tests, so each one deletes it in
 * finally.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace MelleTro.Tests
{
    public class LanguageTests
    {
        private static readonly string ConfigPath = Path.Combine(Config.GameDir, "patcher.cfg");

        [Fact]
        public void ChosenLanguageIsTheLanguageOfTheNextStart()
        {
            try
            {
                // An unrelated line must survive, because SaveLanguage keeps every line that is
                // not a language line and then appends language=code.
                File.WriteAllLines(ConfigPath, new[] { "other=1" });

                PatcherConfig.SaveLanguage(UiLanguage.English);

                Assert.Equal(UiLanguage.English, PatcherConfig.LoadLanguage());
                Assert.Contains("other=1", File.ReadAllLines(ConfigPath));
            }
            finally
            {
                File.Delete(ConfigPath);
            }
        }

        [Fact]
        public void UnknownOrMissingLanguageFallsBackToCzech()
        {
            try
            {
                // With no file this is Czech. The next line writes an unknown code, which also has
                // to end as Czech.
                Assert.Equal(UiLanguage.Czech, PatcherConfig.LoadLanguage());
                File.WriteAllLines(ConfigPath, new[] { "language=xx" });
                Assert.Equal(UiLanguage.Czech, PatcherConfig.LoadLanguage());
            }
            finally
            {
                File.Delete(ConfigPath);
            }
        }

        [Fact]
        public void TextsComeInEachLanguageAndFormatWithItsCulture()
        {
            Assert.Equal(new[] { "Uložit", "Save", "保存" },
                         new[] { UiLanguage.Czech, UiLanguage.English, UiLanguage.Chinese }.Select(Texts.Save.In));
            // Výchozí jazyk je čeština: desetinná čárka.
            Assert.Equal("1,5 MB/s", Texts.Speed.Format(1.5));
        }
    }
}
