/*
 * Exercises the library's settings store, layout and playlist parsing, install-key check, logging,
 * zip round trip and directory report. Each test builds its inputs under the test's application
 * folder and asserts on return values or on the files the library writes. The tests share no state
 * apart from that folder and Bramero.exe.config, which the setting test rewrites. The report test
 * reaches an internal class by reflection, so it depends on the type and method names given as
 * strings.
 */
using System;
using System.IO;
using System.Xml;
using com.bramero.logging;
using com.bramero.objects;
using com.bramero.util;
using Xunit;

namespace Bramero.Tests
{
    /// <summary>
    /// The 004 library's jobs, against files made in the test's own folder (AppUtil.GetAppPath).
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// The path is joined to file names by plain concatenation, so it is expected to end with a
        /// directory separator.
        /// </summary>
        private static readonly string App = AppUtil.GetAppPath();

        [Fact]
        public void SettingIsWrittenAndReadBackInBrameroConfig()
        {
            // A fresh random value on each run means a value left in the config by an earlier run
            // cannot make the assertions pass.
            string value = AppUtil.getRandomCode(8);
            Assert.True(XMLSettings.writeString("test_setting", value));
            Assert.Equal(value, XMLSettings.readString("test_setting"));
            // Reads the config file directly, so the check covers the file on disk as well as what
            // readString answers.
            Assert.Contains(value, File.ReadAllText(App + "Bramero.exe.config"));
            // An unknown key reads back as null rather than throwing.
            Assert.Null(XMLSettings.readString("no_such_setting"));
        }

        [Fact]
        public void SiteLayoutIsReadIntoZones()
        {
            string path = App + "site_layout_test.xml";
            // The second zone's name attribute is maruqee while its type is marquee; the assertion
            // below expects ZoneName marquee for it.
            File.WriteAllText(path, "<site_layout id=\"1\" name=\"L\" width=\"1280\" height=\"720\">" +
                "<zone name=\"main\" type=\"main\" width=\"960\" height=\"720\" xpos=\"0\" ypos=\"0\"/>" +
                "<zone name=\"maruqee\" type=\"marquee\" width=\"320\" height=\"720\" xpos=\"960\" ypos=\"0\"/></site_layout>");
            LayoutInfor layout = LayoutUtil.GetLayoutFromFile(path);
            Assert.Equal(1280, layout.LayoutWidth);
            // The file gives no separate screen size, and ScreenWidth is expected to equal the
            // layout's width of 1280.
            Assert.Equal(1280, layout.ScreenWidth);
            Assert.Equal(2, layout.ZoneList.Count);
            Assert.Equal("marquee", ((LayoutZoneInfor)layout.ZoneList[1]).ZoneName);
            // A missing file yields null, not an exception.
            Assert.Null(LayoutUtil.GetLayoutFromFile(App + "missing_layout.xml"));
        }

        [Fact]
        public void PlaylistIsReadIntoContentsWithFields()
        {
            XmlDocument playlist = new XmlDocument();
            playlist.LoadXml("<playlist>" +
                "<content id=\"c1\" app_id=\"T\" zone_name=\"maruqee\" template=\"image\" seqno=\"1\" duration=\"5\" status=\"approved\">" +
                "<field name=\"image\" type=\"media\">a.png</field><field name=\"scale\" content_type=\"text\">true</field></content>" +
                "<content id=\"c2\" seqno=\"2\" end_time=\"200001010000\"/>" +
                "<content id=\"c3\">text<field name=\"x\"/></content></playlist>");
            XmlNodeList contents = playlist.GetElementsByTagName("content");

            // The first content carries zone_name maruqee and is expected to report ZoneName
            // marquee, matching the layout's zone.
            ContentInfor content = ContentUtil.GetContentFromXMLNode((XmlElement)contents[0]);
            Assert.Equal("c1", content.ContentID);
            Assert.Equal("marquee", content.ZoneName);
            // With no end_time the content does not expire.
            Assert.False(content.IsExpired());
            fieldStruct image = (fieldStruct)content.FieldList[0];
            Assert.Equal("image", image.name);
            Assert.Equal("a.png", image.value);
            // The first field's type comes from its type attribute; the second field has only
            // content_type, and its type is expected to be text from that.
            Assert.Equal("media", image.type);
            Assert.Equal("text", ((fieldStruct)content.FieldList[1]).type);
            // end_time is yyyyMMddHHmm: a past one has expired.
            Assert.True(ContentUtil.GetContentFromXMLNode((XmlElement)contents[1]).IsExpired());
            // A child that is not an element drops the whole content.
            Assert.Null(ContentUtil.GetContentFromXMLNode((XmlElement)contents[2]));
        }

        [Fact]
        public void WrongInstallKeyIsRefused()
        {
            // Three refusals: a key-shaped string, a short string and null, each returning null
            // instead of throwing.
            Assert.Null(LicenseUtil.CheckInstallKey("BR0005L1-0123456789ABCDEF0123456789ABCDEF"));
            Assert.Null(LicenseUtil.CheckInstallKey("short"));
            Assert.Null(LicenseUtil.CheckInstallKey(null));
        }

        [Fact]
        public void LoggerWritesTheLineIntoTheDaysLog()
        {
            string line = "test line " + AppUtil.getRandomCode(6);
            Logger.info(line);
            DateTime now = DateTime.Now;
            // The expected path is logs\yyyyMM\dd\yyyyMMdd.log under the app folder, built with
            // Windows separators.
            string file = App + "logs\\" + now.ToString("yyyyMM") + "\\" + now.ToString("dd") + "\\" + now.ToString("yyyyMMdd") + ".log";
            Assert.Contains(line, File.ReadAllText(file));
        }

        [Fact]
        public void FolderIsZippedAndUnzippedAgain()
        {
            string dir = Path.Combine(App, "zip_test");
            // The file sits in a subfolder, so the round trip also checks that relative folder
            // paths survive zipping and unzipping.
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "sub", "a.txt"), "zipped text");
            string zip = Path.Combine(App, "zip_test.zip");
            ZipClass.ZipFileMain(dir, zip, "");
            string target = Path.Combine(App, "unzip_test");
            UnZipClass.UnZip(zip, target);
            Assert.Equal("zipped text", File.ReadAllText(Path.Combine(target, "sub", "a.txt")));
        }

        // A directory's report: the header, the separator, the title and a line for each file.
        [Fact]
        public void DirectoryReportHasALineForEachPart()
        {
            string dir = Path.Combine(App, "report_test");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            // The class is internal to the library, so it is reached by reflection.
            Type type = typeof(AppUtil).Assembly.GetType("com.bramero.util.ResourceDirectory");
            object report = Activator.CreateInstance(type);
            // ShowDir returns true for a folder that exists; the report text is fetched separately
            // through PrintResult.
            Assert.True((bool)type.GetMethod("ShowDir").Invoke(report, new object[] { dir }));
            // Empty entries are dropped, so blank lines in the report do not count toward the four
            // expected lines.
            string[] lines = ((string)type.GetMethod("PrintResult").Invoke(report, null)).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(4, lines.Length);
            // The file's line comes last and begins with the file's name.
            Assert.StartsWith("a.txt", lines[3]);
        }
    }
}
