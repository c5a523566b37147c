/*
 * Each test gets a fresh DouyuSdk and records its events and the client's received messages in
 * blocking queues. It then drives the SDK through a WebSocket client on the same endpoint the SDK
 * serves. Waits are bounded, so a missing event fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Xunit;

namespace Cyrivan.Douyu.Tests
{
    /// <summary>
    /// Each test starts the SDK on its fixed port and plays the tool's side with a client, so the
    /// tests of this one class run one at a time.
    /// </summary>
    public class DouyuSdkTests : IDisposable
    {
        /// <summary>
        /// The endpoint the SDK listens on after Start. StartListensOnlyOnThisMachine swaps only
        /// the host part of it.
        /// </summary>
        const string Url = "ws://127.0.0.1:8890/dychannel";

        readonly DouyuSdk sdk = new DouyuSdk();
        /// <summary>
        /// Holds DyChatInfo and DyGiftInfo objects and the strings connected and disconnected, in
        /// arrival order, so tests can check both type and order.
        /// </summary>
        readonly BlockingCollection<object> events = new BlockingCollection<object>();
        readonly BlockingCollection<string> received = new BlockingCollection<string>();
        /// <summary>
        /// Created unconnected. Only StartAndConnect or an explicit Connect opens it.
        /// </summary>
        readonly WebSocket client = new WebSocket(Url);

        public DouyuSdkTests()
        {
            // Handlers are attached before any test calls Start, so no early event is missed.
            sdk.OnChat += chat => events.Add(chat);
            sdk.OnGift += gift => events.Add(gift);
            sdk.ConnectedEvent += () => events.Add("connected");
            sdk.DisconnectedEvent += () => events.Add("disconnected");
            client.OnMessage += (sender, e) => received.Add(e.Data);
        }

        /// <summary>
        /// Runs after every test, even a failing one, so the port is free when the next test starts
        /// an SDK.
        /// </summary>
        public void Dispose()
        {
            client.Close();
            sdk.Stop();
        }

        void StartAndConnect()
        {
            sdk.Start();
            client.Connect();
            // WebSocketSharp-netstandard on .NET drops a session whose first message comes before
            // the server has finished opening it.
            Thread.Sleep(300);
        }

        object NextEvent()
        {
            object next;
            // Waits at most 5000 ms and then fails with a message rather than blocking forever.
            Assert.True(events.TryTake(out next, 5000), "no event");
            return next;
        }

        [Fact]
        public void StartLaunchesToolThatConnectsBack()
        {
            // The tool launched by Start reads DY_ROOM and sends each line of this file as a room
            // message.
            string room = Path.GetTempFileName();
            File.WriteAllText(room, "{\"cmd\":\"onNotify\",\"type\":10002}\n");
            Environment.SetEnvironmentVariable("DY_ROOM", room);
            try
            {
                sdk.Start();
                // The test's own client never connects here, so this event can only come from the
                // launched tool's notice.
                Assert.Equal("connected", NextEvent());
            }
            finally
            {
                // Cleared in finally so tools launched by later tests find no room file.
                Environment.SetEnvironmentVariable("DY_ROOM", null);
                File.Delete(room);
            }
        }

        [Fact]
        public void StartListensOnlyOnThisMachine()
        {
            // Picks the first IPv4 address that is not loopback. If there is none, the test checks
            // nothing beyond Start.
            var outside = NetworkInterface.GetAllNetworkInterfaces().SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            sdk.Start();
            if (outside != null)
            {
                using (var other = new WebSocket(Url.Replace("127.0.0.1", outside.ToString())))
                {
                    other.Connect();
                    Assert.NotEqual(WebSocketState.Open, other.ReadyState);
                }
            }
        }

        [Fact]
        public void ChatRaisesOnChat()
        {
            StartAndConnect();
            // 4294967296 is 2^32, one more than uint.MaxValue, so the assertion below shows userId
            // keeps the full value.
            client.Send("{\"cmd\":\"onChat\",\"sender\":\"Alice\",\"content\":\"hi\",\"userId\":4294967296,\"level\":7," +
                "\"avatarBig\":\"b\",\"avatarMiddle\":\"m\",\"avatarSmall\":\"s\"}");
            var chat = Assert.IsType<DyChatInfo>(NextEvent());
            Assert.Equal(new[] { "Alice", "hi", "b", "m", "s" },
                new[] { chat.sender, chat.content, chat.avatarBig, chat.avatarMiddle, chat.avatarSmall });
            Assert.Equal(4294967296L, chat.userId);
            Assert.Equal(7, chat.level);
        }

        [Fact]
        public void GiftRaisesOnGift()
        {
            StartAndConnect();
            client.Send("{\"cmd\":\"onGift\",\"giftId\":5,\"giftName\":\"rocket\",\"giftImage\":\"r.png\",\"count\":2," +
                "\"userId\":9,\"userName\":\"Bob\",\"level\":3,\"price\":500}");
            var gift = Assert.IsType<DyGiftInfo>(NextEvent());
            Assert.Equal(new[] { "rocket", "r.png", "Bob" }, new[] { gift.giftName, gift.giftImage, gift.userName });
            Assert.Equal(new[] { 5, 2, 9, 3, 500 }, new[] { gift.giftId, gift.count, gift.userId, gift.level, gift.price });
        }

        [Fact]
        public void OnlyConnectAndDisconnectNoticesRaiseEvents()
        {
            StartAndConnect();
            // Of these types, the test expects only 10002 to raise connected and 10004 to raise
            // disconnected, in that order.
            foreach (int type in new[] { 10000, 10001, 10003, 10002, 10000, 10001, 10003, 10004 })
            {
                client.Send("{\"cmd\":\"onNotify\",\"type\":" + type + "}");
            }
            Assert.Equal("connected", NextEvent());
            Assert.Equal("disconnected", NextEvent());
        }

        [Fact]
        public void BadMessagesRaiseNothingAndNextIsHandled()
        {
            StartAndConnect();
            // A non-JSON line, an unknown cmd, and an onGift with no fields. Only the last should
            // raise an event, a DyGiftInfo with default values, which also shows the first two
            // raised nothing.
            client.Send("not json");
            client.Send("{\"cmd\":\"onUnknown\",\"type\":10002}");
            client.Send("{\"cmd\":\"onGift\"}");
            Assert.IsType<DyGiftInfo>(NextEvent());
        }

        [Fact]
        public void ActionsReachTheToolAsPlainIntegers()
        {
            StartAndConnect();
            sdk.ShowWindow(true);
            sdk.ShowWindow(false);
            sdk.Logout();
            sdk.Exit();
            // The expected order follows the calls above: show 1000, hide 1001, logout 1003, exit
            // 1002.
            foreach (int type in new[] { 1000, 1001, 1003, 1002 })
            {
                string message;
                Assert.True(received.TryTake(out message, 5000), "no action");
                // Comparing parsed JSON ignores key order and spacing but requires type to be a
                // number.
                Assert.True(JToken.DeepEquals(JObject.Parse("{\"cmd\":\"onAction\",\"type\":" + type + "}"), JObject.Parse(message)), message);
            }
        }

        [Fact]
        public void StopClosesTheService()
        {
            sdk.Start();
            sdk.Stop();
            client.Connect();
            Assert.NotEqual(WebSocketState.Open, client.ReadyState);

            // A new SDK can start and accept a client on the same port, so Stop released it.
            var next = new DouyuSdk();
            next.Start();
            using (var other = new WebSocket(Url))
            {
                other.Connect();
                Assert.Equal(WebSocketState.Open, other.ReadyState);
            }
            next.Stop();
        }
    }
}
