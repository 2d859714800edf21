/*
 * Tests starting the game from a temporary folder and claiming a game folder for a single patcher.
 * Each successful Claim is paired with Release, so the named mutex is not left held for later
 * tests.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace MelleTro.Tests
{
    public class GameLauncherTests : IDisposable
    {
        private readonly string gameDir = TempDir.Create();

        public void Dispose() => Directory.Delete(gameDir, recursive: true);

        [Fact]
        public void LaunchRunsSyveroFromTheGameFolder()
        {
            Assert.Throws<FileNotFoundException>(() => GameLauncher.Launch(gameDir));

            // Na Linuxu stačí spustitelný skript jménem Syvero.exe, který po sobě nechá soubor.
            var exe = Path.Combine(gameDir, "Syvero.exe");
            // The script creates started by a relative path, so it lands in gameDir only when the
            // process runs with the game folder as its working directory. SetUnixFileMode makes
            // this test need a Unix-like system.
            File.WriteAllText(exe, "#!/bin/sh\ntouch started\n");
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            GameLauncher.Launch(gameDir);

            var started = Path.Combine(gameDir, "started");
            // The started process runs on its own, so this polls up to 100 × 100 ms, about 10 s.
            for (int i = 0; i < 100 && !File.Exists(started); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(started));
        }

        [Fact]
        public void ClaimedGameFolderCanBeClaimedAgainOnlyAfterRelease()
        {
            Assert.True(SingleInstance.Claim(gameDir));
            // The same process claiming again still fails, because the mutex already exists and
            // created comes back false.
            Assert.False(SingleInstance.Claim(gameDir));

            SingleInstance.Release();

            Assert.True(SingleInstance.Claim(gameDir));
            SingleInstance.Release();
        }
    }
}
