using System.IO;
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
            string text = "stop_id,stop_name\nS001,駅前バスターミナル\nS002,市役所前\n";
            string sjis = Path.Combine(folder, "sjis.txt");
            string utf8 = Path.Combine(folder, "utf8.txt");
            File.WriteAllText(utf8, text, new UTF8Encoding(false));
            File.WriteAllBytes(sjis, CodePagesEncodingProvider.Instance.GetEncoding("shift_jis").GetBytes(text));

            var fileManage = new FileManage();
            Assert.Equal("shift_jis", fileManage.CheckEncode(sjis));
            Assert.Equal(fileManage.ReadCsvFile(utf8), fileManage.ReadCsvFile(sjis));
            Assert.Equal(3, fileManage.ReadCsvFile(sjis).Count);
        }
    }
}
