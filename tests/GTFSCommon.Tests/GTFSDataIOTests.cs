using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.IO;
using Xunit;

namespace GTFSCommon.Tests
{
    public class GTFSDataIOTests
    {
        private static void AssertFeed(GTFSDataRoot root)
        {
            Assert.Equal(new[] { "S001_1", "S002_1", "S003_1", "S004_1", "S005_1" }, root.StopList.Select(s => s.Id));
            Assert.Equal(new[] { "T1", "T2", "T3" }, root.TripList.Select(t => t.Id));
            Assert.Equal(new[] { "S001_1", "S002_1", "S003_1" }, root.TripList[0].StopPattern);
            Assert.Equal(new[] { "S003_1", "S004_1", "S005_1" }, root.TripList[2].StopPattern);
            Assert.Equal("1111100", root.GetWeekFlg("WD"));
            Assert.Equal(2, root.FareAttributeList.Count);
        }

        [Fact]
        public void LoadsFeedFromFolderAndZip()
        {
            string folder = TestFeed.Write();
            AssertFeed(TestFeed.Load(folder));
            AssertFeed(TestFeed.Load(TestFeed.Zip(folder)));
        }

        [Fact]
        public void SeparatesStopAndPoleIds()
        {
            GTFSDataRoot root = TestFeed.Load(TestFeed.Write(), StopIdMode.標柱IDと分割, "_");
            Stop stop = root.StopIdDic["S002_1"];
            Assert.Equal("S002", stop.SeparatedStopId);
            Assert.Equal("1", stop.SeparatedPoleId);
        }

        [Fact]
        public void GTFSToolModeStopsAtTheLicenceCheck()
        {
            var files = TestFeed.Files();
            files["stops.txt"] = "stop_id,stop_name,stop_lat,stop_lon\nS001_1,駅前,35.68,139.76\n";
            var io = new GTFSDataIO("", null, false);
            var ex = Assert.Throws<Exception>(() => io.GetGTFSData(TestFeed.Write(files), -1, false, StopIdMode.加工しない, false, false, false, new HashSet<string>(), CheckOutputTarget.GTFSTool));
            Assert.StartsWith("シリアル番号が不正です", ex.Message);
        }
    }
}
