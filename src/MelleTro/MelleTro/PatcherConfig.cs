using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelleTro
{
    /// <summary>Vlastní nastavení patcheru v souboru patcher.cfg ve složce hry, jedno „klíč=hodnota“ na řádek.</summary>
    internal static class PatcherConfig
    {
        private const string LanguageKey = "language";

        private static string FilePath => Path.Combine(Config.GameDir, "patcher.cfg");

        /// <summary>Naposledy zvolený jazyk; bez souboru nebo s neznámým kódem čeština.</summary>
        public static UiLanguage LoadLanguage()
        {
            var line = File.Exists(FilePath)
                ? File.ReadLines(FilePath).LastOrDefault(l => IsLanguageLine(l))
                : null;
            return line == null ? UiLanguage.Czech
                : Localization.FromCode(line.Split('=', 2)[1].Trim()) ?? UiLanguage.Czech;
        }

        /// <summary>Uloží jazyk a ostatní řádky souboru ponechá.</summary>
        public static void SaveLanguage(UiLanguage language)
        {
            var lines = File.Exists(FilePath)
                ? File.ReadLines(FilePath).Where(l => !IsLanguageLine(l)).ToList()
                : new List<string>();
            lines.Add(LanguageKey + "=" + Localization.CodeOf(language));
            File.WriteAllLines(FilePath, lines);
        }

        private static bool IsLanguageLine(string line)
            => line.Split('=', 2) is [var key, _] && key.Trim().Equals(LanguageKey, StringComparison.OrdinalIgnoreCase);
    }
}
