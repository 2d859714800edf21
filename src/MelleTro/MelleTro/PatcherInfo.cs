using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace MelleTro
{
    internal enum ServerState
    {
        Online,
        Maintenance,
        Soon,
        Offline
    }

    /// <summary>Event ve hře, jak ho ohlašuje server.</summary>
    internal sealed class GameEvent
    {
        private readonly DateTimeOffset start;

        public string Title { get; init; }

        /// <summary>Začátek v místním čase počítače.</summary>
        public DateTimeOffset Start { get => start; init => start = value.ToLocalTime(); }
        public TimeSpan Duration { get; init; }
    }

    /// <summary>Informace, které patch server zveřejňuje pro patcher: stav serveru a plánované eventy.</summary>
    internal sealed class PatcherInfo
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>Stav serveru; null, když ho server neuvádí.</summary>
        [JsonPropertyName("state")]
        public ServerState? ServerState { get; init; }

        public List<GameEvent> Events { get; init; }

        /// <summary>Nejbližší event, který ještě neskončil.</summary>
        public GameEvent NextEvent => Events?
            .Where(e => e.Start + e.Duration > DateTimeOffset.Now)
            .OrderBy(e => e.Start)
            .FirstOrDefault();

        /// <summary>Server eventy uvádí, ale žádný už není před námi.</summary>
        public bool NoEventScheduled => Events != null && NextEvent == null;

        public static async Task<PatcherInfo> LoadAsync()
        {
            var uri = new Uri(Config.ServerUrl, "info.json");
            using var response = await Config.Http.GetAsync(uri);
            if (!response.IsSuccessStatusCode)
                throw new HttpStatusException((int)response.StatusCode, response.ReasonPhrase, uri);
            return await response.Content.ReadFromJsonAsync<PatcherInfo>(JsonOptions);
        }
    }
}
