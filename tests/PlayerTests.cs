/*
 * Drives the player end to end on the test thread. Helpers build a content folder, layouts and
 * playlists, and each test then constructs a Player or a lone SlideShow, starts it and inspects
 * which slide or control is current. Timing-dependent checks pump the Windows Forms message loop
 * through Wait, so the player's timers fire between assertions. Commands reach the player through
 * CommandedPlayer, which hands a copy-data message to its window procedure, and the sync test
 * sends UDP datagrams to a BroadcastReceiver. Private members, such as a video control's url and
 * the start delegate, are read or set by reflection, so the tests are tied to those names.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using com.bramero;
using com.bramero.slides;
using com.bramero.util;
using Xunit;

namespace Bramero.Tests
{
    /// <summary>
    /// The player's jobs, on a content folder made beside the tests (cache.root, application
    /// and location come from Bramero.exe.config).
    /// </summary>
    public class PlayerTests
    {
        /// <summary>
        /// Makes the playlist folder cache.root/application/location under the app folder and
        /// writes four 40x30 PNGs, a1 to b2, into the cache root itself, where playlists name them
        /// by bare file name. It returns the playlist folder and rewrites the images on every call.
        /// </summary>
        private static string ContentFolder()
        {
            string resources = Path.Combine(AppUtil.GetAppPath(), XMLSettings.readString("cache.root"));
            string folder = Path.Combine(resources, XMLSettings.readString("application"), XMLSettings.readString("location"));
            Directory.CreateDirectory(folder);
            foreach (string name in new string[] { "a1", "a2", "b1", "b2" })
            {
                using (Bitmap bitmap = new Bitmap(40, 30))
                {
                    bitmap.Save(Path.Combine(resources, name + ".png"), ImageFormat.Png);
                }
            }
            return folder;
        }

        /// <summary>
        /// Builds an image content lasting one second whose single media field names the file.
        /// </summary>
        private static string Content(string id, string file)
        {
            return "<content id=\"" + id + "\" template=\"image\" template_type=\"image\" duration=\"1\">" +
                "<field name=\"file\" type=\"media\">" + file + "</field></content>";
        }

        /// <summary>
        /// Pumps the Windows Forms message queue in 20 ms steps until the time has passed, so the
        /// player's timers and posted messages run on this thread; a plain sleep would block them.
        /// </summary>
        private static void Wait(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        // Two zones each play their images in turn for their durations; a content whose file
        // is missing is skipped.
        [Fact]
        public void LayoutOfTwoImageZonesPlaysEachZoneInTurn()
        {
            string folder = ContentFolder();
            // Two 400-wide zones split an 800x600 layout down the middle.
            File.WriteAllText(Path.Combine(folder, "site_layout.xml"), "<site_layout width=\"800\" height=\"600\">" +
                "<zone name=\"left\" xpos=\"0\" ypos=\"0\" width=\"400\" height=\"600\"/>" +
                "<zone name=\"right\" xpos=\"400\" ypos=\"0\" width=\"400\" height=\"600\"/></site_layout>");
            // The content gone names a file that is never created.
            File.WriteAllText(Path.Combine(folder, "left.xml"), "<playlist>" + Content("a1", "a1.png") +
                Content("gone", "missing.png") + Content("a2", "a2.png") + "</playlist>");
            File.WriteAllText(Path.Combine(folder, "right.xml"), "<playlist>" + Content("b1", "b1.png") +
                Content("b2", "b2.png") + "</playlist>");

            using (Player player = new Player(new string[0]))
            {
                player.startPlayer();
                LayoutManager layout = player.layoutManager;
                // getSlideShows is keyed by zone name.
                SlideShow left = (SlideShow)layout.getSlideShows()["left"];
                SlideShow right = (SlideShow)layout.getSlideShows()["right"];

                // The content with the missing file still counts in the slide list; it is passed
                // over only when playing.
                Assert.Equal(3, left.SlideList.Count);
                Assert.Equal("a1", left.getCurrentSlide().getID());
                Assert.Equal("b1", right.getCurrentSlide().getID());
                Assert.Same(layout, right.Parent);
                // The right zone's bounds are checked as the right half of the layout manager's
                // actual size rather than as 400,0,400,600.
                Assert.Equal(new Rectangle(layout.Width / 2, 0, layout.Width / 2, layout.Height), right.Bounds);

                // Slides last 1 s. At about 1.5 s the left zone has moved past gone to a2 and the
                // right zone is on b2; at about 2.5 s both have wrapped to their first slide.
                Wait(1500);
                Assert.Equal("a2", left.getCurrentSlide().getID());
                Assert.Equal("b2", right.getCurrentSlide().getID());

                Wait(1000);
                Assert.Equal("a1", left.getCurrentSlide().getID());
                Assert.Equal("b1", right.getCurrentSlide().getID());
            }
        }

        // A 2 s, 16x16 MPEG-4 clip.
        private const string Clip = "AAAAHGZ0eXBpc29tAAACAGlzb21pc28ybXA0MQAAAAhmcmVlAAAAIG1kYXQAAAGzABAHAAABthY/GLG37wAAAbZrj5sAAAMnbW9vdgAAAGxtdmhkAAAAAAAAAAAAAAAAAAAD6AAAB9AAAQAAAQAAAAAAAAAAAAAAAAEAAAAAAAAAAAAAAAAAAAABAAAAAAAAAAAAAAAAAABAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAgAAAnZ0cmFrAAAAXHRraGQAAAADAAAAAAAAAAAAAAABAAAAAAAAB9AAAAAAAAAAAAAAAAAAAAAAAAEAAAAAAAAAAAAAAAAAAAABAAAAAAAAAAAAAAAAAABAAAAAABAAAAAQAAAAAAAkZWR0cwAAABxlbHN0AAAAAAAAAAEAAAfQAAAAAAABAAAAAAHubWRpYQAAACBtZGhkAAAAAAAAAAAAAAAAAABAAAAAgABVxAAAAAAALWhkbHIAAAAAAAAAAHZpZGUAAAAAAAAAAAAAAABWaWRlb0hhbmRsZXIAAAABmW1pbmYAAAAUdm1oZAAAAAEAAAAAAAAAAAAAACRkaW5mAAAAHGRyZWYAAAAAAAAAAQAAAAx1cmwgAAAAAQAAAVlzdGJsAAAA2XN0c2QAAAAAAAAAAQAAAMltcDR2AAAAAAAAAAEAAAAAAAAAAAAAAAAAAAAAABAAEABIAAAASAAAAAAAAAABCkxhdmMgbXBlZzQAAAAAAAAAAAAAAAAAAAAAAAAAAAAAGP//AAAAT2VzZHMAAAAAA4CAgD4AAQAEgICAMCARAAAAAAMNQAAAAGAFgICAHgAAAbABAAABtYkTAAABAAAAASAAxI2IAA0AhAIUYwaAgIABAgAAABBwYXNwAAAAAQAAAAEAAAAUYnRydAAAAAAAAw1AAAAAYAAAABhzdHRzAAAAAAAAAAEAAAACAABAAAAAABRzdHNzAAAAAAAAAAEAAAABAAAAHHN0c2MAAAAAAAAAAQAAAAEAAAACAAAAAQAAABxzdHN6AAAAAAAAAAAAAAACAAAAEQAAAAcAAAAUc3RjbwAAAAAAAAABAAAALAAAAD11ZHRhAAAANW1ldGEAAAAAAAAAIWhkbHIAAAAAAAAAAG1kaXJhcHBsAAAAAAAAAAAAAAAACGlsc3Q=";

        /// <summary>
        /// Settings shared by the windows_media rows: sequence play, slot-length video, no loop or
        /// sound, and exactfit scaling.
        /// </summary>
        private const string MediaFields = "<field name=\"play_mode\">sequence</field><field name=\"video_play_duration\">slot_duration</field>" +
            "<field name=\"loop\">false</field><field name=\"sound\">false</field><field name=\"volume\">0</field><field name=\"balance\">0</field><field name=\"scale\">exactfit</field>";

        // The file that the zone's video control (the DirectX one of video_mode), else its Flash
        // control, else its image control was handed.
        private static string PlayedFile(SlideShow show)
        {
            Control video = Find(show, typeof(com.bramero.playControls.VideoControls.DirectXVideoControl));
            // The DirectX control counts only while its parent VideoControl reports IsPlaying; its
            // file is read from a private field named url.
            if (video != null && ((com.bramero.playControls.VideoControl)video.Parent).IsPlaying)
                return (string)video.GetType().GetField("url", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(video);
            Control flash = Find(show, typeof(AxShockwaveFlashObjects.AxShockwaveFlash));
            if (flash != null)
                return ((AxShockwaveFlashObjects.AxShockwaveFlash)flash).Movie;
            Control image = Find(show, typeof(com.bramero.playControls.ImageControl));
            // Returns null when the zone holds none of the three controls.
            return image == null ? null : ((com.bramero.playControls.ImageControl)image).ImagePath;
        }

        // Each family, from a playlist content through SlideFactory to the control that shows
        // its file: the zone plays it (video and Flash through their stand-ins). Where given,
        // the played file (a video is played from a copy beside it) starts with that path under
        // the resource folder: an http media field plays the file sBramero downloaded for it.
        [Theory]
        [InlineData("video", "video", "<field name=\"file\">t/clip.mp4</field><field name=\"video_play_duration\">video_length</field>", "VideoSlide", "t/clip")]
        [InlineData("vlc", "vlc", "<field name=\"file\" type=\"media\">t/clip.mp4</field>", "VLCSlide", "t/clip")]
        [InlineData("windows_media", "media_list", "<field name=\"file1\" type=\"media\">t/clip.mp4</field><field name=\"file2\" type=\"media\">a1.png</field>" + MediaFields, "MediaListSlide", "t/clip")]
        [InlineData("image", "image", "<field name=\"file\" type=\"media\">http://127.0.0.1:8099/img.png</field>", "ImageSlide", "http_download/127.0.0.1_8099_img.png")]
        [InlineData("windows_media", "media_list", "<field name=\"file1\" type=\"media\">t/clip.flv</field>" + MediaFields, "MediaListSlide", "templates/template_flv_slide.swf")]
        [InlineData("flash", "t_news", "<field name=\"title\">Hi</field>", "FlashSlide", "")]
        [InlineData("html", "html", "<field name=\"html\">Hi</field>", "HtmlSlide", "")]
        [InlineData("powerpoint", "powerpoint", "<field name=\"file\">t/a.ppt</field>", "PowerPointSlide", "")]
        [InlineData("windows_media", "media_folder", "<field name=\"media_dir\">t</field>" + MediaFields, "MediaFolderSlide", "")]
        [InlineData("windows_media", "screenfeed_rss_video", "<field name=\"rss_url\">RES/t/rss.xml</field>" + MediaFields, "MediaRssFeedSlide", "")]
        [InlineData("windows_media", "screenfeed_rss_video", "<field name=\"rss_url\">RES/t/flv.xml</field>" + MediaFields, "MediaRssFeedSlide", "templates/template_flv_slide.swf")]
        [InlineData("flash", "youtube", "<field name=\"as3var_youtube_url\">http://127.0.0.1/v</field><field name=\"as3var_video_type\">mp4</field><field name=\"as3var_video_resolution\">360</field>", "YoutubeSlide", "")]
        public void SlideFamilyPlaysItsFile(string type, string template, string fields, string slideClass, string played)
        {
            string folder = ContentFolder();
            string resources = Path.Combine(AppUtil.GetAppPath(), XMLSettings.readString("cache.root"));
            string t = Path.Combine(resources, "t");
            // Every family's files are written before each row, so one row's data need not match
            // the files the other families use.
            Directory.CreateDirectory(Path.Combine(t, "rss"));
            Directory.CreateDirectory(Path.Combine(resources, "templates"));
            Directory.CreateDirectory(Path.Combine(resources, "http_download"));
            byte[] clip = Convert.FromBase64String(Clip);
            File.WriteAllBytes(Path.Combine(t, "clip.mp4"), clip);
            // The feed rows find their item media already present, under the name generateFileName
            // gives the item URL, in a folder named after the feed file.
            File.WriteAllBytes(Path.Combine(Path.Combine(t, "rss"), HTTPFileUtil.generateFileName("http://127.0.0.1/c.mp4")), clip);
            // The YouTube row expects a download named from generateFileName of its URL followed
            // by the row's resolution 360 and type mp4.
            File.WriteAllBytes(Path.Combine(Path.Combine(resources, "http_download"), HTTPFileUtil.generateFileName("http://127.0.0.1/v") + "360.mp4"), clip);
            File.WriteAllText(Path.Combine(t, "rss.xml"), "<rss xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><item>" +
                "<media:content url=\"http://127.0.0.1/c.mp4\" duration=\"2\"/></item></channel></rss>");
            // The http image row's expected file is made by copying a1.png to the name the row
            // expects.
            File.Copy(Path.Combine(resources, "a1.png"), Path.Combine(Path.Combine(resources, "http_download"), "127.0.0.1_8099_img.png"), true);
            File.WriteAllText(Path.Combine(t, "a.ppt"), "ppt");
            File.WriteAllText(Path.Combine(t, "clip.flv"), "FLV");
            Directory.CreateDirectory(Path.Combine(t, "flv"));
            File.WriteAllText(Path.Combine(Path.Combine(t, "flv"), HTTPFileUtil.generateFileName("http://127.0.0.1/c.flv")), "FLV");
            File.WriteAllText(Path.Combine(t, "flv.xml"), "<rss xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><item><media:content url=\"http://127.0.0.1/c.flv\"/></item></channel></rss>");
            File.WriteAllText(Path.Combine(Path.Combine(resources, "templates"), "template_flv_slide.swf"), "FWS");
            File.WriteAllText(Path.Combine(Path.Combine(resources, "templates"), "template_as3_t_news.swf"), "FWS");
            string playlist = Path.Combine(folder, "family.xml");
            // RES/ in a row's fields becomes the resource folder path with a trailing separator,
            // so feed URLs point at local files.
            File.WriteAllText(playlist, "<playlist><content id=\"c\" template=\"" + template + "\" template_type=\"" + type +
                "\" duration=\"5\">" + fields.Replace("RES/", resources + Path.DirectorySeparatorChar) + "</content></playlist>");

            using (Player player = new Player(new string[0]))
            using (SlideShow show = new SlideShow(playlist, "family", "", 0, 0, 320, 240, 0, "", player))
            {
                show.play(false);
                Slide slide = show.getCurrentSlide();
                Assert.NotNull(slide);
                Assert.Equal(slideClass, slide.GetType().Name);
                if (type == "video")
                {
                    // The clip's own length (2 s and the player's margin) replaces the slot.
                    Assert.InRange(slide.getDuration(), 2000, 2500);
                }
                if (played != "")
                    Assert.StartsWith(Path.Combine(resources, played), PlayedFile(show));
                // The flv template is handed the flv file to play.
                if (played.EndsWith("flv_slide.swf"))
                    Assert.Contains("&file=", ((AxShockwaveFlashObjects.AxShockwaveFlash)Find(show, typeof(AxShockwaveFlashObjects.AxShockwaveFlash))).FlashVars);
            }
        }

        /// <summary>
        /// Depth first: each child is tested before its own children, and the first match in
        /// Controls order is returned. The parent itself is never tested, and the result is null
        /// when no descendant matches.
        /// </summary>
        private static Control Find(Control parent, Type type)
        {
            foreach (Control child in parent.Controls)
            {
                Control found = type.IsInstanceOfType(child) ? child : Find(child, type);
                if (found != null)
                    return found;
            }
            return null;
        }

        // An image keeps its aspect ("proportional", the default) or its own size ("no_scale"),
        // centred in the zone; "exactfit" fills it.
        [Theory]
        [InlineData("", 67, 0, 266, 200)]
        [InlineData("false", 180, 85, 40, 30)]
        [InlineData("true", 0, 0, 400, 200)]
        public void ImageIsScaledAsItsContentAsks(string scale, int x, int y, int width, int height)
        {
            // The 40x30 image in a 400x200 zone. An empty scale gives proportional: the image
            // scales by min(400/40, 200/30) = 6.67 to 266x200 and is centred at x (400-266)/2 =
            // 67. The value false keeps 40x30 at ((400-40)/2, (200-30)/2) = (180, 85). The value
            // true fills 400x200 at the origin.
            string folder = ContentFolder();
            string playlist = Path.Combine(folder, "scaled.xml");
            File.WriteAllText(playlist, "<playlist><content id=\"i\" template=\"image\" template_type=\"image\" duration=\"5\">" +
                "<field name=\"file\">a1.png</field><field name=\"scale\">" + scale + "</field></content></playlist>");
            using (Player player = new Player(new string[0]))
            using (SlideShow show = new SlideShow(playlist, "scaled", "", 0, 0, 400, 200, 0, "", player))
            {
                show.play(false);
                Control image = Find(show, typeof(com.bramero.playControls.ImageControl));
                // Bounds are read from the first ImageControl found in the zone.
                Assert.Equal(new Rectangle(x, y, width, height), image.Bounds);
            }
        }

        // A zoomed image grows steadily over its slot to (1 + zoom percent) times its size,
        // keeping the zoom point (x 100 of the shown image, y its centre) where it is.
        [Fact]
        public void ZoomedImageGrowsOverItsSlot()
        {
            string folder = ContentFolder();
            string playlist = Path.Combine(folder, "zoomed.xml");
            File.WriteAllText(playlist, "<playlist><content id=\"z\" template=\"image\" template_type=\"image\" duration=\"1\">" +
                "<field name=\"file\">a1.png</field><field name=\"scale\">exactfit</field><field name=\"zoomType\">in</field>" +
                "<field name=\"zoomPercent\">50</field><field name=\"zoomX\">100</field></content></playlist>");
            using (Player player = new Player(new string[0]))
            using (SlideShow show = new SlideShow(playlist, "zoomed", "", 0, 0, 400, 200, 0, "", player))
            {
                show.play(false);
                Control image = Find(show, typeof(com.bramero.playControls.ImageControl));
                // Zooming starts from the exactfit size.
                Assert.Equal(new Rectangle(0, 0, 400, 200), image.Bounds);
                Wait(500);
                // Halfway through the 1 s slot the width should be near 400 × 1.25 = 500; the wide
                // range absorbs timer jitter.
                Assert.InRange(image.Width, 410, 590);
                Wait(800);
                // After the slot the image is 1.5 × 400x200 = 600x300. The zoom point (100, 100)
                // stays put, so left and top become 100 - 100 × 1.5 = -50.
                Assert.Equal(new Rectangle(-50, -50, 600, 300), image.Bounds);
            }
        }

        /// <summary>
        /// An image content lasting 1 s on a1.png, with extra attributes such as rrule, end_time or
        /// desc placed on the content element.
        /// </summary>
        private static string Image(string id, string attributes)
        {
            return "<content id=\"" + id + "\" template=\"image\" template_type=\"image\" duration=\"1\" " + attributes + ">" +
                "<field name=\"file\">a1.png</field></content>";
        }

        // One zone, "main", whose playlist holds these contents.
        private static string OneZone(string contents)
        {
            // Overwrites site_layout.xml and main.xml in the shared folder, so each call replaces
            // the layout written by the test before it.
            string folder = ContentFolder();
            File.WriteAllText(Path.Combine(folder, "site_layout.xml"), "<site_layout width=\"800\" height=\"600\">" +
                "<zone name=\"main\" xpos=\"0\" ypos=\"0\" width=\"800\" height=\"600\"/></site_layout>");
            File.WriteAllText(Path.Combine(folder, "main.xml"), "<playlist>" + contents + "</playlist>");
            return folder;
        }

        // The player as sBramero reaches it: a WM_COPYDATA message to its window procedure.
        private class CommandedPlayer : Player
        {
            public CommandedPlayer() : base(new string[0])
            {
            }

            public void Command(string text)
            {
                AppUtil.COPYDATASTRUCT data = new AppUtil.COPYDATASTRUCT();
                data.lpData = text;
                // cbData is the text length plus one, leaving room for a terminating character.
                data.cbData = text.Length + 1;
                // The struct is copied into unmanaged memory because the message carries only a
                // pointer to it, in LParam.
                IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(data));
                Marshal.StructureToPtr(data, pointer, false);
                // 74 is WM_COPYDATA; no window handle or sending window is given.
                Message message = Message.Create(IntPtr.Zero, 74, IntPtr.Zero, pointer);
                DefWndProc(ref message);
                // DestroyStructure frees what StructureToPtr allocated for the struct's fields
                // before the block itself is freed.
                Marshal.DestroyStructure(pointer, typeof(AppUtil.COPYDATASTRUCT));
                Marshal.FreeHGlobal(pointer);
                // The short wait lets the player act on the command before the caller asserts.
                Wait(200);
            }
        }

        private static string HourMinute(int minutesFromNow)
        {
            // Gives HHmm of now plus the offset, used for the start and end of the BYHOUR windows.
            return DateTime.Now.AddMinutes(minutesFromNow).ToString("HHmm");
        }

        // A content plays only inside its recurrence window and before its end time.
        [Fact]
        public void ContentsOutsideTheirTimeWindowAreNotShown()
        {
            string days = "BYDAY=SU,MO,TU,WE,TH,FR,SA;BYHOUR=";
            // outside opens two hours from now, inside spans an hour on either side of now,
            // expired ended a day ago, and always has no limits; only inside and always should
            // play.
            OneZone(Image("outside", "rrule=\"" + days + HourMinute(120) + "/" + HourMinute(180) + "\"") +
                Image("inside", "rrule=\"FREQ=WEEKLY;" + days + HourMinute(-60) + "/" + HourMinute(60) + "\"") +
                Image("expired", "end_time=\"" + DateTime.Now.AddDays(-1).ToString("yyyyMMddHHmm") + "\"") +
                Image("always", ""));

            using (Player player = new Player(new string[0]))
            {
                player.startPlayer();
                SlideShow main = (SlideShow)player.layoutManager.getSlideShows()["main"];
                // The cycle runs inside, always, inside: outside and expired are passed over both
                // at the start and when the list wraps.
                Assert.Equal("inside", main.getCurrentSlide().getID());
                main.forward();
                Assert.Equal("always", main.getCurrentSlide().getID());
                main.forward();
                Assert.Equal("inside", main.getCurrentSlide().getID());
            }
        }

        // sync_command@ticks on UDP 9050 restarts playback; a foreign or stale message does not.
        [Fact]
        public void SyncMessageRestartsPlayback()
        {
            OneZone(Image("a", ""));
            // The sync command word written here is the prefix that the accepted message below
            // carries before @.
            Assert.True(XMLSettings.writeString("sync_command", "synctest"));
            using (Player player = new Player(new string[0]))
            using (UdpClient sender = new UdpClient())
            {
                IntPtr handle = player.Handle;
                // The form's load makes the start delegate, and starts sBramero too: the test
                // makes the delegate alone.
                typeof(Player).GetField("delegateSingleThreadedStart", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player,
                    Delegate.CreateDelegate(typeof(DelegateSingleThreadedStart), player,
                        typeof(Player).GetMethod("singleThreadedStart", BindingFlags.NonPublic | BindingFlags.Instance)));
                // The 800 ms wait gives the receiver time to start listening before anything is
                // sent.
                new BroadcastReceiver(player);
                Wait(800);
                // synctest@1 has the right word but a tick count far in the past, and other@ has a
                // current tick with the wrong word; neither should restart playback.
                foreach (string text in new string[] { "synctest@1", "other@" + DateTime.Now.Ticks })
                {
                    byte[] ignored = System.Text.Encoding.ASCII.GetBytes(text);
                    sender.Send(ignored, ignored.Length, "127.0.0.1", 9050);
                    Wait(500);
                }
                // The flag stays false and layoutManager stays null because nothing has been
                // started.
                Assert.False(player.SELF_SYNC_DONE);
                Assert.Null(player.layoutManager);

                // A current tick with the right word is accepted.
                byte[] sync = System.Text.Encoding.ASCII.GetBytes("synctest@" + DateTime.Now.Ticks);
                sender.Send(sync, sync.Length, "127.0.0.1", 9050);
                // Polls for up to 30 × 100 ms = 3 s while the restart builds the layout.
                for (int i = 0; i < 30 && player.layoutManager == null; i++)
                    Wait(100);
                Assert.True(player.SELF_SYNC_DONE);
                Assert.NotNull(player.layoutManager);
                SlideShow main = (SlideShow)player.layoutManager.getSlideShows()["main"];
                Assert.NotNull(main);
                Assert.Equal("a", main.getCurrentSlide().getID());
            }
        }

        // sBramero's skip moves a zone on; a trigger plays the hidden layer's tagged content
        // and stops the zone it names.
        [Fact]
        public void SkipAndTriggerCommandsChangeWhatPlays()
        {
            // OneZone writes main.xml; the layout is then replaced to add a hidden zone, promo,
            // over the same area.
            string folder = OneZone(Image("a", "") + Image("b", ""));
            File.WriteAllText(Path.Combine(folder, "site_layout.xml"), "<site_layout width=\"800\" height=\"600\">" +
                "<zone name=\"main\" xpos=\"0\" ypos=\"0\" width=\"800\" height=\"600\"/>" +
                "<zone name=\"promo\" type=\"hidden\" xpos=\"0\" ypos=\"0\" width=\"800\" height=\"600\"/></site_layout>");
            // Only p2 carries desc sale, the tag named by the trigger below.
            File.WriteAllText(Path.Combine(folder, "promo.xml"), "<playlist>" + Image("p1", "desc=\"other\"") + Image("p2", "desc=\"sale\"") + "</playlist>");

            using (CommandedPlayer player = new CommandedPlayer())
            {
                player.startPlayer();
                LayoutManager layout = player.layoutManager;
                SlideShow main = (SlideShow)layout.getSlideShows()["main"];
                // The hidden layer plays nothing until it is triggered.
                Assert.Null(layout.hiddenLayerShow.getCurrentSlide());

                // skip on main moves it from a to b straight away, without waiting out the slot.
                player.Command("sBramero|skip|main|0");
                Assert.Equal("b", main.getCurrentSlide().getID());

                // Triggers the hidden layer's content tagged sale and stops main, whose current
                // slide becomes null.
                player.Command("sBramero|send_trigger_play_stop|main|sale|1||2|0|20|255|255|255|0|0|0|0");
                Assert.Equal("p2", layout.hiddenLayerShow.getCurrentSlide().getID());
                Assert.Null(main.getCurrentSlide());

                // exit_trigger clears the trigger, and main plays again.
                player.Command("sBramero|exit_trigger|0");
                Assert.Null(layout.hiddenLayerShow.currentTriggerInfo);
                Assert.NotNull(main.getCurrentSlide());
            }
        }

        private static bool ShownIn(Control parent, Control control)
        {
            // An unshown form reports its children hidden: the child's own state is read apart.
            parent.Controls.Remove(control);
            bool shown = control.Visible;
            // The control is put back so that later commands and checks still find it among the
            // parent's children.
            parent.Controls.Add(control);
            return shown;
        }

        // A text overlay is drawn over the layout at the asked place, and taken away again.
        [Fact]
        public void TextOverlayIsShownAndHidden()
        {
            OneZone(Image("a", ""));
            using (CommandedPlayer player = new CommandedPlayer())
            {
                player.startPlayer();
                LayoutManager layout = player.layoutManager;
                player.Command("sBramero|send_text_overlay||Hello overlay|2|1|20|255|255|0|0|0|0|5");
                Label label = null;
                // The label is searched for by type and text among the layout's direct children.
                foreach (Control control in layout.Controls)
                {
                    if (control is Label && control.Text == "Hello overlay")
                        label = (Label)control;
                }
                Assert.NotNull(label);
                // The expected colour is opaque yellow.
                Assert.Equal(Color.FromArgb(255, 255, 255, 0), label.ForeColor);
                // The label's bottom edge sits on the layout's bottom.
                Assert.Equal(layout.Height - label.Height, label.Top);
                Assert.True(ShownIn(layout, label));

                player.Command("sBramero|exit_text_overlay");
                // After the exit command the label stays in the layout but is hidden.
                Assert.False(ShownIn(layout, label));
            }
        }

        // Standalone (sBramero.exe beside the player) with no valid key, the activation notice
        // shows; no key is made.
        [Fact]
        public void PlayerWithoutKeyShowsActivationLabel()
        {
            OneZone(Image("a", ""));
            // Guards the test's precondition: without this file the standAlone assertion would
            // fail for an unrelated reason.
            Assert.True(File.Exists(Path.Combine(AppUtil.GetAppPath(), "sBramero.exe")));
            using (Player player = new Player(new string[0]))
            {
                Assert.True(player.standAlone);
                player.startPlayer();
                // The notice is found by its control name, labelActivation, among the form's
                // direct children.
                Control label = player.Controls["labelActivation"];
                Assert.True(ShownIn(player, label));
                Assert.StartsWith("Your", label.Text);
            }
        }

        // A scroller template with external_scroller on plays in BrameroScroller.exe, started
        // from the player's folder and ended with the slide.
        [Fact]
        public void ExternalScrollerRunsInItsOwnProgram()
        {
            string folder = ContentFolder();
            string templates = Path.Combine(Path.Combine(AppUtil.GetAppPath(), XMLSettings.readString("cache.root")), "templates");
            Directory.CreateDirectory(templates);
            File.WriteAllText(Path.Combine(templates, "template_as3_t_scroller.swf"), "FWS");
            string playlist = Path.Combine(folder, "ticker.xml");
            File.WriteAllText(playlist, "<playlist><content id=\"s\" template=\"t_scroller\" template_type=\"flash\" duration=\"5\">" +
                "<field name=\"text\">News</field></content></playlist>");

            using (Player player = new Player(new string[0]))
            {
                // The flag is set before the SlideShow is made and played.
                player.EXTERNALSCROLLER = true;
                using (SlideShow show = new SlideShow(playlist, "ticker", "", 0, 0, 320, 40, 0, "", player))
                {
                    show.play(false);
                    Assert.Equal("FlashScrollerSlide", show.getCurrentSlide().GetType().Name);
                    // The program is looked up by its name straight after play.
                    Assert.True(AppUtil.isAppRunning("BrameroScroller"));
                    // Stopping the show ends the slide, after which the scroller program is
                    // expected to have exited.
                    show.stop();
                }
                Assert.False(AppUtil.isAppRunning("BrameroScroller"));
            }
        }
    }
}
