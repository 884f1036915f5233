/*
 * Loads one test feed with a headsign, pickup types and a pass price table, then checks
 * GTFSDataRoot's queries on it: fare and pass lookups keyed as route###origin###destination, the
 * flat fare, weekday flags, demand and no-boarding trips, and destination tables.
 */
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity.GTFSData;
using Xunit;

namespace GTFSCommon.Tests
{
    public class GTFSDataRootTests
    {
        [Fact]
        public void AsksALoadedFeed()
        {
            var files = TestFeed.Files();
            // T2 has pickup_type 1 at S002_1 and T3 has pickup_type 2 at its first stop, which is
            // why GetNoBoardingTrip gives T2 and GetDemandTrip gives T3.
            files["stop_times.txt"] = "trip_id,arrival_time,departure_time,stop_id,stop_sequence,stop_headsign,pickup_type,drop_off_type\n"
                + "T1,08:00:00,08:00:00,S001_1,1,病院行,,\nT1,08:10:00,08:10:00,S002_1,2,,,\nT1,08:20:00,08:20:00,S003_1,3,,,\n"
                + "T2,09:00:00,09:00:00,S001_1,1,,,\nT2,09:10:00,09:10:00,S002_1,2,,1,\nT2,09:20:00,09:20:00,S003_1,3,,,\n"
                + "T3,10:00:00,10:00:00,S003_1,1,,2,\nT3,10:10:00,10:10:00,S004_1,2,,,\nT3,10:20:00,10:20:00,S005_1,3,,,\n";
            files["pass_attributes.txt"] = "pass_id,price,pass_term\nP1,5000,1\nP1,14000,3\nP1,27000,6\n";
            files["pass_rules.txt"] = "pass_id,route_id,origin_id,destination_id\nP1,R1,S001_1,S002_1\n";
            GTFSDataRoot root = TestFeed.Load(TestFeed.Write(files));

            Assert.Equal(new[] { 200 }, root.GetFareDictionary(FareConditionType.路線IDと発着, false)["R1###S001_1###S002_1"]);
            // A term of 3 picks 14000 out of the three P1 rows.
            Assert.Equal(new[] { 14000 }, root.GetPassDictionary(FareConditionType.路線IDと発着, false, 3)["R1###S001_1###S002_1"]);
            Assert.Equal(-1, root.GetFlatFare());
            // Calendar WE runs only on Saturday and Sunday, giving seven flags from Monday to
            // Sunday.
            Assert.Equal("0000011", root.GetWeekFlg("WE"));

            Assert.Equal(new[] { "T3" }, root.GetDemandTrip());
            Assert.Equal(new[] { "T2" }, root.GetNoBoardingTrip());
            var destination = Assert.Single(root.GetDestinationTables());
            Assert.Equal(("病院行", "R1", "1", "駅前線"), (destination.HeadsignReceived, destination.RouteId, destination.RouteShortName, destination.RouteLongName));
            Assert.Equal("病院行", root.GetDestinationDic()["R1|S001_1|0|S002_1|1"]);
        }
    }
}
