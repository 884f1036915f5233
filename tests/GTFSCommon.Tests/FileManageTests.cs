/*
 * Tests FileManage in two areas. First, CheckEncode must name Shift_JIS and EUC-JP files and
 * answer 識別不能 for a binary or empty file, and ReadCsvFile must give the same rows from UTF-8,
 * Shift_JIS, EUC-JP and BOM-less UTF-16BE. Second, feed listing and unzipping must keep only the
 * expected files, respect the overwrite flag and refuse bad targets.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using GTFSCommon.IO;
using Xunit;

namespace GTFSCommon.Tests
{
    public class FileManageTests
    {
        [Fact]
        public void ReadsShiftJisAndUtf8Alike()
        {
            string folder = TestFeed.NewFolder();
            string text = "stop_id,stop_name\nS1,駅前\nS2,市役所\n";
            string sjis = Path.Combine(folder, "sjis.txt");
            string eucjp = Path.Combine(folder, "eucjp.txt");
            string utf8 = Path.Combine(folder, "utf8.txt");
            string binary = Path.Combine(folder, "binary.bin");
            string empty = Path.Combine(folder, "empty.txt");
            string utf16be = Path.Combine(folder, "utf16be.txt");
            // UnicodeEncoding(true, false) writes big-endian UTF-16 with no byte order mark.
            File.WriteAllBytes(utf16be, new UnicodeEncoding(true, false).GetBytes(text));
            File.WriteAllBytes(empty, new byte[0]);
            File.WriteAllText(utf8, text, new UTF8Encoding(false));
            File.WriteAllBytes(sjis, CodePagesEncodingProvider.Instance.GetEncoding("shift_jis").GetBytes(text));
            File.WriteAllBytes(eucjp, CodePagesEncodingProvider.Instance.GetEncoding("euc-jp").GetBytes(text));
            File.WriteAllBytes(binary, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x00, 0x81, 0x00, 0xFF, 0xFE, 0xA0, 0x00, 0x8E, 0x01 });

            var fileManage = new FileManage();
            Assert.Equal("shift_jis", fileManage.CheckEncode(sjis));
            Assert.Equal("euc-jp", fileManage.CheckEncode(eucjp));
            // An empty file is treated like the binary one, as unidentified, rather than as any
            // encoding.
            Assert.Equal("識別不能", fileManage.CheckEncode(binary));
            Assert.Equal("識別不能", fileManage.CheckEncode(empty));
            // The rows must match whatever the source encoding. A count of 3 for three lines of
            // text shows that the header line comes back as a row too.
            Assert.Equal(fileManage.ReadCsvFile(utf8), fileManage.ReadCsvFile(sjis));
            Assert.Equal(fileManage.ReadCsvFile(utf8), fileManage.ReadCsvFile(eucjp));
            Assert.Equal(fileManage.ReadCsvFile(utf8), fileManage.ReadCsvFile(utf16be));
            Assert.Equal(3, fileManage.ReadCsvFile(sjis).Count);
        }
        [Fact]
        public void ListsAndUnzipsFeeds()
        {
            string folder = TestFeed.Write();
            File.WriteAllText(Path.Combine(folder, "readme.md"), "not a feed file");
            string zip = TestFeed.Zip(folder);
            var fileManage = new FileManage();

            // Listing the folder counts 10 files, readme.md included, while the text-only unzip
            // writes 9 because readme.md is left out.
            Assert.Equal(10, fileManage.GetFileList(folder).Count);
            Assert.Contains("stops.txt", fileManage.GetFileList(zip));

            string textOnly = TestFeed.NewFolder();
            fileManage.UnZipTextOnly(zip, textOnly);
            Assert.Equal(9, Directory.GetFiles(textOnly).Length);
            Assert.Equal(File.ReadAllText(Path.Combine(folder, "stops.txt")), File.ReadAllText(Path.Combine(textOnly, "stops.txt")));

            string all = TestFeed.NewFolder();
            File.WriteAllText(Path.Combine(all, "stops.txt"), "kept");
            // With false, an existing stops.txt is kept; with true, the copy from the archive
            // replaces it.
            fileManage.UnZip(zip, all, false);
            Assert.Equal(10, Directory.GetFiles(all).Length);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(all, "stops.txt")));
            fileManage.UnZip(zip, all, true);
            Assert.StartsWith("stop_id,", File.ReadAllText(Path.Combine(all, "stops.txt")));
            // A target folder that does not exist throws instead of being created.
            Assert.StartsWith("存在しないフォルダが指定されました。", Assert.Throws<Exception>(() => fileManage.UnZip(zip, Path.Combine(all, "none"), true)).Message);

            string escaping = Path.Combine(TestFeed.NewFolder(), "bad.zip");
            using (var archive = ZipFile.Open(escaping, ZipArchiveMode.Create))
            {
                // This entry's ../ prefix would put the file outside the target folder;
                // UnZipTextOnly is expected to throw IOException instead.
                archive.CreateEntry("../outside.txt");
            }
            Assert.Throws<IOException>(() => fileManage.UnZipTextOnly(escaping, TestFeed.NewFolder()));
        }
    }
}
