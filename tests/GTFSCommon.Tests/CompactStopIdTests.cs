/*
 * Tests CompactStopIdLogic's list of short stop IDs: publishing it from the test feed, updating it
 * when stops are renamed, dropped or added, reading it forwards and in reverse, refusing malformed
 * lists, and using it when StationTableLogic builds station rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Logic;
using Xunit;

namespace GTFSCommon.Tests
{
    public class CompactStopIdTests
    {
        /// <summary>
        /// Header row a valid list must carry; MistakesInTheList writes hand-made lists under it.
        /// </summary>
        private const string HEADER = "停留所ID,停留所名,短縮停留所ID,削除,更新日";

        /// <summary>
        /// Publishes a list from the unchanged test feed into a new folder, passing an empty string
        /// where later calls pass an existing list path, and returns the path of the CSV written
        /// there.
        /// </summary>
        private static string NewList()
        {
            string folder = TestFeed.NewFolder();
            new CompactStopIdLogic().PublishCompactStopIdMain(TestFeed.Load(TestFeed.Write()).StopList, "", folder);
            return Path.Combine(folder, "ID置換リスト.csv");
        }

        [Fact]
        public void PublishesAndUpdatesTheList()
        {
            string path = NewList();
            // Rows 1 and 5 after the header hold the first and fifth stops with short IDs 1 and 5.
            // Each row is cut just after its last comma so that the final field, a date, is not
            // compared.
            Assert.Equal(new[] { "S001_1,駅前,1,,", "S005_1,団地,5,," }, File.ReadAllLines(path).Where((l, i) => i == 1 || i == 5).Select(l => l.Substring(0, l.LastIndexOf(',') + 1)));

            // S005_1 removed, S002_1 renamed, S006_1 new
            var files = TestFeed.Files();
            // Renames S002_1 and swaps S005_1 for S006_1, so one known stop vanishes and one new
            // stop appears.
            files["stops.txt"] = files["stops.txt"].Replace("S002_1,市役所", "S002_1,市役所前").Replace("S005_1,団地", "S006_1,公園");
            var logic = new CompactStopIdLogic();
            // The update run reads the list at path. The vanished stop stays in the result with
            // delete flag "1", and the new stop gets the next number after the highest, 6.
            var dic = logic.PublishCompactStopIdMain(TestFeed.Load(TestFeed.Write(files)).StopList, path, "");
            Assert.Equal("1", dic["S005_1"].DeleteFlg);
            Assert.Equal("市役所前", dic["S002_1"].Name);
            Assert.Equal("6", dic["S006_1"].CompactId);

            // S005_1 comes back
            dic = logic.PublishCompactStopIdMain(TestFeed.Load(TestFeed.Write()).StopList, path, "");
            // Restoring the feed clears S005_1's delete flag and keeps its old number 5 rather
            // than issuing a new one. The file read back holds as many entries as the returned
            // dictionary.
            Assert.Equal(("", "5"), (dic["S005_1"].DeleteFlg, dic["S005_1"].CompactId));
            Assert.Equal(dic.Count, logic.ReadCompactIdList(path).Count);
        }

        [Fact]
        public void ReadsAndLooksUp()
        {
            string path = NewList();
            var logic = new CompactStopIdLogic();
            Dictionary<string, CompactStopId> dic = logic.ReadCompactIdList(path);
            // An ID not in the list comes back unchanged; S999 gives S999.
            Assert.Equal("3", logic.GetCompactStopId("S003_1", dic));
            Assert.Equal("S999", logic.GetCompactStopId("S999", dic));
            // The reverse lookups map a short ID back to the original stop ID. The largest short
            // ID in the five-stop list is 5.
            Assert.Equal("S004_1", logic.ReadCompactIdListReverse(path)["4"]);
            Assert.Equal("S002_1", logic.GetCompactStopIdReverseDic(dic)["2"]);
            Assert.Equal(5, logic.GetMaxCompactId(path));
        }

        [Fact]
        public void MistakesInTheList()
        {
            var logic = new CompactStopIdLogic();
            var stops = TestFeed.Load(TestFeed.Write()).StopList;
            string missing = Path.Combine(TestFeed.NewFolder(), "none.csv");
            // A list path that does not exist throws a plain Exception whose message names that
            // path.
            Assert.Equal("指定されたファイル：" + missing + "が存在しません。", Assert.Throws<Exception>(() => logic.PublishCompactStopIdMain(stops, missing, "")).Message);

            string path = Path.Combine(TestFeed.NewFolder(), "list.csv");
            File.WriteAllText(path, "stop_id,name\nS001_1,駅前\n");
            // A list whose header does not match HEADER is refused when read.
            Assert.StartsWith("ID置換リストのヘッダー項目が不適切です", Assert.Throws<Exception>(() => logic.ReadCompactIdList(path)).Message);

            File.WriteAllText(path, HEADER + "\nS001_1,駅前,1,,2026.01.01\nS001_1,駅前,2,,2026.01.01\n");
            // The same original stop ID on two rows is refused when read.
            Assert.Equal("置換前の停留所IDが重複しています。短縮停留所IDリストを参照してください。", Assert.Throws<Exception>(() => logic.ReadCompactIdList(path)).Message);

            File.WriteAllText(path, HEADER + "\nS001_1,駅前,1,,2026.01.01\nS002_1,市役所,1,,2026.01.01\n");
            // Two stops sharing short ID 1 still read without error; only building the reverse
            // dictionary throws.
            Assert.StartsWith("短縮停留所IDが重複しているため", Assert.Throws<Exception>(() => logic.GetCompactStopIdReverseDic(logic.ReadCompactIdList(path))).Message);
        }

        [Fact]
        public void StationTableUsesTheCompactCodes()
        {
            var root = TestFeed.Load(TestFeed.Write());
            var dic = new CompactStopIdLogic().ReadCompactIdList(NewList());
            // With StopIdMode 短縮IDに置換 each station's stopCode is its short ID, while
            // BaseCorpStopCode keeps the original stop ID.
            var stations = new StationTableLogic("Code", new StatusBar(), false).GetStationTableList(root, dic, StopIdMode.短縮IDに置換);
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, stations.Select(s => s.stopCode));
            Assert.Equal("S001_1", stations[0].BaseCorpStopCode);
        }
    }
}
