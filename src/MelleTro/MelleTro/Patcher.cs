/*
 * Brings the game folder in line with the server's patchlist: fetch the list, hash every listed
 * local file to find missing or differing ones, then download those. Each download lands in a temp
 * file beside its target and replaces it only after verification. A failed file is counted and
 * logged but does not stop the others. Run blocks its calling thread while it sleeps between
 * retries and waits on HTTP.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;

namespace MelleTro
{
    /// <summary>Porovná soubory hry se seznamem na patch serveru a stáhne ty, které chybí nebo se liší.</summary>
    internal static class Patcher
    {
        private const string PatchlistName = "patchlist.txt";
        private const string TempSuffix = ".melletro-part";
        /// <summary>
        /// Total tries including the first, so at most two retries.
        /// </summary>
        private const int Attempts = 3;
        /// <summary>
        /// Multiplied by the attempt number: 2 s after the first failure, 4 s after the second.
        /// </summary>
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan ProgressInterval = TimeSpan.FromMilliseconds(100);

        /// <summary>Jeden soubor ze seznamu: cesta s lomítky, velikost a SHA-256.</summary>
        private sealed record PatchFile(string Path, long Size, string Hash);

        public static PatchResult Run(string gameDir, IProgress<string> log, IProgress<PatchProgress> progress)
        {
            var result = new PatchResult();
            List<PatchFile> files = null;
            try
            {
                // files is assigned inside the action, so it holds the list from the attempt that
                // succeeded.
                WithRetries(() => files = ReadPatchlist(), log, PatchlistName);
            }
            catch (Exception ex)
            {
                // Reached after the last attempt or a permanent HTTP error; nothing is checked
                // then.
                log.Report("Seznam souborů: CHYBA – " + ErrorText.Describe(ex));
                result.PatchlistError = ex;
                return result;
            }
            log.Report($"Seznam souborů: {files.Count} souborů");

            var outdated = new List<PatchFile>();
            for (int i = 0; i < files.Count; i++)
            {
                var file = files[i];
                // fileIndex i counts files already finished: checking file 1 of 4 shows 0 %, file
                // 4 shows 75 %.
                progress.Report(new PatchProgress(PatchPhase.Checking, i + 1, files.Count, i, 0, 0, 0, 0, file.Size, file.Path));
                if (IsUpToDate(LocalPath(gameDir, file), file))
                    result.UpToDate++;
                else
                    outdated.Add(file);
            }

            // Links on the way to the game folder itself are resolved into the root once, before
            // any download.
            var realRoot = SafePath.GetRealPath(gameDir);
            long totalBytes = outdated.Sum(file => file.Size);
            long doneBytes = 0;
            var clock = Stopwatch.StartNew();
            for (int i = 0; i < outdated.Count; i++)
            {
                var file = outdated[i];
                long fileStart = doneBytes;
                // Speed is bytes since the first download started divided by elapsed time:
                // 5,000,000 bytes after 2 s gives 2,500,000 B/s; the 0.001 floor avoids dividing
                // by zero.
                void Report(long fileDone) => progress.Report(new PatchProgress(PatchPhase.Downloading, i + 1, outdated.Count, i,
                    fileStart + fileDone, totalBytes, (fileStart + fileDone) / Math.Max(clock.Elapsed.TotalSeconds, 0.001),
                    fileDone, file.Size, file.Path));
                Report(0);
                try
                {
                    var path = LocalPath(gameDir, file);
                    // Runs before WithRetries, so a path leading outside the root is not retried;
                    // its exception is counted as Failed below.
                    SafePath.EnsureRealPathUnder(realRoot, path);
                    WithRetries(() => Download(file, path, Report), log, file.Path);
                    log.Report($"Staženo: {file.Path}");
                    result.Downloaded++;
                }
                catch (Exception ex)
                {
                    log.Report($"{file.Path}: CHYBA – " + ErrorText.Describe(ex));
                    result.Failed++;
                }
                // Advances by the listed size even after a failure, so with files of 100 and 300
                // bytes doneBytes is 100 before the second file whatever the first's outcome.
                doneBytes = fileStart + file.Size;
            }
            return result;
        }

        private static List<PatchFile> ReadPatchlist()
        {
            using var response = Get(PatchlistName);
            // Each non-empty line is "path<TAB>size<TAB>hash"; a missing column or bad size
            // throws, and WithRetries retries that like any non-HTTP error.
            return response.Content.ReadAsStringAsync().GetAwaiter().GetResult()
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(line => line.Split('\t'))
                .Select(parts => new PatchFile(parts[0], long.Parse(parts[1], CultureInfo.InvariantCulture), parts[2]))
                .ToList();
        }

        private static string LocalPath(string gameDir, PatchFile file)
            => Path.GetFullPath(Path.Combine(gameDir, file.Path.Replace('/', Path.DirectorySeparatorChar)));

        private static bool IsUpToDate(string path, PatchFile file)
        {
            var info = new FileInfo(path);
            if (!info.Exists || info.Length != file.Size)
                return false;
            using var stream = info.OpenRead();
            // ToHexString gives uppercase, so the listed hash may be in either case.
            return Convert.ToHexString(SHA256.HashData(stream)).Equals(file.Hash, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Stáhne soubor do dočasného souboru vedle cílového, ověří ho a teprve pak ho přesune na místo.</summary>
        private static void Download(PatchFile file, string path, Action<long> report)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var tempPath = path + TempSuffix;
            try
            {
                // Each segment is escaped on its own so slashes stay separators: "data/my
                // file.pak" becomes "files/data/my%20file.pak".
                using (var response = Get("files/" + string.Join('/', file.Path.Split('/').Select(Uri.EscapeDataString))))
                using (var source = response.Content.ReadAsStream())
                using (var target = File.Create(tempPath))
                {
                    var buffer = new byte[81920];
                    long done = 0;
                    var lastReport = Stopwatch.StartNew();
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        done += read;
                        if (lastReport.Elapsed >= ProgressInterval)
                        {
                            report(done);
                            lastReport.Restart();
                        }
                    }
                }
                // Checked after the using block has closed the temp file, so all written bytes are
                // in it.
                if (!IsUpToDate(tempPath, file))
                    throw new InvalidDataException($"Stažený soubor {file.Path} nemá velikost nebo kontrolní součet ze seznamu.");
                File.Move(tempPath, path, overwrite: true);
            }
            finally
            {
                // After a successful move the temp file is gone and File.Delete does nothing;
                // after any failure it removes the partial file.
                File.Delete(tempPath);
            }
        }

        private static HttpResponseMessage Get(string relativeUrl)
        {
            var uri = new Uri(Config.ServerUrl, relativeUrl);
            // ResponseHeadersRead returns once headers arrive, so Download can stream the body;
            // the caller owns and disposes the response.
            var response = Config.Http.Send(new HttpRequestMessage(HttpMethod.Get, uri), HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                throw new HttpStatusException((int)response.StatusCode, response.ReasonPhrase, uri);
            }
            return response;
        }

        /// <summary>Přechodné chyby se zkusí znovu; trvalé chyby HTTP (viz <see cref="HttpStatusException.IsPermanent"/>) ne.</summary>
        private static void WithRetries(Action action, IProgress<string> log, string what)
        {
            // The loop ends only by return on success or by an exception the catch filter lets
            // through: one from the last attempt or a permanent HTTP status.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex) when (attempt < Attempts && ex is not HttpStatusException { IsPermanent: true })
                {
                    log.Report($"{what}: pokus {attempt} selhal, zkouší se znovu – " + ErrorText.Describe(ex));
                    Thread.Sleep(RetryDelay * attempt);
                }
            }
        }
    }
}
