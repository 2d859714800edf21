/*
 * Reads and writes config files of "KEY value" lines through one table that pairs each key with an
 * integer getter and setter on GameSettings, so Load and Save handle the same keys. Load applies
 * recognised lines over the defaults; Save rewrites only keys whose values differ between two
 * GameSettings and keeps every other line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MelleTro
{
    /// <summary>Soubor config/game.cfg: na každém řádku „KLÍČ hodnota“.</summary>
    internal static class GameConfig
    {
        /// <summary>
        /// Booleans are stored as 1 or 0; on reading, any nonzero number counts as true.
        /// </summary>
        private static readonly (string Key, Func<GameSettings, int> Get, Action<GameSettings, int> Set)[] Values =
        {
            ("WIDTH", s => s.Width, (s, v) => s.Width = v),
            ("HEIGHT", s => s.Height, (s, v) => s.Height = v),
            ("WINDOWED", s => s.Windowed ? 1 : 0, (s, v) => s.Windowed = v != 0),
            ("MUSIC_VOLUME", s => s.MusicPercent, (s, v) => s.MusicPercent = v),
            ("EFFECTS_VOLUME", s => s.EffectsLevel, (s, v) => s.EffectsLevel = v),
            ("VIDEO", s => s.Video ? 1 : 0, (s, v) => s.Video = v != 0),
            ("LOGIN_MUSIC", s => s.LoginMusic ? 1 : 0, (s, v) => s.LoginMusic = v != 0),
            ("SHADOW_LEVEL", s => s.ShadowLevel, (s, v) => s.ShadowLevel = v),
            ("GAME_FPS", s => s.GameFps, (s, v) => s.GameFps = v),
        };

        /// <summary>Načte nastavení; chybějící soubor dá výchozí hodnoty, nečitelný vyhodí výjimku.</summary>
        public static GameSettings Load(string path)
        {
            var settings = new GameSettings();
            if (!File.Exists(path))
                return settings;
            foreach (var line in File.ReadAllLines(path))
            {
                // Unknown keys and blank lines find no entry and give a default tuple whose Key is
                // null.
                var value = Values.FirstOrDefault(v => v.Key.Equals(KeyOf(line), StringComparison.OrdinalIgnoreCase));
                // The number is the text after the key: "  WIDTH 1280" trims to "WIDTH 1280" and
                // leaves " 1280", which int.Parse accepts. A non-number throws; a key seen twice
                // keeps its last value.
                if (value.Key != null)
                    value.Set(settings, int.Parse(line.Trim().Substring(value.Key.Length), CultureInfo.InvariantCulture));
            }
            return settings;
        }

        /// <summary>Zapíše jen hodnoty, které se liší od načtených (shown); ostatní řádky souboru,
        /// jak jsou v něm teď, zůstanou beze změny.</summary>
        public static void Save(string path, GameSettings shown, GameSettings settings)
        {
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            foreach (var value in Values.Where(v => v.Get(settings) != v.Get(shown)))
            {
                var line = value.Key + " " + value.Get(settings).ToString(CultureInfo.InvariantCulture);
                // Only the first line with that key is replaced; a key not yet in the file is
                // appended.
                int index = lines.FindIndex(l => value.Key.Equals(KeyOf(l), StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                    lines[index] = line;
                else
                    lines.Add(line);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// A null separator splits on whitespace into at most two parts, so the first word is the
        /// key.
        /// </summary>
        private static string KeyOf(string line) => line.Trim().Split((char[])null, 2)[0];
    }
}
