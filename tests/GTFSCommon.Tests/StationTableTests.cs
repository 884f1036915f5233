/*
 * Loads small GTFS-JP feeds from temp folders into station tables and checks stop codes, readings,
 * and the add, update and delete lists found by comparing a changed feed with an earlier table.
 * Each feed is loaded in the same stop-id mode that is later passed to the logic.
 */
using System.Collections.Generic;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Logic;
using GTFSCommon.Util;
using Xunit;

namespace GTFSCommon.Tests
{
    public class StationTableTests
    {
        /// <summary>
        /// Empty, so no call here is given any compact ids.
        /// </summary>
        private static readonly Dictionary<string, CompactStopId> NoCompact = new Dictionary<string, CompactStopId>();

        [Fact]
        public void StopCodesAndReadings()
        {
            var logic = new StationTableLogic("Code", new StatusBar(), false);
            string folder = TestFeed.Write();

            // Unprocessed, the code is the whole stop_id and the reading is the ja-Hrkt text made
            // half-width: びょういん gives ﾋﾞｮｳｲﾝ.
            List<StationTable> plain = logic.GetStationTableList(TestFeed.Load(folder), NoCompact, StopIdMode.加工しない);
            Assert.Equal("S001_1", plain[0].stopCode);
            Assert.Equal("ｴｷﾏｴ", plain[0].stopYomi);
            Assert.Equal("ﾋﾞｮｳｲﾝ", plain[2].stopYomi);

            // Split on "_", S001_1 gives code S001 and pole 1, and keeps S001_1 as the base code.
            List<StationTable> separated = logic.GetStationTableList(TestFeed.Load(folder, StopIdMode.標柱IDと分割, "_"), NoCompact, StopIdMode.標柱IDと分割);
            Assert.Equal(("S001", "1", "S001_1"), (separated[0].stopCode, separated[0].stopPoleCode, separated[0].BaseCorpStopCode));
        }

        [Fact]
        public void AddUpdateDeleteAgainstAChangedFeed()
        {
            var statusBar = new StatusBar();
            var logic = new StationTableLogic("Code", statusBar, false);
            List<StationTable> table = logic.GetStationTableList(TestFeed.Load(TestFeed.Write()), NoCompact, StopIdMode.加工しない);

            var files = TestFeed.Files();
            files["stops.txt"] = files["stops.txt"].Replace("S002_1,市役所", "S002_1,市役所前").Replace("S005_1,団地", "S006_1,公園");
            var changed = TestFeed.Load(TestFeed.Write(files));

            // Only S006_1 is new, and the status text checked is the one left after this call.
            Assert.Equal(new[] { "S006_1" }, logic.GetAddStopList(changed, table, NoCompact, StopIdMode.加工しない).Select(s => s.stopCode));
            Assert.Equal("追加された停留所を抽出", statusBar.Text);
            // Only the renamed stop is updated, with its old name taken from the table; the
            // replaced S005_1 comes back as a deletion.
            var updated = logic.GetUpdateStopList(changed, table, NoCompact, StopIdMode.加工しない).Values.ToList();
            Assert.Equal(("市役所前", "市役所"), (updated.Single().stopName, updated.Single().stopNameBefore));
            Assert.Equal(new[] { "S005_1" }, logic.GetDeleteStopList(changed, table, NoCompact, StopIdMode.加工しない).Values.Select(s => s.stopCode));

            // name key, direct: a stop whose processed code alone differs from the table's takes that code
            var byName = new StationTableLogic("Name", statusBar, true).GetUpdateStopList(TestFeed.Load(TestFeed.Write(), StopIdMode.標柱IDと分割, "_"), table, NoCompact, StopIdMode.標柱IDと分割);
            Assert.Equal(("S001", "S001_1"), (byName["駅前"].stopCode, byName["駅前"].BaseCorpStopCode));
        }

        /// <summary>
        /// Voiced kana split into a base kana plus a half-width mark, full-width digits become
        /// ASCII, and 号 passes through.
        /// </summary>
        [Theory]
        [InlineData("がっこう", "ｶﾞｯｺｳ")]
        [InlineData("ぱーく", "ﾊﾟｰｸ")]
        [InlineData("ヴィラ２１号", "ｳﾞｨﾗ21号")]
        [InlineData("", "")]
        public void ChangeKatanakaMakesHalfWidthKatakana(string text, string expected)
        {
            Assert.Equal(expected, StringUtil.ChangeKatanaka(text));
        }
    }
}
