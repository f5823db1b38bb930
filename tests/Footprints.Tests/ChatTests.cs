/*
 * Drives simulated devices through text commands against a running backend and a separate chat
 * server, covering contacts, conversations, message status and read receipts. Each `Device.Do`
 * call returns the screen as text, and the tests match strings or patterns in it. The `Relay`
 * fixture is built once for the whole class before the first test. It starts the chat server,
 * waits until it answers, and only then publishes its address in an environment variable. Every
 * device is created after that point, so each one can find the server. Tests can also read the
 * server's own record of messages to check what was actually sent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Footprints.Tests
{
    /// <summary>Contacts and messaging on the device, against the chat server replacement.</summary>
    [Collection("Backend")]
    public class ChatTests : IClassFixture<ChatTests.Relay>
    {
        readonly string _api;
        readonly Relay _chat;

        /// <summary>
        /// Asking for `BackendServer` makes xUnit supply the "Backend" collection's shared server
        /// before any test here runs.
        /// </summary>
        public ChatTests(BackendServer server, Relay chat)
        {
            _api = Footprints.Core.API.ApiConfig.BaseUrl;
            _chat = chat;
        }

        [Fact]
        public void Contacts_opens_from_the_drawer()
        {
            using (var device = SignIn("amal"))
            {
                var contacts = device.Do("pick LeftDrawer Contacts");
                Assert.Contains("== ContactListActivity \"Contacts\"", contacts);
                // Every `SignIn` creates a new device, so the contact list starts with no rows.
                Assert.Contains("MemberList: GridView (0 rows)", contacts);
                Assert.Contains("fabAdd: FloatingActionButton", contacts);
            }
        }

        [Fact]
        public void Add_a_friend_from_the_member_selector()
        {
            using (var device = SignIn("amal"))
            {
                device.Do("pick LeftDrawer Contacts");
                Assert.Contains("== UserListSelectorActivity", device.Do("tap fabAdd"));
                // The member is chosen by matching the visible text. `Done` then returns to the
                // contact list with that member added as row 0.
                device.Do("pick List Karim");
                var contacts = device.Do("tap Done");
                Assert.Contains("== ContactListActivity", contacts);
                Assert.Contains("[0] \"Karim Nasser\"", contacts);
            }
        }

        [Fact]
        public void A_friend_opens_the_conversation()
        {
            using (var device = SignIn("amal"))
            {
                var conversation = OpenConversationWithKarim(device);
                // The conversation title is the friend's full name, and a new conversation has no
                // messages yet.
                Assert.Contains("== ConversationActivity \"Karim Nasser\"", conversation);
                Assert.Contains("MessagesList: ListView (0 rows)", conversation);
            }
        }

        [Fact]
        public void Two_messages_are_listed_with_their_status()
        {
            using (var device = SignIn("amal"))
            {
                OpenConversationWithKarim(device);
                var screen = Send(device, "Status one", "Status two");
                // Each row reads index, text, a non-empty time string, then the status icon.
                // `ic_msg_dispatched` is expected once the chat server has taken the message.
                Assert.Matches("\\[0\\] \"Status one\" \\| \"[^\"]+\" \\| \\(ic_msg_dispatched\\)", screen);
                Assert.Matches("\\[1\\] \"Status two\" \\| \"[^\"]+\" \\| \\(ic_msg_dispatched\\)", screen);
            }
        }

        [Fact]
        public void The_friend_receives_the_messages_and_reads_them()
        {
            using (var amal = SignIn("amal"))
            using (var karim = SignIn("karim"))
            {
                OpenConversationWithKarim(amal);
                // The first user's device adds the friend and sends, so the chat server holds two
                // messages before the second device looks.
                Send(amal, "Relay one", "Relay two");

                karim.Do("pick LeftDrawer Contacts");
                // Tapping the refresher reloads the contacts, so the sender shows up on the
                // receiver's list.
                Assert.Contains("\"Amal Hassan\"", karim.Do("tap swipeRefresher"));
                var received = karim.Do("pick MemberList Amal");
                Assert.Contains("== ConversationActivity \"Amal Hassan\"", received);
                Assert.Contains("\"Relay one\"", received);
                Assert.Contains("\"Relay two\"", received);

                // Opening the conversation on the receiver marks the messages read. The sender
                // waits for that to travel back, and both rows change to `ic_msg_read`.
                var read = amal.Do("wait 1000");
                Assert.Matches("\"Relay one\" \\| \"[^\"]+\" \\| \\(ic_msg_read\\)", read);
                Assert.Matches("\"Relay two\" \\| \"[^\"]+\" \\| \\(ic_msg_read\\)", read);
            }
        }

        [Fact]
        public void Delete_a_friend_by_long_press()
        {
            using (var device = SignIn("amal"))
            {
                device.Do("pick LeftDrawer Contacts");
                device.Do("tap fabAdd");
                device.Do("pick List Karim");
                Assert.Contains("[0] \"Karim Nasser\"", device.Do("tap Done"));
                // A long press on the member removes it, and the list returns to zero rows.
                Assert.Contains("MemberList: GridView (0 rows)", device.Do("longpick MemberList Karim"));
            }
        }

        [Fact]
        public void An_empty_message_sends_nothing()
        {
            // The count is taken before the device exists and compared after it is disposed. A tap
            // on Send with no typed text must leave the server's record unchanged.
            var sent = _chat.Messages().Count;
            using (var device = SignIn("amal"))
            {
                OpenConversationWithKarim(device);
                Assert.Contains("MessagesList: ListView (0 rows)", device.Do("tap Send"));
            }
            Assert.Equal(sent, _chat.Messages().Count);
        }

        /// <summary>A new device with the seed user signed in (amal or karim), on Home.</summary>
        Device SignIn(string user)
        {
            var device = new Device(_api);
            AccountTests.SignIn(device, user + "@example.org", user + "-pass");
            return device;
        }

        /// <summary>
        /// Adds the friend from the member selector before opening the conversation, because a new
        /// device has no contacts. Returns the conversation screen.
        /// </summary>
        static string OpenConversationWithKarim(Device device)
        {
            device.Do("pick LeftDrawer Contacts");
            device.Do("tap fabAdd");
            device.Do("pick List Karim");
            device.Do("tap Done");
            return device.Do("pick MemberList Karim");
        }

        /// <summary>Sends the texts in the open conversation; the screen once the chat server had time to answer.</summary>
        static string Send(Device device, params string[] texts)
        {
            // Texts are typed and sent one at a time in the order given, so row indexes follow
            // that order.
            foreach (var text in texts)
            {
                device.Do("type InputText " + text);
                device.Do("tap Send");
            }
            // The screen is read only after the wait, so the statuses set by the chat server's
            // replies are included.
            return device.Do("wait 500");
        }

        /// <summary>
        /// Runs the chat server replacement (stubs/ChatServer) as a child process on a free loopback
        /// port; the devices started by these tests inherit its address in FOOTPRINTS_CHAT_URL.
        /// </summary>
        public sealed class Relay : IDisposable
        {
            readonly Process _process;
            readonly HttpClient _client = new HttpClient();
            readonly string _url;

            public Relay()
            {
                // Binding to port 0 makes the OS pick a free port. The listener is stopped
                // straight away so the server can bind that port itself.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                var port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                _url = "http://127.0.0.1:" + port + "/";

                // The output folder is taken to be `bin/<configuration>/<framework>` under the
                // test project. That folder and its parent name the same folders under the chat
                // server's project.
                var output = new DirectoryInfo(AppContext.BaseDirectory);
                var root = output;
                // Walks up from the output folder until the directory that holds `Footprints.sln`
                // is found. That directory is the repository root.
                while (!File.Exists(Path.Combine(root.FullName, "Footprints.sln")))
                    root = root.Parent;
                var dll = Path.Combine(root.FullName, "stubs", "ChatServer", "bin", output.Parent.Name, output.Name, "Footprints.ChatServer.Backend.dll");
                var start = new ProcessStartInfo("dotnet") { UseShellExecute = false };
                // Each argument is added on its own, so a path with spaces needs no quoting.
                foreach (var arg in new[] { dll, "--urls", _url, "--Logging:LogLevel:Default=Warning" })
                    start.ArgumentList.Add(arg);
                _process = Process.Start(start);

                // Polls the `messages` endpoint every 100 ms until it answers. The exception
                // filter stops catching once about 30000 ms of sleeps have passed or the process
                // has exited, so startup errors reach the test run instead of hanging it.
                for (var wait = 0; ; wait += 100)
                {
                    try
                    {
                        Messages();
                        break;
                    }
                    catch (Exception) when (wait < 30000 && !_process.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                }
                // The variable is set only after the server answers, and the devices are created
                // later in the same process, so they read this websocket address.
                Environment.SetEnvironmentVariable("FOOTPRINTS_CHAT_URL", "ws://127.0.0.1:" + port + "/chat");
            }

            /// <summary>The server's own record of the messages it took.</summary>
            public JArray Messages() => JArray.Parse(_client.GetStringAsync(_url + "messages").Result);

            public void Dispose()
            {
                // `Kill(true)` ends the whole process tree. `WaitForExit` then makes sure it is
                // gone before the client is disposed.
                if (!_process.HasExited)
                    _process.Kill(true);
                _process.WaitForExit();
                _client.Dispose();
            }
        }
    }
}
