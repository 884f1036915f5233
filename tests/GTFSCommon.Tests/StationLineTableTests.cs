/*
 * Round-trips the station and line correspondence workbook through StationLineTableIO, using
 * EPPlus to inspect and edit it. Write builds the station and line tables from a feed the way a
 * caller does and writes both sheets. Tests then change cells with SetCell, read them with Cell
 * and call the IO methods that read, check, flag and rewrite the workbook. Writing uses feeds with
 * zeroed coordinates, because a feed with real ones throws at the licence check. Some IO methods
 * end in PlatformNotSupportedException, so those tests assert on the workbook left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.IO;
using GTFSCommon.Logic;
using OfficeOpenXml;
using Xunit;

namespace GTFSCommon.Tests
{
    public class StationLineTableTests
    {
        private static readonly Dictionary<string, CompactStopId> NoCompact = new Dictionary<string, CompactStopId>();

        /// <summary>
        /// Writes the correspondence workbook of a feed as a caller does.
        /// </summary>
        private static string Write(GTFSDataRoot root, bool isBMW, StopIdMode mode = StopIdMode.加工しない, Dictionary<string, CompactStopId> compact = null)
        {
            var statusBar = new StatusBar();
            // A null map falls back to the shared empty one, so only the compact-id test needs to
            // pass its own map.
            compact = compact ?? NoCompact;
            var stations = new StationTableLogic("Code", statusBar, false).GetStationTableList(root, compact, mode);
            var serviceIdDic = new Dictionary<string, List<string>>();
            var lines = new LineTableLogic("Code", statusBar).GetLineTableList(root, compact, mode, isBMW, false, ref serviceIdDic, null);
            string path = Path.Combine(TestFeed.NewFolder(), "対応表.xlsx");
            // The IO gets the feed and the same stop id mode the tables were built with, so
            // written ids match the feed.
            new StationLineTableIO(statusBar, root, false) { StopIdMode = mode }.OutputStationLineTable(stations, lines, path, new Dictionary<string, int>());
            return path;
        }

        private static void SetCell(string path, string sheetName, int row, string header, object value)
        {
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var sheet = package.Workbook.Worksheets[sheetName];
                // Headers sit in row 1 and rows are 1-based. The column is the first header whose
                // text matches, and First throws when no header matches.
                sheet.Cells[row, Enumerable.Range(1, sheet.Dimension.End.Column).First(c => sheet.Cells[1, c].Text == header)].Value = value;
                package.Save();
            }
        }

        /// <summary>
        /// The feed with S005_1 in stops.txt but on no trip.
        /// </summary>
        private static Dictionary<string, string> UnusedStopFiles()
        {
            var files = TestFeed.ZeroCoordinateFiles();
            // Only stop_times lines naming S005_1 are removed. R2's pattern becomes S003_1 to
            // S004_1, and S005_1 remains a station that no line uses.
            files["stop_times.txt"] = string.Join("\n", files["stop_times.txt"].Split('\n').Where(l => !l.Contains("S005_1")));
            return files;
        }

        private static GTFSDataRoot ZeroFeed() => TestFeed.Load(TestFeed.Write(TestFeed.ZeroCoordinateFiles()));

        private static object Cell(string path, string sheetName, int row, string header)
        {
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var sheet = package.Workbook.Worksheets[sheetName];
                int column = Enumerable.Range(1, sheet.Dimension.End.Column).First(c => sheet.Cells[1, c].Text == header);
                // Value is returned rather than Text, so numbers come back as numbers and empty
                // cells as null.
                return sheet.Cells[row, column].Value;
            }
        }

        [Fact]
        public void WritesBothSheets()
        {
            // isBMW true writes stop patterns separated by "|".
            string path = Write(ZeroFeed(), true);
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var stationSheet = package.Workbook.Worksheets["駅対応表"];
                var lineSheet = package.Workbook.Worksheets["路線対応表"];
                Assert.Equal(StationLineTableIO.STATION_TABLE_COLUMNS, Enumerable.Range(1, stationSheet.Dimension.End.Column).Select(c => stationSheet.Cells[1, c].Text));
                // Six station rows are the header plus the feed's five stops; three line rows are
                // the header plus one row per route.
                Assert.Equal(6, stationSheet.Dimension.End.Row);
                Assert.Equal(3, lineSheet.Dimension.End.Row);
                int delete = StationLineTableIO.STATION_TABLE_COLUMNS.IndexOf("削除") + 1;
                // The delete column holds a formula, not a fixed value.
                Assert.StartsWith("IF(OR(", stationSheet.Cells[2, delete].Formula);
                Assert.True(stationSheet.Comments.Count > 0);
                int stopName = StationLineTableIO.STATION_TABLE_COLUMNS.IndexOf("事_停留所名") + 1;
                // Stop name cells are written with the ARGB fill FFFFFF99.
                Assert.Equal("FFFFFF99", stationSheet.Cells[2, stopName].Style.Fill.BackgroundColor.Rgb);
            }
            Assert.Equal("S001_1|S002_1|S003_1", Cell(path, "路線対応表", 2, "停車パターン(停留所コード)"));
            Assert.Equal("T1|T2", Cell(path, "路線対応表", 2, "便ID"));
        }

        [Fact]
        public void RealCoordinatesStopAtTheLicenceCheck()
        {
            // The default feed has non-zero coordinates, which makes the write itself throw.
            var ex = Assert.Throws<Exception>(() => Write(TestFeed.Load(TestFeed.Write()), true));
            Assert.Contains("シリアル番号が不正です", ex.Message);
        }

        [Theory]
        [InlineData(true, "S001_1|S002_1|S003_1", "駅前|市役所|病院")]
        [InlineData(false, "S001_1_S002_1_S003_1", "駅前_市役所_病院")]
        public void ReadsTheWorkbookBack(bool isBMW, string pattern, string names)
        {
            // isBMW decides the separator of both pattern columns, "|" when true and "_" when
            // false, and reading the workbook back keeps that separator.
            string path = Write(ZeroFeed(), isBMW);
            var io = new StationLineTableIO(new StatusBar(), false);

            // Station rows come back in sheet order, with the reading in half-width kana as
            // written.
            List<StationTable> stations = io.OpenStationTable(path, "Code");
            Assert.Equal(new[] { "S001_1", "S002_1", "S003_1", "S004_1", "S005_1" }, stations.Select(s => s.stopCode));
            Assert.Equal(("駅前", "ｴｷﾏｴ"), (stations[0].stopName, stations[0].stopYomi));

            // The empty set means no suspended stops to remove from patterns.
            List<LineTable> lines = io.OpenLineTable(path, "Code", new HashSet<string>());
            Assert.Equal(new[] { "R1", "R2" }, lines.Select(l => l.corpLineCode));
            Assert.Equal((pattern, names), (lines[0].stopPatternCode, lines[0].stopPatternName));
            Assert.Equal(new[] { "T1", "T2" }, lines[0].TripIDList);
            Assert.Equal("255:0:0", lines[0].LineColor);
        }

        [Fact]
        public void SuspendedStopsLeaveThePattern()
        {
            string path = Write(ZeroFeed(), true);
            // Marking S002_1 as suspended removes it from both the code pattern and the name
            // pattern of R1.
            LineTable line = new StationLineTableIO(new StatusBar(), false).OpenLineTable(path, "Code", new HashSet<string> { "S002_1" })[0];
            Assert.Equal(("S001_1|S003_1", "駅前|病院"), (line.stopPatternCode, line.stopPatternName));
        }

        [Fact]
        public void MissingSheetOrColumn()
        {
            string path = Write(ZeroFeed(), true);
            var io = new StationLineTableIO(new StatusBar(), false);
            // Deleting the reading column and the whole line sheet shows that each open method
            // names what is missing in its exception message.
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                package.Workbook.Worksheets["駅対応表"].DeleteColumn(StationLineTableIO.STATION_TABLE_COLUMNS.IndexOf("事_読み") + 1);
                package.Workbook.Worksheets.Delete("路線対応表");
                package.Save();
            }
            Assert.Equal("駅対応表の列が不足しています：事_読み", Assert.Throws<Exception>(() => io.OpenStationTable(path, "Code")).Message);
            Assert.Equal("路線対応表シートが見つかりませんでした。", Assert.Throws<Exception>(() => io.OpenLineTable(path, "Code", new HashSet<string>())).Message);
        }
        [Fact]
        public void UpdatesFromAChangedFeed()
        {
            string path = Write(ZeroFeed(), true);
            var files = UnusedStopFiles();
            files["stops.txt"] = files["stops.txt"].Replace("S002_1,市役所", "S002_1,市役所前");
            GTFSDataRoot changed = TestFeed.Load(TestFeed.Write(files));
            var io = new StationLineTableIO(new StatusBar(), changed, false);

            // The update throws at the licence check, but by then it has already done two things.
            // It has made one backup copy named bk*_対応表.xlsx beside the workbook, and it has put
            // R2's old pattern, which the changed feed no longer has, into DeleteLineTableList.
            var ex = Assert.Throws<Exception>(() => io.UpdateStationLineTable(path, "Code", true, false, changed.RouteIdForTripIdDic, null));
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(path), "bk*_対応表.xlsx"));
            Assert.Equal(new[] { "S003_1|S004_1|S005_1" }, io.DeleteLineTableList.Select(l => l.stopPatternCode));
            Assert.Contains("シリアル番号が不正です", ex.Message);
            // The coordinate update, on a freshly written workbook, also throws at the licence
            // check.
            Assert.Contains("シリアル番号が不正です", Assert.Throws<Exception>(() => io.UpdateStationCoordinate(Write(ZeroFeed(), true), "Code")).Message);
        }

        [Fact]
        public void LimitOverMarkGivesWayToThePlainStyle()
        {
            string path = Write(ZeroFeed(), true);
            // A 23-character name is long enough to be reported as over the limit.
            string longName = new string('長', 23);
            SetCell(path, "路線対応表", 2, "路線名", longName);
            var io = new StationLineTableIO(new StatusBar(), false);
            // The first call marks the long line name in the line sheet.
            io.SetCommentLimitOver(path, new HashSet<string>(), new HashSet<string> { longName });
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var sheet = package.Workbook.Worksheets["路線対応表"];
                // A yellow header fill and a white fill on a delete cell are added by hand before
                // the second call, which is given no long names. That call then leaves the name
                // cell it marked earlier with no fill pattern.
                sheet.Cells[1, 4].Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                sheet.Cells[1, 4].Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Yellow);
                sheet.Cells[2, StationLineTableIO.LINE_TABLE_COLUMNS.IndexOf("削除") + 1].Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.White);
                package.Save();
            }
            io.SetCommentLimitOver(path, new HashSet<string>(), new HashSet<string>());
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var cell = package.Workbook.Worksheets["路線対応表"].Cells[2, StationLineTableIO.LINE_TABLE_COLUMNS.IndexOf("路線名") + 1];
                Assert.Equal(OfficeOpenXml.Style.ExcelFillStyle.None, cell.Style.Fill.PatternType);
            }
        }

        [Fact]
        public void PrefectureCodes()
        {
            string path = Write(ZeroFeed(), true);
            var io = new StationLineTableIO(new StatusBar(), false);
            // Only S001_1 gets a code; each written cell gets the ARGB fill FF99CCFF.
            io.WriteKenCode(path, new Dictionary<string, int> { ["S001_1"] = 26 });
            Assert.Equal(26, System.Convert.ToInt32(Cell(path, "駅対応表", 2, "県コード")));
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var cell = package.Workbook.Worksheets["駅対応表"].Cells[2, StationLineTableIO.STATION_TABLE_COLUMNS.IndexOf("県コード") + 1];
                Assert.Equal("FF99CCFF", cell.Style.Fill.BackgroundColor.Rgb);
            }

            // stops whose prefecture is known and whose coordinates are unchanged drop out of the list to look up
            var latLon = io.GetLatLonList(path, new Dictionary<string, string> { ["S001_1"] = "0|0", ["S002_1"] = "0|0" });
            // Coordinates are passed as "lat|lon" text. S002_1 has no prefecture code yet, so it
            // is the only key left.
            Assert.Equal(new[] { "S002_1" }, latLon.Keys);
        }
        [Fact]
        public void PipeTablesUnusedStopsAndLongNames()
        {
            // This IO is built with its last flag set to true, and with that flag
            // CheckTableForDirect requires "|" patterns.
            var io = new StationLineTableIO(new StatusBar(), true);
            // A table written with isBMW false uses "_", and the message names the sheet, the
            // column and the row number.
            Assert.Equal(new[] { "路線対応表：『停車パターン(停留所コード)』がパイプ(|)区切りになっていない行があります。(2行目)" },
                io.CheckTableForDirect(Write(ZeroFeed(), false)));

            string path = Write(TestFeed.Load(TestFeed.Write(UnusedStopFiles())), true);
            Assert.Empty(io.CheckTableForDirect(path));
            // Unused stops are station codes that appear in no line's pattern; after the
            // stop_times edit, only S005_1 is unused.
            HashSet<string> unused = io.GetNotUseStopCodeListDirect(io.OpenStationTable(path, "Code"), io.OpenLineTable(path, "Code", new HashSet<string>()));
            Assert.Equal(new[] { "S005_1" }, unused);
            // SetUnnecessaryFlg marks those station rows, and GetHuyouStopIdList reads the marked
            // codes back.
            io.SetUnnecessaryFlg(path, unused);
            Assert.Equal(new[] { "S005_1" }, io.GetHuyouStopIdList(path));

            string longName = new string('長', 23);
            SetCell(path, "駅対応表", 2, "バス停名", longName);
            SetCell(path, "路線対応表", 2, "路線名", longName);
            Assert.Equal(new[] { longName }, io.GetLimitOverStationName(io.OpenStationTable(path, "Code")));
            Assert.Equal(new[] { longName }, io.GetLimitOverLineName(io.OpenLineTable(path, "Code", new HashSet<string>())));
            io.SetCommentLimitOver(path, new HashSet<string> { longName }, new HashSet<string>());
            // Each station name in the over-limit set gets a cell comment.
            Assert.Equal("既定の文字数を超えています。", NameCell(path).Comment?.Text);

            SetCell(path, "駅対応表", 2, "バス停名", "駅前");
            // Once the name is short again, the recalculated set is empty, and the call removes
            // the comment and restores the fill the name cell was first written with.
            io.SetCommentLimitOver(path, io.GetLimitOverStationName(io.OpenStationTable(path, "Code")), new HashSet<string>());
            Assert.Null(NameCell(path).Comment);
            Assert.Equal("FFFFFF99", NameCell(path).Style.Fill.BackgroundColor.Rgb);
        }

        private static ExcelRange NameCell(string path)
        {
            var package = new ExcelPackage(new FileInfo(path));
            return package.Workbook.Worksheets["駅対応表"].Cells[2, StationLineTableIO.STATION_TABLE_COLUMNS.IndexOf("バス停名") + 1];
        }

        [Fact]
        public void MierukaCodesBecomeRouteIds()
        {
            // ZeroCoordinateFiles wraps the Mieruka files so that the write gets past the licence
            // check.
            GTFSDataRoot root = TestFeed.Load(TestFeed.Write(TestFeed.ZeroCoordinateFiles(TestFeed.MierukaFiles())));
            var statusBar = new StatusBar();
            var stations = new StationTableLogic("Code", statusBar, false).GetStationTableList(root, NoCompact, StopIdMode.加工しない);
            // This overload keys lines by Mieruka system code, so the code column first holds 101
            // rather than a route id.
            var lines = new LineTableLogic("Code", statusBar).GetLineTableList(root, true);
            string path = Path.Combine(TestFeed.NewFolder(), "対応表.xlsx");
            var io = new StationLineTableIO(statusBar, root, false);
            io.OutputStationLineTable(stations, lines, path, new Dictionary<string, int>());
            Assert.Equal("101", Cell(path, "路線対応表", 2, "事_系統コード"));

            // WriteRouteIdMieruka replaces each system code with the route id it finds through the
            // trip-to-route map, giving R1 and R2.
            io.WriteRouteIdMieruka(path, root.RouteIdForTripIdDic);
            Assert.Equal(new object[] { "R1", "R2" }, new[] { Cell(path, "路線対応表", 2, "事_系統コード"), Cell(path, "路線対応表", 3, "事_系統コード") });
        }

        [Fact]
        public void UnusedStopMarkedThroughExcel()
        {
            // Both the feed load and the workbook write split stop ids into a stop part and a pole
            // part at "_".
            string path = Write(TestFeed.Load(TestFeed.Write(UnusedStopFiles()), StopIdMode.標柱IDと分割, "_"), false, StopIdMode.標柱IDと分割);
            var io = new StationLineTableIO(new StatusBar(), false);

            // the Excel stand-in does the work; the code's own Marshal.ReleaseComObject is refused on Linux
            SetCell(path, "駅対応表", 5, "事_ポールコード", 1);
            // After row 5, S004_1, gets a pole code of 1, the flag still lands only on row 6, the
            // unused S005_1.
            Assert.Throws<PlatformNotSupportedException>(() => io.UpdateStationTableDeleteFlg(path, "Code"));
            Assert.Equal(1, System.Convert.ToInt32(Cell(path, "駅対応表", 6, "不要")));
            Assert.Null(Cell(path, "駅対応表", 5, "不要"));

            // a workbook without the station sheet is left as it is
            SetCell(path, "駅対応表", 6, "不要", null);
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                package.Workbook.Worksheets["駅対応表"].Name = "旧駅対応表";
                package.Workbook.Worksheets.MoveToEnd("旧駅対応表");
                package.Save();
            }
            // Once the station sheet is renamed and moved, the call does not find it, so the
            // unused row stays unflagged.
            Assert.Throws<PlatformNotSupportedException>(() => io.SetDeleteFlg(new List<string> { "S005###1" }, path));
            Assert.Null(Cell(path, "旧駅対応表", 6, "不要"));

            // no pole codes (one cell left empty): '_' patterns (not direct) and '|' patterns (direct) leave only the unused stop marked
            var files = UnusedStopFiles();
            foreach (string name in files.Keys.ToList())
            {
                // Removing "_1" and turning "S00" into "10" gives ids with no pole part; for
                // example, S005_1 becomes 105.
                files[name] = files[name].Replace("_1", "").Replace("S00", "10");
            }
            foreach (bool isDirect in new[] { false, true })
            {
                string plain = Write(TestFeed.Load(TestFeed.Write(files)), isDirect);
                // Row 6's pole cell is emptied and its stop code is written as the number 105, yet
                // row 6 is still the one that gets flagged.
                SetCell(plain, "駅対応表", 6, "事_ポールコード", null);
                SetCell(plain, "駅対応表", 6, "事_停留所コード", 105);
                Assert.Throws<PlatformNotSupportedException>(() => new StationLineTableIO(new StatusBar(), isDirect).UpdateStationTableDeleteFlg(plain, "Code"));
                // Rows 2 to 6 are read as text; only row 6, the unused stop, holds 1 under either
                // pattern style.
                Assert.Equal(new[] { null, null, null, null, "1" }, Enumerable.Range(2, 5).Select(row => Cell(plain, "駅対応表", row, "不要")?.ToString()));
            }
        }
        [Fact]
        public void EditForBMWGivesBackTheStopIds()
        {
            // The type number passed to EditTableForBMW chooses how ids are restored, and each
            // type reads only the string arguments it needs.
            var io = new StationLineTableIO(new StatusBar(), false);
            string folder = TestFeed.Write(TestFeed.ZeroCoordinateFiles());

            // type 1: stop and pole joined again by the separator
            string separated = Write(TestFeed.Load(folder, StopIdMode.標柱IDと分割, "_"), false, StopIdMode.標柱IDと分割);
            // Type 1 joins stop and pole again with the given separator; the other strings are
            // empty.
            io.EditTableForBMW(separated, "Code", 1, "_", "", "", "");
            AssertOriginalIds(separated, "S001_1|S002_1|S003_1");

            // type 2: the replaced character put back
            var replacing = new GTFSDataIO("", null, false) { BeforeString = "_", AfterString = "-" };
            // Loading in replace mode turns "_" inside each stop id into "-", so S001_1 is written
            // as S001-1 while patterns keep "_" between stops.
            GTFSDataRoot replaced = replacing.GetGTFSData(folder, -1, true, StopIdMode.特定文字を置換, false, false, false, new HashSet<string>(), CheckOutputTarget.CheckerExe);
            string replacedPath = Write(replaced, false, StopIdMode.特定文字を置換);
            Assert.Equal("S001-1_S002-1_S003-1", Cell(replacedPath, "路線対応表", 2, "停車パターン(停留所コード)"));
            // Type 2 takes the character to restore and the character written in its place.
            io.EditTableForBMW(replacedPath, "Code", 2, "", "_", "-", "");
            AssertOriginalIds(replacedPath, "S001_1|S002_1|S003_1");

            // type 3: compact ids back to stop ids; an id the list lacks stays as it is
            GTFSDataRoot root = TestFeed.Load(folder);
            string listFolder = TestFeed.NewFolder();
            // PublishCompactStopIdMain writes ID置換リスト.csv into the folder and returns the compact
            // map; the first three stops get 1, 2 and 3.
            var compact = new CompactStopIdLogic().PublishCompactStopIdMain(root.StopList, "", listFolder);
            string listPath = Path.Combine(listFolder, "ID置換リスト.csv");
            // Dropping S002_1's line from the list leaves compact id 2 with no original, so the
            // restored pattern keeps 2.
            File.WriteAllLines(listPath, File.ReadAllLines(listPath).Where(l => !l.StartsWith("S002_1,")));
            string compactPath = Write(root, false, StopIdMode.短縮IDに置換, compact);
            Assert.Equal("1_2_3", Cell(compactPath, "路線対応表", 2, "停車パターン(停留所コード)"));
            io.EditTableForBMW(compactPath, "Code", 3, "", "", "", listPath);
            AssertOriginalIds(compactPath, "S001_1|2|S003_1");
        }

        private static void AssertOriginalIds(string path, string pattern)
        {
            Assert.Equal("S001_1", Cell(path, "駅対応表", 2, "事_停留所コード"));
            // After any restore, the station sheet holds the whole id in the stop code column with
            // the pole column empty, and both pattern columns use "|".
            Assert.Null(Cell(path, "駅対応表", 2, "事_ポールコード"));
            Assert.Equal(pattern, Cell(path, "路線対応表", 2, "停車パターン(停留所コード)"));
            Assert.Equal("駅前|市役所|病院", Cell(path, "路線対応表", 2, "停車パターン"));
        }
    }
}
