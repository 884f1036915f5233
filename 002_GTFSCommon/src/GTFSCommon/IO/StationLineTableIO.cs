/*
 * Builds, reads and updates a two-sheet Excel workbook that maps GTFS stop and route data to rows
 * a worker can edit: 駅対応表 holds stops and 路線対応表 holds routes. OutputStationLineTable writes a new
 * workbook from in-memory lists, and OpenStationTable and OpenLineTable read it back into
 * StationTable and LineTable items. UpdateStationLineTable backs the file up, reads both sheets,
 * compares them with GtfsDataRoot through StationTableLogic and LineTableLogic, and writes the
 * add, update and delete sets back through differenceReflect. Other entry points set the 不要 flag,
 * recompute the degree/minute/second columns, rewrite stop codes for the isBMW types, check tables
 * for direct mode, mark over-long names and fill 県コード. When reading, column positions are found
 * from the header text. A static isCancel flag is cleared by every constructor, set by Cancel, and
 * polled between steps and rows so that long runs stop early.
 */
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Logic;
using GTFSCommon.Util;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;
using OfficeOpenXml.Table;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;

namespace GTFSCommon.IO
{
    /// <summary>
    /// 駅／路線対応表I/Oクラス
    /// </summary>
    public class StationLineTableIO
    { 
        /// <summary>駅対応表カラム定義</summary>
        public static readonly ReadOnlyCollection<string> STATION_TABLE_COLUMNS =
            Array.AsReadOnly(new string[] {
                "外駅コード",
                "駅コード",
                "バス停名",
                "バス停読み",
                "第2読み",
                "ポールコード",
                "路線コード",
                "事_停留所コード",
                "事_停留所名",
                "事_緯度",
                "事_経度",
                "事_読み",
                "事_ポールコード",
                "事_ポール名称",
                "事_停留所名元",
                "事_緯度元",
                "事_経度元",
                "事_読み元",
                "事_停留所コード_加工前",
                "事_ポール名称元",
                "ポール名称",
                "県コード",
                "緯度_変更",
                "経度_変更",
                "度(緯)",
                "分(緯)",
                "秒(緯)",
                "小数(緯)",
                "度(経)",
                "分(経)",
                "秒(経)",
                "小数(経)",
                "山手線内",
                "環状線内",
                "電車特定",
                "近郊区間",
                "市内中心駅",
                "フリー区間1",
                "フリー区間2",
                "フリー区間3",
                "フリー区間4",
                "フリー区間5",
                "フリー区間6",
                "フリー区間7",
                "フリー区間8",
                "フリー区間9",
                "フリー区間10",
                "フリー区間11",
                "フリー区間12",
                "フリー区間13",
                "フリー区間14",
                "フリー区間15",
                "フリー区間16",
                "フリー区間17",
                "フリー区間18",
                "フリー区間19",
                "フリー区間20",
                "非表示",
                "廃止",
                "不要",
                "削除",
                "更新日"
            });

        /// <summary>駅対応表カラム定義（文字列）</summary>
        public static readonly ReadOnlyCollection<string> STATION_TABLE_STRING_COLUMNS =
            Array.AsReadOnly(new string[] {
                "バス停名",
                "事_停留所コード",
                "事_停留所名",
                "事_停留所名元",
                "事_ポールコード",
                "事_緯度",
                "事_経度",
                "事_停留所コード_加工前",
                "事_ポール名称",
                "事_ポール名称元",
            });

        /// <summary>路線対応表カラム定義</summary>
        public static readonly ReadOnlyCollection<string> LINE_TABLE_COLUMNS =
            Array.AsReadOnly(new string[] {
                "会社コード",
                "路線コード",
                "路線名",
                "向",
                "事_会社コード",
                "事_会社名",
                "事_系統コード",
                "事_系統名",
                "事_系統名元",
                "事_向",
                "停車パターン(停留所コード)",
                "停車パターン(停留所コード)元",
                "停車パターン",
                "停車パターン元",
                "停車パターン(ポールコード)",
                "停車パターン(ポールコード)元",
                "深夜",
                "路線色",
                "現金のみ",
                "備考1",
                "備考2",
                "廃止",
                "不要",
                "削除",
                "更新日",
                "便ID",
                "近郊区間",
                "グループNO"
            });

        /// <summary>路線対応表カラム定義（文字列）</summary>
        public static readonly ReadOnlyCollection<string> LINE_TABLE_STRING_COLUMNS =
            Array.AsReadOnly(new string[] {
                "事_会社コード",
                "事_会社名",
                "事_系統コード",
                "事_系統名",
                "事_系統名元",
                "事_向",
                "路線色",
            });

        /// <summary>テーブルヘッダ行数</summary>
        private const int HEADER_LINE_COUNT = 1;

        /// <summary>メインステータス</summary>
        private dynamic statusBar = null;

        /// <summary>キャンセル状態</summary>
        private static bool isCancel;

        /// <summary>ダイレクト対応有無</summary>
        private bool isDirect;

        /// <summary>
        /// GTFS data that the stop and route comparisons in UpdateStationLineTable and the
        /// base-code step of WriteStationTable read. The first constructor starts with an empty
        /// GTFSDataRoot and the second uses the caller's instance, so anything the caller loaded
        /// into it is visible to those comparisons.
        /// </summary>
        public GTFSDataRoot GtfsDataRoot { get; set; }

        /// <summary>連結文字列</summary>
        public string Separate { get; set; }

        /// <summary>短縮停留所コードDic</summary>
        public Dictionary<string, CompactStopId> CompactStopIdDic { get; set; }

        /// <summary>停留所IDモード</summary>
        public StopIdMode StopIdMode { get; set; }

        /// <summary>更新用の停留所リスト</summary>
        public List<StationTable> UpdatedStationTableList { get; set; }

        /// <summary>更新用の路線リスト</summary>
        public List<LineTable> UpdatedLineTableList { get; set; }

        /// <summary>ポールコード自動設定フラグ</summary>
        public bool IsPoleCodeAutoSet { get; set; }

        /// <summary>ポール名称自動設定フラグ</summary>
        public bool IsPoleNameCopy { get; set; }

        /// <summary>停留所読みを更新する停留所の停留所コードを格納したハッシュ</summary>
        public HashSet<string> UpdateYomiHash { get; set; }

        /// <summary>削除される路線のリスト</summary>
        public List<LineTable> DeleteLineTableList { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StationLineTableIO(object statusBar, bool isDirect)
        {
            // 初期化
            GtfsDataRoot = new GTFSDataRoot();
            this.statusBar = statusBar;
            Separate = "";
            // Starts empty. With an empty dictionary and an empty Separate, WriteStationTable
            // passes stopIdRenkeiFlag = false to AddBaseStopCode, so both must be set before an
            // update if stop IDs were shortened or joined.
            CompactStopIdDic = new Dictionary<string, CompactStopId>();
            IsPoleCodeAutoSet = false;
            IsPoleNameCopy = false;
            // isCancel is static, so constructing any instance clears a cancel request, including
            // one made while another instance is still running.
            isCancel = false;
            // isDirect chooses between "|" and "_" as the pattern separator and between the plain
            // and "###"-joined stop keys in UpdateStationTableDeleteFlg and SetDeleteFlg. It is
            // also passed to every StationTableLogic this class creates.
            this.isDirect = isDirect;
            UpdateYomiHash = new HashSet<string>();
            // Starts empty and is refilled by each UpdateStationLineTable call with the routes in
            // that run's delete set.
            DeleteLineTableList = new List<LineTable>();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StationLineTableIO(object statusBar, GTFSDataRoot gtfsDataRoot, bool isDirect)
        {
            // 初期化
            GtfsDataRoot = gtfsDataRoot;
            this.statusBar = statusBar;
            Separate = "";
            CompactStopIdDic = new Dictionary<string, CompactStopId>();
            IsPoleCodeAutoSet = false;
            IsPoleNameCopy = false;
            isCancel = false;
            this.isDirect = isDirect;
            UpdateYomiHash = new HashSet<string>();
            DeleteLineTableList = new List<LineTable>();
        }

        #region Excel出力

        /// <summary>
        /// 駅/路線対応表の出力
        /// </summary>
        /// <param name="stationTableList">停留所対応表リスト</param>
        /// <param name="lineTableList">路線対応表リスト</param>
        /// <param name="path">保存するファイルのパス</param>
        public void OutputStationLineTable(List<StationTable> stationTableList, List<LineTable> lineTableList, string path, Dictionary<string, int> latLonDic)
        {
            // Writes a new workbook at path in a fixed order. The station sheet is filled,
            // coloured, given the 削除 formula, font and header comments, then the line sheet gets
            // the same treatment, and a single Save runs at the end. latLonDic maps 事_停留所コード to
            // the number written into 県コード. keyAry is reused for each colour key.
            string[] keyAry = null;

            // 既存ファイル削除
            if (File.Exists(path))
            {
                // The old file is removed first so that ExcelPackage starts from an empty workbook
                // instead of opening the old one. If a later step throws or is cancelled, the old
                // file is already gone.
                File.Delete(path);
            }

            // Excel対応表作成
            FileInfo excelFile = new FileInfo(path);
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                // Any failure below is rethrown with a message saying that creating the tables
                // failed. The original exception is kept as the inner exception.
                try
                {
                    // 駅対応表の作成
                    ExcelWorksheet stationSheet = excelPackage.Workbook.Worksheets.Add("駅対応表");
                    // 変更を行った箇所を判断するためのキーと赤色にするかのフラグのディクショナリー
                    Dictionary<string, string> colorPos = new Dictionary<string, string>();
                    // colorPos is filled with "row_column" keys for cells whose latitude,
                    // longitude or DMS values failed the checks in GetStationTableSheet. The
                    // colouring itself is applied below, after the whole sheet has been written.
                    GetStationTableSheet(stationTableList, stationSheet, latLonDic, ref colorPos);
                    // On cancel the method returns before Save, so no workbook is written to path
                    // even though the old file has already been deleted.
                    if (isCancel)
                    {
                        //からexcelを作成したままなのでの消し方を知らない為に何もしない
                        return;
                    }

                    // Every data cell from row 2 to the last used row and column first gets the
                    // COLOR_INDEX_NEW fill. The red fills below must come after this step or the
                    // new fill would cover them.
                    ExcelRange rng = stationSheet.Cells[2, 1, stationSheet.Dimension.End.Row, stationSheet.Dimension.End.Column];

                    rng.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    rng.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_NEW);

                    // 変更を行った箇所を判断するためのキーと赤色にするかのフラグのディクショナリー
                    foreach (KeyValuePair<string, string> pair in colorPos)
                    {
                        // A key such as "6_10" splits into sheet row 6 and column 10, which is
                        // 事_緯度 in the fixed column order. Keys that do not split into exactly two
                        // integers are skipped.
                        keyAry = pair.Key.Split('_');
                        if (keyAry.Length != 2)
                        {
                            continue;
                        }

                        int row;
                        if (!int.TryParse(keyAry[0], out row))
                        {
                            continue;
                        }
                        int column;
                        if (!int.TryParse(keyAry[1], out column))
                        {
                            continue;
                        }
                        rng = stationSheet.Cells[row, column];
                        // Only the value "Red" colours a cell, and GetStationTableSheet records no
                        // other value.
                        if (pair.Value == "Red")
                        {
                            rng.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            rng.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);
                        }
                    }

                    // 「削除」カラム
                    int outsideIdxHaishi = STATION_TABLE_COLUMNS.IndexOf("廃止");
                    int outsideIdxFuyou = STATION_TABLE_COLUMNS.IndexOf("不要");
                    int outsideIdxDelete = STATION_TABLE_COLUMNS.IndexOf("削除");
                    // The formula is written in R1C1 form, with offsets relative to the 削除 column.
                    // In STATION_TABLE_COLUMNS, 廃止, 不要 and 削除 are indexes 58, 59 and 60. That
                    // gives "=IF(OR(RC[-2]=1,RC[-1]=1),1,0)", which yields 1 when either flag cell
                    // to its left holds 1.
                    string f = string.Format("=IF(OR(RC[{0}]=1,RC[{1}]=1),1,0)",
                                                (outsideIdxHaishi - outsideIdxDelete).ToString(),
                                                (outsideIdxFuyou - outsideIdxDelete).ToString());
                    // lastRow is the item count plus the one header row, so the formula fills
                    // exactly the rows written. 削除 is column 61, its zero-based index plus one.
                    int lastRow = stationTableList.Count + HEADER_LINE_COUNT;
                    int outsideIdx = STATION_TABLE_COLUMNS.IndexOf("削除") + 1;
                    stationSheet.Cells[HEADER_LINE_COUNT + 1, outsideIdx, lastRow, outsideIdx].FormulaR1C1 = f;

                    // フォント設定
                    stationSheet.Cells.Style.Font.Name = "游ゴシック";
                    stationSheet.Cells.Style.Font.Size = 11;

                    // コメント追加
                    Dictionary<string, int> headerDic = new Dictionary<string, int>();
                    // headerDic maps each header to its 1-based column, the same shape that
                    // WriteStationTable builds from an existing sheet and that
                    // SetCommentForStation expects.
                    for (int i = 0; i < STATION_TABLE_COLUMNS.Count; i++)
                    {
                        headerDic.Add(STATION_TABLE_COLUMNS[i], i + 1);
                    }
                    SetCommentForStation(stationSheet, headerDic);

                    // 路線対応表の作成
                    ExcelWorksheet lineSheet = excelPackage.Workbook.Worksheets.Add("路線対応表");
                    // The line sheet follows the same sequence without a red-cell pass, because
                    // GetLineTableSheet records no colour positions.
                    GetLineTableSheet(lineTableList, lineSheet);
                    if (isCancel)
                    {
                        //からexcelを作成したままなのでの消し方を知らないためになにもしない
                        return;
                    }

                    // Every line data cell gets the new fill, as on the station sheet.
                    rng = lineSheet.Cells[2, 1, lineSheet.Dimension.End.Row, lineSheet.Dimension.End.Column];

                    rng.Style.Fill.PatternType = ExcelFillStyle.Solid;
                    rng.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_NEW);

                    // 「削除」カラム
                    outsideIdxHaishi = LINE_TABLE_COLUMNS.IndexOf("廃止");
                    outsideIdxFuyou = LINE_TABLE_COLUMNS.IndexOf("不要");
                    outsideIdxDelete = LINE_TABLE_COLUMNS.IndexOf("削除");
                    // In LINE_TABLE_COLUMNS, 廃止, 不要 and 削除 are indexes 21, 22 and 23, so the
                    // offsets are again -2 and -1 and 削除 is column 24.
                    f = string.Format("=IF(OR(RC[{0}]=1,RC[{1}]=1),1,0)",
                                                (outsideIdxHaishi - outsideIdxDelete).ToString(),
                                                (outsideIdxFuyou - outsideIdxDelete).ToString());
                    lastRow = lineTableList.Count + HEADER_LINE_COUNT;
                    outsideIdx = LINE_TABLE_COLUMNS.IndexOf("削除") + 1;
                    lineSheet.Cells[HEADER_LINE_COUNT + 1, outsideIdx, lastRow, outsideIdx].FormulaR1C1 = f;

                    // フォント設定
                    lineSheet.Cells.Style.Font.Name = "游ゴシック";
                    lineSheet.Cells.Style.Font.Size = 11;

                    // コメント追加
                    headerDic.Clear();
                    // headerDic is cleared and refilled because the line sheet has a different
                    // column order and its own header set.
                    for (int i = 0; i < LINE_TABLE_COLUMNS.Count; i++)
                    {
                        headerDic.Add(LINE_TABLE_COLUMNS[i], i + 1);
                    }
                    SetCommentForLine(lineSheet, headerDic);

                    // 保存
                    excelPackage.Save();
                }
                catch (Exception e)
                {
                    throw new Exception("駅／路線対応表の新規作成に失敗しました。\n" + e.Message, e);
                }
            }
        }

        
        /// <summary>
        /// 駅対応表シートの作成処理
        /// </summary>
        /// <param name="stationTableList">駅対応表リスト</param>
        /// <param name="sheet">シート</param>
        /// <param name="latLonDic">外駅コード一覧の緯度・経度を格納したディクショナリー</param>
        public void GetStationTableSheet(List<StationTable> stationTableList, ExcelWorksheet sheet, Dictionary<string, int> latLonDic, ref Dictionary<string, string> colorPos)
        {
            // Writes the header row from STATION_TABLE_COLUMNS and one data row per item, at list
            // index plus two. Each column is found by IndexOf plus one. Only tool-side columns and
            // a few defaults are filled; worker columns such as 駅コード and バス停名 stay empty. When
            // isCancel is set, the method returns with the sheet partly filled.
            CoordinateUtil cu = new CoordinateUtil();

            // 1行目にヘッダ追加
            for (int idx = 0; idx < STATION_TABLE_COLUMNS.Count; idx++)
            {
                sheet.Cells[HEADER_LINE_COUNT, idx + 1].Value = STATION_TABLE_COLUMNS[idx];
            }

            // One timestamp is taken before the loop, so every row gets the same 更新日 text,
            // formatted as year, month and day separated by dots.
            DateTime nowDate = DateTime.Now;
            // 2行目以降にデータ追加
            for (int row = 0; row < stationTableList.Count; row++)
            {
                if (isCancel)
                {
                    return;
                }
                // The "@" text format is set before each value, so Excel keeps codes, names and
                // coordinates as text, also when a worker edits them later.
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_停留所コード") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_停留所コード") + 1].Value = stationTableList[row].stopCode;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_ポールコード") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_ポールコード") + 1].Value = stationTableList[row].stopPoleCode;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_停留所名") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_停留所名") + 1].Value = stationTableList[row].stopName;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_緯度") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_緯度") + 1].Value = stationTableList[row].LatitudeReceived;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_経度") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_経度") + 1].Value = stationTableList[row].LongitudeReceived;
                double a;
                // A latitude is flagged red when it does not parse as a double or is exactly the
                // text "0". A value such as "0.0" parses and does not match that text, so it is
                // not flagged here.
                if (!double.TryParse(stationTableList[row].LatitudeReceived, out a) || stationTableList[row].LatitudeReceived == "0")
                {
                    // Key example: the item at list index 4 is on sheet row 6, and 事_緯度 is column
                    // 10, so the key is "6_10".
                    colorPos.Add(string.Format("{0}_{1}", row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_緯度") + 1), "Red");
                }
                if (!double.TryParse(stationTableList[row].LongitudeReceived, out a) || stationTableList[row].LongitudeReceived == "0")
                {
                    colorPos.Add(string.Format("{0}_{1}", row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_経度") + 1), "Red");
                }
                // 県コード is filled only for stop codes present in latLonDic, using the integer
                // stored there. Other rows leave it blank, to be filled by the worker or by
                // WriteKenCode.
                if (latLonDic.ContainsKey(stationTableList[row].stopCode))
                {
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("県コード") + 1].Value = latLonDic[stationTableList[row].stopCode];
                }
                // 廃止フラグを0で埋める
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("廃止") + 1].Value = 0;
                // 更新日を更新
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("更新日") + 1].Value = nowDate.ToString("yyyy.MM.dd");
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_読み") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_読み") + 1].Value = stationTableList[row].stopYomi;
                // 事_停留所コード_加工前 is written only when StopIdMode is not PREFIX_CODE. In PREFIX_CODE
                // mode that column stays empty on a new sheet.
                if (StopIdMode != StopIdMode.PREFIX_CODE)
                {
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_停留所コード_加工前") + 1].Style.Numberformat.Format = "@";
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_停留所コード_加工前") + 1].Value = stationTableList[row].BaseCorpStopCode;
                }
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_ポール名称") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("事_ポール名称") + 1].Value = stationTableList[row].PlatformCode;
                // With IsPoleNameCopy, the worker column ポール名称 is pre-filled from the same
                // PlatformCode that went into 事_ポール名称.
                if (IsPoleNameCopy)
                {
                    if (stationTableList[row].PlatformCode != "") // 取込データにPlatformCode要素がある場合のみ
                    {
                        sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("ポール名称") + 1].Style.Numberformat.Format = "@";
                        sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("ポール名称") + 1].Value = stationTableList[row].PlatformCode;
                    }
                }
                // Every row written here starts with 非表示 set to 1.
                sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("非表示") + 1].Value = 1;

                // 度分秒
                double lon, lat;
                // The TryParse results are not checked: a value that failed the checks above
                // becomes 0 and still goes through the conversion. Degrees are turned into
                // milliseconds, passed to CoordinateUtil.ToJapanGeodesy with longitude as X and
                // latitude as Y, and the result is turned back into degrees before DegreeToDms
                // splits it.
                double.TryParse(stationTableList[row].LongitudeReceived, out lon);
                double.TryParse(stationTableList[row].LatitudeReceived, out lat);
                Point pTokyo = CoordinateUtil.ToJapanGeodesy(
                    CoordinateUtil.DegreeToMillisecond(lon),
                    CoordinateUtil.DegreeToMillisecond(lat)
                );
                int[] dmsLon = CoordinateUtil.DegreeToDms(CoordinateUtil.MillisecondToDegree(pTokyo.X));
                int[] dmsLat = CoordinateUtil.DegreeToDms(CoordinateUtil.MillisecondToDegree(pTokyo.Y));
                // Each array is read as degrees, minutes, seconds and fraction at indexes 0 to 3.
                // If either array has fewer than four elements, all eight cells are written as 0
                // and flagged red.
                if (dmsLon.Length >= 4 && dmsLat.Length >= 4) // ゼロ除外
                {
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("度(緯)") + 1].Value = dmsLat[0];
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("分(緯)") + 1].Value = dmsLat[1];
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("秒(緯)") + 1].Value = dmsLat[2];
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("小数(緯)") + 1].Value = dmsLat[3];
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("度(経)") + 1].Value = dmsLon[0];
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("分(経)") + 1].Value = dmsLon[1];
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("秒(経)") + 1].Value = dmsLon[2];
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("小数(経)") + 1].Value = dmsLon[3];
                }
                else
                {
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("度(緯)") + 1].Value = 0;
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("分(緯)") + 1].Value = 0;
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("秒(緯)") + 1].Value = 0;
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("小数(緯)") + 1].Value = 0;
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("度(経)") + 1].Value = 0;
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("分(経)") + 1].Value = 0;
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("秒(経)") + 1].Value = 0;
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("小数(経)") + 1].Value = 0;

                    // The eight keys use eight distinct columns of the same row, and each row
                    // index is used once, so colorPos.Add never meets a duplicate key.
                    colorPos.Add(string.Format("{0}_{1}", row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("度(緯)") + 1), "Red");
                    colorPos.Add(string.Format("{0}_{1}", row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("分(緯)") + 1), "Red");
                    colorPos.Add(string.Format("{0}_{1}", row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("秒(緯)") + 1), "Red");
                    colorPos.Add(string.Format("{0}_{1}", row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("小数(緯)") + 1), "Red");
                    colorPos.Add(string.Format("{0}_{1}", row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("度(経)") + 1), "Red");
                    colorPos.Add(string.Format("{0}_{1}", row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("分(経)") + 1), "Red");
                    colorPos.Add(string.Format("{0}_{1}", row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("秒(経)") + 1), "Red");
                    colorPos.Add(string.Format("{0}_{1}", row + HEADER_LINE_COUNT + 1, STATION_TABLE_COLUMNS.IndexOf("小数(経)") + 1), "Red");
                }

            }
        }

        /// <summary>
        /// 路線対応表シートの作成処理
        /// </summary>
        /// <param name="lineTableList">路線対応表リスト</param>
        /// <param name="sheet">シート</param>
        public void GetLineTableSheet(List<LineTable> lineTableList, ExcelWorksheet sheet)
        {
            // 1行目にヘッダ追加
            for (int idx = 0; idx < LINE_TABLE_COLUMNS.Count; idx++)
            {
                // Writes the header from LINE_TABLE_COLUMNS and one row per LineTable at list
                // index plus two. Company, route-system and direction fields and the stop-code
                // pattern get the text format. The name and pole patterns are written without it.
                // Nothing is coloured here, and isCancel ends the loop early.
                sheet.Cells[HEADER_LINE_COUNT, idx + 1].Value = LINE_TABLE_COLUMNS[idx];
            }

            // As on the station sheet, one timestamp is shared by all rows.
            DateTime nowDate = DateTime.Now;
            // 2行目以降にデータ追加
            for (int row = 0; row < lineTableList.Count; row++)
            {
                if (isCancel)
                {
                    return;
                }
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("事_会社コード") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("事_会社コード") + 1].Value = lineTableList[row].CorpCodeReceived;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("事_会社名") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("事_会社名") + 1].Value = lineTableList[row].CorpNameReceived;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("事_系統コード") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("事_系統コード") + 1].Value = lineTableList[row].corpLineCode;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("事_系統名") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("事_系統名") + 1].Value = lineTableList[row].corpLineName;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("事_向") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("事_向") + 1].Value = lineTableList[row].corpLineDirection;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("停車パターン(停留所コード)") + 1].Style.Numberformat.Format = "@";
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("停車パターン(停留所コード)") + 1].Value = lineTableList[row].stopPatternCode;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("停車パターン") + 1].Value = lineTableList[row].stopPatternName;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("停車パターン(ポールコード)") + 1].Value = lineTableList[row].StopPatternPole;
                // The text format is applied to 路線色 only when a colour is present. The value
                // itself, possibly empty, is always written.
                if (lineTableList[row].LineColor != "")
                {
                    sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("路線色") + 1].Style.Numberformat.Format = "@";
                }
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("路線色") + 1].Value = lineTableList[row].LineColor;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("備考1") + 1].Value = lineTableList[row].note1;
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("備考2") + 1].Value = lineTableList[row].note2;
                // 廃止フラグを0で埋める
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("廃止") + 1].Value = 0;
                // 更新日を更新
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("更新日") + 1].Value = nowDate.ToString("yyyy.MM.dd");
                // Trip IDs are joined with "|", so ["t1","t2"] becomes "t1|t2". OpenLineTable
                // splits on the same character to rebuild TripIDList.
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("便ID") + 1].Value =
                    String.Join("|", lineTableList[row].TripIDList);
                sheet.Cells[row + HEADER_LINE_COUNT + 1, LINE_TABLE_COLUMNS.IndexOf("グループNO") + 1].Value =
                    lineTableList[row].GroupNo;
            }
        }

        #endregion

        #region Excel取込

        /// <summary>
        /// 駅対応表の取込
        /// </summary>
        /// <param name="path">取り込みファイルのパス</param>
        /// <param name="keyType">キー種別</param>
        /// <returns>駅対応表リスト</returns>
        public List<StationTable> OpenStationTable(string path, string keyType)
        {
            // Reads 駅対応表 into StationTable items in row order. Columns are found by header text,
            // so their order in the file may differ from STATION_TABLE_COLUMNS. Optional columns
            // are read only when their header exists. If isCancel is set, the rows read so far are
            // returned.
            List<StationTable> table = new List<StationTable>();

            // In this method, logic is used only for the header check.
            StationTableLogic logic = new StationTableLogic(keyType, statusBar, isDirect);


            // Excel停留所対応表取込
            FileInfo excelFile = new FileInfo(path);
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                // 駅対応表シートの取り込み
                ExcelWorksheet stationSheet = null;
                try
                {
                    // A missing sheet can show up as an exception or as null. Both cases produce
                    // the same "sheet not found" message.
                    stationSheet = excelPackage.Workbook.Worksheets["駅対応表"];
                }
                catch (Exception e)
                {
                    throw new Exception("駅対応表シートが見つかりませんでした。\n" + e.Message, e);
                }
                if (stationSheet == null)
                {
                    throw new Exception("駅対応表シートが見つかりませんでした。");
                }

                // 1行目のヘッダ項目を取込
                List<string> headerList = new List<string>();
                // Every header cell in the used range must hold text; a blank header throws with
                // its column number. Position i in headerList is used below as column i + 1.
                for (int col = stationSheet.Dimension.Start.Column; col <= stationSheet.Dimension.End.Column; ++col)
                {
                    string headerValue = ExcelUtil.GetValue(stationSheet.Cells[HEADER_LINE_COUNT, col]);
                    if (headerValue == "")
                    {
                        throw new Exception(string.Format("駅対応表の{0}列目の列名が空です。", col));
                    }

                    headerList.Add(headerValue);
                }
                // ヘッダ項目チェック
                List<string> lackHeaderList = logic.CheckStationTableHeader(headerList);
                // lackHeaderList holds the required headers that the file lacks. Any entry aborts
                // the read with all missing names joined by commas.
                if (lackHeaderList.Count > 0)
                {
                    throw new Exception(string.Format("駅対応表の列が不足しています：{0}", string.Join(", ", lackHeaderList)));
                }

                // 2行目以降のデータ行を取込
                int lastRow = stationSheet.Dimension.End.Row;
                // Scans upward for the last row whose 事_停留所コード is non-empty, so trailing rows that
                // hold only other cells, such as the 削除 formula, are not read. Rows with a blank
                // code above that row are still read. If no row has a code, lastRow stays at the
                // sheet's last row.
                for (int row = stationSheet.Dimension.End.Row; row >= HEADER_LINE_COUNT + 1; row--)
                {
                    if (ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf("事_停留所コード") + 1]) != "")
                    {
                        lastRow = row;
                        break;
                    }
                }
                for (int row = HEADER_LINE_COUNT + 1; row <= lastRow; row++)
                {
                    if (isCancel)
                    {
                        // A cancel returns the rows read so far, not an empty list.
                        // UpdateStationLineTable checks isCancel itself before using them.
                        return table;
                    }
                    StationTable item = new StationTable();
                    // str names the column currently being read, so a failure reports both the row
                    // and the column.
                    string str = "";
                    try
                    {
                        str = "外駅コード";
                        item.OuterCodeKnb = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "駅コード";
                        item.stationCode = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "バス停名";
                        // Apostrophes are stripped from バス停名, バス停読み, the stop code, stop names and
                        // coordinates. 事_読み, the pole codes and the flags are read as they are.
                        item.stationName = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "バス停読み";
                        item.StationYomi = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "ポールコード";
                        item.poleCode = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "事_停留所コード";
                        item.stopCode = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "事_停留所名";
                        item.stopName = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "事_緯度";
                        item.LatitudeReceived = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "事_経度";
                        item.LongitudeReceived = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "事_読み";
                        item.stopYomi = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "事_ポールコード";
                        item.stopPoleCode = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "事_停留所名元";
                        item.stopNameBefore = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "事_緯度元";
                        item.LatitudeReceivedOld = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "事_経度元";
                        item.LongitudeReceivedOld = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "事_読み元";
                        item.stopYomiBefore = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "廃止";
                        // The flags are kept as text, and later tests compare them with "1".
                        item.deleteFlg = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "不要";
                        item.UnnecessaryFlg = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "更新日";
                        item.updateDate = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        // 緯度_変更 and 経度_変更 are optional. When they are absent, LatitudeKNB and
                        // LongitudeKNB keep the values of a new StationTable.
                        str = "緯度_変更";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.LatitudeKNB = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "経度_変更";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.LongitudeKNB = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        // Each DMS part is stored only if it parses as an integer. A blank or
                        // non-numeric cell leaves that element of LatitudeDms or LongitudeDms
                        // unchanged.
                        str = "度(緯)";
                        if (headerList.IndexOf(str) > -1)
                        {
                            int val;
                            if (int.TryParse(ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]), out val))
                            {
                                item.LatitudeDms[0] = val;
                            }
                        }
                        str = "分(緯)";
                        if (headerList.IndexOf(str) > -1)
                        {
                            int val;
                            if (int.TryParse(ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]), out val))
                            {
                                item.LatitudeDms[1] = val;
                            }
                        }
                        str = "秒(緯)";
                        if (headerList.IndexOf(str) > -1)
                        {
                            int val;
                            if (int.TryParse(ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]), out val))
                            {
                                item.LatitudeDms[2] = val;
                            }
                        }
                        str = "小数(緯)";
                        if (headerList.IndexOf(str) > -1)
                        {
                            int val;
                            if (int.TryParse(ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]), out val))
                            {
                                item.LatitudeDms[3] = val;
                            }
                        }
                        str = "度(経)";
                        if (headerList.IndexOf(str) > -1)
                        {
                            int val;
                            if (int.TryParse(ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]), out val))
                            {
                                item.LongitudeDms[0] = val;
                            }
                        }
                        str = "分(経)";
                        if (headerList.IndexOf(str) > -1)
                        {
                            int val;
                            if (int.TryParse(ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]), out val))
                            {
                                item.LongitudeDms[1] = val;
                            }
                        }
                        str = "秒(経)";
                        if (headerList.IndexOf(str) > -1)
                        {
                            int val;
                            if (int.TryParse(ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]), out val))
                            {
                                item.LongitudeDms[2] = val;
                            }
                        }
                        str = "小数(経)";
                        if (headerList.IndexOf(str) > -1)
                        {
                            int val;
                            if (int.TryParse(ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]), out val))
                            {
                                item.LongitudeDms[3] = val;
                            }
                        }
                        str = "事_停留所コード_加工前";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.BaseCorpStopCode = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "事_ポール名称";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.PlatformCode = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "ポール名称";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.PoleName = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "県コード";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.PrefectureCode = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }

                        #region 山手線内/電車特定/フリー区間
                        str = "山手線内";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.YamateSennai = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "環状線内";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.KanjoSennai = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "電車特定";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.DenshaTokutei = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "近郊区間";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.KinkoKukan = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "市内中心駅";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.ShinaiChushinEki = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        // Reads フリー区間1 to フリー区間20 into FreeAreas[0] to FreeAreas[19], skipping any
                        // of these columns the file lacks.
                        for (int n = 0; n < 20; n++)
                        {
                            str = "フリー区間" + (n + 1);
                            if (headerList.IndexOf(str) > -1)
                            {
                                item.FreeAreas[n] = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                            }
                        }
                        #endregion

                        str = "削除";
                        // DeleteOrUnnecessaryFlg is 1 when 廃止 or 不要 holds "1". A 削除 cell reading
                        // "1" can also set it to 1 but never resets it to 0. For example, 廃止 "0"
                        // with 不要 "1" gives 1 whatever 削除 shows.
                        if (item.deleteFlg == "1" || item.UnnecessaryFlg == "1")
                        {
                            item.DeleteOrUnnecessaryFlg = 1;
                        }
                        else
                        {
                            item.DeleteOrUnnecessaryFlg = 0;
                        }

                        if (headerList.IndexOf(str) > -1)
                        {
                            if (ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]) == "1")
                            {
                                item.DeleteOrUnnecessaryFlg = 1;
                            }
                        }
                        str = "路線コード";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.SpecificLineCode = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "第2読み";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.StationYomi2nd = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "非表示";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.PoleDeleteFlg = ExcelUtil.GetValue(stationSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                    }
                    catch (Exception e)
                    {
                        // Wraps any failure with the row number and the last column name assigned
                        // to str.
                        throw new Exception("行数：" + row + "、対象列：" + str + "、エラー：" + e.Message, e);
                    }

                    // Items are added in sheet row order, including rows whose stop code is blank.
                    table.Add(item);
                }
            }
            return table;
        }

        /// <summary>
        /// 路線対応表の取込
        /// </summary>
        /// <param name="path">取り込みファイルのパス</param>
        /// <param name="keyType">キー種別</param>
        /// <param name="deleteStopIdHash">休止停留所を含める停留所コードハッシュ</param>
        /// <returns>路線対応表リスト</returns>
        public List<LineTable> OpenLineTable(string path, string keyType, HashSet<string> deleteStopIdHash)
        {
            // Reads 路線対応表 the same way OpenStationTable reads the station sheet. When
            // deleteStopIdHash is non-empty, each row's stop-code pattern loses those codes, and
            // its name pattern loses the entries at the same positions, so both patterns stay
            // aligned.
            List<LineTable> table = new List<LineTable>();

            LineTableLogic logic = new LineTableLogic(keyType, statusBar);


            // Excel停留所対応表取込
            FileInfo excelFile = new FileInfo(path);
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                // 路線対応表シートの取り込み
                ExcelWorksheet lineSheet = null;
                try
                {
                    lineSheet = excelPackage.Workbook.Worksheets["路線対応表"];
                }
                catch (Exception e)
                {
                    throw new Exception("路線対応表シートが見つかりませんでした。\n" + e.Message, e);
                }
                if (lineSheet == null)
                {
                    throw new Exception("路線対応表シートが見つかりませんでした。");
                }

                // 1行目のヘッダ項目を取込
                List<string> headerList = new List<string>();
                for (int col = lineSheet.Dimension.Start.Column; col <= lineSheet.Dimension.End.Column; ++col)
                {
                    string headerValue = ExcelUtil.GetValue(lineSheet.Cells[HEADER_LINE_COUNT, col]);
                    if (headerValue == "")
                    {
                        throw new Exception(string.Format("路線対応表の{0}列目の列名が空です。", col));
                    }

                    headerList.Add(headerValue);
                }

                // ヘッダ項目チェック
                List<string> lackHeaderList = logic.CheckLineTableHeader(headerList);
                if (lackHeaderList.Count > 0)
                {
                    throw new Exception(string.Format("路線対応表の列が不足しています：{0}", string.Join(", ", lackHeaderList)));
                }

                // 2行目以降のデータ行を取込
                int lastRow = lineSheet.Dimension.End.Row;
                // The last row read is the last one with a non-empty 事_系統コード; rows below it are
                // ignored.
                for (int row = lineSheet.Dimension.End.Row; row >= HEADER_LINE_COUNT + 1; row--)
                {
                    if (ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf("事_系統コード") + 1]) != "")
                    {
                        lastRow = row;
                        break;
                    }
                }
                for (int row = HEADER_LINE_COUNT + 1; row <= lastRow; row++)
                {
                    if (isCancel)
                    {
                        return table;
                    }
                    LineTable item = new LineTable();
                    string str = "";
                    try
                    {
                        str = "会社コード";
                        // These first columns are read without a presence check and rely on the
                        // header check above having passed.
                        item.corpCode = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "路線コード";
                        item.lineCode = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "路線名";
                        item.lineName = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "向";
                        item.lineDirection = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "事_会社コード";
                        item.CorpCodeReceived = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "事_会社名";
                        item.CorpNameReceived = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "事_系統コード";
                        item.corpLineCode = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "事_系統名";
                        item.corpLineName = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "事_系統名元";
                        item.corpLineNameBefore = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "事_向";
                        item.corpLineDirection = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]).Replace("'", "");
                        str = "停車パターン(停留所コード)";
                        item.stopPatternCode = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        // targetIdxList is created anew for each row, so positions removed from
                        // one row's code pattern are never applied to another row's names.
                        List<int> targetIdxList = new List<int>();
                        if (deleteStopIdHash.Count > 0) // 休止停留所を入れたか＝TRUE
                        {
                            (item.stopPatternCode, targetIdxList) = EditStopPatternCode(item.stopPatternCode, deleteStopIdHash);
                        }
                        str = "停車パターン(停留所コード)元";
                        item.StopPatternCodeBefore = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "停車パターン";
                        item.stopPatternName = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        // The name pattern is edited with the positions removed from the code
                        // pattern. For code "A|B|C" with B in the hash, the code becomes "A|C"
                        // with position 1 removed, and the name "X|Y|Z" becomes "X|Z".
                        if (targetIdxList.Count > 0)
                        {
                            item.stopPatternName = EditStopPatternName(item.stopPatternName, targetIdxList);
                        }
                        str = "停車パターン元";
                        item.stopPatternNameBefore = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "停車パターン(ポールコード)";
                        item.StopPatternPole = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "停車パターン(ポールコード)元";
                        item.StopPatternPoleBefore = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "深夜";
                        item.midnightFlg = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "廃止";
                        item.deleteFlg = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "不要";
                        item.UnnecessaryFlg = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "更新日";
                        item.updateDate = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "備考1";
                        item.note1 = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "備考2";
                        item.note2 = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        str = "便ID";
                        // TripIDList is replaced only when the 便ID column exists. A value
                        // containing "|" is split, so "a|b" gives two IDs. A single non-empty
                        // value becomes a one-element list, and an empty cell gives an empty list.
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.TripIDList = new List<string>();
                            string idStrs = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                            if (idStrs.IndexOf("|") > -1)
                            {
                                item.TripIDList = idStrs.Split('|').ToList();
                            }
                            else if (idStrs != "")
                            {
                                item.TripIDList.Add(idStrs);
                            }
                        }
                        str = "グループNO";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.GroupNo = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "近郊区間";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.KinkoKukan = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "現金のみ";
                        if (headerList.IndexOf(str) > -1)
                        {
                            item.CashOnly = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                        }
                        str = "削除";
                        // Same rule as on the station sheet: 廃止 or 不要 equal to "1", or a 削除 cell
                        // reading "1", gives 1.
                        if (item.deleteFlg == "1" || item.UnnecessaryFlg == "1")
                        {
                            item.DeleteOrUnnecessaryFlg = 1;
                        }
                        else
                        {
                            item.DeleteOrUnnecessaryFlg = 0;
                        }

                        if (headerList.IndexOf(str) > -1)
                        {
                            if (ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]) == "1")
                            {
                                item.DeleteOrUnnecessaryFlg = 1;
                            }
                        }

                        str = "路線色";
                        item.LineColor = ExcelUtil.GetValue(lineSheet.Cells[row, headerList.IndexOf(str) + 1]);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("行数：" + row + "、対象列：" + str + "、エラー：" + e.Message, e);
                    }

                    table.Add(item);
                }
            }
            return table;
        }
        #endregion

        #region 対応表新旧差分更新

        /// <summary>
        /// 駅／路線対応表の新旧差分更新
        /// </summary>
        /// <param name="path">駅／路線対応表ファイルパス</param>
        /// <param name="keyType">キー種別</param>
        /// <param name="isBMW">挙動フラグ</param>
        /// <param name="isMieruka">見える化用出力フラグ</param>
        /// <param name="routeIdForTripIdDic">見える化用系統ID出力用ディクショナリ</param>
        /// <param name="defaultLineColor">デフォルト路線色</param>
        public void UpdateStationLineTable(string path, string keyType,
                                           bool isBMW,
                                           bool isMieruka,
                                           Dictionary<string, Route> routeIdForTripIdDic,
                                           string defaultLineColor)
        {
            // Backup
            FileManage fm = new FileManage();
            // Runs a fixed sequence. It backs up the file, reads both sheets and rejects duplicate
            // keys. It then computes the stop differences and the route differences against
            // GtfsDataRoot and records the deleted routes. Finally it writes all differences with
            // one save and, when isMieruka is set, writes route IDs. Each step's failure is
            // wrapped with a message naming that step. A cancel between steps returns before
            // differenceReflect, so no differences are written.
            StationTableLogic stationLogic = new StationTableLogic(keyType, statusBar, isDirect);
            LineTableLogic lineLogic = new LineTableLogic(keyType, statusBar);
            try
            {
                // The backup comes first. If it fails, the update stops before the file is read.
                fm.BackupStationLineTable(path);
            }
            catch (Exception e)
            {
                throw new Exception("駅／路線対応表のバックアップに失敗しました。\n" + e.Message, e);
            }

            // 駅対応表読込み
            List<StationTable> stationTableList = new List<StationTable>();
            try
            {
                stationTableList = OpenStationTable(path, keyType);
            }
            catch (Exception e)
            {
                throw new Exception("駅対応表の読み込みに失敗しました。\n" + e.Message, e);
            }
            if (isCancel)
            {
                return;
            }

            // 路線対応表読込み
            List<LineTable> lineTableList = new List<LineTable>();
            try
            {
                // An empty hash means no stops are removed from the stop patterns during this
                // read.
                lineTableList = OpenLineTable(path, keyType, new HashSet<string>());
            }
            catch (Exception e)
            {
                throw new Exception("路線対応表の読み込みに失敗しました。\n" + e.Message, e);
            }
            if (isCancel)
            {
                return;
            }


            // エラーチェック
            string errorMsg = "";
            // 重複キーエラー
            errorMsg = stationLogic.CheckDuplicationKey(stationTableList);
            // Duplicate keys stop the update with the logic's own message, before any comparison
            // runs.
            if (errorMsg != "")
            {
                throw new Exception(errorMsg);
            }
            errorMsg = lineLogic.CheckDuplicationKey(lineTableList);
            if (errorMsg != "")
            {
                throw new Exception(errorMsg);
            }

            // 停留所の比較
            List<StationTable> addStopList = new List<StationTable>(); // 停留所追加リスト
            Dictionary<string, StationTable> updateStopList = new Dictionary<string, StationTable>(); // 停留所更新リスト
            Dictionary<string, StationTable> deleteStopList = new Dictionary<string, StationTable>(); // 停留所削除リスト
            try
            {
                // Every comparison takes GtfsDataRoot, CompactStopIdDic and StopIdMode, so these
                // properties must be set before the call.
                addStopList = stationLogic.GetAddStopList(GtfsDataRoot, stationTableList, CompactStopIdDic, StopIdMode);
                if (isCancel)
                {
                    return;
                }

                updateStopList = stationLogic.GetUpdateStopList(GtfsDataRoot, stationTableList, CompactStopIdDic, StopIdMode);
                // UpdateYomiHash is replaced by the set held by stationLogic right after
                // GetUpdateStopList has run.
                UpdateYomiHash = stationLogic.UpdateYomiHash;
                if (isCancel)
                {
                    return;
                }

                deleteStopList = stationLogic.GetDeleteStopList(GtfsDataRoot, stationTableList, CompactStopIdDic, StopIdMode);
                if (isCancel)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                throw new Exception("駅対応表の新旧比較作業中にエラーが発生しました。\n" + e.Message, e);
            }

            // 路線の比較
            List<LineTable> addRouteList = new List<LineTable>();
            Dictionary<string, LineTable> updateRouteList = new Dictionary<string, LineTable>();
            Dictionary<string, LineTable> deleteRouteList = new Dictionary<string, LineTable>();
            try
            {
                // isBMW, isMieruka and defaultLineColor are passed only to the route comparisons.
                // GetDeleteRouteList is the one route comparison that does not take
                // defaultLineColor.
                addRouteList = lineLogic.GetAddRouteList(GtfsDataRoot, lineTableList, CompactStopIdDic, StopIdMode, isBMW, isMieruka, defaultLineColor);
                if (isCancel)
                {
                    return;
                }

                updateRouteList = lineLogic.GetUpdateRouteList(GtfsDataRoot, lineTableList, CompactStopIdDic, StopIdMode, isBMW, isMieruka, defaultLineColor);
                if (isCancel)
                {
                    return;
                }

                deleteRouteList = lineLogic.GetDeleteRouteList(GtfsDataRoot, lineTableList, CompactStopIdDic, StopIdMode, isBMW, isMieruka);
                if (isCancel)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                throw new Exception("路線対応表の新旧比較作業中にエラーが発生しました。\n" + e.Message, e);
            }

            // The delete set is copied into DeleteLineTableList so that callers can read which
            // routes this run put in it.
            DeleteLineTableList.Clear();
            List<string> deleteList = deleteRouteList.Keys.ToList();
            foreach (string key in deleteList)
            {
                DeleteLineTableList.Add(deleteRouteList[key]);
            }

            // 差分反映
            try
            {
                // differenceReflect opens the file again and saves once, after both sheets are
                // written.
                differenceReflect(addStopList, updateStopList, deleteStopList, addRouteList, updateRouteList, deleteRouteList, path, keyType, isMieruka);
            }
            catch (Exception e)
            {
                throw new Exception("差分反映作業中にエラーが発生しました。\n" + e.Message, e);
            }

            // 見える化用に系統ID出力
            if (isMieruka) { WriteRouteIdMieruka(path, routeIdForTripIdDic); }
        }

        /// <summary>
        /// Opens the workbook at path, writes the station differences into 駅対応表 and the line
        /// differences into 路線対応表, then saves both with a single Save. If either write throws, the
        /// package is disposed without saving, so the file keeps its previous content. statusBar is
        /// dynamic, so the Text assignments are bound at run time and need an object with a
        /// writable Text.
        /// </summary>
        public void differenceReflect(List<StationTable> addStopList, Dictionary<string, StationTable> updateStopList, Dictionary<string, StationTable> deleteStopList,
                                      List<LineTable> addLineList, Dictionary<string, LineTable> updateLineList, Dictionary<string, LineTable> deleteLineList,
                                      string path, string keyType, bool isMieruka)
        {

            // Excel停留所対応表取込
            FileInfo excelFile = new FileInfo(path);
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                // 駅対応表シートの取り込み
                ExcelWorksheet sheet = null;

                statusBar.Text = "駅対応表を更新";
                try
                {
                    sheet = excelPackage.Workbook.Worksheets["駅対応表"];
                    // Station changes are written before line changes; both land in the same
                    // package before the single save.
                    WriteStationTable(sheet, addStopList, updateStopList, deleteStopList, keyType);
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("駅対応表の更新処理中にエラーが発生しました。\n{0}", e.Message), e);
                }

                // 路線対応表シートの取り込み
                statusBar.Text = "路線対応表を更新";
                try
                {
                    sheet = excelPackage.Workbook.Worksheets["路線対応表"];
                    WriteLineTable(sheet, addLineList, updateLineList, deleteLineList, keyType, isMieruka);
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("路線対応表の更新処理中にエラーが発生しました。\n{0}", e.Message), e);
                }

                // 保存
                excelPackage.Save();
            }
        }

        /// <summary>
        /// 駅対応表の書込み処理
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="stationTable"></param>
        private void WriteStationTable(ExcelWorksheet sheet, List<StationTable> addStopList, Dictionary<string, StationTable> updateStopList, Dictionary<string, StationTable> deleteStopList, string keyType)
        {
            // Applies the station differences to an existing sheet in place. It builds the header
            // map and adds missing optional columns, resets styles, then adds, updates and deletes
            // rows through StationTableLogic. After that it recolours, recomputes the DMS columns,
            // rewrites the 削除 formula down the whole sheet and adds missing header comments.
            // headerDic is passed by ref to the calls that add columns, so later steps see their
            // positions.
            StationTableLogic logic = new StationTableLogic(keyType, statusBar, isDirect);
            CoordinateUtil cu = new CoordinateUtil();
            try
            {
                Dictionary<string, int> headerDic = new Dictionary<string, int>();
                // Only the first column carrying a given header is used, and blank header cells
                // are skipped.
                for (int i = sheet.Dimension.Start.Column; i <= sheet.Dimension.End.Column; i++)
                {
                    string headerValue = ExcelUtil.GetValue(sheet.Cells[HEADER_LINE_COUNT, i]);
                    if (headerValue == "")
                    {
                        continue;
                    }

                    if (!headerDic.ContainsKey(headerValue))
                    {
                        headerDic.Add(headerValue, i);
                    }
                }

                // ヘッダ列の追加（事_停留所コード_加工前、事_停留所名元、事_緯度元、事_経度元カラムがない場合、追加する）
                List<string> headerList = logic.AddOptionHeaders(headerDic.Keys.ToList());
                // 事_停留所コード_加工前カラム
                if (headerList.Contains("事_停留所コード_加工前"))
                {
                    // stopIdRenkeiFlag is true when stop IDs were shortened through
                    // CompactStopIdDic or joined with a non-empty Separate. AddBaseStopCode
                    // receives it together with the GTFS stop list.
                    bool stopIdRenkeiFlag = false;
                    if (CompactStopIdDic.Count > 0 || Separate != "")
                    {
                        stopIdRenkeiFlag = true;
                    }
                    // The 加工前 header is removed from headerList so the AddColumn loop below does
                    // not add it a second time.
                    headerList.Remove("事_停留所コード_加工前");
                    logic.AddBaseStopCode(ref headerDic, GtfsDataRoot.StopList, sheet, stopIdRenkeiFlag);
                }
                // その他加工前列
                foreach (string str in headerList)
                {
                    // Each remaining optional header is added through AddColumn, which updates
                    // headerDic by ref.
                    logic.AddColumn(str, sheet, ref headerDic);
                }

                // stationTableListにあって、駅対応表にないデータを駅対応表に追加
                ExcelRange allRange = sheet.Cells[1, 1, sheet.Dimension.End.Row, sheet.Dimension.End.Column];
                // StyleID 0 resets every cell, header row included, to the default style. Earlier
                // fills are cleared before the changes below are coloured afresh.
                allRange.StyleID = 0;
                // Add, update and delete run in this order. A cancel after any of them returns and
                // skips the rest, including the formula and comment steps.
                logic.AddStop(sheet, headerDic, addStopList);
                if (isCancel)
                {
                    return;
                }

                // stationTableListと駅対応表で差分があれば更新
                logic.UpdateStop(sheet, headerDic, updateStopList);
                if (isCancel)
                {
                    return;
                }

                // 区間削除
                logic.DeleteStop(sheet, headerDic, deleteStopList);
                if (isCancel)
                {
                    return;
                }

                // PutColor runs after all three change steps, so the colouring reflects the
                // sheet's final rows.
                logic.PutColor(sheet, headerDic);

                #region 緯度／経度を60進数に変換

                statusBar.Text = "緯度／経度を60進数に変換";
                // SetCoordinate recomputes the DMS columns for every data row, not only for
                // changed ones.
                SetCoordinate(sheet, headerDic, keyType);

                #endregion

                #region 「削除」カラムと根拠となるカラムを更新

                // 「削除」カラム
                int outsideIdxHaishi = headerDic["廃止"];
                int outsideIdxFuyou = headerDic["不要"];
                int outsideIdxDelete = headerDic["削除"];
                // The offsets come from the actual header positions. If 廃止 is column 59, 不要 60 and
                // 削除 61, the formula is "=IF(OR(RC[-2]=1,RC[-1]=1),1,0)"; moved columns only
                // change the offsets. It is written from row 2 to the last used row, so newly
                // added rows get it too.
                string f = string.Format("=IF(OR(RC[{0}]=1,RC[{1}]=1),1,0)",
                                            (outsideIdxHaishi - outsideIdxDelete).ToString(),
                                            (outsideIdxFuyou - outsideIdxDelete).ToString());
                int outsideIdx = headerDic["削除"];
                sheet.Cells[HEADER_LINE_COUNT + 1, outsideIdx, sheet.Dimension.End.Row, outsideIdx].FormulaR1C1 = f;

                #endregion

                #region 「コメント」追加

                // Only headers without a comment get one, so re-running keeps the comments already
                // there.
                SetCommentForStation(sheet, headerDic);

                #endregion

                #region 緯度／経度から県コードを取得

                statusBar.Text = "緯度／経度から県コードを取得";

                int lastKenCode = -1;
                for (var row = HEADER_LINE_COUNT + 1; row <= sheet.Dimension.End.Row; row++)
                {
                    if (isCancel)
                    {
                        return;
                    }
                    statusBar.Text = "緯度／経度から県コードを取得 [" + row + "/" + sheet.Dimension.End.Row + "]";
                    if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["県コード"]]) != "")
                    {
                        continue;
                    }

                    if (lastKenCode == -1)
                    {
                        continue;
                    }

                    sheet.Cells[row, headerDic["県コード"]].Value = lastKenCode;
                }

                #endregion
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("駅対応表に差分を反映させる処理に失敗しました。\n{0}", ex.Message));
            }
        }

        /// <summary>
        /// 路線対応表の書込み処理
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="stationTable"></param>
        private void WriteLineTable(ExcelWorksheet sheet, List<LineTable> addRouteList, Dictionary<string, LineTable> updateRouteList, Dictionary<string, LineTable> deleteRouteList, string keyType, bool isMieruka)
        {
            // Same sequence as WriteStationTable for 路線対応表, with AddRoute, UpdateRoute and
            // DeleteRoute. There is no base-code column, no PutColor call and no coordinate step.
            LineTableLogic logic = new LineTableLogic(keyType, statusBar);
            try
            {
                Dictionary<string, int> headerDic = new Dictionary<string, int>();
                // The header scan starts at column 1; the first occurrence of a header wins and
                // blanks are skipped.
                for (int i = 1; i <= sheet.Dimension.End.Column; i++)
                {
                    string headerValue = ExcelUtil.GetValue(sheet.Cells[HEADER_LINE_COUNT, i]);
                    if (headerValue == "")
                    {
                        continue;
                    }

                    if (!headerDic.ContainsKey(headerValue))
                    {
                        headerDic.Add(headerValue, i);
                    }
                }

                // ヘッダ列の追加（事_系統名前、事_系統名元、事_停車パターン（路線コード）前、事_停車パターン（路線コード）元カラムがない場合、追加する）
                List<string> headerList = logic.AddOptionHeaders(headerDic.Keys.ToList());
                foreach (string str in headerList)
                {
                    logic.AddColumn(str, sheet, ref headerDic);
                }

                // routeListにあって、路線対応表にないデータを路線対応表に追加
                ExcelRange styleRng = sheet.Cells[sheet.Dimension.End.Row + 1, 1];
                int defStyleID = styleRng.StyleID;

                ExcelRange allRange = sheet.Cells[1, 1, sheet.Dimension.End.Row, sheet.Dimension.End.Column];
                allRange.StyleID = defStyleID;
                // Add, update and delete run in this order, and a cancel after any of them skips
                // the rest.
                logic.AddRoute(sheet, headerDic, addRouteList);
                if (isCancel)
                {
                    return;
                }

                // 路線対応表で差分があれば更新
                logic.UpdateRoute(sheet, headerDic, updateRouteList, isMieruka);
                if (isCancel)
                {
                    return;
                }

                // 区間削除
                logic.DeleteRoute(sheet, headerDic, deleteRouteList, isMieruka);
                if (isCancel)
                {
                    return;
                }

                // 「削除」カラム
                int outsideIdxHaishi = headerDic["廃止"];
                int outsideIdxFuyou = headerDic["不要"];
                int outsideIdxDelete = headerDic["削除"];
                // This is the same 削除 formula as on the station sheet, with offsets taken from
                // this sheet's header positions and applied to every row below the header.
                string f = string.Format("=IF(OR(RC[{0}]=1,RC[{1}]=1),1,0)",
                                            (outsideIdxHaishi - outsideIdxDelete).ToString(),
                                            (outsideIdxFuyou - outsideIdxDelete).ToString());
                int outsideIdx = headerDic["削除"];
                sheet.Cells[HEADER_LINE_COUNT + 1, outsideIdx, sheet.Dimension.End.Row, outsideIdx].FormulaR1C1 = f;

                #region コメント追加

                // Comments are added only to headers that have none yet.
                SetCommentForLine(sheet, headerDic);

                #endregion
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("路線対応表に差分を反映させる処理中にエラーが発生しました。\n{0}", e.Message));
            }
        }

        #endregion

        /// <summary>
        /// 駅対応表の削除処理
        /// </summary>
        /// <param name="path"></param>
        /// <param name="keyType"></param>
        public void UpdateStationTableDeleteFlg(string path, string keyType)
        {
            // Backup
            FileManage fm = new FileManage();
            // Marks 不要 = 1 on stops that no live route uses. After a backup, both sheets are read.
            // One key set is built from the station rows, and another from the stop patterns of
            // routes whose 廃止 and 不要 are not "1". Station keys missing from the route set go to
            // SetDeleteFlg. There is no wrapping here, so errors propagate as thrown.
            fm.BackupStationLineTable(path);

            // 停留所対応表読込み
            List<StationTable> stationTableList = OpenStationTable(path, keyType);
            if (isCancel)
            {
                return;
            }

            // 路線対応表読込
            List<LineTable> lineTableList = OpenLineTable(path, keyType, new HashSet<string>());
            if (isCancel)
            {
                return;
            }

            // 停留所対応表のリスト
            HashSet<string> targetCodeHash = new HashSet<string>();
            // Station keys are the stop code alone in direct mode. Otherwise a stop with a pole
            // code gets stop code and pole code joined by "###". SetDeleteFlg builds keys from the
            // sheet the same way, so the two sets match.
            foreach (var item in stationTableList)
            {
                if (item.stopPoleCode != "")
                {
                    if (isDirect)
                    {
                        targetCodeHash.Add(item.stopCode);
                    }
                    else
                    {
                        targetCodeHash.Add(item.stopCode + "###" + item.stopPoleCode);
                    }
                }
                else
                {
                    targetCodeHash.Add(item.stopCode);
                }
            }

            // 路線対応表の停留所リスト
            HashSet<string> lineStopCodeHash = new HashSet<string>();
            List<string> stopPatternCode = new List<string>();
            List<string> stopPatternPole = new List<string>();
            foreach (var item in lineTableList)
            {
                // Routes flagged 廃止 or 不要 do not count as using their stops.
                if (item.deleteFlg == "1" || item.UnnecessaryFlg == "1")
                {
                    continue;
                }
                // Patterns are split on "|" in direct mode and on "_" otherwise, and poles are
                // paired with stops only when both lists have the same length. Without direct
                // mode, code "100_200" with poles "1_" gives keys "100###1" and "200". With a pole
                // list of a different length, only "100" and "200" would be added.
                stopPatternCode = item.stopPatternCode.Split(isDirect ? '|' : '_').ToList();
                stopPatternPole = item.StopPatternPole.Split(isDirect ? '|' : '_').ToList();

                for (int i = 0; i < stopPatternCode.Count; i++)
                {
                    if (stopPatternCode.Count == stopPatternPole.Count)
                    {
                        if (stopPatternPole[i] != "")
                        {
                            if (isDirect)
                            {
                                lineStopCodeHash.Add(stopPatternCode[i]);
                            }
                            else
                            {
                                lineStopCodeHash.Add(stopPatternCode[i] + "###" + stopPatternPole[i]);
                            }
                        }
                        else
                        {
                            lineStopCodeHash.Add(stopPatternCode[i]);
                        }
                    }
                    else
                    {
                        lineStopCodeHash.Add(stopPatternCode[i]);
                    }
                }
            }

            // 駅対応表の停留所のリストから、路線対応表に登場しない停留所を求める。
            List<string> deleteCodeList = new List<string>();
            // Each station key missing from every live route pattern is collected; a stop "300"
            // that no route uses goes to SetDeleteFlg.
            foreach (var str in targetCodeHash)
            {
                if (!lineStopCodeHash.Contains(str))
                {
                    deleteCodeList.Add(str);
                }
            }

            // 求めた停留所を、駅対応表の削除フラグへ1を入力する
            SetDeleteFlg(deleteCodeList, path);
        }

        /// <summary>
        /// Sets 不要 to 1 on 駅対応表 rows whose key is in targetCodeList. It drives Excel through COM
        /// automation rather than EPPlus, so Excel must be installed where it runs. The key is
        /// 事_停留所コード, with "###" and 事_ポールコード appended when not in direct mode and the pole cell is
        /// non-empty. The workbook is saved in place, and the COM objects are released in finally.
        /// </summary>
        public void SetDeleteFlg(List<string> targetCodeList, string path)
        {
            // -----駅対応表の削除フラグ設定-----
            // Excelオブジェクト
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Microsoft.Office.Interop.Excel.Workbook excelWB = null;
            Microsoft.Office.Interop.Excel.Worksheet excelWS = null;

            try
            {
                // アプリケーションを起動して、ブック、シートをオープン
                try
                {
                    excelApp = new Microsoft.Office.Interop.Excel.Application();
                    // Opening the file requires it to be closed in other Excel sessions; a failure
                    // is rethrown with the path.
                    excelWB = excelApp.Workbooks.Open(path);
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("対応表のオープンに失敗しました。\n{0}\n{1}", path, e.Message));
                }

                // Sheets are searched by name. excelWS is set back to null after each non-matching
                // sheet, so it is null after the loop only when no sheet matches.
                int cntWS = excelWB.Worksheets.Count;
                for (int i = 1; i <= cntWS; i++)
                {
                    excelWS = excelWB.Sheets[i];

                    if (excelWS.Name == "駅対応表")
                    {
                        break;
                    }
                    excelWS = null;
                }


                if (excelWS == null)
                {
                    throw new Exception("指定されたファイルには「駅対応表」シートが存在しません。");
                }
                // Each column is located by searching the sheet's cells for the header text, and
                // the column of the found cell is used.
                int stationColumn = excelWS.Cells.Find("事_停留所コード",
                    System.Type.Missing,
                    System.Type.Missing,
                    System.Type.Missing,
                    System.Type.Missing,
                    Microsoft.Office.Interop.Excel.XlSearchDirection.xlNext,
                    System.Type.Missing,
                    System.Type.Missing, System.Type.Missing).Column;
                int polCodeColumn = excelWS.Cells.Find("事_ポールコード",
                    System.Type.Missing,
                    System.Type.Missing,
                    System.Type.Missing,
                    System.Type.Missing,
                    Microsoft.Office.Interop.Excel.XlSearchDirection.xlNext,
                    System.Type.Missing,
                    System.Type.Missing, System.Type.Missing).Column;
                int huyouColumn = excelWS.Cells.Find("不要",
                    System.Type.Missing,
                    System.Type.Missing,
                    System.Type.Missing,
                    System.Type.Missing,
                    Microsoft.Office.Interop.Excel.XlSearchDirection.xlNext,
                    System.Type.Missing,
                    System.Type.Missing, System.Type.Missing).Column;
                // Rows 2 to the used-range row count are checked, and row 1 is treated as the
                // header.
                int row_count = excelWS.UsedRange.Rows.Count;

                string str = "";
                for (int row = 2; row <= row_count; row++)
                {
                    str = excelWS.Cells[row, stationColumn].Value?.ToString();
                    if (excelWS.Cells[row, polCodeColumn].Value != null && excelWS.Cells[row, polCodeColumn].Value.ToString() != "")
                    {
                        if (!isDirect)
                        {
                            str += "###" + excelWS.Cells[row, polCodeColumn].Value;
                        }
                    }
                    // A matching row gets 不要 = 1. Rows not in the list are left unchanged, so
                    // earlier 不要 marks are never cleared here.
                    if (targetCodeList.Contains(str))
                    {
                        excelWS.Cells[row, huyouColumn].Value = 1;
                    }
                }
                // The workbook is saved only after all rows are processed; an exception before
                // this point leaves the file unsaved.
                excelWB.Save();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // オブジェクトを解放
                if (excelWS != null)
                {
                    // Objects are released in the order sheet, workbook, application. The workbook
                    // is closed before its release and Excel is quit before the application is
                    // released.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWS);
                }
                if (excelWB != null)
                {
                    excelWB.Close(Type.Missing, Type.Missing, Type.Missing);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excelWB);
                }
                if (excelApp != null)
                {
                    excelApp.Quit();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excelApp);
                }
                // The two collections, with a wait for finalizers between them, clean up runtime
                // callable wrappers that still hold COM references, so the Excel process can exit.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

        }

        /// <summary>
        /// Adds a note to header cells in row 1 saying whether the worker or the tool fills that
        /// column, and for some columns what the value contains. A column is skipped when headerDic
        /// lacks it or its header already has a comment, so repeated runs neither duplicate nor
        /// overwrite notes. Longer notes contain line breaks and are set to AutoFit.
        /// </summary>
        public void SetCommentForStation(ExcelWorksheet sheet, Dictionary<string, int> headerDic)
        {
            // 項目を作業者が入力する項目とツール側入力する項目に分け、１行目のセルにコメントで注意事項を説明する
            string authorName = "GTFSデータ取込ツール";

            if (headerDic.ContainsKey("外駅コード"))
            {
                if (sheet.Cells[1, headerDic["外駅コード"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["外駅コード"]].AddComment("作業者が入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("駅コード"))
            {
                if (sheet.Cells[1, headerDic["駅コード"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["駅コード"]].AddComment("作業者が入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("バス停名"))
            {
                if (sheet.Cells[1, headerDic["バス停名"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["バス停名"]].AddComment("作業者が入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("バス停読み"))
            {
                if (sheet.Cells[1, headerDic["バス停読み"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["バス停読み"]].AddComment("作業者が入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("第2読み"))
            {
                if (sheet.Cells[1, headerDic["第2読み"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["第2読み"]].AddComment("作業者が入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("ポールコード"))
            {
                if (sheet.Cells[1, headerDic["ポールコード"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["ポールコード"]].AddComment("作業者が入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_停留所コード"))
            {
                if (sheet.Cells[1, headerDic["事_停留所コード"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_停留所コード"]].AddComment("ツール側で入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_停留所名"))
            {
                if (sheet.Cells[1, headerDic["事_停留所名"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_停留所名"]].AddComment("ツール側で入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_緯度"))
            {
                if (sheet.Cells[1, headerDic["事_緯度"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_緯度"]].AddComment("ツール側で入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_経度"))
            {
                if (sheet.Cells[1, headerDic["事_経度"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_経度"]].AddComment("ツール側で入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_読み"))
            {
                if (sheet.Cells[1, headerDic["事_読み"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_読み"]].AddComment("ツール側で入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_ポールコード"))
            {
                if (sheet.Cells[1, headerDic["事_ポールコード"]].Comment == null)
                {
                    // The note says the column stays blank when the received data has no pole
                    // code. This matches GetStationTableSheet, which copies stopPoleCode as it is.
                    sheet.Cells[1, headerDic["事_ポールコード"]].AddComment("ツール側で入力する列。ポールコードの記述が無い場合は空欄となります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_停留所名元"))
            {
                if (sheet.Cells[1, headerDic["事_停留所名元"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_停留所名元"]].AddComment("ツール側で入力する列。変更前の停留所名が入ります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_緯度元"))
            {
                if (sheet.Cells[1, headerDic["事_緯度元"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_緯度元"]].AddComment("ツール側で入力する列。変更前の緯度が入ります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_経度元"))
            {
                if (sheet.Cells[1, headerDic["事_経度元"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_経度元"]].AddComment("ツール側で入力する列。変更前の経度が入ります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_読み元"))
            {
                if (sheet.Cells[1, headerDic["事_読み元"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_読み元"]].AddComment("ツール側で入力する列。変更前の停留所読みが入ります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_停留所コード_加工前"))
            {
                if (sheet.Cells[1, headerDic["事_停留所コード_加工前"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_停留所コード_加工前"]].AddComment("ツール側で入力する列。停留所コードの分割や短縮コードへの変換を行う前のコードが入ります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("ポール名称"))
            {
                if (sheet.Cells[1, headerDic["ポール名称"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["ポール名称"]].AddComment("作業者が入力する列。ポールマスタ作成ツールで使用します",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("非表示"))
            {
                if (sheet.Cells[1, headerDic["非表示"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["非表示"]].AddComment("作業者が入力する列。ポールマスタ作成ツールで使用します",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("緯度_変更"))
            {
                if (sheet.Cells[1, headerDic["緯度_変更"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["緯度_変更"]].AddComment("作業者が入力する列。緯度を変更したい場合はこちらに入力してください。",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("経度_変更"))
            {
                if (sheet.Cells[1, headerDic["経度_変更"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["経度_変更"]].AddComment("作業者が入力する列。経度を変更したい場合はこちらに入力してください。",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("度(緯)"))
            {
                if (sheet.Cells[1, headerDic["度(緯)"]].Comment == null)
                {
                    // The eight DMS notes say these cells are written by the tool. In this class,
                    // GetStationTableSheet and SetCoordinate are what write them.
                    sheet.Cells[1, headerDic["度(緯)"]].AddComment("ツール側が入力する列。ポールマスタ作成\nツールで使用します。「緯度_変更」列の値\nを使用したい場合は、ツールの「緯度／経度を\n変更する」を使用してください。",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("分(緯)"))
            {
                if (sheet.Cells[1, headerDic["分(緯)"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["分(緯)"]].AddComment("ツール側が入力する列。ポールマスタ作成\nツールで使用します。「緯度_変更」列の値\nを使用したい場合は、ツールの「緯度／経度を\n変更する」を使用してください。",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("秒(緯)"))
            {
                if (sheet.Cells[1, headerDic["秒(緯)"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["秒(緯)"]].AddComment("ツール側が入力する列。ポールマスタ作成\nツールで使用します。「緯度_変更」列の値\nを使用したい場合は、ツールの「緯度／経度を\n変更する」を使用してください。",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("小数(緯)"))
            {
                if (sheet.Cells[1, headerDic["小数(緯)"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["小数(緯)"]].AddComment("ツール側が入力する列。ポールマスタ作成\nツールで使用します。「緯度_変更」列の値\nを使用したい場合は、ツールの「緯度／経度を\n変更する」を使用してください。",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("度(経)"))
            {
                if (sheet.Cells[1, headerDic["度(経)"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["度(経)"]].AddComment("ツール側が入力する列。ポールマスタ作成\nツールで使用します。「経度_変更」列の値\nを使用したい場合は、ツールの「緯度／経度を\n変更する」を使用してください。",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("分(経)"))
            {
                if (sheet.Cells[1, headerDic["分(経)"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["分(経)"]].AddComment("ツール側が入力する列。ポールマスタ作成\nツールで使用します。「経度_変更」列の値\nを使用したい場合は、ツールの「緯度／経度を\n変更する」を使用してください。",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("秒(経)"))
            {
                if (sheet.Cells[1, headerDic["秒(経)"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["秒(経)"]].AddComment("ツール側が入力する列。ポールマスタ作成\nツールで使用します。「経度_変更」列の値\nを使用したい場合は、ツールの「緯度／経度を\n変更する」を使用してください。",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("小数(経)"))
            {
                if (sheet.Cells[1, headerDic["小数(経)"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["小数(経)"]].AddComment("ツール側が入力する列。ポールマスタ作成\nツールで使用します。「経度_変更」列の値\nを使用したい場合は、ツールの「緯度／経度を\n変更する」を使用してください。",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("廃止"))
            {
                if (sheet.Cells[1, headerDic["廃止"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["廃止"]].AddComment("ツール側で入力する列。受領データから\n削除された場合に「1」が入ります。\n※値を変更しないでください",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("不要"))
            {
                if (sheet.Cells[1, headerDic["不要"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["不要"]].AddComment("作業者が入力する列。不要な停留所\nに「1」を入れてください。\n※ツール側で値の変更は行いません",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("削除"))
            {
                if (sheet.Cells[1, headerDic["削除"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["削除"]].AddComment("ツール側で入力する列。「廃止」「不要」の\nいずれかに「1」が入っていた場合に「1」が入ります。\n※セルに入っている計算式を変更しないでください",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("更新日"))
            {
                if (sheet.Cells[1, headerDic["更新日"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["更新日"]].AddComment("ツール側で入力する列",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("事_ポール名称"))
            {
                if (sheet.Cells[1, headerDic["事_ポール名称"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_ポール名称"]].AddComment("ツール側で入力する列。stops.txtのplatform_codeが\n入ります。受領データに\n記述が無い場合は空欄となります",
                        authorName).AutoFit = true;
                }
            }
            if (headerDic.ContainsKey("事_ポール名称元"))
            {
                if (sheet.Cells[1, headerDic["事_ポール名称元"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_ポール名称元"]].AddComment("ツール側で入力する列。変更前のポール名称が入ります",
                        authorName);
                }
            }
            if (headerDic.ContainsKey("県コード"))
            {
                if (sheet.Cells[1, headerDic["県コード"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["県コード"]].AddComment("作業者が入力する列。",
                        authorName).AutoFit = true;
                }
            }
        }

        /// <summary>
        /// Same scheme as SetCommentForStation for the 路線対応表 headers: a note is skipped when the
        /// header is absent or already has a comment, and longer notes are set to AutoFit.
        /// </summary>
        public void SetCommentForLine(ExcelWorksheet sheet, Dictionary<string, int> headerDic)
        {
            // 項目を作業者が入力する項目とツール側入力する項目に分け、１行目のセルにコメントで注意事項を説明する
            string authorName = "GTFSデータ取込ツール";

            if (headerDic.ContainsKey("会社コード"))
            {
                if (sheet.Cells[1, headerDic["会社コード"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["会社コード"]].AddComment("作業者が入力する列", authorName);
                }
            }
            if (headerDic.ContainsKey("路線コード"))
            {
                if (sheet.Cells[1, headerDic["路線コード"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["路線コード"]].AddComment("作業者が入力する列", authorName);
                }
            }
            if (headerDic.ContainsKey("路線名"))
            {
                if (sheet.Cells[1, headerDic["路線名"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["路線名"]].AddComment("作業者が入力する列", authorName);
                }
            }
            if (headerDic.ContainsKey("向"))
            {
                if (sheet.Cells[1, headerDic["向"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["向"]].AddComment("作業者が入力する列", authorName);
                }
            }
            if (headerDic.ContainsKey("事_会社コード"))
            {
                if (sheet.Cells[1, headerDic["事_会社コード"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_会社コード"]].AddComment("ツール側で入力する列", authorName);
                }
            }
            if (headerDic.ContainsKey("事_会社名"))
            {
                if (sheet.Cells[1, headerDic["事_会社名"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_会社名"]].AddComment("ツール側で入力する列", authorName);
                }
            }
            if (headerDic.ContainsKey("事_系統コード"))
            {
                if (sheet.Cells[1, headerDic["事_系統コード"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_系統コード"]].AddComment("ツール側で入力する列", authorName);
                }
            }
            if (headerDic.ContainsKey("事_系統名"))
            {
                if (sheet.Cells[1, headerDic["事_系統名"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_系統名"]].AddComment("ツール側で入力する列", authorName);
                }
            }
            if (headerDic.ContainsKey("事_系統名元"))
            {
                if (sheet.Cells[1, headerDic["事_系統名元"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_系統名元"]].AddComment("ツール側で入力する列。変更前の系統名が入ります",
                        authorName);
                }
            }
            if (headerDic.ContainsKey("事_向"))
            {
                if (sheet.Cells[1, headerDic["事_向"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["事_向"]].AddComment("ツール側で入力する列。受領データに記述が無い場合は空欄となります", authorName);
                }
            }

            if (headerDic.ContainsKey("停車パターン(停留所コード)"))
            {
                if (sheet.Cells[1, headerDic["停車パターン(停留所コード)"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["停車パターン(停留所コード)"]].AddComment("ツール側で入力する列。停留所コードをアンダースコアで連結した文字が入ります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("停車パターン(停留所コード)元"))
            {
                if (sheet.Cells[1, headerDic["停車パターン(停留所コード)元"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["停車パターン(停留所コード)元"]].AddComment("ツール側で入力する列。変更前の停車パターン(停留所コード)が入ります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("停車パターン"))
            {
                if (sheet.Cells[1, headerDic["停車パターン"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["停車パターン"]].AddComment("ツール側で入力する列。停留所名をアンダースコアで連結した文字が入ります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("停車パターン元"))
            {
                if (sheet.Cells[1, headerDic["停車パターン元"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["停車パターン元"]].AddComment("ツール側で入力する列。変更前の停車パターンが入ります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("停車パターン(ポールコード)"))
            {
                if (sheet.Cells[1, headerDic["停車パターン(ポールコード)"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["停車パターン(ポールコード)"]].AddComment("ツール側で入力する列。ポールコードをアンダー\nスコアで連結した文字が入ります。受領データに\n記述が無い場合は空欄となります",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("停車パターン(ポールコード)元"))
            {
                if (sheet.Cells[1, headerDic["停車パターン(ポールコード)元"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["停車パターン(ポールコード)元"]].AddComment("ツール側で入力する列。変更前の停車パターン(ポールコード)が入ります",
                        authorName);
                }
            }

            if (headerDic.ContainsKey("深夜"))
            {
                if (sheet.Cells[1, headerDic["深夜"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["深夜"]].AddComment("ツール側で入力する列。空欄が入ります。",
                        authorName);
                }
            }
            
            if (headerDic.ContainsKey("路線色"))
            {
                if (sheet.Cells[1, headerDic["路線色"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["路線色"]].AddComment("ツール側で入力する列。受領データに記述が無い場合は空欄となります",
                        authorName);
                }
            }
            if (headerDic.ContainsKey("備考1"))
            {
                if (sheet.Cells[1, headerDic["備考1"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["備考1"]].AddComment("ツール側で入力する列。経由／行先情報が\n入ります。受領データに記述が無い場合は\n空欄となります",
                        authorName).AutoFit = true;
                }
            }
            if (headerDic.ContainsKey("備考2"))
            {
                if (sheet.Cells[1, headerDic["備考2"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["備考2"]].AddComment("ツール側で入力する列。接続路線情報、\nまたは路線備考／便備考が入ります。受領データに\n記述が無い場合は空欄となります",
                        authorName).AutoFit = true;
                }
            }
            if (headerDic.ContainsKey("廃止"))
            {
                if (sheet.Cells[1, headerDic["廃止"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["廃止"]].AddComment("ツール側で入力する列。受領データから\n削除された場合に「1」が入ります。\n※値を変更しないでください",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("不要"))
            {
                if (sheet.Cells[1, headerDic["不要"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["不要"]].AddComment("作業者が入力する列。不要な停留所\nに「1」を入れてください。\n※ツール側で値の変更は行いません",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("現金のみ"))
            {
                if (sheet.Cells[1, headerDic["現金のみ"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["現金のみ"]].AddComment("作業者が入力する列。\n※ツール側で値の変更は行いません",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("削除"))
            {
                if (sheet.Cells[1, headerDic["削除"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["削除"]].AddComment("ツール側で入力する列。「廃止」「不要」の\nいずれかに「1」が入っていた場合に「1」が入ります。\n※セルに入っている計算式を変更しないでください",
                        authorName).AutoFit = true;
                }
            }

            if (headerDic.ContainsKey("更新日"))
            {
                if (sheet.Cells[1, headerDic["更新日"]].Comment == null)
                {
                    sheet.Cells[1, headerDic["更新日"]].AddComment("ツール側で入力する列",
                        authorName);
                }
            }
        }

        /// <summary>
        /// 駅対応表の座標（60進数）を更新
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="keyType"></param>
        public void UpdateStationCoordinate(string filePath, string keyType)
        {
            // Rewrites the DMS columns of an existing workbook without comparing against GTFS
            // data. It backs up the file, reads the station sheet only for the duplicate-key
            // check, then runs differenceReflect with empty lists. The steps of WriteStationTable
            // and WriteLineTable that do not depend on the lists do the work: column additions,
            // style reset, SetCoordinate, the 削除 formula and header comments.
            FileManage fm = new FileManage();
            StationTableLogic logic = new StationTableLogic(keyType, statusBar, isDirect);
            string errorMsg = "";

            #region Backup

            fm.BackupStationLineTable(filePath);

            #endregion

            #region 対応表ファイル読込み

            // 停留所対応表読込み
            List<StationTable> stationTableList = OpenStationTable(filePath, keyType);
            if (isCancel)
            {
                return;
            }

            #endregion

            #region エラーチェック

            // 重複キーエラー
            errorMsg = logic.CheckDuplicationKey(stationTableList);
            if (errorMsg != "")
            {
                throw new Exception(errorMsg);
            }

            #endregion

            #region 処理実行

            List<StationTable> addStopList = new List<StationTable>();
            Dictionary<string, StationTable> updateStopList = new Dictionary<string, StationTable>();
            List<LineTable> addRouteList = new List<LineTable>();
            Dictionary<string, LineTable> updateRouteList = new Dictionary<string, LineTable>();

            // The same empty dictionary serves as both the update set and the delete set for each
            // sheet, so no rows are added, changed or deleted, and isMieruka is false.
            differenceReflect(addStopList, updateStopList, updateStopList, addRouteList, updateRouteList, updateRouteList, filePath, keyType, false);

            #endregion
        }

        /// <summary>
        /// 60進数に変換
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="headerDic"></param>
        public void SetCoordinate(ExcelWorksheet sheet, Dictionary<string, int> headerDic, string keyType)
        {
            // Recomputes 度, 分, 秒 and 小数 for latitude and longitude on every row from 2 to the last
            // used row. Each row's received values and 変更 values go into a fresh StationTable, and
            // StationTableLogic.GetLatLonDms fills the two arrays. Indexes 0 to 3 are written as
            // degrees, minutes, seconds and fraction, so both arrays need at least four elements
            // after the call.
            int iIdokei = headerDic["事_緯度"];
            int iIdouhenkou = headerDic["緯度_変更"];
            int iIdokeiDo = headerDic["度(緯)"];
            int iIdokeiFun = headerDic["分(緯)"];
            int iIdokeiByou = headerDic["秒(緯)"];
            int iIdokeiSyosuu = headerDic["小数(緯)"];
            int iKeidokei = headerDic["事_経度"];
            int iKeidouhenkou = headerDic["経度_変更"];
            int iKeidokeiDo = headerDic["度(経)"];
            int iKeidokeiFun = headerDic["分(経)"];
            int iKeidokeiByou = headerDic["秒(経)"];
            int iKeidokeiSyosuu = headerDic["小数(経)"];
            if (iIdouhenkou == -1 || iIdokeiDo == -1 || iIdokeiFun == -1 || iIdokeiByou == -1 || iIdokeiSyosuu == -1 || iKeidouhenkou == -1 || iKeidokeiDo == -1 || iKeidokeiFun == -1 || iKeidokeiByou == -1 || iKeidokeiSyosuu == -1)
            {
                return;
            }
            // This logic is built with a null status bar and is used only for the conversion.
            StationTableLogic logic = new StationTableLogic(keyType, null, isDirect);
            int[] dmsLon = new int[] { };
            int[] dmsLat = new int[] { };
            for (int row = 2; row <= sheet.Dimension.End.Row; ++row)
            {
                StationTable target = new StationTable();
                target.LatitudeReceived = ExcelUtil.GetValue(sheet.Cells[row, iIdokei]);
                target.LongitudeReceived = ExcelUtil.GetValue(sheet.Cells[row, iKeidokei]);
                target.LatitudeKNB = ExcelUtil.GetValue(sheet.Cells[row, iIdouhenkou]);
                target.LongitudeKNB = ExcelUtil.GetValue(sheet.Cells[row, iKeidouhenkou]);
                // dmsLon and dmsLat are passed by ref and refilled for each row, so values from a
                // previous row are never written unless the call leaves them in place.
                logic.GetLatLonDms(target, ref dmsLon, ref dmsLat);
                sheet.Cells[row, iIdokeiDo].Value = dmsLat[0];
                sheet.Cells[row, iIdokeiFun].Value = dmsLat[1];
                sheet.Cells[row, iIdokeiByou].Value = dmsLat[2];
                sheet.Cells[row, iIdokeiSyosuu].Value = dmsLat[3];
                sheet.Cells[row, iKeidokeiDo].Value = dmsLon[0];
                sheet.Cells[row, iKeidokeiFun].Value = dmsLon[1];
                sheet.Cells[row, iKeidokeiByou].Value = dmsLon[2];
                sheet.Cells[row, iKeidokeiSyosuu].Value = dmsLon[3];
            }
        }

        /// <summary>
        /// Rewrites stop codes in both sheets according to type. Type 1 joins each stop code and
        /// its pole code with separator. Type 2 replaces afterStr with beforeStr in the codes. Type
        /// 3 maps shortened codes back through the reversed list read from compactPath. Type 4
        /// leaves the station sheet alone and only rejoins route patterns with "|". After a backup,
        /// the sheets are read, edited in memory keyed by their original values, and written to the
        /// matching rows by UpdateTableForBMW.
        /// </summary>
        public void EditTableForBMW(string tablePath, string keyType, int type, string separator, string beforeStr, string afterStr, string compactPath)
        {
            FileManage fm = new FileManage();
            CompactStopIdLogic csl = new CompactStopIdLogic();
            Dictionary<string, string> compactDic = new Dictionary<string, string>();
            // compactDic is read from compactPath only for type 3; other types keep the empty
            // dictionary.
            if (type == 3) // 短縮化を戻す
            {
                compactDic = csl.ReadCompactIdListReverse(compactPath);
            }

            fm.BackupStationLineTable(tablePath);

            // 駅対応表
            List<StationTable> stationTables = new List<StationTable>();
            if (type != 4) // BMWは名称ベースのみの為、駅対応表は回避、路線対応表だけ駅名でするので
            {
                stationTables = OpenStationTable(tablePath, keyType);
            }
            // The cancel check also runs for type 4, where no station sheet was read.
            if (isCancel)
            {
                return;
            }

            Dictionary<string, StationTable> targetStationDic = new Dictionary<string, StationTable>();
            if (type != 4) // BMWは名称ベースのみの為、駅対応表は回避、路線対応表だけ駅名でするので
            {
                targetStationDic = EditStationTableForBMW(keyType, type, separator, beforeStr, afterStr, compactDic, ref stationTables);
            }

            // 路線対応表
            List<LineTable> lineTables = OpenLineTable(tablePath, keyType, new HashSet<string>());
            if (isCancel)
            {
                return;
            }

            // For type 4 targetStationDic stays empty, so UpdateStationTableForBMW finds no
            // matching rows.
            Dictionary<string, LineTable> targetLineDic = EditLineTableForBMW(keyType, type, separator, beforeStr, afterStr, compactDic, ref lineTables);

            UpdateTableForBMW(tablePath, keyType, targetStationDic, targetLineDic);
        }

        /// <summary>
        /// Edits each StationTable in place and returns them keyed by the value
        /// UpdateStationTableForBMW will find on the unchanged sheet. The key is 事_停留所コード + "_" +
        /// 事_ポールコード when keyType is "Code", and 事_停留所名 otherwise, and it is built before editing. A
        /// non-empty BaseCorpStopCode overrides every type. Only the first item per key is kept.
        /// </summary>
        public Dictionary<string, StationTable> EditStationTableForBMW(string keyType, int type, string separator, string beforeStr, string afterStr, Dictionary<string, string> compactDic, ref List<StationTable> stationTables)
        {
            Dictionary<string, StationTable> targetStationDic = new Dictionary<string, StationTable>();
            string targetCode = "";

            for (int i = 0; i < stationTables.Count; i++)
            {
                // The key uses the values as read, before any edit below, so it matches the cells
                // still on the sheet.
                if (keyType == "Code")
                {
                    targetCode = stationTables[i].stopCode + "_" + stationTables[i].stopPoleCode;
                }
                else
                {
                    targetCode = stationTables[i].stopName;
                }
                // base列（元々の停留所コード）があればそのコードを利用
                if (stationTables[i].BaseCorpStopCode == "")
                {
                    // Type 1 with separator "-" turns code "1234" and pole "2" into "1234-2" with
                    // an empty pole. Type 2 with afterStr "-" and beforeStr "_" turns "A-01" into
                    // "A_01". Type 3 replaces the code only when the reversed list contains it.
                    if (type == 1)
                    {
                        stationTables[i].stopCode = stationTables[i].stopCode + separator + stationTables[i].stopPoleCode;
                        stationTables[i].stopPoleCode = "";
                    }
                    else if (type == 2)
                    {
                        stationTables[i].stopCode = stationTables[i].stopCode.Replace(afterStr, beforeStr);
                    }
                    else if (type == 3) // 短縮コードから長いコードに変換
                    {
                        if (compactDic.ContainsKey(stationTables[i].stopCode))
                        {
                            stationTables[i].stopCode = compactDic[stationTables[i].stopCode];
                        }
                    }
                }
                else
                {
                    // The stored pre-processing code becomes the stop code whatever type is
                    // chosen, and the pole code is cleared.
                    stationTables[i].stopCode = stationTables[i].BaseCorpStopCode;
                    stationTables[i].stopPoleCode = ""; // ポールコード加工あること前提かつ、ポールコード無い停留所は付け足されないので加工前は必ずポールコードはないと思われる
                }
                // When two rows share a key, the first one's edited values are used for every
                // sheet row with that key.
                if (!targetStationDic.ContainsKey(targetCode))
                {
                    targetStationDic.Add(targetCode, stationTables[i]);
                }
            }
            return targetStationDic;
        }

        public Dictionary<string, LineTable> EditLineTableForBMW(string keyType, int type, string separator, string beforeStr, string afterStr, Dictionary<string, string> compactDic, ref List<LineTable> lineTables)
        {
            // Edits each LineTable's patterns in place and returns them keyed by the unedited
            // 停車パターン(停留所コード) + "|" + 停車パターン(ポールコード) when keyType is "Code", or by the unedited
            // 停車パターン otherwise. Stop codes are split on "_". Whatever the type does to them, the
            // result is joined with "|", the pole pattern is cleared and "_" in the name pattern
            // becomes "|". Only the first item per key is kept.
            Dictionary<string, LineTable> targetLineDic = new Dictionary<string, LineTable>();
            List<string> stopPatternCodes = new List<string>();
            List<string> stopPatternPoles = new List<string>();
            List<string> newPatternCode = new List<string>();
            string targetCode = "";

            for (int i = 0; i < lineTables.Count; i++)
            {
                if (keyType == "Code")
                {
                    targetCode = lineTables[i].stopPatternCode + "|" + lineTables[i].StopPatternPole;
                }
                else
                {
                    targetCode = lineTables[i].stopPatternName;
                }
                // newPatternCode is shared across iterations and must be cleared for each row.
                newPatternCode.Clear();
                stopPatternCodes = lineTables[i].stopPatternCode.Split('_').ToList();
                stopPatternPoles = lineTables[i].StopPatternPole.Split('_').ToList();

                // Type 1 pairs each code with the pole at the same position: with separator "-",
                // codes "10_20" and poles "1_2" give "10-1|20-2". A row whose non-empty pole
                // pattern has a different count is skipped and never enters the dictionary, so its
                // sheet row stays unchanged. An empty pole pattern with a different count keeps
                // the codes as they are.
                if (type == 1)
                {
                    if (stopPatternCodes.Count != stopPatternPoles.Count)
                    {
                        // 停留所数とポールコード数が合わない路線は対象外
                        if (lineTables[i].StopPatternPole != "")
                        {
                            continue;
                        }
                    }
                    if (stopPatternCodes.Count == stopPatternPoles.Count)
                    {
                        for (int j = 0; j < stopPatternCodes.Count; j++)
                        {
                            newPatternCode.Add(stopPatternCodes[j] + separator + stopPatternPoles[j]);
                        }
                    }
                    else // ポールコードなし路線
                    {
                        for (int j = 0; j < stopPatternCodes.Count; j++)
                        {
                            newPatternCode.Add(stopPatternCodes[j]);
                        }
                    }
                }
                else if (type == 2)
                {
                    for (int j = 0; j < stopPatternCodes.Count; j++)
                    {
                        newPatternCode.Add(stopPatternCodes[j].Replace(afterStr, beforeStr));
                    }

                }
                else if (type == 3)
                {
                    for (int j = 0; j < stopPatternCodes.Count; j++)
                    {
                        if (compactDic.ContainsKey(stopPatternCodes[j]))
                        {
                            newPatternCode.Add(compactDic[stopPatternCodes[j]]);
                        }
                        else
                        {
                            newPatternCode.Add(stopPatternCodes[j]);
                        }
                    }
                }
                else if (type == 4)
                {
                    // Type 4 only changes the separator, so "10_20" becomes "10|20".
                    newPatternCode.AddRange(stopPatternCodes);
                }
                lineTables[i].stopPatternCode = String.Join("|", newPatternCode);
                lineTables[i].StopPatternPole = "";
                // The name pattern switches to "|" in the same way as the code pattern, so "駅A_駅B"
                // becomes "駅A|駅B".
                lineTables[i].stopPatternName = lineTables[i].stopPatternName.Replace("_", "|");
                if (!targetLineDic.ContainsKey(targetCode))
                {
                    targetLineDic.Add(targetCode, lineTables[i]);
                }

            }
            return targetLineDic;
        }

        /// <summary>
        /// Opens the workbook, passes each sheet named 駅対応表 or 路線対応表 to its updater, and saves once
        /// at the end.
        /// </summary>
        public void UpdateTableForBMW(string tablePath, string keyType, Dictionary<string, GTFSCommon.Entity.StationTable> stationTableDic, Dictionary<string, GTFSCommon.Entity.LineTable> lineTableDic)
        {

            // Excel対応表ファイル取込
            FileInfo excelFile = new FileInfo(tablePath);
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                foreach (ExcelWorksheet sheet in excelPackage.Workbook.Worksheets)
                {
                    if (sheet.Name == "駅対応表")
                    {
                        UpdateStationTableForBMW(sheet, keyType, stationTableDic);
                    }
                    else if (sheet.Name == "路線対応表")
                    {
                        UpdateLineTableForBMW(sheet, keyType, lineTableDic);
                    }
                }
                // 保存
                excelPackage.Save();
            }
        }

        /// <summary>
        /// Rebuilds each row's key exactly as EditStationTableForBMW did from the unedited values.
        /// On a match it writes the new stop code and clears the pole code cell. Headers are read
        /// from column 1 with blanks kept, so list index plus one is the column number.
        /// </summary>
        public void UpdateStationTableForBMW(ExcelWorksheet sheet, string keyType, Dictionary<string, GTFSCommon.Entity.StationTable> stationTableDic)
        {
            List<string> headerList = new List<string>();

            // 1行目のヘッダ項目を取込
            for (int col = 1; col <= sheet.Dimension.End.Column; ++col)
            {
                headerList.Add(ExcelUtil.GetValue(sheet.Cells[1, col]));
            }

            int col1 = headerList.IndexOf("事_停留所コード") + 1;
            int col2 = headerList.IndexOf("事_ポールコード") + 1;
            int col3 = headerList.IndexOf("事_停留所名") + 1;

            string targetCode = "";

            for (int row = 2; row <= sheet.Dimension.End.Row; ++row)
            {
                if (keyType == "Code")
                {
                    // "_" joins code and pole here, just as in EditStationTableForBMW. A row
                    // without a pole code therefore gives a key ending in "_".
                    targetCode = ExcelUtil.GetValue(sheet.Cells[row, col1]) + "_" + ExcelUtil.GetValue(sheet.Cells[row, col2]);
                }
                else
                {
                    targetCode = ExcelUtil.GetValue(sheet.Cells[row, col3]);
                }

                if (stationTableDic.ContainsKey(targetCode))
                {
                    sheet.Cells[row, col1].Value = stationTableDic[targetCode].stopCode;
                    sheet.Cells[row, col2].Value = null;
                }
            }
        }

        /// <summary>
        /// Same matching for 路線対応表 using the "|"-joined key. A matching row gets the new code
        /// pattern, an empty pole pattern and the "|"-joined name pattern.
        /// </summary>
        public void UpdateLineTableForBMW(ExcelWorksheet sheet, string keyType, Dictionary<string, GTFSCommon.Entity.LineTable> lineTableDic)
        {
            List<string> headerList = new List<string>();

            // 1行目のヘッダ項目を取込
            for (int col = 1; col <= sheet.Dimension.End.Column; ++col)
            {
                headerList.Add(ExcelUtil.GetValue(sheet.Cells[1, col]));
            }

            int col1 = headerList.IndexOf("停車パターン(停留所コード)") + 1;
            int col2 = headerList.IndexOf("停車パターン(ポールコード)") + 1;
            int col3 = headerList.IndexOf("停車パターン") + 1;

            string targetCode = "";

            for (int row = 2; row <= sheet.Dimension.End.Row; ++row)
            {
                if (keyType == "Code")
                {
                    // The separator "|" must stay the same as in EditLineTableForBMW, or no row
                    // would match.
                    targetCode = ExcelUtil.GetValue(sheet.Cells[row, col1]) + "|" + ExcelUtil.GetValue(sheet.Cells[row, col2]);
                }
                else
                {
                    targetCode = ExcelUtil.GetValue(sheet.Cells[row, col3]);
                }

                if (lineTableDic.ContainsKey(targetCode))
                {
                    sheet.Cells[row, col1].Value = lineTableDic[targetCode].stopPatternCode;
                    sheet.Cells[row, col2].Value = null;
                    sheet.Cells[row, col3].Value = lineTableDic[targetCode].stopPatternName;
                }
            }
        }

        /// <summary>
        /// キャンセル要求時の処理
        /// </summary>
        public static void Cancel()
        {
            // The flag is static, so every instance that polls isCancel stops. It stays set until
            // the next constructor clears it.
            isCancel = true;
        }

        /// <summary>
        /// ダイレクト対応有無判定
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public List<string> CheckTableForDirect(string filePath)
        {

            // Excel対応表取込
            string errorStationCode = "";
            // Opens the workbook and runs the direct-mode checks on the sheets named 駅対応表 and
            // 路線対応表. It returns up to two error messages, and an empty list means the checks
            // passed or the sheets were absent. Nothing is written.
            string errorLineCode = "";
            FileInfo excelFile = new FileInfo(filePath);
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                ExcelWorksheet sheet = null;

                for (int i = 0; i < excelPackage.Workbook.Worksheets.Count; i++)
                {
                    if (excelPackage.Workbook.Worksheets[i].Name == "駅対応表")
                    {
                        sheet = excelPackage.Workbook.Worksheets[i];
                        // When several sheets share a name, the last one checked decides the
                        // message.
                        errorStationCode = CheckStationTableForDirect(sheet);
                    }
                    if (excelPackage.Workbook.Worksheets[i].Name == "路線対応表")
                    {
                        sheet = excelPackage.Workbook.Worksheets[i];
                        errorLineCode = CheckLineTableForDirect(sheet);
                    }
                }
            }

            List<string> returnList = new List<string>();
            if (errorStationCode != "")
            {
                returnList.Add(errorStationCode);
            }

            if (errorLineCode != "")
            {
                returnList.Add(errorLineCode);
            }

            return returnList;
        }

        private string CheckStationTableForDirect(ExcelWorksheet sheet)
        {
            // Direct mode needs 事_停留所コード_加工前 and 事_停留所コード to agree. Without the 加工前 column there
            // is nothing to compare, and "" is returned. Otherwise every row where both cells are
            // non-empty must match, and the first mismatch returns a message with its row number.
            // Rows with either cell blank are skipped.
            int idx1 = -1;
            int idx2 = -1;
            //ヘッダ項目検索
            for (int col = sheet.Dimension.Start.Column; col <= sheet.Dimension.End.Column; ++col)
            {
                string headerValue = ExcelUtil.GetValue(sheet.Cells[sheet.Dimension.Start.Row, col]);
                if (headerValue == "事_停留所コード_加工前")
                {
                    idx1 = col;
                }
                if (headerValue == "事_停留所コード")
                {
                    idx2 = col;
                }
            }

            if (idx1 == -1)
            {
                return "";
            }
            if (idx2 == -1)
            {
                return "駅対応表：『事_停留所コード』列が不足しています。";
            }

            for (var row = sheet.Dimension.Start.Row + 1; row <= sheet.Dimension.End.Row; ++row)
            {
                string s1 = ExcelUtil.GetValue(sheet.Cells[row, idx1]);
                string s2 = ExcelUtil.GetValue(sheet.Cells[row, idx2]);

                if (s1 == "" || s2 == "")
                {
                    continue;
                }

                if (s1 != s2)
                {
                    return "駅対応表：『事_停留所コード_加工前』と『事_停留所コード』に異なる値が記載されています。(" + row + "行目)";
                }
            }

            return "";
        }

        private string CheckLineTableForDirect(ExcelWorksheet sheet)
        {
            // Requires all three pattern columns. A first pass over all rows requires both the
            // code pattern and the name pattern to contain "|". Only when every row passes does a
            // second pass require every pole pattern cell to be empty. The first failing row's
            // message is returned, or "" when all pass. A single-stop pattern or an empty row
            // inside the used range has no "|" and fails.
            int idx1 = -1;
            int idx2 = -1;
            int idx3 = -1;
            //ヘッダ項目検索
            for (int col = sheet.Dimension.Start.Column; col <= sheet.Dimension.End.Column; ++col)
            {
                string headerValue = ExcelUtil.GetValue(sheet.Cells[sheet.Dimension.Start.Row, col]);
                if (headerValue == "停車パターン(停留所コード)")
                {
                    idx1 = col;
                }
                if (headerValue == "停車パターン")
                {
                    idx2 = col;
                }
                if (headerValue == "停車パターン(ポールコード)")
                {
                    idx3 = col;
                }
            }

            if (idx1 == -1)
            {
                return "路線対応表：『停車パターン(停留所コード)』列が不足しています。";
            }
            if (idx2 == -1)
            {
                return "路線対応表：『停車パターン』列が不足しています。";
            }
            if (idx3 == -1)
            {
                return "路線対応表：『停車パターン(ポールコード)』列が不足しています。";
            }

            for (var row = sheet.Dimension.Start.Row + 1; row <= sheet.Dimension.End.Row; ++row)
            {
                string s1 = ExcelUtil.GetValue(sheet.Cells[row, idx1]);
                string s2 = ExcelUtil.GetValue(sheet.Cells[row, idx2]);

                if (s1.IndexOf("|") == -1)
                {
                    return "路線対応表：『停車パターン(停留所コード)』がパイプ(|)区切りになっていない行があります。(" + row + "行目)";
                }
                if (s2.IndexOf("|") == -1)
                {
                    return "路線対応表：『停車パターン』がパイプ(|)区切りになっていない行があります。(" + row + "行目)";
                }
            }
            for (var row = sheet.Dimension.Start.Row + 1; row <= sheet.Dimension.End.Row; ++row)
            {
                string s3 = ExcelUtil.GetValue(sheet.Cells[row, idx3]);

                if (s3 != "")
                {
                    return "路線対応表：『停車パターン(ポールコード)』に値の入っている行があります。(" + row + "行目)";
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the stop codes of live station rows (DeleteOrUnnecessaryFlg not 1) that appear
        /// in no live route's "|"-split pattern. Example: live route "A|B", a deleted route "C|D",
        /// and stations A, B and C. The result is {C}.
        /// </summary>
        public HashSet<string> GetNotUseStopCodeListDirect(List<StationTable> stationTableList, List<LineTable> lineTableList)
        {
            HashSet<string> returnList = new HashSet<string>();

            HashSet<string> useCodeList = GetUseStopCodeListDirect(lineTableList);

            foreach (var item in stationTableList)
            {
                if (item.DeleteOrUnnecessaryFlg == 1)
                {
                    continue;
                }
                if (useCodeList.Contains(item.stopCode))
                {
                    continue;
                }

                returnList.Add(item.stopCode);
            }

            return returnList;
        }

        /// <summary>
        /// Collects every stop code of every route whose DeleteOrUnnecessaryFlg is not 1, splitting
        /// on "|" as direct mode requires.
        /// </summary>
        private HashSet<string> GetUseStopCodeListDirect(List<LineTable> lineTableList)
        {
            List<string> stopPatternCode = new List<string>();
            HashSet<string> lineStopCodeHash = new HashSet<string>();

            foreach (var item in lineTableList)
            {
                if (item.DeleteOrUnnecessaryFlg == 1)
                {
                    continue;
                }
                stopPatternCode = item.stopPatternCode.Split('|').ToList();
                foreach (var item1 in stopPatternCode)
                {
                    lineStopCodeHash.Add(item1);
                }
            }

            return lineStopCodeHash;
        }

        /// <summary>
        /// Writes 不要 = 1 on 駅対応表 rows whose 事_停留所コード is in stopCodeHash, then saves. An empty set
        /// returns before the file is opened, and missing columns return without saving. Only the
        /// first sheet with that name is processed.
        /// </summary>
        public void SetUnnecessaryFlg(string filePath, HashSet<string> stopCodeHash)
        {
            if (stopCodeHash.Count == 0)
            {
                return;
            }


            FileInfo excelFile = new FileInfo(filePath);
            int idx1 = -1;
            int idx2 = -1;
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                foreach (ExcelWorksheet sheet in excelPackage.Workbook.Worksheets)
                {
                    if (sheet.Name != "駅対応表")
                    {
                        continue;
                    }
                    //ヘッダ項目検索
                    for (int col = sheet.Dimension.Start.Column; col <= sheet.Dimension.End.Column; ++col)
                    {
                        string headerValue = ExcelUtil.GetValue(sheet.Cells[sheet.Dimension.Start.Row, col]);
                        if (headerValue == "事_停留所コード")
                        {
                            idx1 = col;
                        }
                        else if (headerValue == "不要")
                        {
                            idx2 = col;
                        }
                    }
                    if (idx1 == -1 || idx2 == -1) { return; }

                    for (var row = sheet.Dimension.Start.Row + 1; row <= sheet.Dimension.End.Row; ++row)
                    {
                        // Rows with an empty stop-code cell are skipped; other rows keep their 不要
                        // value unless matched.
                        if (sheet.Cells[row, idx1].Value == null)
                        {
                            continue;
                        }
                        if (stopCodeHash.Contains(ExcelUtil.GetValue(sheet.Cells[row, idx1])))
                        {
                            sheet.Cells[row, idx2].Value = 1;
                        }
                    }
                    break;
                }
                // 保存
                excelPackage.Save();
            }
        }

        /// <summary>
        /// 既定の文字数を超えるバス停名を取得
        /// </summary>
        /// <param name="stationTableList"></param>
        /// <returns></returns>
        public HashSet<string> GetLimitOverStationName(List<StationTable> stationTableList)
        {
            // Collects the バス停名 values of live rows that StringUtil.OverStringCount reports as
            // over 44. The set holds each long name once, even when several rows share it.
            List<string> returnList = new List<string>();
            HashSet<string> lineNameHash = new HashSet<string>();

            foreach (var item in stationTableList)
            {
                if (item.DeleteOrUnnecessaryFlg == 1)
                {
                    continue;
                }
                //半角44文字を超えていないか
                if (StringUtil.OverStringCount(item.stationName, 44))
                {
                    lineNameHash.Add(item.stationName);
                }
            }

            return lineNameHash;
        }

        /// <summary>
        /// 既定の文字数を超える路線名を取得
        /// </summary>
        /// <param name="lineTableList"></param>
        /// <returns></returns>
        public HashSet<string> GetLimitOverLineName(List<LineTable> lineTableList)
        {
            // Same check on the 路線名 of live route rows.
            List<string> returnList = new List<string>();
            HashSet<string> lineNameHash = new HashSet<string>();

            foreach (var item in lineTableList)
            {
                if (item.DeleteOrUnnecessaryFlg == 1)
                {
                    continue;
                }
                //半角44文字を超えていないか
                if (StringUtil.OverStringCount(item.lineName, 44))
                {
                    lineNameHash.Add(item.lineName);
                }
            }

            return lineNameHash;
        }

        /// <summary>
        /// 既定の文字数を超える名称にコメントと色を設定
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="stationNameHash"></param>
        /// <param name="lineNameHash"></param>
        public void SetCommentLimitOver(string filePath, HashSet<string> stationNameHash, HashSet<string> lineNameHash)
        {

            // Marks over-long names in both sheets. Names in the given sets get the error fill and
            // a comment carrying message. Cells still showing the error fill from an earlier run
            // are recoloured from their row's 削除 cell. Comments whose text equals message are
            // removed first, so that text identifies the comments this method owns. The workbook
            // is saved only if something was removed, added or recoloured.
            FileInfo excelFile = new FileInfo(filePath);
            int idx1 = -1;
            int idx2 = -1;
            ExcelRange rng1 = null;
            ExcelRange rng2 = null;
            string message = "既定の文字数を超えています。";
            string name = "GTFSデータ取込ツール";
            string columnName = "";
            bool ExcelCommentFlag = false;
            // Each colour is turned into an ARGB hex string for comparison with the fill's Rgb
            // text. A colour with R 255, G 0 and B 0 becomes "FFFF0000".
            string errorColorText = "FF" + string.Format("{0:X2}", Constants.COLOR_INDEX_ERROR.R) + string.Format("{0:X2}", Constants.COLOR_INDEX_ERROR.G) + string.Format("{0:X2}", Constants.COLOR_INDEX_ERROR.B);
            string newColorText = "FF" + string.Format("{0:X2}", Constants.COLOR_INDEX_NEW.R) + string.Format("{0:X2}", Constants.COLOR_INDEX_NEW.G) + string.Format("{0:X2}", Constants.COLOR_INDEX_NEW.B);
            string updateColorText = "FF" + string.Format("{0:X2}", Constants.COLOR_INDEX_UPDATE.R) + string.Format("{0:X2}", Constants.COLOR_INDEX_UPDATE.G) + string.Format("{0:X2}", Constants.COLOR_INDEX_UPDATE.B);
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                foreach (ExcelWorksheet sheet in excelPackage.Workbook.Worksheets)
                {
                    if (sheet.Name != "駅対応表" && sheet.Name != "路線対応表")
                    {
                        continue;
                    }
                    // As in WriteLineTable, the cell under the used range supplies the default
                    // style that is restored when an error fill is cleared.
                    ExcelRange rng = sheet.Cells[sheet.Dimension.End.Row + 1, 1];
                    int defStyleID = rng.StyleID;
                    //ヘッダ項目検索
                    for (int col = sheet.Dimension.Start.Column; col <= sheet.Dimension.End.Column; ++col)
                    {
                        if (sheet.Cells[sheet.Dimension.Start.Row, col].Value == null)
                        {
                            continue;
                        }
                        if (sheet.Name == "駅対応表")
                        {
                            columnName = "バス停名";
                        }
                        else if (sheet.Name == "路線対応表")
                        {
                            columnName = "路線名";
                        }
                        if (ExcelUtil.GetValue(sheet.Cells[sheet.Dimension.Start.Row, col]) == columnName)
                        {
                            idx1 = col;
                        }
                        else if (ExcelUtil.GetValue(sheet.Cells[sheet.Dimension.Start.Row, col]) == "削除")
                        {
                            idx2 = col;
                        }
                    }

                    if (idx1 == -1)
                    {
                        continue;
                    }


                    //古いのを消す
                    for (int iii = 0; iii < sheet.Comments.Count; iii++)
                    {
                        if (sheet.Comments[iii].Text == message)
                        {
                            ExcelCommentFlag = true;
                            sheet.Comments.RemoveAt(iii);
                            // After RemoveAt the index is stepped back, so the comment that moved
                            // into the freed position is checked too.
                            iii -= 1;
                        }
                    }

                    for (var row = sheet.Dimension.Start.Row + 1; row <= sheet.Dimension.End.Row; ++row)
                    {
                        if (sheet.Cells[row, idx1].Value == null)
                        {
                            continue;
                        }
                        rng1 = sheet.Cells[row, idx1];
                        // The name is checked against the station set on 駅対応表 and against the line
                        // set on 路線対応表.
                        if ((sheet.Name == "駅対応表" && stationNameHash.Contains(ExcelUtil.GetValue(sheet.Cells[row, idx1]))) || (sheet.Name == "路線対応表" && lineNameHash.Contains(ExcelUtil.GetValue(sheet.Cells[row, idx1]))))
                        {
                            rng1.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            rng1.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);
                            rng1.AddComment(message, name);
                            ExcelCommentFlag = true;
                        }
                        else
                        {
                            rng2 = sheet.Cells[row, idx2];
                            // A name that is no longer too long but still has the error fill takes
                            // the colour of the 削除 cell in the same row. That is the new colour,
                            // the update colour, or otherwise the default style.
                            if (rng1.Style.Fill.BackgroundColor.Rgb != null && rng2.Style.Fill.BackgroundColor.Rgb != null)
                            {
                                string cellColor1 = rng1.Style.Fill.BackgroundColor.Rgb.ToString();
                                string cellColor2 = rng2.Style.Fill.BackgroundColor.Rgb.ToString();
                                if (cellColor1 == errorColorText)
                                {
                                    if (cellColor2 == newColorText)
                                    {
                                        rng1.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                        rng1.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_NEW);
                                    }
                                    else if (cellColor2 == updateColorText)
                                    {
                                        rng1.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                        rng1.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_UPDATE);
                                    }
                                    else
                                    {
                                        rng1.StyleID = defStyleID;
                                    }
                                    ExcelCommentFlag = true;
                                }
                            }

                        }
                    }
                }
                // 保存
                if (ExcelCommentFlag)
                {
                    excelPackage.Save();
                }
            }

        }

        /// <summary>
        /// Filters latLonList, keyed by 事_停留所コード with "latitude|longitude" values, down to the
        /// stops that still need a 県コード lookup. An entry is removed when its row already has a
        /// non-empty 県コード and is either marked 削除 "1" or has the same coordinates. S1 with
        /// "35.1|139.2" against a row holding 35.1, 139.2 and a 県コード is removed; with a blank 県コード
        /// it stays. The passed dictionary is changed and returned.
        /// </summary>
        public Dictionary<string, string> GetLatLonList(string filePath, Dictionary<string, string> latLonList)
        {
            string targetStr = "";


            FileInfo excelFile = new FileInfo(filePath);
            Dictionary<string, int> headerDic = new Dictionary<string, int>();
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                for (int i = 0; i < excelPackage.Workbook.Worksheets.Count; i++)
                {
                    if (excelPackage.Workbook.Worksheets[i].Name != "駅対応表")
                    {
                        continue;
                    }

                    ExcelWorksheet sheet = excelPackage.Workbook.Worksheets[i];
                    for (int col = 1; col <= sheet.Dimension.End.Column; ++col)
                    {
                        targetStr = ExcelUtil.GetValue(sheet.Cells[1, col]);
                        if (!headerDic.ContainsKey(targetStr))
                        {
                            headerDic.Add(targetStr, col);
                        }
                    }

                    if (!headerDic.ContainsKey("事_停留所コード") || !headerDic.ContainsKey("削除") || !headerDic.ContainsKey("事_緯度") || !headerDic.ContainsKey("事_経度"))
                    {
                        continue;
                    }
                    // Without a 県コード column, every entry still needs a lookup, so the dictionary
                    // comes back untouched.
                    if (!headerDic.ContainsKey("県コード"))
                    {
                        return latLonList;
                    }
                    for (int row = 2; row <= sheet.Dimension.End.Row; ++row)
                    {
                        string s1 = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_停留所コード"]]);
                        string s2 = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_緯度"]]);
                        string s3 = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_経度"]]);
                        string s4 = ExcelUtil.GetValue(sheet.Cells[row, headerDic["削除"]]);
                        string s5 = ExcelUtil.GetValue(sheet.Cells[row, headerDic["県コード"]]);
                        // Rows without a 県コード keep their entry, whatever their coordinates or 削除
                        // value.
                        if (s5.Trim() == "")
                        {
                            continue;
                        }

                        if (!latLonList.ContainsKey(s1))
                        {
                            continue;
                        }
                        if (s4 == "1")
                        {
                            latLonList.Remove(s1);
                            continue;
                        }
                        // Coordinates are compared as text joined by "|", so "35.10" and "35.1"
                        // count as different.
                        if (latLonList[s1] == s2 + "|" + s3)
                        {
                            latLonList.Remove(s1);
                            continue;
                        }
                    }
                    break;
                }
            }

            return latLonList;
        }

        /// <summary>
        /// Writes kenDic's number into 県コード for each 事_停留所コード row whose current text differs,
        /// stamps 更新日 and gives the cell the update fill. The comparison is on text, so 13 in
        /// kenDic against a cell reading "13" counts as no change. Saves only when some row
        /// changed.
        /// </summary>
        public void WriteKenCode(string filePath, Dictionary<string, int> kenDic)
        {

            string targetStr = "";

            FileInfo excelFile = new FileInfo(filePath);
            Dictionary<string, int> headerDic = new Dictionary<string, int>();
            bool ExcelSaveFlag = false;
            ExcelRange rng;
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                for (int i = 0; i < excelPackage.Workbook.Worksheets.Count; i++)
                {
                    if (excelPackage.Workbook.Worksheets[i].Name != "駅対応表")
                    {
                        continue;
                    }

                    ExcelWorksheet sheet = excelPackage.Workbook.Worksheets[i];
                    for (int col = 1; col <= sheet.Dimension.End.Column; ++col)
                    {
                        if (sheet.Cells[1, col].Value == null)
                        {
                            continue;
                        }
                        targetStr = ExcelUtil.GetValue(sheet.Cells[1, col]);
                        if (!headerDic.ContainsKey(targetStr))
                        {
                            headerDic.Add(targetStr, col);
                        }
                    }

                    if (!headerDic.ContainsKey("事_停留所コード") || !headerDic.ContainsKey("県コード"))
                    {
                        continue;
                    }

                    for (int row = 2; row <= sheet.Dimension.End.Row; ++row)
                    {
                        // Rows with an empty stop-code cell are skipped; stop codes missing from
                        // kenDic are left as they are.
                        if (sheet.Cells[row, headerDic["事_停留所コード"]].Value == null)
                        {
                            continue;
                        }
                        string s1 = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_停留所コード"]]);
                        if (kenDic.ContainsKey(s1))
                        {
                            if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["県コード"]]) != kenDic[s1].ToString())
                            {
                                sheet.Cells[row, headerDic["県コード"]].Value = kenDic[s1];
                                sheet.Cells[row, headerDic["更新日"]].Value = DateTime.Now.ToString("yyyy.MM.dd");
                                rng = sheet.Cells[row, headerDic["県コード"]];
                                rng.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                rng.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_UPDATE);
                                ExcelSaveFlag = true;
                            }
                        }
                    }
                    break;
                }
                if (ExcelSaveFlag)
                {
                    // 保存
                    excelPackage.Save();
                }
            }

        }

        /// <summary>
        /// パイプ区切りの停車パターンから対象の停留所を除外する
        /// </summary>
        /// <param name="pattern">停車パターン(停留所コード)</param>
        /// <returns>除外後に連結しなおした停車パターンと、除外した要素の位置のリスト</returns>
        public (string, List<int>) EditStopPatternCode(string pattern, HashSet<string> deleteStopIdHash)
        {
            // Splits a "|" pattern, drops codes found in deleteStopIdHash, and returns the
            // rejoined pattern with the zero-based positions removed. A pattern with no "|" comes
            // back unchanged with an empty list, even when its only code is in the hash. For
            // "A|B|A" with A in the hash, the result is "B" and [0, 2].
            List<int> returnList = new List<int>();

            if (pattern.IndexOf("|") == -1)
            {
                return (pattern, returnList);
            }

            List<string> prepattern = pattern.Split('|').ToList();
            List<string> lastpattern = new List<string>();
            for (int i = 0; i < prepattern.Count; i++)
            {
                if (deleteStopIdHash.Contains(prepattern[i]))
                {
                    returnList.Add(i); continue;
                }
                lastpattern.Add(prepattern[i]);
            }

            return (String.Join("|", lastpattern), returnList);
        }
        /// <summary>
        /// パイプ区切りの停車パターンから指定位置の要素を除外する
        /// </summary>
        /// <param name="pattern">停車パターン</param>
        /// <returns>除外後に連結しなおした停車パターン</returns>
        public string EditStopPatternName(string pattern, List<int> deleteIdxList)
        {
            // Drops the entries at the given zero-based positions. Positions beyond the pattern's
            // length have no effect, and a pattern without "|" comes back unchanged. For "X|Y|Z"
            // with [0, 2], the result is "Y".
            if (pattern.IndexOf("|") == -1)
            {
                return pattern;
            }

            List<string> prepattern = pattern.Split('|').ToList();
            List<string> lastpattern = new List<string>();
            for (int i = 0; i < prepattern.Count; i++)
            {
                if (deleteIdxList.Contains(i))
                {
                    continue;
                }
                lastpattern.Add(prepattern[i]);
            }

            return String.Join("|", lastpattern);
        }

        /// <summary>
        /// Returns the 事_停留所コード of 駅対応表 rows marked 不要 "1" but not 廃止 "1". Rows whose code, 廃止 or
        /// 不要 cell is empty are skipped. GetStationTableSheet writes 廃止 0 on every row it creates,
        /// so its rows pass the empty-cell check.
        /// </summary>
        public HashSet<string> GetHuyouStopIdList(string filePath)
        {

            FileInfo excelFile = new FileInfo(filePath);
            string targetStr = "";
            Dictionary<string, int> headerDic = new Dictionary<string, int>();
            HashSet<string> returnList = new HashSet<string>();
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                for (int i = 0; i < excelPackage.Workbook.Worksheets.Count; i++)
                {
                    if (excelPackage.Workbook.Worksheets[i].Name != "駅対応表")
                    {
                        continue;
                    }

                    ExcelWorksheet sheet = excelPackage.Workbook.Worksheets[i];
                    for (int col = 1; col <= sheet.Dimension.End.Column; ++col)
                    {
                        if (sheet.Cells[1, col].Value == null)
                        {
                            continue;
                        }
                        targetStr = ExcelUtil.GetValue(sheet.Cells[1, col]);
                        if (!headerDic.ContainsKey(targetStr))
                        {
                            headerDic.Add(targetStr, col);
                        }
                    }

                    if (!headerDic.ContainsKey("事_停留所コード") || !headerDic.ContainsKey("廃止") || !headerDic.ContainsKey("不要"))
                    {
                        continue;
                    }


                    for (int row = 2; row <= sheet.Dimension.End.Row; ++row)
                    {
                        if (sheet.Cells[row, headerDic["事_停留所コード"]].Value == null)
                        {
                            continue;
                        }
                        string s1 = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_停留所コード"]]);
                        if (sheet.Cells[row, headerDic["廃止"]].Value == null)
                        {
                            continue;
                        }
                        string s2 = ExcelUtil.GetValue(sheet.Cells[row, headerDic["廃止"]]);
                        if (sheet.Cells[row, headerDic["不要"]].Value == null)
                        {
                            continue;
                        }
                        string s3 = ExcelUtil.GetValue(sheet.Cells[row, headerDic["不要"]]);
                        // A row flagged both 廃止 and 不要 is left out, so only stops that are
                        // unnecessary without being abolished are returned.
                        if (s2 != "1" && s3 == "1")
                        {
                            returnList.Add(s1);
                        }
                    }
                    break;
                }
            }

            return returnList;
        }

        /// <summary>
        /// Replaces each 事_系統コード in 路線対応表 with the Id of the Route mapped to that code in
        /// routeIdForTripIdDic, and leaves codes without an entry as they are. It returns without
        /// writing when the sheet is missing, and saves only if some code was replaced.
        /// UpdateStationLineTable calls it after differenceReflect has saved, so it works on a
        /// freshly opened package.
        /// </summary>
        public void WriteRouteIdMieruka(string filePath, Dictionary<string, Route> routeIdForTripIdDic)
        {

            // Excel停留所対応表取込
            FileInfo excelFile = new FileInfo(filePath);
            using (ExcelPackage excelPackage = new ExcelPackage(excelFile))
            {
                // 路線対応表シートの取り込み
                ExcelWorksheet sheet = null;
                bool isHaveSheet = false;
                for (var i = 0; i < excelPackage.Workbook.Worksheets.Count; i++)
                {
                    if (excelPackage.Workbook.Worksheets[i].Name == "路線対応表")
                    {
                        sheet = excelPackage.Workbook.Worksheets[i];
                        isHaveSheet = true;
                        break;
                    }
                }
                if (isHaveSheet == false)
                {
                    return;
                }

                #region フィールド名を取得

                // Despite its name, latLonDic here maps header text to its column; the first
                // occurrence wins.
                Dictionary<string, int> latLonDic = new Dictionary<string, int>();
                if (sheet.Dimension != null)   // Dimensionは"A1:B2"のような形式
                {
                    for (int i = sheet.Dimension.Start.Column; i <= sheet.Dimension.End.Column; i++)
                    {
                        string headerValue = ExcelUtil.GetValue(sheet.Cells[1, i]);
                        if (headerValue == "")
                        {
                            continue;
                        }

                        // DictionaryのKeyに存在しなければ追加
                        if (!latLonDic.ContainsKey(headerValue))
                        {
                            latLonDic.Add(headerValue, i);
                        }
                    }
                }

                #endregion

                #region 系統IDを取得し、見える化用路線対応表に出力する
                
                bool complete = false;
                for (var row = sheet.Dimension.Start.Row + 1; row <= sheet.Dimension.End.Row; ++row)
                {
                    string s1 = ExcelUtil.GetValue(sheet.Cells[row, latLonDic["事_系統コード"]]);
                    if (s1 == "") { continue; }
                    // 元の系統コードに対応する系統IDがない場合はスルーする
                    if (!routeIdForTripIdDic.ContainsKey(s1)) { continue; }
                    // After the replacement the cell holds the route ID, so a later run looks up
                    // that ID as the key.
                    sheet.Cells[row, latLonDic["事_系統コード"]].Value = routeIdForTripIdDic[s1].Id;
                    complete = true;
                }
                // 保存
                if(complete) { excelPackage.Save(); }

                #endregion
            }
        }
    }
}
