/*
 * Tests that game settings load from and save to config/game.cfg in a fresh temporary game folder,
 * and that path resolution refuses a config folder reached through a symbolic link. Each test
 * instance gets its own folder from TempDir.Create, and Dispose deletes it with everything inside.
 * The save tests load the file twice, one copy as what the panel showed and one as what it edited,
 * and pass both to GameConfig.Save.
 */
using System;
using System.IO;
using Xunit;

namespace MelleTro.Tests
{
    public class GameConfigTests : IDisposable
    {
        private readonly string gameDir = TempDir.Create();

        private string ConfigPath => Path.Combine(gameDir, "config", "game.cfg");

        public void Dispose() => Directory.Delete(gameDir, recursive: true);

        [Fact]
        public void SaveWritesChangedValuesAndKeepsEveryOtherLine()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllLines(ConfigPath, new[] { "WIDTH 1920", "HEIGHT 1080", "CAMERA_DISTANCE 2.5", "", "WINDOWED 0" });
            var shown = GameConfig.Load(ConfigPath);
            var changed = GameConfig.Load(ConfigPath);
            changed.Windowed = true;
            changed.GameFps = 120;

            GameConfig.Save(ConfigPath, shown, changed);

            // Lines that were not touched, the empty one included, stay where they were; WINDOWED
            // goes from 0 to 1 in place, and GAME_FPS, absent before, is added at the end.
            Assert.Equal(new[] { "WIDTH 1920", "HEIGHT 1080", "CAMERA_DISTANCE 2.5", "", "WINDOWED 1", "GAME_FPS 120" },
                         File.ReadAllLines(ConfigPath));
        }

        [Fact]
        public void ValueChangedInTheFileAfterLoadStaysWhenThePanelLeftIt()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllLines(ConfigPath, new[] { "MUSIC_VOLUME 40", "SHADOW_LEVEL 3" });
            var shown = GameConfig.Load(ConfigPath);
            var changed = GameConfig.Load(ConfigPath);
            changed.ShadowLevel = 5;
            // The file changes after both loads: MUSIC_VOLUME goes from 40 to 70 while shown and
            // changed both still hold 40, so Save must keep 70 and write only SHADOW_LEVEL 3 → 5.
            File.WriteAllLines(ConfigPath, new[] { "MUSIC_VOLUME 70", "SHADOW_LEVEL 3" });

            GameConfig.Save(ConfigPath, shown, changed);

            Assert.Equal(new[] { "MUSIC_VOLUME 70", "SHADOW_LEVEL 5" }, File.ReadAllLines(ConfigPath));
            Assert.Equal(70, GameConfig.Load(ConfigPath).MusicPercent);
        }

        [Fact]
        public void MissingFileLoadsTheDefaults()
        {
            // Neither the config folder nor the file exists here, so Load must not throw.
            var settings = GameConfig.Load(ConfigPath);

            var defaults = new GameSettings();
            Assert.Equal((defaults.Width, defaults.Height, defaults.ShadowLevel), (settings.Width, settings.Height, settings.ShadowLevel));
        }

        [Fact]
        public void SafePathRefusesAConfigFolderLinkedOutsideTheGameFolder()
        {
            var outside = TempDir.Create();
            try
            {
                var realRoot = SafePath.GetRealPath(gameDir);
                // This passes because config does not exist yet, and GetRealPath keeps parts that
                // don't exist as they are.
                SafePath.EnsureRealPathUnder(realRoot, ConfigPath);

                Directory.CreateSymbolicLink(Path.Combine(gameDir, "config"), outside);

                Assert.Throws<UnauthorizedAccessException>(() => SafePath.EnsureRealPathUnder(realRoot, ConfigPath));
            }
            finally
            {
                // Non-recursive delete is enough, since nothing is ever written into outside.
                Directory.Delete(outside);
            }
        }
    }
}
