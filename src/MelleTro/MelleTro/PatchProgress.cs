using System;

namespace MelleTro
{
    internal enum PatchPhase
    {
        Patchlist,
        Checking,
        Downloading
    }

    /// <summary>Stav běžící kontroly nebo stahování, jak ho ukazuje hlavní okno.</summary>
    internal sealed class PatchProgress
    {
        /// <summary>Počet souborů, které už fáze zpracovala.</summary>
        private readonly int fileIndex;

        public PatchProgress(PatchPhase phase, int? fileNumber, int fileCount, int fileIndex, long doneBytes, long totalBytes,
                             double bytesPerSecond, long fileDoneBytes, long fileTotalBytes, string fileName = null)
        {
            Phase = phase;
            FileNumber = fileNumber;
            FileCount = fileCount;
            this.fileIndex = fileIndex;
            DoneBytes = doneBytes;
            TotalBytes = totalBytes;
            BytesPerSecond = bytesPerSecond;
            FileDoneBytes = fileDoneBytes;
            FileTotalBytes = fileTotalBytes;
            FileName = fileName;
        }

        public PatchPhase Phase { get; }

        /// <summary>Pořadí právě zpracovávaného souboru ve fázi (od 1).</summary>
        public int? FileNumber { get; }
        public int FileCount { get; }

        public string FileName { get; }
        public long DoneBytes { get; }
        public long TotalBytes { get; }
        public double BytesPerSecond { get; }
        public long FileDoneBytes { get; }
        public long FileTotalBytes { get; }

        /// <summary>Postup fáze v procentech: při kontrole podle souborů, při stahování podle bajtů.</summary>
        public double Percent => Phase switch
        {
            PatchPhase.Checking when FileCount > 0 => 100.0 * fileIndex / FileCount,
            PatchPhase.Downloading when TotalBytes > 0 => 100.0 * DoneBytes / TotalBytes,
            _ => 0
        };

        public double FilePercent => FileTotalBytes > 0 ? 100.0 * FileDoneBytes / FileTotalBytes : 0;

        /// <summary>Odhad zbývajícího času stahování; dokud není známá rychlost, null.</summary>
        public TimeSpan? TimeLeft => BytesPerSecond > 0
            ? TimeSpan.FromSeconds((TotalBytes - DoneBytes) / BytesPerSecond)
            : null;
    }

    internal sealed class PatchResult
    {
        /// <summary>Chyba při stahování seznamu souborů; pak se nic nekontrolovalo.</summary>
        public Exception PatchlistError { get; set; }
        public int UpToDate { get; set; }
        public int Downloaded { get; set; }
        public int Failed { get; set; }
    }
}
