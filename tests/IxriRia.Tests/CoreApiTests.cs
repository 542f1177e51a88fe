/*
 * xUnit tests that call CoreApi against the local push service stub, which the PushService fixture
 * starts once for the whole class. They check app id and credential validation, device paging and
 * filtering, tag listing, and the send, list and delete flow for push messages. Expected ids and
 * counts depend on the stub's seeded devices. xUnit builds a new class instance per test, so each
 * test gets its own CoreApi, but all tests share one stub process, so messages sent by one test
 * stay listed for the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxriRia;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxriRia.Tests
{
    public class CoreApiTests : IClassFixture<PushService>
    {
        private CoreApi api = new CoreApi("<APP_ID>", new Credentials("UserTest", "<PASSWORD>"));

        /// <summary>
        /// Reads the string field named by key from each item, keeping the array order; an item
        /// without that field yields null.
        /// </summary>
        private static String[] Ids(JArray items, String key)
        {
            return items.Select(item => (String)item[key]).ToArray();
        }

        [Fact]
        public async Task ChecksAppIdAndCredentials()
        {
            // Reuses the fixture's credentials so that only the empty app id differs; the exact
            // message text is part of the contract being tested.
            Exception e = await Assert.ThrowsAsync<Exception>(() => new CoreApi("", api.credentials).GetDevices());
            Assert.Equal("AppId cannot be null.", e.Message);
            e = await Assert.ThrowsAsync<Exception>(() => new CoreApi("<APP_ID>", null).GetDevices());
            Assert.Equal("Credentials cannot be null.", e.Message);
        }

        [Fact]
        public async Task GetDevicesPagesFiveByDefault()
        {
            // Without Limit or Offset the call returns five devices.
            Assert.Equal(5, (await api.GetDevices()).Count);
            // Offset 4 skips four devices and Limit 2 takes the next two, the fifth and sixth in
            // the stub's order.
            JArray page = await api.GetDevices(new Dictionary<String, Object> { { "Limit", 2 }, { "Offset", 4 } });
            Assert.Equal(new[] { "wp-1", "android-3" }, Ids(page, "DeviceId"));
        }

        [Fact]
        public async Task GetDevicesFiltersByBoxAndTags()
        {
            // The box runs from corner (40, 0) to corner (50, 20) in latitude and longitude, and
            // only the three devices inside it come back.
            JArray inBox = await api.GetDevices(new Dictionary<String, Object> { { "P1Latitude", 40 }, { "P1Longitude", 0 }, { "P2Latitude", 50 }, { "P2Longitude", 20 } });
            Assert.Equal(new[] { "ios-1", "android-1", "android-2" }, Ids(inBox, "DeviceId"));
            // Tags goes in as a string array, and only devices carrying "weather" match.
            JArray tagged = await api.GetDevices(new Dictionary<String, Object> { { "Tags", new[] { "weather" } } });
            Assert.Equal(new[] { "android-2", "wp-1" }, Ids(tagged, "DeviceId"));
        }

        [Fact]
        public async Task GetAppTagFiltersGivesDistinctTags()
        {
            JArray tags = await api.GetAppTagFilters(new Dictionary<String, Object>());
            // Tags shared by several devices appear once each, sorted alphabetically.
            Assert.Equal(new[] { "news", "offers", "sport", "weather" }, tags.Select(tag => (String)tag).ToArray());
        }

        [Fact]
        public async Task SendPushMessageReachesThePlatformAndIsListed()
        {
            JObject sent = await api.SendPushMessage(new Dictionary<String, Object> { { "Message", "Hello" }, { "SendAndroid", true } });
            // SendAndroid alone reaches the three Android devices seeded in the stub.
            Assert.Equal(3, (int)sent["Devices"]);
            Assert.Contains((String)sent["PushMessageId"], Ids(await api.GetPushMessages(new Dictionary<String, Object>()), "PushMessageId"));
        }

        [Fact]
        public async Task SendPushMessageByDeviceIsListedForThatDeviceOnly()
        {
            JObject sent = await api.SendPushMessageByDevice(new Dictionary<String, Object> { { "Message", "Hi" }, { "DeviceId", "bb-1" } });
            Assert.Equal(1, (int)sent["Devices"]);
            String id = (String)sent["PushMessageId"];
            Assert.Contains(id, Ids(await api.GetPushMessagesByDevice(new Dictionary<String, Object> { { "DeviceId", "bb-1" } }), "PushMessageId"));
            // A message sent to bb-1 must not show up in another device's list.
            Assert.DoesNotContain(id, Ids(await api.GetPushMessagesByDevice(new Dictionary<String, Object> { { "DeviceId", "ios-1" } }), "PushMessageId"));
        }

        [Fact]
        public async Task DeletePushMessagesRemovesTheMessage()
        {
            JObject sent = await api.SendPushMessage(new Dictionary<String, Object> { { "Message", "Bye" }, { "SendIOS", true } });
            String id = (String)sent["PushMessageId"];
            JObject deleted = await api.DeletePushMessages(new Dictionary<String, Object> { { "PushMessageId", id } });
            // Deleted reports how many messages were removed, here the single one just sent.
            Assert.Equal(1, (int)deleted["Deleted"]);
            Assert.DoesNotContain(id, Ids(await api.GetPushMessages(new Dictionary<String, Object>()), "PushMessageId"));
        }
    }
}
