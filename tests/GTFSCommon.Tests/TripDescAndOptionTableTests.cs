/*
 * Checks two EPPlus-based workbook classes: RouteTripDescIO, which writes a sheet with one row per
 * trip and later updates it against a changed feed, and OptionTableIO, which lists a workbook's
 * sheets and reads them as JSON. Saved workbooks are reopened to check cells directly.
 */
using System;
using System.IO;
using System.Linq;
using GTFSCommon.IO;
using OfficeOpenXml;
using Xunit;

namespace GTFSCommon.Tests
{
    public class TripDescAndOptionTableTests
    {
        /// <summary>
        /// Feed with route_desc and jp_trip_desc columns, where only R1 has a route note and only
        /// T3 a trip note.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> DescFiles()
        {
            var files = TestFeed.Files();
            files["routes.txt"] = "route_id,agency_id,route_short_name,route_long_name,route_type,route_desc\nR1,A1,1,駅前線,3,駅前経由\nR2,A1,2,病院線,3,\n";
            files["trips.txt"] = "route_id,service_id,trip_id,direction_id,jp_trip_desc\nR1,WD,T1,0,\nR1,WE,T2,0,\nR2,WD,T3,0,学休日運休\n";
            return files;
        }

        /// <summary>
        /// Reads one row's eleven columns, the header's width.
        /// </summary>
        private static object[] Row(ExcelWorksheet sheet, int row) =>
            Enumerable.Range(1, 11).Select(c => sheet.Cells[row, c].Value).ToArray();

        [Fact]
        public void CreatesAndUpdatesTheSheet()
        {
            string output = TestFeed.NewFolder();
            var io = new RouteTripDescIO();
            // No file exists at the first path; the workbook is then found under a fixed name in
            // the output folder.
            io.CreateTripDescSheet(Path.Combine(output, "none.xlsx"), output, TestFeed.Load(TestFeed.Write(DescFiles())));
            string path = Path.Combine(output, "基本データ管理.xlsx");

            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var sheet = package.Workbook.Worksheets["列車備考"];
                Assert.Equal(new object[] { "route_id", "route_desc", "旧route_desc", "trip_id", "jp_trip_desc", "旧jp_trip_desc", "備考番号", "表示する列車備考", "廃止", "不要", "削除" }, Row(sheet, 1));
                // Header plus one row per trip in trips.txt order: T1, T2, T3.
                Assert.Equal(4, sheet.Dimension.End.Row);
                Assert.Equal(new object[] { "R1", "駅前経由", "T1" }, new[] { sheet.Cells[2, 1].Value, sheet.Cells[2, 2].Value, sheet.Cells[2, 4].Value });
                Assert.Equal(new object[] { "R2", "T3", "学休日運休" }, new[] { sheet.Cells[4, 1].Value, sheet.Cells[4, 4].Value, sheet.Cells[4, 5].Value });
                // Column 11 gives 1 when column 9 or column 10 holds 1.
                Assert.Equal("IF(OR(RC[-2]=1,RC[-1]=1),1,0)", sheet.Cells[2, 11].FormulaR1C1);
            }

            // R1's note changes, T2 gives way to a new R2 trip T4 with a note, and T3 moves from
            // R2 to R1.
            var files = DescFiles();
            files["routes.txt"] = files["routes.txt"].Replace("駅前経由", "市役所経由");
            files["trips.txt"] = files["trips.txt"].Replace("R1,WE,T2,0,\n", "R2,WE,T4,0,休日運行\n").Replace("R2,WD,T3", "R1,WD,T3");
            files["stop_times.txt"] = files["stop_times.txt"].Replace("T2,", "T4,");
            Assert.True(io.UpdateDescSheet(path, TestFeed.Load(TestFeed.Write(files))));

            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var sheet = package.Workbook.Worksheets["列車備考"];
                // Column 2 takes the new route note, column 3 the old one.
                Assert.Equal(new object[] { "市役所経由", "駅前経由" }, new[] { sheet.Cells[2, 2].Value, sheet.Cells[2, 3].Value });
                // T2, gone from the feed, keeps its row and is marked 1 in column 9.
                Assert.Equal(("T2", 1), (sheet.Cells[3, 4].Value, Convert.ToInt32(sheet.Cells[3, 9].Value)));
                // T3 keeps row 4 but shows R1 and R1's new note, and the new T4 is appended after
                // it.
                Assert.Equal(new object[] { "R1", "市役所経由", "T3" }, new[] { sheet.Cells[4, 1].Value, sheet.Cells[4, 2].Value, sheet.Cells[4, 4].Value });
                Assert.Equal(new object[] { "T4", "休日運行" }, new[] { sheet.Cells[5, 4].Value, sheet.Cells[5, 5].Value });
            }

            string other = Path.Combine(output, "other.xlsx");
            using (var package = new ExcelPackage(new FileInfo(other)))
            {
                package.Workbook.Worksheets.Add("会社マスター").Cells[1, 1].Value = "会社コード";
                package.Save();
            }
            // Without a 列車備考 sheet the update returns false.
            Assert.False(io.UpdateDescSheet(other, TestFeed.Load(TestFeed.Write(files))));
        }

        [Fact]
        public void ReadsOptionTablesAsJson()
        {
            string path = Path.Combine(TestFeed.NewFolder(), "基本データ管理.xlsx");
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var company = package.Workbook.Worksheets.Add("会社マスター");
                company.Cells[1, 1].Value = "会社コード";
                company.Cells[1, 2].Value = "開始日";
                company.Cells[2, 1].Value = "A1";
                // Read back as its formatted text, 2026/04/01, not as a date value.
                company.Cells[2, 2].Value = new DateTime(2026, 4, 1);
                company.Cells[2, 2].Style.Numberformat.Format = "yyyy/MM/dd";
                // A quote, a backslash and a newline in names and values must survive JSON
                // escaping.
                var quoted = package.Workbook.Worksheets.Add("引用\"符");
                quoted.Cells[1, 1].Value = "列\\名";
                quoted.Cells[2, 1].Value = "1行目\n\"2行目\"";
                package.Workbook.Worksheets.Add("駅マスタ").Cells[1, 1].Value = "駅";
                package.Workbook.Worksheets.Add("空のシート");
                package.Workbook.Worksheets.Add("見出しだけ").Cells[1, 1].Value = "列";
                package.Save();
            }

            var io = new OptionTableIO();
            io.ReadWorkbook(path);
            // Only the two sheets with a data row are listed; header-only and empty sheets are
            // not.
            Assert.Equal(new[] { "会社マスター", "引用\"符" }, io.Sheets());
            using (var json = System.Text.Json.JsonDocument.Parse(io.ReadSheet("引用\"符")))
            {
                Assert.Equal("引用\"符", json.RootElement.GetProperty("sheet_name").GetString());
                Assert.Equal("1行目\n\"2行目\"", json.RootElement.GetProperty("rows")[0].GetProperty("列\\名").GetString());
            }
            // Compact JSON, with keys in header order and one object per data row.
            Assert.Equal("{\"sheet_name\":\"会社マスター\",\"rows\":[{\"会社コード\":\"A1\",\"開始日\":\"2026/04/01\"}]}", io.ReadSheet("会社マスター"));
            // A header-only sheet still reads, with no rows.
            Assert.Equal("{\"sheet_name\":\"駅マスタ\",\"rows\":[]}", io.ReadSheet("駅マスタ"));

            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                package.Workbook.Worksheets["会社マスター"].DeleteRow(2);
                package.Save();
            }
            // Once 会社マスター has no data row, ReadWorkbook throws, unlike for the header-only 駅マスタ.
            Assert.Equal("基本データ管理の「会社マスター」シートが空です。本文を記載してください。", Assert.Throws<Exception>(() => io.ReadWorkbook(path)).Message);
        }
    }
}
