/*
 * Tests Patcher.Run against a StandIn patch server and an empty temporary game folder: files under
 * the server's files/ are compared with the folder and downloaded when missing or different. The
 * server and the folder belong to one test instance and are removed in Dispose. Run passes
 * progress reporters that do nothing unless a test gives a PatchProgress handler.
 */
using System;
using System.IO;
using Xunit;

namespace MelleTro.Tests
{
    public class PatcherTests : IDisposable
    {
        private readonly StandIn server = new StandIn();
        private readonly string gameDir = TempDir.Create();

        /// <summary>
        /// Calls the delegate directly on the reporting thread, unlike Progress&lt;T&gt;, which
        /// posts to a captured context. That is why a handler can change the server folder at the
        /// exact moment it is called.
        /// </summary>
        private sealed class Reports<T> : IProgress<T>
        {
            private readonly Action<T> report;
            public Reports(Action<T> report) => this.report = report;
            public void Report(T value) => report(value);
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(gameDir, recursive: true);
        }

        private PatchResult Run(Action<PatchProgress> onProgress = null)
            => Patcher.Run(gameDir, new Reports<string>(_ => { }), new Reports<PatchProgress>(onProgress ?? (_ => { })));

        [Fact]
        public void RunDownloadsMissingAndChangedFilesThenFindsAllUpToDate()
        {
            server.Put("files/same.txt", "same");
            server.Put("files/data/missing.txt", "missing");
            server.Put("files/changed.txt", "new content");
            File.WriteAllText(Path.Combine(gameDir, "same.txt"), "same");
            // same.txt matches and changed.txt differs, and data/missing.txt is absent in a
            // subfolder. That gives 1 up to date and 2 downloaded.
            File.WriteAllText(Path.Combine(gameDir, "changed.txt"), "old content");

            var first = Run();

            Assert.Null(first.PatchlistError);
            Assert.Equal((1, 2, 0), (first.UpToDate, first.Downloaded, first.Failed));
            Assert.Equal("missing", File.ReadAllText(Path.Combine(gameDir, "data", "missing.txt")));
            Assert.Equal("new content", File.ReadAllText(Path.Combine(gameDir, "changed.txt")));

            // After the first run all three files match, so nothing is downloaded.
            var second = Run();
            Assert.Equal((3, 0, 0), (second.UpToDate, second.Downloaded, second.Failed));
        }

        [Fact]
        public void MissingPatchlistEndsWith404AndWritesNothing()
        {
            // With no files folder the server answers 404 for patchlist.txt, and the folder must
            // stay without any file or directory.
            var result = Run();

            Assert.Equal(404, Assert.IsType<HttpStatusException>(result.PatchlistError).StatusCode);
            Assert.Empty(Directory.EnumerateFileSystemEntries(gameDir));
        }

        [Fact]
        public void FileGoneFromServerCountsAsFailedWhileOthersDownload()
        {
            server.Put("files/a.txt", "a");
            server.Put("files/gone.txt", "gone");
            server.Put("files/z.txt", "z");

            // All three files are missing, so all go to download. gone.txt is still in the
            // patchlist, but its file is deleted on the first Downloading report, so its request
            // fails. Later calls do no harm, because File.Delete ignores a missing file.
            var result = Run(report =>
            {
                if (report.Phase == PatchPhase.Downloading)
                    File.Delete(Path.Combine(server.Folder, "files", "gone.txt"));
            });

            Assert.Equal((0, 2, 1), (result.UpToDate, result.Downloaded, result.Failed));
            Assert.Equal("z", File.ReadAllText(Path.Combine(gameDir, "z.txt")));
            // A failed download leaves no file behind.
            Assert.False(File.Exists(Path.Combine(gameDir, "gone.txt")));
        }

        [Fact]
        public void OnlyTimeoutAndTooManyRequestsOfThe4xxAreRetried()
        {
            // Only the constructor is exercised and nothing is sent, so the address does not
            // matter. Of these codes only 404 is permanent.
            var uri = new Uri("http://127.0.0.1/patchlist.txt");
            Assert.True(new HttpStatusException(404, "Not Found", uri).IsPermanent);
            Assert.False(new HttpStatusException(408, "Request Timeout", uri).IsPermanent);
            Assert.False(new HttpStatusException(429, "Too Many Requests", uri).IsPermanent);
            Assert.False(new HttpStatusException(503, "Service Unavailable", uri).IsPermanent);
        }
    }
}
