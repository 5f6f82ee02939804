/*
 * Unit tests that pin the behaviour of the library helpers: HTML scanning in TextUtil, HtmlUtil
 * and HtmlParser, GeneralLib's lenient conversions and string helpers, file and serializer round
 * trips, path and XML helpers, DownloadDetail ordering and loading a plug-in assembly from disk.
 * Each test stands alone. The tests that touch the disk use TempFile's fresh GUID-named folder, so
 * runs never share files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using BRIROTEC.Library;
using FileListDownloader.Library;
using FolderListDownloader.Library;
using Xunit;

namespace FileListDownloader.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Only builds the path; the folder is not created here.
        /// </summary>
        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "f.bin");
        }

        [Fact]
        public void TextUtilKeepsNestedTagsAndDocumentOrder()
        {
            // The match for "box" runs past its inner div to its own balanced closing tag, the
            // outer p is not included, and the unmarked div "c" is left out.
            string page = "<p><div class=\"box\"><div>a</div>b</div><div>c</div></p>";
            Assert.Equal(new[] { "<div class=\"box\"><div>a</div>b</div>" }, TextUtil.GetTagWithAttributeContent(page, "box").ToArray());
            page = "<div class=\"box\"><div><div>a</div></div><div>b</div></div>c";
            // Two levels of nesting still end at the balanced close, so only the trailing "c" is
            // excluded.
            Assert.Equal(new[] { page.Substring(0, page.Length - 1) }, TextUtil.GetTagWithAttributeContent(page, "box").ToArray());
            // Without a balanced closing tag the element is not returned at all.
            Assert.Empty(TextUtil.GetTagWithAttributeContent("<div class=\"box\"><div>a</div>b<p>c</p>", "box"));
            Assert.Equal(new[] { "<a href=\"1\">x</a>", "<a href=\"2\">y</a>" },
                TextUtil.GetTagWithAttribute("<a href=\"1\">x</a> <a href=\"2\">y</a>", "a href=").ToArray());
            // Matches are located by their end marker and read back to the start marker, so "(1
            // MB)" yields "1".
            Assert.Equal(new[] { "1", "2" }, TextUtil.GetTagContentFromEnd("(1 MB) and (2 MB)", "(", " MB)").ToArray());
            // The unclosed third item is dropped.
            Assert.Equal(new[] { "1", "2" }, TextUtil.GetTagContentFromStart("<b>1</b><b>2</b><b>3", "<b>", "</b>").ToArray());
            Assert.Equal(new[] { "x", "y" }, TextUtil.GetTagContentFromStart("a=\"x\" b=\"y\"", "=\"", "\"").ToArray());
            // The final unterminated value is dropped.
            Assert.Equal(new[] { "u", "v" }, TextUtil.GetAttributeContentWithAttribute("href=\"u\" href=\"v\" href=\"", "href=\"", "\"").ToArray());
            // Tags with attributes or a line break inside are removed, the outer spaces are
            // trimmed and the inner space stays.
            Assert.Equal("x y", TextUtil.StripHtml(" <b class=\"c\">x</b> <i\n>y</i> "));
        }

        [Fact]
        public void HtmlUtilFindsTagsAndContent()
        {
            Assert.Equal("hi", HtmlUtil.GetTagContentFromStart("x<b>hi</b>", "<b>", "</b>"));
            // With no end marker the single-result HtmlUtil form gives "" rather than null.
            Assert.Equal("", HtmlUtil.GetTagContentFromStart("x<b>hi", "<b>", "</b>"));
            Assert.Equal("x", HtmlUtil.GetTagContentFromStart("a=\"x\"", "=\"", "\""));
            // Reads back from the end marker to the nearest start marker, so "c" comes out rather
            // than "a<b>c".
            Assert.Equal("c", HtmlUtil.GetTagContentFromEnd("<b>a<b>c</b>", "<b>", "</b>"));
            // Unlike TextUtil, only the opening tag is returned, not the whole element.
            Assert.Equal(new[] { "<a class=\"k\" href=\"1\">" }, HtmlUtil.GetTagWithAttributeContent("<p><a class=\"k\" href=\"1\">x</a>", "k").ToArray());
            Assert.Equal(new[] { "<img src=\"a\">" }, HtmlUtil.GetTagWithAttribute("<p><img src=\"a\"></p>", "src").ToArray());
            Assert.Equal(new[] { "u" }, HtmlUtil.GetAttributeContentWithAttribute("href=\"u\" href=\"v", "href=\"", "\"").ToArray());
        }

        [Fact]
        public void HtmlParserSearchesForwardAndBackward()
        {
            // The separators in "x;y;z" sit at 1 and 3; a last argument of 2 yields 3 and 0 yields
            // 1.
            Assert.Equal(3, new HtmlParser("x;y;z").GetTagPosition(0, ";", 2));
            Assert.Equal(1, new HtmlParser("x;y;z").GetTagPosition(0, ";", 0));
            HtmlParser behind = new HtmlParser("a<b<b");
            // Counting from the end, 0 finds the last "<b" at 3 and 1 the one before it at 1; an
            // absent tag gives -1.
            Assert.Equal(3, behind.GetTagPositionFromBehind("<b", 0));
            Assert.Equal(1, behind.GetTagPositionFromBehind("<b", 1));
            Assert.Equal(-1, behind.GetTagPositionFromBehind("<c", 0));
            // Returns the text from that match to the end, or "" when the tag is absent.
            Assert.Equal("<b<b", behind.GetTagFromBehind("<b", 1));
            Assert.Equal("", behind.GetTagFromBehind("<c", 0));
            HtmlParser list = new HtmlParser("<LI>1</li><li>2</li><li>3");
            // "<LI>" matches "<li>" regardless of case, the unclosed third item is dropped, and a
            // last argument of 0 still yields one item.
            Assert.Equal(new[] { "1", "2" }, list.GetInsideLiningTag("<li>", "</li>", 0, 10));
            Assert.Equal(new[] { "1" }, list.GetInsideLiningTag("<li>", "</li>", 0, 0));
            // The backward variant keeps the start tag on each item.
            Assert.Equal(new[] { "<li>1", "<li>2" }, new HtmlParser("<li>1</li><li>2</li>").GetInsideLiningTagFromBehind("<li>", "</li>", 0, 10));
        }

        [Fact]
        public void GeneralLibConversionsGiveDefaultsOnBadInput()
        {
            // Unparsable input and null both become 0.
            Assert.Equal(0f, GeneralLib.GetFloatFromObject("abc"));
            Assert.Equal(0f, GeneralLib.GetFloatFromObject(null));
            Assert.Equal(2.5f, GeneralLib.GetFloatFromObject(2.5f));
            // "3.5" gives 0 rather than a rounded value, while leading spaces are accepted.
            Assert.Equal(0, GeneralLib.GetInt32FromObject("3.5"));
            Assert.Equal(42, GeneralLib.GetInt32FromObject(" 42"));
            Assert.Equal(0, GeneralLib.GetDoubleFromObject(DBNull.Value));
            Assert.Equal(0m, GeneralLib.GetDecimalFromObject("x"));
            // An unparsable date becomes DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, GeneralLib.GetDateFromObject("not a date"));
            Assert.Equal(TimeSpan.FromMinutes(90), GeneralLib.GetTimeSpanFromObject("01:30:00"));
            Assert.Equal(" not available ", GeneralLib.GetDateString("2020-01-01"));
            Assert.True(GeneralLib.ToBool(" 1 "));
            Assert.False(GeneralLib.ToBool("true"));
            Assert.False(GeneralLib.ToBool(1));
            Assert.True(GeneralLib.ToBool(true));
            // DBNull becomes an empty string.
            Assert.Equal("", GeneralLib.ToString(DBNull.Value));
            Assert.Equal("pdf", GeneralLib.Right("report.pdf", 3));
            Assert.Equal("pdf", "report.pdf".Right(3));
            // The string-separator Split drops the trailing empty entry.
            Assert.Equal(new[] { "a", "b" }, "a--b--".Split("--"));
            // IndexOf, StartsWith and EndsWith ignore case.
            Assert.Equal(2, GeneralLib.IndexOf("abCD", "cd"));
            Assert.True(GeneralLib.StartsWith("Hello", "he") && GeneralLib.EndsWith("Hello", "LO"));
        }

        [Fact]
        public void FilesAreWrittenAndReadBack()
        {
            string file = TempFile();
            // A fixed seed makes the 1500 bytes the same on every run.
            byte[] bytes = new byte[1500];
            new Random(1).NextBytes(bytes);
            // Succeeds although the folder does not exist yet, so WriteFile creates it.
            Assert.True(ToolFile.WriteFile(file, bytes));
            // A second write to an existing file is refused, and the original bytes are still read
            // back below.
            Assert.False(ToolFile.WriteFile(file, new byte[] { 1 }));
            Assert.Equal(bytes, ToolFile.ReadFully(file));
            Assert.Equal(bytes, GeneralLib.ReadFully(file));

            // GeneralLib.WriteFile returns "" on success and overwrites the file; a path below a
            // file gives a non-empty message.
            Assert.Equal("", GeneralLib.WriteFile(file, "text"));
            Assert.Equal("text", ToolFile.ReadFullyString(file));
            Assert.NotEqual("", GeneralLib.WriteFile(Path.Combine(file, "x"), "text"));
        }

        [Fact]
        public void SerializerAndDeepCopyRoundTripDownloadDetails()
        {
            List<DownloadDetail> list = new List<DownloadDetail> { new DownloadDetail { Title = "a", Size = 3f, SelectedDownload = true, Directory = "d" } };
            List<DownloadDetail> back = ToolSerializer.Deserialize<List<DownloadDetail>>(ToolSerializer.Serialize(list));
            Assert.Equal("a", back[0].Title);
            Assert.Equal(3f, back[0].Size);
            // Bytes that are not a serialized list give null instead of an exception.
            Assert.Null(ToolSerializer.Deserialize<List<DownloadDetail>>(new byte[] { 1, 2, 3 }));

            string file = TempFile();
            // Created here because TempFile only builds the path.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            ToolSerializer.SerializeToFile(file, list);
            Assert.Equal("d", ToolSerializer.DeserializeFromFile<List<DownloadDetail>>(file)[0].Directory);

            // The copy is independent: renaming it leaves the original unchanged, while the other
            // fields are carried over.
            List<DownloadDetail> copy = ToolObject.DeepCopy(list);
            copy[0].Title = "b";
            Assert.Equal("a", list[0].Title);
            Assert.True(copy[0].SelectedDownload);
        }

        [Fact]
        public void PathExtensionCountsSeparatorsFromTheEnd()
        {
            // The last argument counts separators back from the end: 0 is the last '/', 1 the one
            // before.
            Assert.Equal(3, PathExtension.LastIndexOf("a/b/c", '/', 0));
            Assert.Equal(1, PathExtension.LastIndexOf("a/b/c", '/', 1));
            Assert.Equal(-1, PathExtension.LastIndexOf("abc", '/', 0));
            Assert.Equal("file.txt", PathExtension.GetLastPathName("C:\\dir\\sub\\file.txt", 0));
            Assert.Equal("sub\\file.txt", PathExtension.GetLastPathName("C:\\dir\\sub\\file.txt", 1));
            // A trailing separator is ignored, and both '/' and '\\' separate names.
            Assert.Equal("b", PathExtension.GetLastPathName("a/b/", 0));
            Assert.Equal("", PathExtension.GetPathNameFix(""));
        }

        [Fact]
        public void ToolXmlTreatsEmptyAttributesAsMissing()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<r a=\"1\" e=\"\"/>");
            XmlElement elem = doc.DocumentElement;
            // An attribute with an empty value counts as missing, as do an absent attribute and a
            // null element.
            Assert.True(ToolXml.HasAttribute(elem, "a"));
            Assert.False(ToolXml.HasAttribute(elem, "e"));
            Assert.False(ToolXml.HasAttribute((XmlNode)elem, "x"));
            Assert.False(ToolXml.HasAttribute((XmlElement)null, "a"));
            Assert.Equal("1", ToolXml.GetAttributeString((XmlNode)elem, "a"));
            Assert.Equal("", ToolXml.GetAttributeString(elem, "x"));
        }

        [Fact]
        public void DownloadDetailsSortLargestFirst()
        {
            List<DownloadDetail> list = new List<DownloadDetail>();
            foreach (float size in new[] { 5f, 2f, 9f })
                list.Add(new DownloadDetail { Size = size });
            // DownloadDetail's own ordering puts the largest size first, and an instance also
            // serves as the comparer.
            list.Sort();
            Assert.Equal(new[] { 9f, 5f, 2f }, list.ConvertAll(d => d.Size).ToArray());
            list.Sort(new DownloadDetail());
            Assert.Equal(9f, list[0].Size);
        }

        [Fact]
        public void PluginLoadsFromItsFile()
        {
            // The plug-in assembly must sit next to the test binaries; the type is created by its
            // full name.
            string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HsbSitez.dll");
            Assembly asm = GeneralLib.LoadAssemblyFromFile(dll);
            BasePlugin plugin = (BasePlugin)asm.CreateInstance("HsbSitez.HsbSitez");
            Assert.Equal("http://www.HsbSitez.com Plugin (No User Registration)", plugin.ToString());
            // Bytes that are not an assembly give null.
            Assert.Null(GeneralLib.LoadAssemblyFromBinaries(new byte[] { 1, 2 }));
        }
    }
}
