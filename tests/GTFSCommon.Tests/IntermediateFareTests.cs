/*
 * Builds intermediate fare tables with IntermediateFareLogic from a small feed and checks which
 * fare_rules row each stop pair takes and the note type set on each pair. It also checks how trips
 * are grouped by route and stop pattern, and that the table written to a folder reads back as a
 * feed. FareFeed changes only the trips, reverse stop times, fares and rules of the shared test
 * feed. Create runs the logic with stop ids unchanged and an empty compact-id map. Pair picks one
 * stop pair of one route pattern.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Logic;
using Xunit;

namespace GTFSCommon.Tests
{
    public class IntermediateFareTests
    {
        /// <summary>
        /// R1: T1 and T2 run S001→S003 (pattern A), T4 the reverse (pattern B); R2: T3.
        /// Fares: a route + origin/destination rule, an origin/destination-only rule and a route-only rule.
        /// </summary>
        private static GTFSDataRoot FareFeed(string fareRules)
        {
            var files = TestFeed.Files();
            // T4 runs in direction 1, so R1 gets a second stop pattern; T4's stop times are
            // appended to the feed's existing ones.
            files["trips.txt"] = "route_id,service_id,trip_id,direction_id\nR1,WD,T1,0\nR1,WD,T4,1\nR1,WE,T2,0\nR2,WD,T3,0\n";
            files["stop_times.txt"] += "T4,11:00:00,11:00:00,S003_1,1\nT4,11:10:00,11:10:00,S002_1,2\nT4,11:20:00,11:20:00,S001_1,3\n";
            files["fare_attributes.txt"] = "fare_id,price,currency_type,payment_method,transfers\nF1,200,JPY,0,0\nF2,300,JPY,0,0\nF3,400,JPY,0,0\n";
            files["fare_rules.txt"] = "fare_id,route_id,origin_id,destination_id\n" + fareRules;
            // A stop name containing a comma is quoted here, so the write and read test checks
            // that the CSV keeps the field whole.
            files["stops.txt"] = files["stops.txt"].Replace("市役所", "\"市役所,北口\"");
            return TestFeed.Load(TestFeed.Write(files));
        }

        private static List<IntermediateFare> Create(GTFSDataRoot root, bool isTurn, out Dictionary<string, List<string>> tripIdDic)
        {
            tripIdDic = new Dictionary<string, List<string>>();
            // The logic fills tripIdDic, keyed by route id and pattern number joined with "###",
            // as RepeatedStopPatternKeepsItsOwnNumber reads it.
            return new IntermediateFareLogic("テストバス").CreateIntermediateFare(root, StopIdMode.加工しない, isTurn, false,
                new Dictionary<string, CompactStopId>(), ref tripIdDic, FareType.Fare, CheckOutputTarget.CheckerExe);
        }

        private static StopForInterFare Pair(List<IntermediateFare> fares, string routeId, int pattern, string from, string to)
        {
            // Single throws when the pair is missing or appears more than once across the route's
            // entries for that pattern, so every lookup also checks uniqueness.
            return fares.Where(f => f.RouteId == routeId && f.PatternId == pattern).SelectMany(f => f.StopList)
                .Single(s => s.FromStopId == from && s.ToStopId == to);
        }

        [Fact]
        public void FaresFromEachKindOfRule()
        {
            // F1 binds route R1 to one origin/destination pair, F2 binds an origin/destination
            // pair on any route, and F3 binds the whole of R2.
            var fares = Create(FareFeed("F1,R1,S001_1,S002_1\nF2,,S002_1,S003_1\nF3,R2,,\n"), true, out _);

            Assert.Equal(FareCommentType.正常, Pair(fares, "R1", 0, "S001_1", "S002_1").NoteType);
            Assert.Equal(new[] { 200 }, Pair(fares, "R1", 0, "S001_1", "S002_1").FareList);
            Assert.Equal(new[] { 300 }, Pair(fares, "R1", 0, "S002_1", "S003_1").FareList);
            // No rule covers S001_1 to S003_1, so that pair stays in the table with a missing-fare
            // note rather than being dropped.
            Assert.Equal(FareCommentType.運賃欠落, Pair(fares, "R1", 0, "S001_1", "S003_1").NoteType);
            Assert.Equal(new[] { 400 }, Pair(fares, "R2", 0, "S003_1", "S005_1").FareList);
            Assert.Equal(FareCommentType.正常, Pair(fares, "R2", 0, "S003_1", "S005_1").NoteType);

            // isTurn: the reverse pattern takes the fares of the other direction
            StopForInterFare turned = Pair(fares, "R1", 1, "S002_1", "S001_1");
            // No rule names S002_1 to S001_1. Because isTurn is true, the pair takes the 200 fare
            // of S001_1 to S002_1, and its note records that origin and destination were swapped.
            Assert.Equal(FareCommentType.発着反転し運賃を採用, turned.NoteType);
            Assert.Equal(new[] { 200 }, turned.FareList);
            Assert.Equal(new[] { 300 }, Pair(fares, "R1", 1, "S003_1", "S002_1").FareList);
        }

        [Fact]
        public void RouteRuleLeavesFaresOfCloserRules()
        {
            // R1 has both a pair rule and a route-only rule. The named pair keeps 200, and only a
            // pair without a rule of its own falls back to the route fare of 400.
            var fares = Create(FareFeed("F1,R1,S001_1,S002_1\nF3,R1,,\n"), false, out _);
            Assert.Equal(new[] { 200 }, Pair(fares, "R1", 0, "S001_1", "S002_1").FareList);
            Assert.Equal(new[] { 400 }, Pair(fares, "R1", 0, "S001_1", "S003_1").FareList);
        }

        [Fact]
        public void FlatFareIsNormal()
        {
            // A rule with no route, origin or destination applies to every pair of every pattern
            // and carries the normal note.
            var fares = Create(FareFeed("F3,,,\n"), false, out _);
            Assert.All(fares.SelectMany(f => f.StopList), s =>
            {
                Assert.Equal(FareCommentType.正常, s.NoteType);
                Assert.Equal(new[] { 400 }, s.FareList);
            });
        }

        [Fact]
        public void RepeatedStopPatternKeepsItsOwnNumber()
        {
            Create(FareFeed("F3,,,\n"), false, out var tripIdDic);
            // T1 and T2 run on different services but stop at the same stops, so they share
            // pattern 0; T4 runs the reverse order and gets pattern 1.
            Assert.Equal(new[] { "T1", "T2" }, tripIdDic["R1###0"]);
            Assert.Equal(new[] { "T4" }, tripIdDic["R1###1"]);
            Assert.Equal(new[] { "T3" }, tripIdDic["R2###0"]);
        }

        [Fact]
        public void WritesTheTableInsideTheFolderAndReadsItBack()
        {
            var fares = Create(FareFeed("F1,R1,S001_1,S002_1\nF2,,S002_1,S003_1\nF3,R2,,\n"), false, out _);
            var logic = new IntermediateFareLogic("テストバス");
            string output = TestFeed.NewFolder();
            // Assert.Single below shows that exactly one file matching the fixed name prefix and
            // .csv lands in the output folder.
            logic.WriteIntermediateFare(output, fares, StopIdMode.加工しない, new Dictionary<string, CompactStopId>());

            string file = Assert.Single(Directory.GetFiles(output, "運賃中間データ_*.csv"));
            GTFSDataRoot read = logic.ReadInterFareCSV(file, CheckOutputTarget.CheckerExe);

            Assert.Equal(new[] { "S001_1", "S002_1", "S003_1", "S004_1", "S005_1" }, read.StopList.Select(s => s.Id).OrderBy(s => s));
            Assert.Equal("駅前", read.StopList.Single(s => s.Id == "S001_1").Name);
            Assert.Equal("市役所,北口", read.StopList.Single(s => s.Id == "S002_1").Name);
            Assert.Equal(new[] { "R1", "R2" }, read.RouteList.Select(r => r.Id));
            Assert.Contains(read.FareRuleList, r => r.RouteId == "R1" && r.OriginId == "S001_1" && r.DestinationId == "S002_1" && r.Fare == "200");
            Assert.Contains(read.FareRuleList, r => r.RouteId == "R2" && r.OriginId == "S003_1" && r.DestinationId == "S005_1" && r.Fare == "400");
            // The pair that had no fare is not written back as a fare rule.
            Assert.DoesNotContain(read.FareRuleList, r => r.OriginId == "S001_1" && r.DestinationId == "S003_1");
        }
    }
}
