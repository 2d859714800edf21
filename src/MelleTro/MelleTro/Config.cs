using System;
using System.Net.Http;

namespace MelleTro
{
    /// <summary>
    /// GameDir is the folder of the running binaries, so under tests it is the test output folder.
    /// </summary>
    internal static class Config
    {
        /// <summary>Proměnná prostředí, která patcher nasměruje na jiný patch server (např. na zástupce na tomto počítači).</summary>
        private const string ServerVariable = "MELLETRO_SERVER";
        private const string DefaultServer = "https://patch.game.example/";

        /// <summary>Složka hry: patcher leží ve stejné složce jako Syvero.exe.</summary>
        public static string GameDir => AppContext.BaseDirectory;

        /// <summary>Adresa patch serveru, vždy s lomítkem na konci, aby se k ní daly připojit relativní cesty.</summary>
        public static Uri ServerUrl =>
            new Uri((Environment.GetEnvironmentVariable(ServerVariable) ?? DefaultServer).TrimEnd('/') + "/");

        /// <summary>Jeden klient pro všechny dotazy na patch server.</summary>
        public static readonly HttpClient Http = new HttpClient();
    }
}
