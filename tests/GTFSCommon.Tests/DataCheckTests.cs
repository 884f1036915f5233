/*
 * Tests the full data check run on feeds with planted faults. Check loads a test feed, builds the
 * fare and pass tables, runs DataCheckLogic.CheckAllError and returns the errors collected in
 * OutputDataCheck, together with the output folder and the progress messages. The tests then
 * assert on error codes, their order, line numbers and detail texts, and on the per-category error
 * files written to the output folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.IO;
using GTFSCommon.Logic;
using GTFSCommon.Logic.DataCheck;
using Xunit;

namespace GTFSCommon.Tests
{
    public class DataCheckTests
    {
        /// <summary>
        /// Runs the check as a caller does: load, build the fare and pass tables, check, read back the errors.
        /// </summary>
        private static List<DataErrorPlace> Check(Dictionary<string, string> files, out string output, out List<string> progress, CheckOutputTarget mode = CheckOutputTarget.CheckerExe)
        {
            string feed = TestFeed.Write(files);
            output = TestFeed.NewFolder();
            var odc = new OutputDataCheck(output);
            // Loading always uses StopIdMode 加工しない and the CheckerExe target, whatever mode the
            // check itself runs in. The same odc is passed to the loader and to the check.
            var root = new GTFSDataIO("", odc, true).GetGTFSData(feed, -1, false, StopIdMode.加工しない, false, false, false, new HashSet<string>(), CheckOutputTarget.CheckerExe);

            var ifl = new IntermediateFareLogic("テストバス");
            var tables = new Dictionary<FareType, List<IntermediateFare>>();
            var tripIdDic = new Dictionary<string, List<string>>();
            // Fare must stay last in this array: tripIdDic is replaced before each call and filled
            // by ref, so after the loop it holds only what the Fare pass produced, and that is the
            // dictionary the check receives.
            foreach (FareType type in new[] { FareType.Pass1, FareType.Pass3, FareType.Pass6, FareType.Fare })
            {
                tripIdDic = new Dictionary<string, List<string>>();
                tables[type] = ifl.CreateIntermediateFare(root, StopIdMode.加工しない, false, false, new Dictionary<string, CompactStopId>(), ref tripIdDic, type, CheckOutputTarget.CheckerExe);
            }

            // The fare table goes to the constructor and the three pass tables are set as
            // properties.
            var logic = new DataCheckLogic(mode, tables[FareType.Fare], tripIdDic, odc)
            {
                InterPass1List = tables[FareType.Pass1],
                InterPass3List = tables[FareType.Pass3],
                InterPass6List = tables[FareType.Pass6],
            };
            var steps = new List<string>();
            // Every progress message is recorded so that tests can look for the completion line.
            logic.OnSetProgress += steps.Add;
            logic.CheckAllError(root, feed, output);
            progress = steps;
            return odc.DataErrorList;
        }

        [Fact]
        public void CleanFeedHasNoErrors()
        {
            var errors = Check(TestFeed.Files(), out string output, out var progress);
            Assert.Empty(errors.Select(e => e.ErrorCode + " " + e.FileName + " " + e.ErrorDetail));
            // A clean feed also leaves the output folder empty, because no error files are
            // written.
            Assert.Empty(Directory.GetFiles(output));
            Assert.Contains("- 整合性チェック完了", progress);
        }
        [Fact]
        public void PlantedFaultsGiveTheirCodes()
        {
            var files = TestFeed.Files();
            // Plants these faults: an empty agency_name, an extra WE calendar, a one-stop trip T5,
            // T1 arriving at S002_1 at 08:12 but leaving at 08:10, T3 ending at the unknown S009_1
            // with that row repeated, and the F2 rule from S001_1 to S003_1 removed.
            files["agency.txt"] = "agency_id,agency_name,agency_url,agency_timezone\nA1,,http://example.com,Asia/Tokyo\n";
            files["calendar.txt"] += "WE,0,0,0,0,0,1,1,20260101,20261231\n";
            files["stop_times.txt"] = "trip_id,arrival_time,departure_time,stop_id,stop_sequence\n"
                + "T5,07:00:00,07:00:00,S001_1,1\n"
                + "T1,08:00:00,08:00:00,S001_1,1\nT1,08:12:00,08:10:00,S002_1,2\nT1,08:20:00,08:20:00,S003_1,3\n"
                + "T2,09:00:00,09:00:00,S001_1,1\nT2,09:10:00,09:10:00,S002_1,2\nT2,09:20:00,09:20:00,S003_1,3\n"
                + "T3,10:00:00,10:00:00,S003_1,1\nT3,10:10:00,10:10:00,S004_1,2\nT3,10:20:00,10:20:00,S009_1,3\nT3,10:20:00,10:20:00,S009_1,3\n";
            files["trips.txt"] += "R1,WD,T5,0\n";
            files["fare_rules.txt"] = files["fare_rules.txt"].Replace("F2,R1,S001_1,S003_1\n", "");
            var errors = Check(files, out string output, out _);

            Assert.Equal(new[] { "E08", "E35", "E34", "E36", "E47", "E47", "E43", "E43", "W04", "E33" }, errors.Select(e => e.ErrorCode));
            Assert.Equal(new[] { "T1", "T2" }, errors.Where(e => e.ErrorCode == "E47").Select(e => e.TripId));
            Assert.Equal(2, errors.Single(e => e.ErrorCode == "E33").LineNo);
            Assert.Equal(new[] { 11, 12 }, errors.Where(e => e.ErrorCode == "E43").Select(e => e.LineNo));

            // Category files hold one line per error, so these two files each record two errors.
            // No 不足ファイル file is written, since no file is missing.
            Assert.Equal(2, File.ReadAllLines(Path.Combine(output, OutputDataCheck.GetErrorFileName(CategoryType.値の重複))).Length);
            Assert.Equal(2, File.ReadAllLines(Path.Combine(output, OutputDataCheck.GetErrorFileName(CategoryType.運賃欠落))).Length);
            // Each line of an error file starts with the level, the code and the file name, joined
            // by commas.
            Assert.StartsWith("エラー,E36,stop_times.txt,", File.ReadAllText(Path.Combine(output, OutputDataCheck.GetErrorFileName(CategoryType.時刻逆転))));
            Assert.False(File.Exists(Path.Combine(output, OutputDataCheck.GetErrorFileName(CategoryType.不足ファイル))));
        }

        [Fact]
        public void PartOverlapReportsTheLongestSharedSection()
        {
            var files = TestFeed.Files();
            // Adds S006_1 and a detour stop S007_1. T1 runs S001_1 to S006_1, T2 runs the same way
            // with S007_1 inserted after S002_1, and T3 runs S003_1 to S005_1.
            files["stops.txt"] += "S006_1,終点,35.051,135.001,S006_1\nS007_1,経由,35.061,135.001,S007_1\n";
            files["stop_times.txt"] = "trip_id,arrival_time,departure_time,stop_id,stop_sequence\n"
                + "T1,08:00:00,08:00:00,S001_1,1\nT1,08:10:00,08:10:00,S002_1,2\nT1,08:20:00,08:20:00,S003_1,3\nT1,08:30:00,08:30:00,S004_1,4\nT1,08:40:00,08:40:00,S005_1,5\nT1,08:50:00,08:50:00,S006_1,6\n"
                + "T2,08:00:00,08:00:00,S001_1,1\nT2,08:10:00,08:10:00,S002_1,2\nT2,08:15:00,08:15:00,S007_1,3\nT2,08:20:00,08:20:00,S003_1,4\nT2,08:30:00,08:30:00,S004_1,5\nT2,08:40:00,08:40:00,S005_1,6\nT2,08:50:00,08:50:00,S006_1,7\n"
                + "T3,10:00:00,10:00:00,S003_1,1\nT3,10:10:00,10:10:00,S004_1,2\nT3,10:20:00,10:20:00,S005_1,3\n";
            var errors = Check(files, out _, out _, CheckOutputTarget.GTFSTool);

            // T1 has 6 stops and T2 has 7. Their longest common run is S003_1 to S006_1, which is
            // 4 stops, so 4/6 is shown as 66% and 4/7 as 57%, with the fractions cut down rather
            // than rounded. The shorter shared run S001_1–S002_1 is not the one reported.
            Assert.Equal("停車時刻の一部重複している便が存在します。区間：病院～終点、便ID:T1(便全体の66%)、便ID:T2(便全体の57%)", errors.Single(e => e.ErrorCode == "W08").ErrorDetail);
        }

        [Fact]
        public void MissingFileAndColumn()
        {
            var files = TestFeed.Files();
            // A null entry leaves translations.txt out of the feed, which E01 reports;
            // fare_attributes.txt loses its price column, which E03 reports.
            files["translations.txt"] = null;
            files["fare_attributes.txt"] = "fare_id,currency_type,payment_method,transfers\nF1,JPY,0,0\nF2,JPY,0,0\n";
            var errors = Check(files, out _, out _);

            Assert.Contains(errors, e => e.ErrorCode == "E01" && e.FileName == "translations.txt");
            Assert.Contains(errors, e => e.ErrorCode == "E03" && e.FileName == "fare_attributes.txt");
        }

        [Fact]
        public void ReportsFileLinesAndStopNames()
        {
            var files = TestFeed.Files();
            // Makes R2 a route with no short or long name and adds an F1 rule with an empty
            // destination. shape_dist_traveled gives 100 on T1 and 500 on T2 for the same S001_1
            // to S002_1 leg, and feed_end_date has month 13.
            files["routes.txt"] = "route_id,agency_id,route_short_name,route_long_name,route_type,route_color\nR1,A1,1,駅前線,3,FF0000\nR2,A1,,,3,00FF00\n";
            files["fare_rules.txt"] += "F1,R1,S001_1,\n";
            files["stop_times.txt"] = files["stop_times.txt"].Replace("stop_sequence\n", "stop_sequence,shape_dist_traveled\n")
                .Replace(",1\n", ",1,0\n").Replace(",3\n", ",3,\n")
                .Replace("T1,08:10:00,08:10:00,S002_1,2\n", "T1,08:10:00,08:10:00,S002_1,2,100\n")
                .Replace("T2,09:10:00,09:10:00,S002_1,2\n", "T2,09:10:00,09:10:00,S002_1,2,500\n")
                .Replace("S004_1,2\n", "S004_1,2,\n");
            files["feed_info.txt"] = "feed_publisher_name,feed_publisher_url,feed_lang,feed_end_date\nテストバス,http://example.com,ja,20261340\n";
            var errors = Check(files, out _, out _);

            Assert.Equal(3, errors.Single(e => e.ErrorCode == "E10").LineNo);
            Assert.Equal(8, errors.Single(e => e.ErrorCode == "E11").LineNo);
            Assert.Equal("日付の書式に誤りがあります。", errors.Single(e => e.ErrorCode == "E26").ErrorDetail);
            // W13 reports the smallest and largest distance seen for one stop pair across trips:
            // 100 and 500.
            Assert.Contains("発：駅前(コード：S001_1)、着：市役所(コード：S002_1)、最小距離：100m、最大距離：500m", errors.Single(e => e.ErrorCode == "W13").ErrorDetail);

            // the GTFSTool time-limit check passes over an impossible calendar end_date
            files = TestFeed.Files();
            // Only WrongValue.CheckTimeLimit runs here; given a calendar end_date with month 13,
            // it adds no error.
            files["calendar.txt"] = files["calendar.txt"].Replace("20261231", "20261340");
            var odc = new OutputDataCheck(TestFeed.NewFolder());
            new WrongValue(odc).CheckTimeLimit(TestFeed.Load(TestFeed.Write(files)));
            Assert.Empty(odc.DataErrorList);
        }
    }
}
