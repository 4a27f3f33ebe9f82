using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.bramero.feeds;
using com.bramero.forms;
using com.bramero.objects;
using com.bramero.threads;
using com.bramero.util;
using Xunit;

namespace Bramero.Tests
{
    // The player server's TCP control as the publisher drives it: TcpServer listens on
    // player_port and hands the connection to PlayerTCPClient, which answers each frame
    // (0x20 0x20, API 33, command, 2-byte length of the whole frame, UTF-16LE payload).
    public class ServerTests : IDisposable
    {
        private readonly TcpServer server;
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        public ServerTests()
        {
            // The login reply carries MACHINE1 from here.
            sBramero.CurrentPlayerInfo = new PlayerInfor("", "MACHINE1", "false", "", "", "", "HOST1", "", "", "", "", "", "", "", "", "", "", "", "");
            sBramero.CurrentLicenseInfo = new LicenseInfo(LicenseUtil.DO_CODE, 0, LicenseUtil.STANDARD);
            server = new TcpServer(null);
            server.StartListen();
            // Run waits a second before it listens, and one more for each port it falls back from.
            Thread.Sleep(3500);
            // The port is read only after listening starts, because the server may have fallen
            // back to another port.
            client = new TcpClient("127.0.0.1", int.Parse(sBramero.CurrentPlayerInfo.Port));
            stream = client.GetStream();
            // A missing reply fails the read after 5 s instead of hanging the run.
            stream.ReadTimeout = 5000;
        }

        public void Dispose()
        {
            client.Close();
            server.Stoplisten();
        }

        [Fact]
        public void LoginAnswersWithThePlayerOnlyForItsPasscode()
        {
            // A command before the login is ignored, so the first answer is the login's.
            Send(17, new byte[0]);
            // Gives the server time to take and drop the early frame before the login is sent.
            Thread.Sleep(1000);
            byte[] reply = Ask(1, Encoding.Unicode.GetBytes(XMLSettings.readString("passcode")));
            // A reply's command is the request's plus 128 (1 gives 129). Byte 6 is the status,
            // byte 7 the name's byte count, and the UTF-16 name follows: "MACHINE1" is 16 bytes.
            Assert.Equal(129, reply[3]);
            Assert.Equal(0, reply[6]);
            Assert.Equal("MACHINE1", Encoding.Unicode.GetString(reply, 8, reply[7]));

            reply = Ask(1, Encoding.Unicode.GetBytes("wrong"));
            // A wrong passcode gets a bare 7-byte reply with status 1, after which the server
            // closes. A read of 0 bytes means the end of the stream.
            Assert.Equal(new byte[] { 0x20, 0x20, 33, 129, 0, 7, 1 }, reply);
            Assert.Equal(0, stream.Read(new byte[1], 0, 1));
        }

        [Fact]
        public void VersionKeyAndStatusComeBack()
        {
            Login();
            string version = typeof(PlayerTCPClient).Assembly.GetName().Version.ToString();
            // 12 is answered as 140, 16 as 144 and 17 as 145. The status starts with the real
            // computer name, not MACHINE1.
            Assert.Equal(version, Text(Ask(12, new byte[0]), 140));
            Assert.EndsWith("|" + version, Text(Ask(16, new byte[0]), 144));
            Assert.StartsWith(AppUtil.getComputerName() + "|", Text(Ask(17, new byte[0]), 145));
        }

        // A file is announced with its type, size and name, then sent in chunks; a name that
        // leaves its folder is refused.
        [Fact]
        public void SiteLayoutSentInChunksLandsInTheTempCache()
        {
            Login();
            byte[] content = Encoding.UTF8.GetBytes("<site_layout><zone name=\"main\"/></site_layout>");
            // Pushed files land under player_tmp_resources, not cache.root.
            string path = Path.GetFullPath(AppUtil.GetAppPath() + "player_tmp_resources/" + XMLSettings.readString("application") + "/" + XMLSettings.readString("location") + "/site_layout.xml");
            try
            {
                // The answer to the announcement is command 137 (9 + 128) with a 0 at index 7.
                Assert.Equal(new byte[] { 0x20, 0x20, 33, 137, 0, 8, 0, 0 }, Ask(9, FileInfo(1, content.Length, "site_layout.xml")));
                // A chunk is a flag byte then data. Flag 1 carries bytes and is answered with 1 at
                // index 7; a lone 0 ends the file and is answered with 0.
                byte[] chunk = new byte[1 + content.Length];
                chunk[0] = 1;
                content.CopyTo(chunk, 1);
                Assert.Equal(new byte[] { 0x20, 0x20, 33, 138, 0, 8, 0, 1 }, Ask(10, chunk));
                Assert.Equal(new byte[] { 0x20, 0x20, 33, 138, 0, 8, 0, 0 }, Ask(10, new byte[] { 0 }));
                Assert.Equal(content, File.ReadAllBytes(path));

                // A name that climbs out of its folder is answered with 1 at index 7.
                Assert.Equal(1, Ask(9, FileInfo(2, 3, "../../outside.xml"))[7]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // A media file lands in the temp cache's MediaAssets, which publish copies into the cache.
        [Fact]
        public void MediaFileLandsInTheTempMediaAssets()
        {
            Login();
            byte[] content = { 0x89, 0x50, 0x4E, 0x47 };
            string path = Path.GetFullPath(AppUtil.GetAppPath() + "player_tmp_resources/MediaAssets/pushed.png");
            try
            {
                Assert.Equal(0, Ask(9, FileInfo(4, content.Length, "pushed.png"))[7]);
                Assert.Equal(1, Ask(10, new byte[] { 1, 0x89, 0x50, 0x4E, 0x47 })[7]);
                Assert.Equal(0, Ask(10, new byte[] { 0 })[7]);
                Assert.Equal(content, File.ReadAllBytes(path));

                Assert.Equal(1, Ask(9, FileInfo(4, 3, "../x"))[7]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FrameShorterThanItsLengthIsAskedForAgain()
        {
            // The header claims 40 bytes but none follow. The reply is a bare 6-byte 192 frame
            // rather than a wait for 34 more.
            byte[] frame = { 0x20, 0x20, 33, 12, 0, 40 };
            stream.Write(frame, 0, frame.Length);
            Assert.Equal(new byte[] { 0x20, 0x20, 33, 192, 0, 6 }, Read());
        }

        // An agent frame (API byte 1 at index 3) goes to the player by window message, which mono
        // lacks, so the no-response answer comes first; the player's own answer, once it reaches
        // sBramero's window procedure, goes back to the agent.
        [Fact]
        public void AgentGetLayoutIsAnsweredWithThePlayersLayout()
        {
            stream.Write(new byte[] { 0x20, 0x20, 36, 1, 0, 6 }, 0, 6);
            // Agent replies carry 36 + 128 = 164 at index 2 and the length at indexes 3–4, with no
            // command byte. 0xFF is the no-response status.
            Assert.Equal(new byte[] { 0x20, 0x20, 164, 0, 6, 0xFF }, ReadExactly(6));

            sBramero form = new sBramero(new string[0]);
            string layout = "<site_layout width=\"1280\" height=\"720\" />";
            AppUtil.COPYDATASTRUCT data = new AppUtil.COPYDATASTRUCT();
            data.lpData = "player|get_layout|" + layout;
            IntPtr lParam = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(data));
            try
            {
                // The form gets this test's server, so its answer goes back on this connection.
                typeof(sBramero).GetField("tcpServer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, server);
                System.Runtime.InteropServices.Marshal.StructureToPtr(data, lParam, false);
                Message message = Message.Create(IntPtr.Zero, 0x004A, IntPtr.Zero, lParam);
                // DefWndProc is protected, hence the call through reflection.
                typeof(sBramero).GetMethod("DefWndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { message });

                byte[] reply = ReadExactly(10);
                // The (byte) casts only hold while 10 + 2 × length is at most 255, so the layout
                // must stay at or under 122 characters. This one is 41 characters, giving 82 bytes
                // and 92 in all.
                Assert.Equal(new byte[] { 0x20, 0x20, 164, 0, (byte)(10 + 2 * layout.Length), 0, 0, 0, 0, (byte)(2 * layout.Length) }, reply);
                Assert.Equal(layout, Encoding.Unicode.GetString(ReadExactly(2 * layout.Length)));
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(lParam);
                form.Dispose();
            }
        }

        // Restore application: the player offers its application as a zip and sends it chunk by
        // chunk; the zip holds the layout, the playlists (without site_layout.xml) and the media
        // that they name under UserMedia.
        [Fact]
        public void RestoreSendsThePlayersApplicationAsAZip()
        {
            Login();
            string show = Path.Combine(AppUtil.GetAppPath(), XMLSettings.readString("cache.root"), XMLSettings.readString("application"), XMLSettings.readString("location"));
            string media = Path.Combine(AppUtil.GetAppPath(), XMLSettings.readString("cache.root"), "MediaAssets", "UserMedia", "restored.png");
            Directory.CreateDirectory(show);
            Directory.CreateDirectory(Path.GetDirectoryName(media));
            File.WriteAllText(Path.Combine(show, "site_layout.xml"), "<site_layout><zone name=\"restored\"/></site_layout>");
            File.WriteAllText(Path.Combine(show, "restored.xml"), "<playlist><content id=\"r1\"><field name=\"file\" type=\"media\">UserMedia/restored.png</field></content></playlist>");
            File.WriteAllBytes(media, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            try
            {
                // Two length-prefixed UTF-16 strings: 4 bytes of "My", then 2 bytes of "P".
                byte[] reply = Ask(21, new byte[] { 4, (byte)'M', 0, (byte)'y', 0, 2, (byte)'P', 0 });
                while (reply[3] == 65) reply = Read();
                Assert.Equal(9, reply[3]);
                Assert.Equal(7, reply[6]);
                MemoryStream zip = new MemoryStream();
                // 137 asks for the first chunk and 138 for each next one. Status 1 at index 6
                // means data follows from index 7, and anything else ends the loop.
                for (reply = Ask(137, new byte[] { 0, 0 }); reply[6] == 1; reply = Ask(138, new byte[] { 0, 1 }))
                {
                    zip.Write(reply, 7, reply.Length - 7);
                }
                // The closing 138 is acknowledged with 149 and status 0.
                Assert.Equal(new byte[] { 0x20, 0x20, 33, 149, 0, 7, 0 }, Ask(138, new byte[] { 0, 0 }));

                zip.Position = 0;
                var names = new System.Collections.Generic.List<string>();
                foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
                {
                    names.Add(entry.Name);
                }
                // Playlists go under playlists/, and media keeps its MediaAssets/UserMedia path.
                Assert.Contains("layout_00000001.xml", names);
                Assert.Contains("playlists/restored.xml", names);
                Assert.Contains("MediaAssets/UserMedia/restored.png", names);
                Assert.DoesNotContain("playlists/site_layout.xml", names);
            }
            finally
            {
                File.Delete(Path.Combine(show, "site_layout.xml"));
                File.Delete(Path.Combine(show, "restored.xml"));
                File.Delete(media);
            }
        }

        private static byte[] FileInfo(int type, int size, string name)
        {
            byte[] name_bytes = Encoding.Unicode.GetBytes(name);
            // Layout: type byte, 4-byte size in BitConverter order, then the UTF-16 name.
            // "pushed.png" gives 5 + 20 = 25 bytes.
            byte[] info = new byte[5 + name_bytes.Length];
            info[0] = (byte)type;
            BitConverter.GetBytes(size).CopyTo(info, 1);
            name_bytes.CopyTo(info, 5);
            return info;
        }

        private static string Text(byte[] reply, int command)
        {
            Assert.Equal(command, reply[3]);
            Assert.Equal(0, reply[6]);
            // The payload starts after the status byte at index 6.
            return Encoding.Unicode.GetString(reply, 7, reply.Length - 7);
        }

        private byte[] Ask(int command, byte[] payload)
        {
            Send(command, payload);
            return Read();
        }

        private void Send(int command, byte[] payload)
        {
            byte[] frame = new byte[6 + payload.Length];
            frame[0] = 0x20;
            frame[1] = 0x20;
            frame[2] = 33;
            frame[3] = (byte)command;
            // The length is big-endian and counts the 6-byte header. A payload over 65529 bytes
            // would wrap.
            frame[4] = (byte)(frame.Length / 256);
            frame[5] = (byte)(frame.Length % 256);
            payload.CopyTo(frame, 6);
            stream.Write(frame, 0, frame.Length);
        }

        private void Login()
        {
            Ask(1, Encoding.Unicode.GetBytes(XMLSettings.readString("passcode")));
        }

        private byte[] Read()
        {
            byte[] frame = ReadExactly(6);
            int length = frame[4] * 256 + frame[5];
            // A length of 6 or less means a header-only frame, and the 6 bytes are returned as
            // they are.
            if (length <= 6)
            {
                return frame;
            }
            byte[] whole = new byte[length];
            frame.CopyTo(whole, 0);
            ReadExactly(length - 6).CopyTo(whole, 6);
            return whole;
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count; )
            {
                // Read may return fewer bytes than asked for. 0 means the server closed, which
                // fails the test.
                int n = stream.Read(buffer, done, count - done);
                Assert.NotEqual(0, n);
                done += n;
            }
            return buffer;
        }
    }
}

namespace Bramero.Tests
{
    // sBramero's background jobs, each run once through its own class against an HTTP server on
    // this machine.
    public class ServerJobTests : IDisposable
    {
        private readonly System.Net.HttpListener http = new System.Net.HttpListener();
        private readonly string url;
        private readonly DateTime modified = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        private int downloads = 0;

        public ServerJobTests()
        {
            // Port 0 lets the system pick a free port, which is released so HttpListener can claim
            // it.
            TcpListener probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            http.Prefixes.Add(url);
            http.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            http.Close();
        }

        // Each file is "<path>" itself; a request that names the same time comes back 304.
        private void Serve()
        {
            try
            {
                while (true)
                {
                    System.Net.HttpListenerContext context = http.GetContext();
                    string since = context.Request.Headers["If-Modified-Since"];
                    // modified has no fractional seconds, so its "R" form parses back to the same
                    // instant. A client echoing Last-Modified therefore gets a 304.
                    if (since != null && DateTime.Parse(since).ToUniversalTime() >= modified)
                    {
                        context.Response.StatusCode = 304;
                    }
                    else
                    {
                        // Only full responses are counted, never 304s.
                        Interlocked.Increment(ref downloads);
                        // The body echoes the request path, so a test can tell which url was
                        // fetched.
                        byte[] body = Encoding.UTF8.GetBytes("<rss><item>" + context.Request.Url.AbsolutePath + "</item></rss>");
                        context.Response.Headers["Last-Modified"] = modified.ToString("R");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }

        // The playlists that site_layout.xml names have their media fetched into http_download,
        // and a file not changed since is not fetched again.
        [Fact]
        public void ResourceManagerFetchesPlaylistMediaOnlyWhenChanged()
        {
            string show = AppUtil.GetAppPath() + XMLSettings.readString("cache.root") + "/" + XMLSettings.readString("application") + "/" + XMLSettings.readString("location") + "/";
            // The media file is named by generateFileName of its full url.
            string media = AppUtil.GetAppPath() + XMLSettings.readString("cache.root") + "/http_download/" + HTTPFileUtil.generateFileName(url + "media/a.png");
            Directory.CreateDirectory(show);
            File.WriteAllText(show + "site_layout.xml", "<site_layout><zone name=\"jobtest\"/></site_layout>");
            File.WriteAllText(show + "jobtest.xml", "<playlist><content><field name=\"image\" type=\"media\">" + url + "media/a.png</field></content></playlist>");
            try
            {
                ResourceManager manager = new ResourceManager(null);
                MethodInfo cache = typeof(ResourceManager).GetMethod("cacheResources", BindingFlags.NonPublic | BindingFlags.Instance);
                cache.Invoke(manager, new object[] { null });
                Assert.True(File.Exists(media));
                Assert.Equal(1, downloads);

                // The second run must leave downloads at 1 and keep the file in place.
                cache.Invoke(manager, new object[] { null });
                Assert.Equal(1, downloads);
                Assert.True(File.Exists(media));
            }
            finally
            {
                File.Delete(show + "site_layout.xml");
                File.Delete(show + "jobtest.xml");
                File.Delete(media);
            }
        }

        // A feed field's key is fetched from "<feed>.path" into <cache.root>/feeds/<feed>.
        [Fact]
        public void FeedOfAPlaylistIsFetchedIntoTheFeedCache()
        {
            XMLSettings.writeString("feed-jobtest.path", url + "feeds/");
            string file = AppUtil.GetAppPath() + XMLSettings.readString("cache.root") + "/feeds/feed-jobtest/headlines.xml";
            try
            {
                // The key "headlines" is fetched as "<feed>.path" plus headlines.xml.
                FeedManagerFactory.getFeedManager("feed-jobtest", null).addKey("headlines|False");
                Assert.Contains("/feeds/headlines.xml", File.ReadAllText(file));
            }
            finally
            {
                XMLSettings.writeString("feed-jobtest.path", "");
                File.Delete(file);
            }
        }

        [Fact]
        public void UpdateZipIsUnpackedAndRemoved()
        {
            string dir = AppUtil.GetAppPath() + "update_zip/";
            Directory.CreateDirectory(dir);
            string source = Path.Combine(Path.GetTempPath(), "bramero_update_test");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "readme.txt"), "new version");
            try
            {
                // update.zip holds readme.txt. Run must unpack it into update/ and delete the zip.
                ZipClass.ZipFileMain(source, dir + "update.zip", null);
                new UpdateManager().Run();
                Assert.Equal("new version", File.ReadAllText(dir + "update/readme.txt"));
                Assert.False(File.Exists(dir + "update.zip"));
            }
            finally
            {
                Directory.Delete(source, true);
                Directory.Delete(dir, true);
            }
        }
    }
}

namespace Bramero.Tests
{
    // The tray's Change Language menu, built from languages/ beside the program.
    public class ServerLanguageTests
    {
        [Fact]
        public void ChoosingAnotherLanguageRebuildsTheTrayMenuInIt()
        {
            // The current code for index 0 is saved and restored in finally, because it persists
            // beyond the test.
            string before = LanguageUtil.GetLanguageCode(0);
            LanguageUtil.WriteActivateKeyReg("en", 0);
            sBramero form = new sBramero(new string[0]);
            try
            {
                // SetLanguage is called directly to build the menu without showing the form.
                typeof(sBramero).GetMethod("SetLanguage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                ToolStripMenuItem change = Item(form, "changeToolStripMenuItem");
                // Expects exactly two languages in languages/, English first and French second.
                Assert.Equal(2, change.DropDownItems.Count);
                Assert.Equal("English(United States)", change.DropDownItems[0].Text);
                Assert.True(((ToolStripMenuItem)change.DropDownItems[0]).Checked);

                change.DropDownItems[1].PerformClick();
                Assert.Equal("fr", LanguageUtil.GetLanguageCode(0));
                Assert.True(((ToolStripMenuItem)change.DropDownItems[1]).Checked);
                Assert.Equal("Changer de langue", change.Text);
                Assert.Equal("Quitter", Item(form, "closeToolStripMenuItem").Text);

                change.DropDownItems[0].PerformClick();
                Assert.Equal("Change Language", change.Text);
                Assert.Equal("Exit", Item(form, "closeToolStripMenuItem").Text);
            }
            finally
            {
                LanguageUtil.WriteActivateKeyReg(before, 0);
                form.Dispose();
            }
        }

        private static ToolStripMenuItem Item(sBramero form, string name)
        {
            // Menu items are private designer fields, read by name through reflection.
            return (ToolStripMenuItem)typeof(sBramero).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }
    }
}
