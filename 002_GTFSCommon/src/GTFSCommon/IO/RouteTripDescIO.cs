using GTFSCommon.Common;
using GTFSCommon.Entity.GTFSData;
using System.Collections.Generic;
using System.Linq;
using System;
using GTFSCommon.Entity;
using OfficeOpenXml;
using GTFSCommon.Util;
using System.IO;
using OfficeOpenXml.Style;

namespace GTFSCommon.IO
{
    /// <summary>
    /// Maintains the 列車備考 sheet. It holds one row per trip_id that has a route or trip description
    /// in the GTFS data, plus columns the user fills in to mark rows as 廃止, 不要 or 削除.
    /// </summary>
    public class RouteTripDescIO
    {
        #region public methods

        /// <summary>
        /// When path exists, the sheet is added to that workbook and filled there. Otherwise a new
        /// 基本データ管理.xlsx is created in outputPath, and the file name in path plays no part.
        /// </summary>
        public void CreateTripDescSheet(string path, string outputPath, GTFSDataRoot GTFSRoot)
        {
            var newSheetName = "列車備考";
            var fileManage = new FileManage();


            var descDic = GetDescListForGTFS(GTFSRoot);

            if (File.Exists(path))
            {
                try
                {
                    fileManage.AddWorkSheet(path, newSheetName);
                }
                catch (Exception ex)
                {
                    throw new Exception(newSheetName + "の追加に失敗しました。\n" + ex.Message, ex);
                }

                try
                {
                    FileInfo existingFile = new FileInfo(path);
                    var isSheetExists = false;

                    using (ExcelPackage excelPackage = new ExcelPackage(existingFile))
                    {
                        foreach (ExcelWorksheet ws in excelPackage.Workbook.Worksheets)
                        {
                            if (ws.Name == newSheetName) isSheetExists = true;
                        }

                        ExcelWorksheet sheet = null;

                        // If the sheet is still not there after adding it, nothing is written and
                        // no error is raised.
                        if (isSheetExists == false) return;

                        sheet = excelPackage.Workbook.Worksheets[newSheetName];
                               AddDescSheetHeader(sheet);

                                AddDescSheetBody(sheet, descDic);

                                excelPackage.Save();
                    }

                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }
            }
            else
            {
                FileStream fileStream = null;

                try
                {
                    // File.Create truncates any existing file of that name, so an earlier workbook
                    // in outputPath is replaced.
                    fileStream = File.Create(Path.Combine(outputPath, "基本データ管理.xlsx"));

                        using (ExcelPackage excelPackage = new ExcelPackage(fileStream))
                        {
                            ExcelWorksheet sheet = excelPackage.Workbook.Worksheets.Add(newSheetName);
               
                            AddDescSheetHeader(sheet);

                            AddDescSheetBody(sheet, descDic);

                            excelPackage.Save();
                        }                    
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }
                finally
                {
                    // Closed only after the package has saved into the stream.
                    if (fileStream != null) fileStream.Close();
                }
            }
        }

        /// <summary>
        /// AddDescSheetBody and UpdateDescSheet find columns by these exact texts, so renaming one
        /// here breaks them. Key columns from GTFS are green and user input columns are yellow. 廃止
        /// is also green because the update sets it.
        /// </summary>
        public void AddDescSheetHeader(ExcelWorksheet sheet)
        {
            sheet.Cells[1, 1].Value = "route_id";//A1
            sheet.Cells[1, 2].Value = "route_desc";//B1
            sheet.Cells[1, 3].Value = "旧route_desc";//C1
            sheet.Cells[1, 4].Value = "trip_id";//D1
            sheet.Cells[1, 5].Value = "jp_trip_desc";//E1
            sheet.Cells[1, 6].Value = "旧jp_trip_desc";//F1
            sheet.Cells[1, 7].Value = "備考番号";//G1
            sheet.Cells[1, 8].Value = "表示する列車備考";//H1
            sheet.Cells[1, 9].Value = "廃止";//I1
            sheet.Cells[1, 10].Value = "不要";//J1
            sheet.Cells[1, 11].Value = "削除";//K1


            //GTFSと紐付けるためのキー列　ベース列とは色を変える
            ExcelRange area = sheet.Cells[1, 1, 1, 6];
            area.Style.Fill.PatternType = ExcelFillStyle.Solid;
            // SetColor takes alpha, red, green, blue.
            area.Style.Fill.BackgroundColor.SetColor(0, 146, 208, 80);

            //廃止の判断列なので色付けする
            area = sheet.Cells[1, 9];
            area.Style.Fill.PatternType = ExcelFillStyle.Solid;
            area.Style.Fill.BackgroundColor.SetColor(0, 146, 208, 80);

            //備考番号、表示するべき列車備考の入力列なので色付けする
            area = sheet.Cells[1, 7, 1, 8];
            area.Style.Fill.PatternType = ExcelFillStyle.Solid;
            area.Style.Fill.BackgroundColor.SetColor(0, 255, 255, 0);

            //不要、削除の入力列なので色付けする
            area = sheet.Cells[1, 10, 1, 11];
            area.Style.Fill.PatternType = ExcelFillStyle.Solid;
            area.Style.Fill.BackgroundColor.SetColor(0, 255, 255, 0);
        }

        /// <summary>
        /// Columns are located by header text. Every header from AddDescSheetHeader must be
        /// present, since a missing one leaves its index at -1, which is not a valid cell column.
        /// </summary>
        public void AddDescSheetBody(ExcelWorksheet sheet, Dictionary<string, RouteTripDesc> descDic)
        {
            int routeCol = -1;
            int routeDescCol = -1;
            int tripCol = -1;
            int tripDescCol = -1;
            int haishiCol = -1;
            int fuyouCol = -1;
            int sakujoCol = -1;
            for (int j = 1; j <= sheet.Dimension.End.Column; j++)
            {
                string gText = ExcelUtil.GetValue(sheet.Cells[1, j]);
                if (gText == "route_id")
                {
                    routeCol = j;
                }
                else if (gText == "route_desc")
                {
                    routeDescCol = j;
                }
                else if (gText == "trip_id")
                {
                    tripCol = j;
                }
                else if (gText == "jp_trip_desc")
                {
                    tripDescCol = j;
                }
                else if (gText == "廃止")
                {
                    haishiCol = j;
                }
                else if (gText == "不要")
                {
                    fuyouCol = j;
                }
                else if (gText == "削除")
                {
                    sakujoCol = j;
                }

            }

            //内容のクリア
            if (sheet.Dimension.End.Row > 1)
            {
                // Removes every body row and keeps the header. With End.Row 10, rows 2 to 10 (nine
                // rows) go.
                sheet.DeleteRow(2, sheet.Dimension.End.Row - 1);
            }

            //ヘッダの次の行からGTFSの備考情報を記入する
            var rouKeyList = descDic.Keys.ToList();
            // Rows are written in trip_id order using the culture-sensitive default string
            // comparer.
            rouKeyList.Sort();

            for (var i = 0; i < rouKeyList.Count; i++)
            {
                sheet.Cells[i + 2, routeCol].Value = descDic[rouKeyList[i]].RouteId;
                sheet.Cells[i + 2, routeDescCol].Value = descDic[rouKeyList[i]].RouteDesc;
                sheet.Cells[i + 2, tripCol].Value = descDic[rouKeyList[i]].TripId;
                sheet.Cells[i + 2, tripDescCol].Value = descDic[rouKeyList[i]].JpTripDesc;
            }

            //廃止列か不要列が1の行は削除列が1になるよう数式を設定する
            if (sheet.Dimension.End.Row > 1)
            {
                // R1C1 offsets are relative to the 削除 column. With 廃止 at 9, 不要 at 10 and 削除 at 11
                // this gives =IF(OR(RC[-2]=1,RC[-1]=1),1,0). With no trips the sheet has only the
                // header, so no formula is set.
                string deleteRule = string.Format("=IF(OR(RC[{0}]=1,RC[{1}]=1),1,0)", (haishiCol - sakujoCol).ToString(), (fuyouCol - sakujoCol).ToString());
                sheet.Cells[2, sakujoCol, sheet.Dimension.End.Row, sakujoCol].FormulaR1C1 = deleteRule;
            }

        }

        /// <summary>
        /// Merges current GTFS descriptions into an existing 列車備考 sheet while keeping the user
        /// input columns. Returns false without touching the file when that sheet is absent.
        /// </summary>
        public bool UpdateDescSheet(string path, GTFSDataRoot GTFSRoot)
        {
            var fileInfo = new FileInfo(path);

            Dictionary<string, RouteTripDesc> descDic = new Dictionary<string, RouteTripDesc>();

            //GTFSデータ側
            var gtfsDescDic = GetDescListForGTFS(GTFSRoot);

            var isSheetExists = false;
            List<string> keyList = new List<string>();
            Dictionary<string, int> keyIndexDic = new Dictionary<string, int>();

            int insertRow = -1;
            int insertCol = -1;
            ExcelRange range = null;

            var headerList = new List<string>
{
       "route_id",
        "route_desc",
        "旧route_desc",
        "trip_id",
        "jp_trip_desc",
        "旧jp_trip_desc",
        "備考番号",
        "表示する列車備考",
        "廃止",
         "不要",
        "削除"

};


            using (ExcelPackage excelPackage = new ExcelPackage(fileInfo))
            {
                ExcelWorksheet sheet = null;

                for (int i = 0 ;i< excelPackage.Workbook.Worksheets.Count;i++)
                {
                    if (excelPackage.Workbook.Worksheets[i].Name == "列車備考")
                    {
                        sheet = excelPackage.Workbook.Worksheets[i];
                        isSheetExists = true;
                        break;
                    }
                }

                if (isSheetExists == false) return false;

                //↑で存在している場合は、既存の行と列の情報を取得する
                descDic = GetDescListForFile(sheet, ref keyIndexDic);
                #region HEADER


                // Headers missing from the file are appended at the right, so every later lookup
                // by name succeeds. Column positions may therefore differ from the
                // AddDescSheetHeader layout.
                foreach (var paramName in headerList)
                {
                    if (!keyIndexDic.ContainsKey(paramName))
                    {
                        // Recomputed per header because each new header cell widens the used
                        // range.
                        insertCol = sheet.Dimension.End.Column + 1;

                        sheet.Cells[1, insertCol].Value = paramName;
                        keyIndexDic.Add(paramName, insertCol);

                        if (paramName == "route_id" || paramName == "route_desc" || paramName == "旧route_desc" || paramName == "trip_id" || paramName == "jp_trip_desc" || paramName == "旧jp_trip_desc")
                        {//キーとなる列なので色付けする
                            range = sheet.Cells[1, insertCol];
                            range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            range.Style.Fill.BackgroundColor.SetColor(0, 146, 208, 80);
                        }
                        else if (paramName == "備考番号" || paramName == "表示する列車備考" || paramName == "廃止" || paramName == "不要" || paramName == "削除")
                        {//基本入力列なので色付けする
                            range = sheet.Cells[1, insertCol];
                            range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            range.Style.Fill.BackgroundColor.SetColor(0, 255, 255, 0);
                        }
                    }
                }
                #endregion



                //更新前にすべての行の色を白に戻してから、処理を進める
                if (sheet.Dimension.End.Row > 1)
                {
                    // Fill is cleared on body rows only, so the colors afterwards show just this
                    // run's changes. The header keeps its colors.
                    range = sheet.Cells[2, 1, sheet.Dimension.End.Row, sheet.Dimension.End.Column];
                    range.Style.Fill.PatternType = ExcelFillStyle.None;
                }


                //1行ごとに更新状況を確認していく
                for (var i = 2; i <= sheet.Dimension.End.Row; i++)
                {
                    var routeId = ExcelUtil.GetValue(sheet.Cells[i, keyIndexDic["route_id"]]);
                    var routeDesc = ExcelUtil.GetValue(sheet.Cells[i, keyIndexDic["route_desc"]]);
                    var tripId = ExcelUtil.GetValue(sheet.Cells[i, keyIndexDic["trip_id"]]);
                    var tripDesc = ExcelUtil.GetValue(sheet.Cells[i, keyIndexDic["jp_trip_desc"]]);

                    //GTFSのDictionaryにtripIdが存在するもの
                    if (gtfsDescDic.ContainsKey(tripId))
                    {
                        //系統が変わった便は、route_idを更新する
                        if (gtfsDescDic[tripId].RouteId != routeId)
                        {
                            routeId = gtfsDescDic[tripId].RouteId;
                            sheet.Cells[i, keyIndexDic["route_id"]].Value = routeId;
                            range = sheet.Cells[i, keyIndexDic["route_id"]];
                            range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            range.Style.Fill.BackgroundColor.SetColor(GTFSCommon.Common.Constants.COLOR_INDEX_UPDATE);
                        }

                        if (gtfsDescDic[tripId].RouteId == routeId)
                        {
                            //備考が全く同じでなければ、行を更新する
                            if (routeDesc == gtfsDescDic[tripId].RouteDesc && tripDesc == gtfsDescDic[tripId].JpTripDesc)
                            {
                                //同じ備考で廃止になっている行は廃止を解除する
                                if (sheet.Cells[i, keyIndexDic["廃止"]].Value != null)
                                {
                                    if (ExcelUtil.GetValue(sheet.Cells[i, keyIndexDic["廃止"]]) == "1")
                                    {
                                        sheet.Cells[i, keyIndexDic["廃止"]].Value = "";
                                        range = sheet.Cells[i, keyIndexDic["廃止"]];
                                        range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                        range.Style.Fill.BackgroundColor.SetColor(GTFSCommon.Common.Constants.COLOR_INDEX_UPDATE);
                                    }
                                }
                            }
                            else
                            {
                                if (routeDesc != gtfsDescDic[tripId].RouteDesc)
                                {
                                    // A blank old value is not copied, so an earlier 旧 entry
                                    // survives.
                                    if (routeDesc != "")
                                    {
                                        sheet.Cells[i, keyIndexDic["旧route_desc"]].Value = routeDesc;
                                    }

                                    sheet.Cells[i, keyIndexDic["route_desc"]].Value = gtfsDescDic[tripId].RouteDesc;
                                    range = sheet.Cells[i, keyIndexDic["route_desc"]];
                                    range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                    range.Style.Fill.BackgroundColor.SetColor(GTFSCommon.Common.Constants.COLOR_INDEX_UPDATE);
                                }

                                if (tripDesc != gtfsDescDic[tripId].JpTripDesc)
                                {
                                    if (tripDesc != "")
                                    {
                                        sheet.Cells[i, keyIndexDic["旧jp_trip_desc"]].Value = tripDesc;
                                    }

                                    sheet.Cells[i, keyIndexDic["jp_trip_desc"]].Value = gtfsDescDic[tripId].JpTripDesc;
                                    range = sheet.Cells[i, keyIndexDic["jp_trip_desc"]];
                                    range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                                    range.Style.Fill.BackgroundColor.SetColor(GTFSCommon.Common.Constants.COLOR_INDEX_UPDATE);
                                }
                            }
                        }

                        
                        // Matched trips are removed so that the entries left afterwards are those
                        // with no row yet.
                        gtfsDescDic.Remove(tripId);
                    }
                    else
                    {
                        //備考が空白でないもの、もしくはGTFSRootにtrip_idが存在しないものは廃止にする
                        if (routeDesc != "" || tripDesc != "" || GTFSRoot.TripIdDic.ContainsKey(tripId) == false)
                        {
                            if (ExcelUtil.GetValue(sheet.Cells[i, keyIndexDic["廃止"]]) != "1")
                            {
                                sheet.Cells[i, keyIndexDic["廃止"]].Value = 1;
                            }
                        }
                    }                                    
                }

                //追加分の行の処理
                keyList = gtfsDescDic.Keys.ToList();

                foreach (var trip_id in keyList)
                {
                    if (descDic.ContainsKey(trip_id) == false)
                    {
                        //増加分の行は更新分とは色を変える
                        insertRow = sheet.Dimension.End.Row + 1;

                        sheet.Cells[insertRow, keyIndexDic["route_id"]].Value = gtfsDescDic[trip_id].RouteId;
                        sheet.Cells[insertRow, keyIndexDic["route_desc"]].Value = gtfsDescDic[trip_id].RouteDesc;
                        sheet.Cells[insertRow, keyIndexDic["trip_id"]].Value = gtfsDescDic[trip_id].TripId;
                        sheet.Cells[insertRow, keyIndexDic["jp_trip_desc"]].Value = gtfsDescDic[trip_id].JpTripDesc;

                        
                        // The whole new row gets the new-row color, unlike updates, which color
                        // single cells.
                        range = sheet.Cells[insertRow, 1, insertRow, sheet.Dimension.End.Column];
                        range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(GTFSCommon.Common.Constants.COLOR_INDEX_NEW);

                    }
                }

                //削除対象行 の色付け処理
                //不要もしくは廃止列に1が存在する行が対象
                keyList = descDic.Keys.ToList();
                // Runs after all update and new-row coloring, so the delete color covers those on
                // flagged rows. A row counts when 不要 or 廃止 is 1.
                for (var i = 2; i <= sheet.Dimension.End.Row; i++)
                {
                    var fuyouFlg = "";

                    if (ExcelUtil.GetValue(sheet.Cells[i, keyIndexDic["不要"]]) == "1")
                    {
                        fuyouFlg = "1";
                    }

                    // 廃止も対象に入れる

                    if (ExcelUtil.GetValue(sheet.Cells[i, keyIndexDic["廃止"]]) == "1")
                    {
                        fuyouFlg = "1";
                    }

                    //削除対象だったら色付け
                    if (fuyouFlg == "1")
                    {
                        range = sheet.Cells[i, 1, i, sheet.Dimension.End.Column];
                        range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(GTFSCommon.Common.Constants.COLOR_INDEX_DELETE);
                    }

                }

                //削除列の数式を設定し直す
                if (sheet.Dimension.End.Row > 1)
                {
                    // Reapplied to every body row, including appended ones, with offsets taken
                    // from this file's column positions.
                    string deleteRule = string.Format("=IF(OR(RC[{0}]=1,RC[{1}]=1),1,0)", (keyIndexDic["廃止"] - keyIndexDic["削除"]).ToString(), (keyIndexDic["不要"] - keyIndexDic["削除"]).ToString());
                    sheet.Cells[2, keyIndexDic["削除"], sheet.Dimension.End.Row, keyIndexDic["削除"]].FormulaR1C1 = deleteRule;
                }

                excelPackage.Save();

            }

            return true;
        }



        #endregion

        #region private

        /// <summary>
        /// Builds the GTFS side keyed by trip id, so a repeated trip id in TripList makes Add
        /// throw. A trip whose route is not in RouteIdDic gets no route description from it. Trips
        /// whose route and trip descriptions are both empty strings are left out.
        /// </summary>
        public Dictionary<string, RouteTripDesc> GetDescListForGTFS(GTFSDataRoot GTFSRoot)
        {
            var ans = new Dictionary<string, RouteTripDesc>();

            foreach (var trip in GTFSRoot.TripList)
            {
                var item = new RouteTripDesc
                {
                    RouteId = trip.RouteId,
                    TripId = trip.Id
                };

                if (GTFSRoot.RouteIdDic.ContainsKey(trip.RouteId))
                {
                    item.RouteDesc = GTFSRoot.RouteIdDic[trip.RouteId].Desc;
                }

                item.JpTripDesc = trip.JpTripDesc;

                if (item.RouteDesc != "" || item.JpTripDesc != "")
                {
                    ans.Add(trip.Id, item);
                }
            }

            return ans;
        }
        /// <summary>
        /// Rebuilds columnDic from the header row; if a header text repeats, its first column wins.
        /// Fields whose column is absent stay unset, and RowIndex records the sheet row.
        /// </summary>
        public Dictionary<string, RouteTripDesc> GetDescListForFile(ExcelWorksheet sheet, ref Dictionary<string, int> columnDic)
        {
            var ans = new Dictionary<string, RouteTripDesc>();
            columnDic.Clear();

            for (int j = 1; j <= sheet.Dimension.End.Column; j++)
            {
                if (!(columnDic.ContainsKey(ExcelUtil.GetValue(sheet.Cells[1, j]))))
                {
                    columnDic.Add(ExcelUtil.GetValue(sheet.Cells[1, j]), j);
                }
            }

            for (var i = 2; i <= sheet.Dimension.End.Row; i++)
            {
                var item = new RouteTripDesc()
                {
                    RowIndex = i
                };

                if (columnDic.ContainsKey("route_id"))
                {
                    item.RouteId = ExcelUtil.GetValue(sheet.Cells[i, columnDic["route_id"]]);
                }

                if (columnDic.ContainsKey("route_desc"))
                {
                    item.RouteDesc = ExcelUtil.GetValue(sheet.Cells[i, columnDic["route_desc"]]);
                }

                if (columnDic.ContainsKey("trip_id"))
                {
                    item.TripId = ExcelUtil.GetValue(sheet.Cells[i, columnDic["trip_id"]]);
                }

                if (columnDic.ContainsKey("jp_trip_desc"))
                {
                    item.JpTripDesc = ExcelUtil.GetValue(sheet.Cells[i, columnDic["jp_trip_desc"]]);
                }

                if (columnDic.ContainsKey("備考番号"))
                {
                    item.TrainNoteCode = ExcelUtil.GetValue(sheet.Cells[i, columnDic["備考番号"]]);
                }

                if (columnDic.ContainsKey("表示する列車備考"))
                {
                    item.TrainNote = ExcelUtil.GetValue(sheet.Cells[i, columnDic["表示する列車備考"]]);
                }

                if (columnDic.ContainsKey("廃止"))
                {
                    item.DeleteFlg = ExcelUtil.GetValue(sheet.Cells[i, columnDic["廃止"]]);
                }

                // Keyed by trip_id, so a repeated trip_id among body rows makes Add throw.
                ans.Add(item.TripId, item);
            }

            return ans;
        }




        #endregion
    }
}
