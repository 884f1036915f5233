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
            // StopPattern lists a trip's stop IDs in stop_sequence order.
            Assert.Equal(new[] { "S001_1", "S002_1", "S003_1" }, root.TripList[0].StopPattern);
            Assert.Equal(new[] { "S003_1", "S004_1", "S005_1" }, root.TripList[2].StopPattern);
            // Flags run Monday to Sunday, so WD runs on weekdays only.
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
            // GTFSTool mode needs the licensed datum converter; without a licence, loading throws.
            var ex = Assert.Throws<Exception>(() => io.GetGTFSData(TestFeed.Write(files), -1, false, StopIdMode.加工しない, false, false, false, new HashSet<string>(), CheckOutputTarget.GTFSTool));
            Assert.StartsWith("シリアル番号が不正です", ex.Message);
        }
        [Fact]
        public void LoadOptions()
        {
            var files = TestFeed.Files();
            files["agency.txt"] += "A2,別バス,http://example.com,Asia/Tokyo\n";
            files["routes.txt"] += "R3,A2,3,別線,3,0000FF\n";
            // T6 runs on R3, which belongs to A2; T7 gets pickup and drop-off type 2 (must phone
            // the agency) at every stop.
            files["trips.txt"] += "R3,WD,T6,0\nR1,WD,T7,0\n";
            // S009_1 is used by no trip.
            files["stops.txt"] += "S009_1,車庫,35.051,135.001,S009_1\n";
            files["stop_times.txt"] = files["stop_times.txt"].Replace("stop_sequence\n", "stop_sequence,pickup_type,drop_off_type\n")
                .Replace(",1\n", ",1,,\n").Replace(",2\n", ",2,,\n").Replace(",3\n", ",3,,\n")
                .Replace("T1,08:10:00,08:10:00", "T1,08:10:00,08:10:45")
                + "T6,12:00:00,12:00:00,S004_1,1,,\nT6,12:10:00,12:10:00,S005_1,2,,\n"
                + "T7,13:00:00,13:00:00,S001_1,1,2,2\nT7,13:10:00,13:10:00,S002_1,2,2,2\n";
            string folder = TestFeed.Write(files);

            // one agency picked
            GTFSDataRoot a1 = new GTFSDataIO("A1", null, false).GetGTFSData(folder, -1, false, StopIdMode.加工しない, false, false, false, new HashSet<string>(), CheckOutputTarget.CheckerExe);
            // Only A1 is kept, so A2's route R3 and its trip T6 drop out.
            Assert.Equal(new[] { "A1" }, a1.AgencyList.Select(a => a.Id));
            Assert.Equal(new[] { "R1", "R2" }, a1.RouteList.Select(r => r.Id));
            Assert.DoesNotContain(a1.TripList, t => t.Id == "T6");

            // time round-up, demand trips skipped, unused stops cut
            GTFSDataRoot all = new GTFSDataIO("", null, false).GetGTFSData(folder, 30, false, StopIdMode.加工しない, false, true, true, new HashSet<string>(), CheckOutputTarget.CheckerExe);
            Assert.Equal(new[] { "T1", "T2", "T3", "T6" }, all.TripList.Select(t => t.Id));
            Assert.DoesNotContain(all.StopList, s => s.Id == "S009_1");
            // Index 1 is T1's second stop, S002_1; with 30 passed, its 08:10:45 departure becomes
            // 08:11:00.
            Assert.Equal("08:11:00", all.TripIdDic["T1"][1].GetDepartureTime());
        }
    }
}
