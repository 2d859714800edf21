using System;
using System.Threading.Tasks;

namespace MelleTro
{
    internal static class Whitelist
    {

        /// <summary>Zapíše hráče (jeho adresu, kterou vidí server) na whitelist serveru.
        /// Na výsledek nikdo nečeká, proto chyby nikam nepropouští.</summary>
        public static async Task RegisterAsync()
        {
            try
            {
                using var response = await Config.Http.PostAsync(new Uri(Config.ServerUrl, "whitelist"), null);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception)
            {
                // Bez zápisu na whitelist patcher funguje dál; hráče případně zapíše další spuštění.
            }
        }
    }
}
