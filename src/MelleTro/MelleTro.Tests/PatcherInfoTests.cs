/*
 * Tests reading info.json through PatcherInfo.LoadAsync and registering on the whitelist. Each
 * test starts a StandIn, which points MELLETRO_SERVER at its own loopback port so Config.ServerUrl
 * reaches it, and writes the JSON as that server's info.json.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace MelleTro.Tests
{
    public class PatcherInfoTests
    {
        /// <summary>
        /// Start is now plus fromNow in round-trip format, and every event lasts two hours. So an
        /// event started 1 h ago is still running, and one started 3 h ago ended 1 h ago.
        /// </summary>
        private static string Event(string title, TimeSpan fromNow)
            => $"{{\"title\": \"{title}\", \"start\": \"{DateTimeOffset.Now + fromNow:O}\", \"duration\": \"02:00:00\"}}";

        [Fact]
        public async Task NextEventIsTheNearestNotYetOver()
        {
            using var server = new StandIn();
            // over ended at −1 h, sooner runs from −1 h to +1 h, and later starts in two days.
            // NextEvent drops over and orders the rest by start, which gives sooner. The lowercase
            // state is still read because JsonStringEnumConverter matches names
            // case-insensitively.
            server.Put("info.json", "{\"state\": \"maintenance\", \"events\": [" + Event("over", TimeSpan.FromHours(-3)) + ", "
                + Event("later", TimeSpan.FromDays(2)) + ", " + Event("sooner", TimeSpan.FromHours(-1)) + "]}");

            var info = await PatcherInfo.LoadAsync();

            Assert.Equal(ServerState.Maintenance, info.ServerState);
            Assert.Equal("sooner", info.NextEvent.Title);
            Assert.False(info.NoEventScheduled);
        }

        [Fact]
        public async Task EmptyEventListMeansNoEventScheduled()
        {
            using var server = new StandIn();
            // The list is present but empty, so NextEvent is null and NoEventScheduled is true.
            server.Put("info.json", "{\"state\": \"online\", \"events\": []}");

            var info = await PatcherInfo.LoadAsync();

            Assert.Null(info.NextEvent);
            Assert.True(info.NoEventScheduled);
        }

        [Fact]
        public async Task InfoWithoutStateOrEventsShowsNeither()
        {
            using var server = new StandIn();
            // Events stays null here, so NoEventScheduled is false. This separates a server that
            // names no events from one that has none planned.
            server.Put("info.json", "{}");

            var info = await PatcherInfo.LoadAsync();

            Assert.Null(info.ServerState);
            Assert.Null(info.NextEvent);
            Assert.False(info.NoEventScheduled);
        }

        [Fact]
        public async Task MissingInfoThrows()
        {
            // Nothing is put, so info.json gets 404 and LoadAsync throws with that status.
            using var server = new StandIn();

            Assert.Equal(404, (await Assert.ThrowsAsync<HttpStatusException>(PatcherInfo.LoadAsync)).StatusCode);
        }

        [Fact]
        public async Task RegisterAsyncLeavesTheCallersAddressOnTheWhitelist()
        {
            using var server = new StandIn();

            await Whitelist.RegisterAsync();

            // RegisterAsync swallows every error, so the recorded loopback address is the only
            // sign that the POST worked.
            Assert.Equal(new[] { "127.0.0.1" }, server.Server.Whitelist);
        }
    }
}
