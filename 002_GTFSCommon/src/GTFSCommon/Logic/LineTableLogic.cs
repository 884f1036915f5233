/*
 * Builds rows of the 路線対応表 sheet as LineTable objects from GTFS route views and reconciles an
 * existing sheet with the current feed. The GetLineTableList overloads turn each distinct route
 * and stop pattern into one row. GetAddRouteList, GetUpdateRouteList and GetDeleteRouteList
 * compare existing rows with freshly built route views, and AddRoute, UpdateRoute and DeleteRoute
 * write those results into an EPPlus worksheet. Matching uses "###"-joined keys whose shape
 * depends on keyType ("Code" or "Name") and isMieruka, so the keys built in the Get...List methods
 * must equal those that UpdateRoute and DeleteRoute rebuild from sheet cells.
 */
using GTFSCommon.Entity;
using GTFSCommon.Util;
using System.Collections.Generic;
using GTFSCommon.Common;
using GTFSCommon.Entity.GTFSData;
using OfficeOpenXml;
using System;
using System.Linq;
using GTFSCommon.Entity.RouteView;

namespace GTFSCommon.Logic
{
    public class LineTableLogic
    {
        /// <summary>
        /// "Code" or "Name"; it picks which row values form the matching key in every comparison
        /// and sheet method.
        /// </summary>
        private string keyType;
        /// <summary>
        /// Only used through dynamic to set a Text property for progress messages. The object
        /// passed in must have a settable Text property, or the three Get...RouteList methods that
        /// report progress fail at run time.
        /// </summary>
        private object statusBar = null;
        /// <summary>
        /// Optional columns that AddOptionHeaders appends to a header list when they are missing.
        /// </summary>
        List<string> optionHeaders = new List<string>() { "便ID", "現金のみ", "近郊区間" };

        /// <summary>
        /// Headers the sheet must contain; CheckLineTableHeader returns those missing from a given
        /// header row.
        /// </summary>
        private static List<string> HEADERS = new List<string>()
        {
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
            "廃止",
            "不要",
            "削除",
            "更新日",
            "備考1",
            "備考2"
        };

        public LineTableLogic(string keyType, object statusBar)
        {
            this.keyType = keyType;
            this.statusBar = statusBar;
        }

        /// <summary>
        /// Produces one LineTable per route ID and exact sequence of stop IDs, in route-view order,
        /// with stop codes and names joined by "|". Each row's TripIDList is filled afterwards with
        /// every trip that shares its key. A stop missing from StopIdDic makes the name lookup
        /// throw KeyNotFoundException.
        /// </summary>
        public List<LineTable> GetLineTableList(GTFSDataRoot gtfsDataRoot, bool isMieruka)
        {
            List<LineTable> lineTableList = new List<LineTable>();
            RouteViewLogic routeLogic = new RouteViewLogic();
            string strKey = "";

            List<RouteView> routeViewList = routeLogic.GetRouteView(gtfsDataRoot, isMieruka);

            List<string> stopIdList = new List<string>();
            List<string> stopNameList = new List<string>();
            List<string> separatedPoleIdList = new List<string>();

            Dictionary<string, List<string>> routeViewDic = new Dictionary<string, List<string>>();
            string stopPatternKey = "";

            foreach (RouteView routeView in routeViewList)
            {
                foreach (RouteViewTrip routeTrip in routeView.RouteViewTripList)
                {
                    // The lists are reused for every trip, so they are cleared here before this
                    // trip's stops are added.
                    stopIdList.Clear();
                    stopNameList.Clear();
                    separatedPoleIdList.Clear();

                    foreach (RouteViewStop stop in routeTrip.RouteStopList)
                    {
                        stopIdList.Add(stop.StopId);
                        stopNameList.Add(gtfsDataRoot.StopIdDic[stop.StopId].Name);
                    }

                    strKey = string.Join("|", stopIdList);

                    // Key example: route R1 with stops A, B, C gives "R1###A|B|C"; a later trip
                    // with the same key only adds its trip ID to routeViewDic and creates no row.
                    stopPatternKey = routeView.RouteId + "###" + strKey;
                    //停車パターン毎の便IDを辞書に紐づける
                    if (routeViewDic.ContainsKey(stopPatternKey))
                    {
                        routeViewDic[stopPatternKey].Add(routeTrip.TripId);
                    }
                    else
                    {
                        routeViewDic.Add(stopPatternKey, new List<string>() { routeTrip.TripId });

                        //同じパターンがなければ、モデルを作成してリストを追加
                        LineTable tmpLineTable = new LineTable();

                        // Agency code and name are looked up by the ID from GetRouteId, which in
                        // isMieruka mode is the route_id behind the trip-derived ID.
                        tmpLineTable.CorpCodeReceived = GTFSDataUtil.GetAgencyId(gtfsDataRoot, GetRouteId(gtfsDataRoot, routeView, isMieruka));
                        tmpLineTable.CorpNameReceived = GTFSDataUtil.GetAgencyName(gtfsDataRoot, GetRouteId(gtfsDataRoot, routeView, isMieruka));

                        tmpLineTable.corpLineCode = routeView.RouteId;
                        if (isMieruka)
                        {
                            // In isMieruka mode the name comes from RouteIdForTripIdDic, copied
                            // into plain Route objects keyed by the trip-derived ID;
                            // GetKeitoFullName throws if the group's route ID is missing from the
                            // dictionary it is given.
                            tmpLineTable.corpLineName = GetKeitoFullName(routeView, gtfsDataRoot.RouteIdForTripIdDic.ToDictionary(x => x.Key, x => new Route { Id = x.Value.Id, ShortName = x.Value.ShortName, LongName = x.Value.LongName }));
                        }
                        else
                        {
                            tmpLineTable.corpLineName = GetKeitoFullName(routeView, gtfsDataRoot.RouteIdDic);
                        }
                        tmpLineTable.corpLineDirection = routeTrip.DirectionId;
                        tmpLineTable.stopPatternCode = strKey;
                        tmpLineTable.stopPatternName = string.Join("|", stopNameList);

                        bool poleFlg = false;
                        foreach (string pole in separatedPoleIdList)
                        {
                            if(pole != "")
                            {
                                poleFlg = true;
                                break;
                            }
                        }
                        if(separatedPoleIdList.Count > 0 & poleFlg)
                        {
                            tmpLineTable.StopPatternPole = string.Join("|", separatedPoleIdList);
                        }

                        // The setter normalises the colour and throws on text it cannot parse.
                        tmpLineTable.LineColor = routeView.RouteColor;

                        tmpLineTable.note1 = routeView.RouteDesc;
                        tmpLineTable.note2 = routeView.RouteHeadsign;

                        lineTableList.Add(tmpLineTable);
                    }
                }
            }

            //停車パターン毎の便IDをもとに系統リストにTripIDをセットする
            for (int i = 0; i < lineTableList.Count; i++)
            {
                // The key is rebuilt from the row's own code and pattern, which are the same parts
                // used for routeViewDic above, so each row finds its trips; the list instance is
                // shared with routeViewDic.
                strKey = lineTableList[i].corpLineCode + "###" + lineTableList[i].stopPatternCode;
                if (routeViewDic.ContainsKey(strKey))
                {
                    lineTableList[i].TripIDList = routeViewDic[strKey];
                }
            }


            return lineTableList;
        }

        /// <summary>
        /// Works like the first overload with these differences: stop codes follow stopIdMode,
        /// parts are joined with "|" when isBMW and "_" otherwise, and pole IDs join the key when
        /// any is non-empty. isMieruka rows are keyed by the route_id behind the trip-derived ID,
        /// and a missing route colour falls back to defaultLineColor. serviceIdDic is refilled,
        /// mapping each service ID to the keys of rows first created by a trip of that service.
        /// </summary>
        public List<LineTable> GetLineTableList(GTFSDataRoot gtfsDataRoot, Dictionary<string, CompactStopId> compactStopIdDic,
            StopIdMode stopIdMode, bool isBMW, bool isMieruka, ref Dictionary<string, List<string>> serviceIdDic, string defaultLineColor)
        {
            string separator = "";
            if (isBMW)
            {
                separator = "|";
            }
            else
            {
                separator = "_";
            }

            List<LineTable> lineTableList = new List<LineTable>();
            RouteViewLogic routeLogic = new RouteViewLogic();
            string strKey = "";
            string strKey2 = "";
            string duplicationCheckKey = "";

            List<string> addedKeyList = new List<string>();
            List<RouteView> routeViewList = routeLogic.GetRouteView(gtfsDataRoot, isMieruka);

            List<string> stopCodeList = new List<string>();
            List<string> stopNameList = new List<string>();
            List<string> separatedPoleIdList = new List<string>();

            Dictionary<string, List<string>> routeViewDic = new Dictionary<string, List<string>>();

            string tmpServiceId = "";

            // Cleared first, so the ref dictionary describes only the rows built in this call.
            serviceIdDic.Clear();

            foreach (RouteView routeView in routeViewList)
            {
                foreach (RouteViewTrip routeTrip in routeView.RouteViewTripList)
                {
                    stopCodeList.Clear();
                    stopNameList.Clear();
                    separatedPoleIdList.Clear();

                    foreach (RouteViewStop stop in routeTrip.RouteStopList)
                    {
                        if (stopIdMode == StopIdMode.短縮IDに置換)
                        {

                            // In 短縮IDに置換 mode, stops without a compact ID keep their raw ID in the
                            // pattern.
                            if (compactStopIdDic.ContainsKey(stop.StopId))
                            {
                                stopCodeList.Add(compactStopIdDic[stop.StopId].CompactId);
                            }
                            else
                            {
                                stopCodeList.Add(stop.StopId);
                            }
                        }
                        else if (stopIdMode == StopIdMode.標柱IDと分割)
                        {
                            //外部システムと連携した場合のstop_idがおかしいため対応
                            if (gtfsDataRoot.StopIdDic.ContainsKey(stop.StopId))
                            {
                                stopCodeList.Add(gtfsDataRoot.StopIdDic[stop.StopId].SeparatedStopId);
                                separatedPoleIdList.Add(gtfsDataRoot.StopIdDic[stop.StopId].SeparatedPoleId);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if (stopIdMode == StopIdMode.特定文字を置換)
                        {
                            //外部システムと連携した場合のstop_idがおかしいため対応
                            if (gtfsDataRoot.StopIdDic.ContainsKey(stop.StopId))
                            {
                                stopCodeList.Add(gtfsDataRoot.StopIdDic[stop.StopId].ReplacedStopId);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            stopCodeList.Add(stop.StopId);
                        }

                        // Names are looked up for every stop that the mode did not skip; an
                        // unknown stop in 短縮IDに置換 or the plain mode stops the whole build with an
                        // Exception naming the stop ID.
                        if (gtfsDataRoot.StopIdDic.ContainsKey(stop.StopId))
                        {
                            stopNameList.Add(gtfsDataRoot.StopIdDic[stop.StopId].Name);
                        }
                        else
                        {
                            throw new Exception(stop.StopId + "がstops.txtに見つかりませんでした。\nGTFSデータを確認してください。");
                        }
                    }

                    //ポールがからであるかを確認
                    bool poleFlg = false;
                    // Pole IDs join the key only when at least one is non-empty; all-empty poles
                    // count as no pole data.
                    foreach (string pole in separatedPoleIdList)
                    {
                        if (pole != "")
                        {
                            poleFlg = true;
                            break;
                        }
                    }

                    //停車パターンキー作成
                    strKey = string.Join(separator, stopCodeList);

                    strKey2 = string.Join(separator, separatedPoleIdList);

                    // tmpServiceId holds the row's route code: the route-view ID, or in isMieruka
                    // mode the route_id found behind the trip-derived ID in RouteIdForTripIdDic.
                    tmpServiceId = routeView.RouteId;

                    if (isMieruka)
                    {
                        if (gtfsDataRoot.RouteIdForTripIdDic.ContainsKey(routeView.RouteId))
                        {
                            tmpServiceId = gtfsDataRoot.RouteIdForTripIdDic[routeView.RouteId].Id;
                        }
                    }

                    //停車パターンキーにポールコードが入るかを確認
                    if (separatedPoleIdList.Count > 0 & poleFlg)
                    {
                        // Key example with poles: route R1, codes S1 and S2, poles P1 and P2,
                        // without isBMW, gives "R1###S1_S2###P1_P2"; without pole data it is
                        // "R1###S1_S2".
                        duplicationCheckKey = tmpServiceId + "###" + strKey + "###" + strKey2;
                    }
                    else
                    {
                        duplicationCheckKey = tmpServiceId + "###" + strKey;
                    }

                    //停車パターンがあったら、便IDを追加
                    if (routeViewDic.ContainsKey(duplicationCheckKey))
                    {
                        routeViewDic[duplicationCheckKey].Add(routeTrip.TripId);
                    }
                    else
                    {
                        routeViewDic.Add(duplicationCheckKey, new List<string>() { routeTrip.TripId });

                        //同じパターンがなければ、モデルを作成してリストを追加
                        LineTable tmpLineTable = new LineTable();

                        tmpLineTable.CorpCodeReceived = GTFSDataUtil.GetAgencyId(gtfsDataRoot, tmpServiceId);
                        tmpLineTable.CorpNameReceived = GTFSDataUtil.GetAgencyName(gtfsDataRoot, tmpServiceId);
                        tmpLineTable.corpLineCode = tmpServiceId;
                        if (isMieruka)
                        {
                            tmpLineTable.corpLineName = GetKeitoFullName(routeView, gtfsDataRoot.RouteIdForTripIdDic.ToDictionary(x => x.Key, x => new Route { Id = x.Value.Id, ShortName = x.Value.ShortName, LongName = x.Value.LongName }));
                        }
                        else
                        {
                            tmpLineTable.corpLineName = GetKeitoFullName(routeView, gtfsDataRoot.RouteIdDic);
                        }
                        tmpLineTable.corpLineDirection = routeTrip.DirectionId;
                        tmpLineTable.stopPatternCode = strKey;
                        tmpLineTable.stopPatternName = string.Join(separator, stopNameList);
                        if (separatedPoleIdList.Count > 0 & poleFlg)
                        {
                            tmpLineTable.StopPatternPole = strKey2;
                        }

                        if(routeView.RouteColor == null || routeView.RouteColor == "")
                        {
                            if(defaultLineColor != null)
                            {
                                tmpLineTable.LineColor = defaultLineColor;
                            }
                        }
                        else
                        {
                            tmpLineTable.LineColor = routeView.RouteColor;
                        }

                        tmpLineTable.note1 = routeView.RouteDesc;
                        tmpLineTable.note2 = routeView.RouteHeadsign;

                        //ダイヤ図作成用に、serviceId、stopPatternCodeを辞書に保存
                        strKey2 = tmpServiceId + "###" + tmpLineTable.stopPatternCode + "###" + tmpLineTable.StopPatternPole;

                        // Only the service of the trip that first creates a row is recorded; later
                        // trips of other services that join the same key add nothing here.
                        if (serviceIdDic.ContainsKey(routeTrip.ServiceId))
                        {
                            serviceIdDic[routeTrip.ServiceId].Add(strKey2);
                        }
                        else
                        {
                            serviceIdDic.Add(routeTrip.ServiceId, new List<string>() { strKey2 });
                        }

                        //新路線・路線分離対応
                        if (addedKeyList.Contains(strKey2))
                        {
                            continue;
                        }
                        addedKeyList.Add(strKey2);

                        lineTableList.Add(tmpLineTable);
                    }
                }
            }

            //停車パターン毎の便IDをもとに系統リストにTripIDをセットする
            for (int i = 0; i < lineTableList.Count; i++)
            {
                // Rows are matched first by the key without poles and then by the key with poles,
                // the two key shapes used for routeViewDic above.
                strKey = lineTableList[i].corpLineCode + "###" + lineTableList[i].stopPatternCode;
                strKey2 = lineTableList[i].corpLineCode + "###" + lineTableList[i].stopPatternCode + "###" + lineTableList[i].StopPatternPole;
                if (routeViewDic.ContainsKey(strKey))
                {
                    lineTableList[i].TripIDList = routeViewDic[strKey];
                }
                else if (routeViewDic.ContainsKey(strKey2))
                {
                    lineTableList[i].TripIDList = routeViewDic[strKey2];
                }
            }


            return lineTableList;
        }

        /// <summary>
        /// Returns the required headers absent from headers, in HEADERS order; extra or repeated
        /// headers are ignored, and an empty result means the header row is complete.
        /// </summary>
        public List<string> CheckLineTableHeader(List<string> headers)
        {
            List<string> notExistHeaders = new List<string>(HEADERS);
            for (int i = 0; i < headers.Count; i++)
            {
                if (notExistHeaders.Contains(headers[i]))
                {
                    notExistHeaders.Remove(headers[i]);
                }
            }
            return notExistHeaders;
        }

        /// <summary>
        /// Returns new rows for route views that match no existing row. Each existing row removes
        /// the route views whose key equals its own, and every view left over becomes a LineTable.
        /// Codes, names and poles of that row come from the view's first trip, its colour falls
        /// back to defaultLineColor, and its trip list holds every trip of the view. In Name mode,
        /// views whose route is not in RouteIdDic are never removed here.
        /// </summary>
        public List<LineTable> GetAddRouteList(GTFSDataRoot gtfsDataRoot, List<LineTable> lineTableList,
            Dictionary<string, CompactStopId> compactStopIdDic, StopIdMode stopIdMode, bool isBMW, bool isMieruka, string defaultLineColor)
        {
            List<LineTable> addLineList = new List<LineTable>();
            RouteViewLogic routeLogic = new RouteViewLogic();
            ((dynamic)statusBar).Text = "追加された系統を抽出";

            List<RouteView> routeViewList = routeLogic.GetRouteView(gtfsDataRoot, isMieruka);

            string addKey = "";
            string routeKey = "";
            foreach (LineTable line in lineTableList)
            {
                // Walks backwards so RemoveAt does not shift route views still to be checked; one
                // existing row can remove several views.
                for (int i = routeViewList.Count - 1; i >= 0; i--)
                {
                    if (keyType == "Code")
                    {
                        if (isMieruka)
                        {
                            routeKey = line.corpLineCode + "###" + line.stopPatternCode + "###" + line.StopPatternPole;
                            // Code keys in isMieruka mode leave out the direction: route code,
                            // stop codes, then pole text. Otherwise the direction of the first
                            // trip sits second, for example "R1###0###S1_S2###P1_P2" without
                            // isMieruka.
                            addKey = GetRouteId(gtfsDataRoot, routeViewList[i], isMieruka) + "###" + GetStopPatternCode(routeViewList[i], gtfsDataRoot.StopIdDic, compactStopIdDic, stopIdMode, isBMW) + "###"
                                + GetStopPatternPole(routeViewList[i], gtfsDataRoot.StopIdDic);
                        }
                        else
                        {
                            routeKey = line.corpLineCode + "###" + line.corpLineDirection + "###" + line.stopPatternCode + "###" + line.StopPatternPole;
                            addKey = routeViewList[i].RouteId + "###" + routeViewList[i].RouteViewTripList[0].DirectionId + "###" + GetStopPatternCode(routeViewList[i], gtfsDataRoot.StopIdDic, compactStopIdDic, stopIdMode, isBMW) + "###"
                                + GetStopPatternPole(routeViewList[i], gtfsDataRoot.StopIdDic);
                        }

                    }
                    else if (keyType == "Name")
                    {
                        // Name keys use route full name, direction and stop-name pattern;
                        // GetStopPatternName joins with "|" when isBMW and "_" otherwise, so isBMW
                        // must match how the stored row was built.
                        routeKey = line.corpLineName + "###" + line.corpLineDirection + "###" + line.stopPatternName;
                        //RouteIdCSVなしのときはroutesに存在しない系統に該当するので無視
                        if (!gtfsDataRoot.RouteIdDic.ContainsKey(GetRouteId(gtfsDataRoot, routeViewList[i], isMieruka)))
                        {
                            continue;
                        }
                        else
                        {
                            addKey = gtfsDataRoot.RouteIdDic[GetRouteId(gtfsDataRoot, routeViewList[i], isMieruka)].GetFullName() + "###" + routeViewList[i].RouteViewTripList[0].DirectionId
                                + "###" + GetStopPatternName(routeViewList[i], gtfsDataRoot.StopIdDic, isBMW);
                        }
                    }

                    if (addKey == routeKey)
                    {
                        //取り込みファイル内に同じキーがあれば、抽出リストから消す
                        routeViewList.RemoveAt(i);
                    }
                }
            }

            //新しく抽出されたRouteViewをモデルに変えて入れ替える
            for (int i = 0; i < routeViewList.Count; i++)
            {
                // The row's code is the view's route ID, or in isMieruka mode the route_id found
                // for the trip-derived ID.
                string tmpServiceId = routeViewList[i].RouteId;

                if (isMieruka)
                {
                    if (gtfsDataRoot.RouteIdForTripIdDic.ContainsKey(routeViewList[i].RouteId))
                    {
                        tmpServiceId = gtfsDataRoot.RouteIdForTripIdDic[routeViewList[i].RouteId].Id;
                    }
                }

                LineTable tmpLineTable = new LineTable();
                tmpLineTable.CorpCodeReceived = GTFSDataUtil.GetAgencyId(gtfsDataRoot, tmpServiceId);
                tmpLineTable.CorpNameReceived = GTFSDataUtil.GetAgencyName(gtfsDataRoot, tmpServiceId);
                tmpLineTable.corpLineCode = tmpServiceId;
                if (isMieruka)
                {
                    tmpLineTable.corpLineName = GetKeitoFullName(routeViewList[i], gtfsDataRoot.RouteIdForTripIdDic.ToDictionary(x => x.Key, x => new Route { Id = x.Value.Id, ShortName = x.Value.ShortName, LongName = x.Value.LongName }));
                }
                else
                {
                    tmpLineTable.corpLineName = GetKeitoFullName(routeViewList[i], gtfsDataRoot.RouteIdDic);
                }
                tmpLineTable.corpLineDirection = routeViewList[i].RouteViewTripList[0].DirectionId;
                tmpLineTable.stopPatternCode = GetStopPatternCode(routeViewList[i], gtfsDataRoot.StopIdDic, compactStopIdDic, stopIdMode, isBMW);
                tmpLineTable.stopPatternName = GetStopPatternName(routeViewList[i], gtfsDataRoot.StopIdDic, isBMW);
                tmpLineTable.StopPatternPole = GetStopPatternPole(routeViewList[i], gtfsDataRoot.StopIdDic);
                if(routeViewList[i].RouteColor == null || routeViewList[i].RouteColor == "")
                {
                    if(defaultLineColor != null)
                    {
                        tmpLineTable.LineColor = defaultLineColor;
                    }
                }
                else
                {
                    tmpLineTable.LineColor = routeViewList[i].RouteColor;
                }
                tmpLineTable.note1 = routeViewList[i].RouteDesc;
                tmpLineTable.note2 = routeViewList[i].RouteHeadsign;

                // TripIDList starts empty in the LineTable constructor, so it ends up holding
                // exactly the view's trips.
                foreach (RouteViewTrip tripId in routeViewList[i].RouteViewTripList)
                {
                    tmpLineTable.TripIDList.Add(tripId.TripId);
                }
                addLineList.Add(tmpLineTable);
            }


            return addLineList;
        }

        /// <summary>
        /// Finds existing rows whose key matches a current route view and whose content differs,
        /// and returns updated copies keyed for UpdateRoute. A change is any difference in system
        /// name, stop-name pattern, pole pattern or trip list, a row marked deleted, an empty
        /// colour that can now be filled, or in isMieruka mode an empty direction that the view can
        /// supply. Each row is compared with its first matching view only. Two rows yielding the
        /// same key stop the run with an Exception naming the row.
        /// </summary>
        public Dictionary<string, LineTable> GetUpdateRouteList(GTFSDataRoot gtfsDataRoot, List<LineTable> lineTableList,
            Dictionary<string, CompactStopId> compactStopIdDic, StopIdMode stopIdMode, bool isBMW, bool isMieruka, string defaultLineColor)
        {
            Dictionary<string, LineTable> updateLineList = new Dictionary<string, LineTable>();
            RouteViewLogic routeLogic = new RouteViewLogic();
            CompactStopIdLogic compactStopIdLogic = new CompactStopIdLogic();
            ((dynamic)statusBar).Text = "更新された系統を抽出";

            List<RouteView> routeViewList = routeLogic.GetRouteView(gtfsDataRoot, isMieruka);

            string addKey = "";
            string routeKey = "";
            string updateKeitoName = "";
            string updateStopPatternName = "";
            string updateStopPatternPole = "";
            string updateLineColor = "";
            // Every row is compared with every view, and the helper calls rebuild the view's
            // strings on each pass, so the work grows with rows times views.
            for (int i = 0; i < lineTableList.Count; i++)
            {
                for (int j = 0; j < routeViewList.Count; j++)
                {
                    if (keyType == "Code")
                    {
                        if (isMieruka)
                        {
                            routeKey = lineTableList[i].corpLineCode + "###" + lineTableList[i].stopPatternCode + "###" + lineTableList[i].StopPatternPole;
                            addKey = GetRouteId(gtfsDataRoot, routeViewList[j], isMieruka) + "###" + GetStopPatternCode(routeViewList[j], gtfsDataRoot.StopIdDic, compactStopIdDic, stopIdMode, isBMW) + "###"
                                + GetStopPatternPole(routeViewList[j], gtfsDataRoot.StopIdDic);
                        }
                        else
                        {
                            routeKey = lineTableList[i].corpLineCode + "###" + lineTableList[i].corpLineDirection + "###" + lineTableList[i].stopPatternCode + "###" + lineTableList[i].StopPatternPole;
                            addKey = routeViewList[j].RouteId + "###" + routeViewList[j].RouteViewTripList[0].DirectionId + "###" + GetStopPatternCode(routeViewList[j], gtfsDataRoot.StopIdDic, compactStopIdDic, stopIdMode, isBMW) + "###"
                                + GetStopPatternPole(routeViewList[j], gtfsDataRoot.StopIdDic);
                        }


                    }
                    else if (keyType == "Name")
                    {
                        // In isMieruka mode Name keys leave out the direction, as the Code keys
                        // do.
                        if (isMieruka)
                        {
                            routeKey = lineTableList[i].corpLineName + "###" + lineTableList[i].stopPatternName;
                            //RouteIdCSVなしのときはroutesに存在しない系統に該当するので無視
                            if (!gtfsDataRoot.RouteIdDic.ContainsKey(GetRouteId(gtfsDataRoot, routeViewList[j], isMieruka)))
                            {
                                continue;
                            }
                            else
                            {
                                addKey = gtfsDataRoot.RouteIdDic[GetRouteId(gtfsDataRoot, routeViewList[j], isMieruka)].GetFullName() + "###" + GetStopPatternName(routeViewList[j], gtfsDataRoot.StopIdDic, isBMW);
                            }
                        }
                        else
                        {
                            routeKey = lineTableList[i].corpLineName + "###" + lineTableList[i].corpLineDirection + "###" + lineTableList[i].stopPatternName;
                            //RouteIdCSVなしのときはroutesに存在しない系統に該当するので無視
                            if (!gtfsDataRoot.RouteIdDic.ContainsKey(routeViewList[j].RouteId))
                            {
                                continue;
                            }
                            else
                            {
                                addKey = gtfsDataRoot.RouteIdDic[routeViewList[j].RouteId].GetFullName() + "###" + routeViewList[j].RouteViewTripList[0].DirectionId
                                    + "###" + GetStopPatternName(routeViewList[j], gtfsDataRoot.StopIdDic, isBMW);
                            }
                        }
                            
                    }

                    // The view's current trips, system name, stop-name pattern, pole pattern and
                    // normalised colour are compared with the stored row below.
                    List<string> tripIdList = new List<string>();
                    //抽出結果の便ID配列
                    foreach (RouteViewTrip rvt in routeViewList[j].RouteViewTripList)
                    {
                        tripIdList.Add(rvt.TripId);
                    }

                    //抽出結果の系統名
                    if (isMieruka)
                    {
                        updateKeitoName = GetKeitoFullName(routeViewList[j], gtfsDataRoot.RouteIdForTripIdDic.ToDictionary(x => x.Key, x => new Route { Id = x.Value.Id, ShortName = x.Value.ShortName, LongName = x.Value.LongName }));
                    }
                    else
                    {
                        updateKeitoName = GetKeitoFullName(routeViewList[j], gtfsDataRoot.RouteIdDic);
                    }
                    //抽出結果の停車パターン
                    updateStopPatternName = GetStopPatternName(routeViewList[j], gtfsDataRoot.StopIdDic, isBMW);
                    //抽出結果の停車パターン(ポール)
                    updateStopPatternPole = GetStopPatternPole(routeViewList[j], gtfsDataRoot.StopIdDic);
                    // EditLineColor turns six-digit hex into "R:G:B" and leaves other text as it
                    // is; the result fills an empty row colour below. Trip lists are compared as
                    // "|"-joined text, so the same trips in a different order count as a change.
                    updateLineColor = LineTable.EditLineColor(routeViewList[j].RouteColor);

                    //抽出結果とキーが一致し、変更があれば更新リストに追加
                    if ((addKey == routeKey) && ((lineTableList[i].corpLineName != updateKeitoName) || (lineTableList[i].stopPatternName != updateStopPatternName)
                        || (lineTableList[i].StopPatternPole != updateStopPatternPole) || (lineTableList[i].deleteFlg == "1")
                        || (string.Join("|", lineTableList[i].TripIDList) != string.Join("|", tripIdList))
                        || (lineTableList[i].LineColor == "" && (updateLineColor != "" || ((defaultLineColor != null) && (defaultLineColor != "")))) || (isMieruka && lineTableList[i].corpLineDirection == "" && routeViewList[j].RouteViewTripList[0].DirectionId != "")))
                    {
                        // Works on a copy, so the caller's row keeps the values read from the
                        // sheet.
                        LineTable tmpUpdateLineTable = new LineTable(lineTableList[i]);

                        // Each changed value goes into the copy and the old value moves into the
                        // matching ...Before field; an unchanged value clears that field.
                        if (lineTableList[i].corpLineName != updateKeitoName)
                        {
                            tmpUpdateLineTable.corpLineName = updateKeitoName;
                            tmpUpdateLineTable.corpLineNameBefore = lineTableList[i].corpLineName;
                        }
                        else
                        {
                            tmpUpdateLineTable.corpLineNameBefore = "";
                        }

                        if (lineTableList[i].stopPatternName != updateStopPatternName)
                        {
                            tmpUpdateLineTable.stopPatternName = updateStopPatternName;
                            tmpUpdateLineTable.stopPatternNameBefore = lineTableList[i].stopPatternName;
                        }
                        else
                        {
                            tmpUpdateLineTable.stopPatternNameBefore = "";
                        }

                        if (lineTableList[i].StopPatternPole != updateStopPatternPole)
                        {
                            tmpUpdateLineTable.StopPatternPole = updateStopPatternPole;
                            tmpUpdateLineTable.StopPatternPoleBefore = lineTableList[i].StopPatternPole;
                        }
                        else
                        {
                            tmpUpdateLineTable.StopPatternPoleBefore = "";
                        }

                        // Resets the deleted flag, so a row found in the feed again is written
                        // back as active.
                        if (lineTableList[i].deleteFlg == "1")
                        {
                            //路線_便対応にあった場合は、廃止行を抽出リストに乗せる時があるため、それを防ぐ
                            tmpUpdateLineTable.deleteFlg = "0";
                        }
                        if (string.Join("|", lineTableList[i].TripIDList) != string.Join("|", tripIdList))
                        {
                            tmpUpdateLineTable.TripIDList = tripIdList.ToList();
                        }
                        // An empty colour takes the view's colour, or defaultLineColor when the
                        // view has none; a non-empty colour is never overwritten here.
                        if (lineTableList[i].LineColor == "")
                        {
                            if(updateLineColor == "")
                            {
                                if(defaultLineColor != null)
                                {
                                    tmpUpdateLineTable.LineColor = defaultLineColor;
                                }
                            }
                            else
                            {
                                tmpUpdateLineTable.LineColor = updateLineColor;
                            }
                        }
                        if (isMieruka && lineTableList[i].corpLineDirection == "" && routeViewList[j].RouteViewTripList[0].DirectionId != "")
                        {
                            tmpUpdateLineTable.corpLineDirection = routeViewList[j].RouteViewTripList[0].DirectionId;
                        }

                        // Code keys are built from the copy and Name keys from the original row,
                        // so the Name key still holds the names that UpdateRoute reads from the
                        // sheet cells when it rebuilds its key.
                        string tmpKey = "";
                        if (keyType == "Code")
                        {
                            if (isMieruka)
                            {
                                tmpKey = tmpUpdateLineTable.corpLineCode + "###" + tmpUpdateLineTable.stopPatternCode + "###" + tmpUpdateLineTable.StopPatternPole;

                            }
                            else
                            {
                                tmpKey = tmpUpdateLineTable.corpLineCode + "###" + tmpUpdateLineTable.corpLineDirection + "###" + tmpUpdateLineTable.stopPatternCode + "###" + tmpUpdateLineTable.StopPatternPole;
                            }
                        }
                        else if (keyType == "Name")
                        {
                            if (isMieruka)
                            {
                                tmpKey = lineTableList[i].corpLineName + "###" + lineTableList[i].stopPatternName;
                            }
                            else
                            {
                                tmpKey = lineTableList[i].corpLineName + "###" + lineTableList[i].corpLineDirection + "###" + lineTableList[i].stopPatternName;

                            }
                        }

                        if (updateLineList.ContainsKey(tmpKey))
                        {
                            if(keyType == "Code")
                            {
                                throw new Exception(string.Format("路線対応表にて以下の行が重複しているため処理を中断します。\n事_系統コード:{0}、事_向:{1}、停車パターン(停留所コード):{2}、停車パターン(ポールコード):{3}", tmpUpdateLineTable.corpLineCode, tmpUpdateLineTable.corpLineDirection, tmpUpdateLineTable.stopPatternCode, tmpUpdateLineTable.StopPatternPole));
                            }
                            else if(keyType == "Name")
                            {
                                throw new Exception(string.Format("路線対応表にて以下の行が重複しているため処理を中断します。\n事_系統名:{0}、事_向:{1}、停車パターン(停留所名):{2}", tmpUpdateLineTable.corpLineName, tmpUpdateLineTable.corpLineDirection, tmpUpdateLineTable.stopPatternName));
                            }
                        }
                        else
                        {
                            updateLineList.Add(tmpKey, tmpUpdateLineTable);
                        }
                        // Stops at the first matching view for this row.
                        break;
                    }
                }
            }


            return updateLineList;
        }

        /// <summary>
        /// Marks rows whose key matches no current route view as deleted. The keys of all views go
        /// into a hash set, then each row with a non-blank key part is looked up, and misses are
        /// returned under the key shape that DeleteRoute rebuilds from the sheet. The row object
        /// from lineTableList itself gets deleteFlg "1", so the caller's list changes too. Rows
        /// already flagged are included again, and two missing rows with the same key make
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, LineTable> GetDeleteRouteList(GTFSDataRoot gtfsDataRoot, List<LineTable> lineTableList,
            Dictionary<string, CompactStopId> compactStopIdDic, StopIdMode stopIdMode, bool isBMW, bool isMieruka)
        {
            Dictionary<string, LineTable> deleteLineList = new Dictionary<string, LineTable>();
            RouteViewLogic routeViewLogic = new RouteViewLogic();
            ((dynamic)statusBar).Text = "廃止された系統を抽出";

            //GTFSデータから抽出した系統
            List<RouteView> routeViewList = routeViewLogic.GetRouteView(gtfsDataRoot, isMieruka);
            // Holds one key per current route view, built with the same shapes as the row keys
            // below.
            HashSet<string> routeHash = new HashSet<string>();

            string routeIdKey = "";
            for (int i = 0; i < routeViewList.Count; i++)
            {
                if (keyType == "Code")
                {
                    if(isMieruka)
                    {
                        routeIdKey = GetRouteId(gtfsDataRoot, routeViewList[i], isMieruka) + "###" + GetStopPatternCode(routeViewList[i], gtfsDataRoot.StopIdDic, compactStopIdDic, stopIdMode, isBMW) + "###"
                            + GetStopPatternPole(routeViewList[i], gtfsDataRoot.StopIdDic);
                    }
                    else
                    {
                        routeIdKey = routeViewList[i].RouteId + "###" + routeViewList[i].RouteViewTripList[0].DirectionId + "###" + GetStopPatternCode(routeViewList[i], gtfsDataRoot.StopIdDic, compactStopIdDic, stopIdMode, isBMW) + "###"
                            + GetStopPatternPole(routeViewList[i], gtfsDataRoot.StopIdDic);
                    }

                    routeHash.Add(routeIdKey);
                }
                else if (keyType == "Name")
                {
                    if(isMieruka)
                    {
                        // In Name mode, views whose route is missing from RouteIdDic add no key,
                        // so rows named after them count as deleted.
                        if (!gtfsDataRoot.RouteIdDic.ContainsKey(GetRouteId(gtfsDataRoot, routeViewList[i], isMieruka)))
                        {
                            continue;
                        }
                        else
                        {
                            routeIdKey = gtfsDataRoot.RouteIdDic[GetRouteId(gtfsDataRoot, routeViewList[i], isMieruka)].GetFullName() + "###" + GetStopPatternName(routeViewList[i], gtfsDataRoot.StopIdDic, isBMW);
                        }
                    }
                    else
                    {
                        //RouteIdCSVなしのときはroutesに存在しない系統に該当するので無視
                        if (!gtfsDataRoot.RouteIdDic.ContainsKey(routeViewList[i].RouteId))
                        {
                            continue;
                        }
                        else
                        {
                            routeIdKey = gtfsDataRoot.RouteIdDic[routeViewList[i].RouteId].GetFullName() + "###" + routeViewList[i].RouteViewTripList[0].DirectionId
                                + "###" + GetStopPatternName(routeViewList[i], gtfsDataRoot.StopIdDic, isBMW);
                        }

                    }
                    routeHash.Add(routeIdKey);
                }

            }

            string lineKey = "";
            for (int i = 0; i < lineTableList.Count; i++)
            {
                if (keyType == "Code")
                {
                    // Rows whose code, direction and pattern are all empty are skipped, so blank
                    // sheet lines are never marked deleted.
                    if (lineTableList[i].corpLineCode == "" && lineTableList[i].corpLineDirection == "" && lineTableList[i].stopPatternCode == "")
                    {
                        continue;
                    }
                }
                else if (keyType == "Name")
                {
                    if (lineTableList[i].corpLineName == "" && lineTableList[i].corpLineDirection == "" && lineTableList[i].stopPatternName == "")
                    {
                        continue;
                    }
                }

                lineKey = "";
                if (keyType == "Code")
                {
                    if(isMieruka)
                    {
                        lineKey = lineTableList[i].corpLineCode + "###" + lineTableList[i].stopPatternCode + "###" + lineTableList[i].StopPatternPole;
                    }
                    else
                    {
                        lineKey = lineTableList[i].corpLineCode + "###" + lineTableList[i].corpLineDirection + "###" + lineTableList[i].stopPatternCode + "###" + lineTableList[i].StopPatternPole;
                    }

                }
                else if (keyType == "Name")
                {
                    if(isMieruka)
                    {
                        lineKey = lineTableList[i].corpLineName + "###" + lineTableList[i].stopPatternName;
                    }
                    else
                    {
                        lineKey = lineTableList[i].corpLineName + "###" + lineTableList[i].corpLineDirection + "###" + lineTableList[i].stopPatternName;
                    }
                }

                if (!routeHash.Contains(lineKey))
                {
                    LineTable tmpLineTable = new LineTable();
                    // tmpLineTable ends up referring to the caller's row, so the flag set below
                    // changes that row.
                    tmpLineTable = lineTableList[i];
                    tmpLineTable.deleteFlg = "1";
                    string dicKey = "";
                    if (keyType == "Code")
                    {
                        if(isMieruka)
                        {
                            dicKey = tmpLineTable.corpLineCode + "###" + tmpLineTable.stopPatternCode + "###" + tmpLineTable.StopPatternPole;

                        }
                        else
                        {
                            dicKey = tmpLineTable.corpLineCode + "###" + tmpLineTable.corpLineDirection + "###" + tmpLineTable.stopPatternCode + "###" + tmpLineTable.StopPatternPole;
                        }
                    }
                    if (keyType == "Name")
                    {
                        if (isMieruka)
                        {
                            dicKey = tmpLineTable.corpLineName + "###" + tmpLineTable.stopPatternName;
                        }
                        else
                        {
                            dicKey = tmpLineTable.corpLineName + "###" + tmpLineTable.corpLineDirection + "###" + tmpLineTable.stopPatternName;
                        }
                    }
                    deleteLineList.Add(dicKey, tmpLineTable);
                }
            }
            return deleteLineList;
        }

        /// <summary>
        /// Appends each added row below the sheet's last used row, writing only columns present in
        /// headerDic, 廃止 as 0 and 更新日 as today's dotted date. It then fills the whole row with
        /// Constants.COLOR_INDEX_NEW and sets its font. Any failure is rethrown as an Exception
        /// with a prefixed message. The sheet must already contain cells, since Dimension is read
        /// for the next row.
        /// </summary>
        public void AddRoute(ExcelWorksheet sheet, Dictionary<string, int> headerDic, List<LineTable> addLineList)
        {
            ExcelRange r = null;
            int row = -1;
            try
            {
                foreach (LineTable line in addLineList)
                {
                    // Read again for each line, so each new row lands below the one just written.
                    row = sheet.Dimension.End.Row + 1;

                    if (headerDic.ContainsKey("事_会社コード"))
                    {
                        sheet.Cells[row, headerDic["事_会社コード"]].Value = line.CorpCodeReceived;
                    }
                    if (headerDic.ContainsKey("事_会社名"))
                    {
                        sheet.Cells[row, headerDic["事_会社名"]].Value = line.CorpNameReceived;
                    }
                    if (headerDic.ContainsKey("事_系統コード"))
                    {
                        sheet.Cells[row, headerDic["事_系統コード"]].Value = line.corpLineCode;
                    }
                    if (headerDic.ContainsKey("事_系統名"))
                    {
                        sheet.Cells[row, headerDic["事_系統名"]].Value = line.corpLineName;
                    }
                    if (headerDic.ContainsKey("事_向"))
                    {
                        sheet.Cells[row, headerDic["事_向"]].Value = line.corpLineDirection;
                    }
                    if (headerDic.ContainsKey("停車パターン(停留所コード)"))
                    {
                        sheet.Cells[row, headerDic["停車パターン(停留所コード)"]].Value = line.stopPatternCode;
                    }
                    if (headerDic.ContainsKey("停車パターン"))
                    {
                        sheet.Cells[row, headerDic["停車パターン"]].Value = line.stopPatternName;
                    }
                    if (headerDic.ContainsKey("停車パターン(ポールコード)"))
                    {
                        sheet.Cells[row, headerDic["停車パターン(ポールコード)"]].Value = line.StopPatternPole;
                    }
                    if (headerDic.ContainsKey("路線色"))
                    {
                        sheet.Cells[row, headerDic["路線色"]].Value = line.LineColor;
                    }
                    if (headerDic.ContainsKey("廃止"))
                    {
                        sheet.Cells[row, headerDic["廃止"]].Value = 0;
                    }
                    if (headerDic.ContainsKey("更新日"))
                    {
                        sheet.Cells[row, headerDic["更新日"]].Value = DateTime.Now.ToString("yyyy.MM.dd");
                    }
                    if (headerDic.ContainsKey("備考1"))
                    {
                        sheet.Cells[row, headerDic["備考1"]].Value = line.note1;
                    }
                    if (headerDic.ContainsKey("備考2"))
                    {
                        sheet.Cells[row, headerDic["備考2"]].Value = line.note2;
                    }
                    if (headerDic.ContainsKey("便ID"))
                    {
                        // Trip IDs are stored "|"-joined, the same text that UpdateRoute and
                        // GetUpdateRouteList compare.
                        sheet.Cells[row, headerDic["便ID"]].Value = string.Join("|", line.TripIDList);
                    }

                    // The fill spans column 1 to the sheet's last used column, which can be wider
                    // than the columns written.
                    r = sheet.Cells[row, 1, row, sheet.Dimension.End.Column];
                    r.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                    r.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_NEW);
                    r.Style.Font.Name = "游ゴシック";
                    r.Style.Font.Size = 11;
                }

            }
            catch (Exception e)
            {
                throw new Exception("系統の追加に失敗しました。\n" + e.Message);
            }


        }

        /// <summary>
        /// Scans data rows from row 2, rebuilds each row's key from its cells in the shape
        /// GetUpdateRouteList used, and for a matching entry writes the changed values, marking
        /// each changed cell with Constants.COLOR_INDEX_UPDATE. Every header used in the key and in
        /// the writes must be in headerDic; a missing one throws KeyNotFoundException, rethrown
        /// with a prefixed message. 更新日 is set on every matched row, even when nothing else
        /// changed.
        /// </summary>
        public void UpdateRoute(ExcelWorksheet sheet, Dictionary<string, int> headerDic, Dictionary<string, LineTable> updateLineList, bool isMieruka)
        {
            ExcelRange r = null;
            string sheetKey = "";
            List<int> changeCell = new List<int>();
            try
            {
                // Row 1 holds the headers, so data starts at row 2.
                for (int row = 2; row <= sheet.Dimension.End.Row; row++)
                {
                    if (keyType == "Code")
                    {
                        if (isMieruka)
                        {
                            //眺める君のみ向はChangeLogic,GTFSDataUtilの作成も参照
                            sheetKey = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_系統コード"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン(停留所コード)"]]) + "###" + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン(ポールコード)"]]);
                        }
                        else
                        {
                            //眺める君のみ向はChangeLogic,GTFSDataUtilの作成も参照
                            sheetKey = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_系統コード"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_向"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン(停留所コード)"]]) + "###" + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン(ポールコード)"]]);
                        }

                    }
                    else if (keyType == "Name")
                    {
                        if(isMieruka)
                        {
                            //眺める君のみ向はChangeLogic,GTFSDataUtilの作成も参照
                            sheetKey = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_系統名"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン"]]);
                        }
                        else
                        {
                            sheetKey = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_系統名"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_向"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン"]]);
                        }
                    }

                    if (updateLineList.ContainsKey(sheetKey))
                    {
                        LineTable tmpLineTable = updateLineList[sheetKey];
                        changeCell.Clear();

                        if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_系統名"]]) != tmpLineTable.corpLineName)
                        {
                            sheet.Cells[row, headerDic["事_系統名"]].Value = tmpLineTable.corpLineName;
                            changeCell.Add(headerDic["事_系統名"]);
                        }
                        // The earlier-name column is always written, so an unchanged name clears
                        // it; the other earlier-value columns below are written only when
                        // non-empty.
                        sheet.Cells[row, headerDic["事_系統名元"]].Value = tmpLineTable.corpLineNameBefore;

                        if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_向"]]) != tmpLineTable.corpLineDirection)
                        {
                            sheet.Cells[row, headerDic["事_向"]].Value = tmpLineTable.corpLineDirection;
                            changeCell.Add(headerDic["事_向"]);
                        }

                        if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン(停留所コード)"]]) != tmpLineTable.stopPatternCode)
                        {
                            sheet.Cells[row, headerDic["停車パターン(停留所コード)"]].Value = tmpLineTable.stopPatternCode;
                            changeCell.Add(headerDic["停車パターン(停留所コード)"]);
                        }
                        if (tmpLineTable.StopPatternCodeBefore != "")
                        {
                            sheet.Cells[row, headerDic["停車パターン(停留所コード)元"]].Value = tmpLineTable.StopPatternCodeBefore;
                        }

                        if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン"]]) != tmpLineTable.stopPatternName)
                        {
                            sheet.Cells[row, headerDic["停車パターン"]].Value = tmpLineTable.stopPatternName;
                            changeCell.Add(headerDic["停車パターン"]);
                        }
                        if (tmpLineTable.stopPatternNameBefore != "")
                        {
                            sheet.Cells[row, headerDic["停車パターン元"]].Value = tmpLineTable.stopPatternNameBefore;
                        }

                        if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン(ポールコード)"]]) != tmpLineTable.StopPatternPole)
                        {
                            sheet.Cells[row, headerDic["停車パターン(ポールコード)"]].Value = tmpLineTable.StopPatternPole;
                            changeCell.Add(headerDic["停車パターン(ポールコード)"]);
                        }
                        if (tmpLineTable.StopPatternPoleBefore != "")
                        {
                            sheet.Cells[row, headerDic["停車パターン(ポールコード)元"]].Value = tmpLineTable.StopPatternPoleBefore;
                        }
                        sheet.Cells[row, headerDic["更新日"]].Value = DateTime.Now.ToString("yyyy.MM.dd");

                        object tmpDeleteFlg = null;
                        // A flag that parses as an integer is written to the cell as a number;
                        // anything else is written as text, and both forms are compared with the
                        // cell as text.
                        if (int.TryParse(tmpLineTable.deleteFlg, out int delFlg))
                        {
                            tmpDeleteFlg = delFlg;
                        }
                        else
                        {
                            tmpDeleteFlg = tmpLineTable.deleteFlg;
                        }

                        if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["廃止"]]) != tmpDeleteFlg.ToString())
                        {
                            sheet.Cells[row, headerDic["廃止"]].Value = tmpDeleteFlg;
                            changeCell.Add(headerDic["廃止"]);
                        }
                        if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["便ID"]]) != string.Join("|", tmpLineTable.TripIDList))
                        {
                            sheet.Cells[row, headerDic["便ID"]].Value = string.Join("|", tmpLineTable.TripIDList);
                            changeCell.Add(headerDic["便ID"]);
                        }
                        if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["路線色"]]) != tmpLineTable.LineColor)
                        {
                            sheet.Cells[row, headerDic["路線色"]].Value = tmpLineTable.LineColor;
                            changeCell.Add(headerDic["路線色"]);
                        }

                        // Only cells whose value changed get the update colour; the rest of the
                        // row keeps its style.
                        for (int k = 0; k < changeCell.Count; k++)
                        {
                            r = sheet.Cells[row, changeCell[k]];
                            r.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                            r.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_UPDATE);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                throw new Exception("系統の変更に失敗しました。\n" + e.Message);
            }

        }

        /// <summary>
        /// Scans data rows from row 2 with the same key shapes as UpdateRoute. For rows in
        /// deleteLineList it sets 廃止 to 1 and stamps 更新日 unless 廃止 already reads "1", then colours
        /// the whole row with Constants.COLOR_INDEX_DELETE either way. Missing headers and other
        /// failures are rethrown with a prefixed message.
        /// </summary>
        public void DeleteRoute(ExcelWorksheet sheet, Dictionary<string, int> headerDic, Dictionary<string, LineTable> deleteLineList, bool isMieruka)
        {
            ExcelRange r = null;
            string sheetKey = "";
            try
            {
                for (int row = 2; row <= sheet.Dimension.End.Row; row++)
                {

                    if (keyType == "Code")
                    {
                        if (isMieruka)
                        {
                            sheetKey = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_系統コード"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン(停留所コード)"]]) + "###" + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン(ポールコード)"]]);
                        }
                        else
                        {
                            sheetKey = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_系統コード"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_向"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン(停留所コード)"]]) + "###" + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン(ポールコード)"]]);
                        }

                    }
                    else if (keyType == "Name")
                    {
                        if(isMieruka)
                        {
                            sheetKey = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_系統名"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン"]]);
                        }
                        else
                        {
                            sheetKey = ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_系統名"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["事_向"]]) + "###"
                            + ExcelUtil.GetValue(sheet.Cells[row, headerDic["停車パターン"]]);
                        }
                    }

                    if (deleteLineList.ContainsKey(sheetKey))
                    {
                        LineTable tmpLineTable = deleteLineList[sheetKey];
                        if (ExcelUtil.GetValue(sheet.Cells[row, headerDic["廃止"]]) != "1")
                        {
                            sheet.Cells[row, headerDic["廃止"]].Value = 1;
                            sheet.Cells[row, headerDic["更新日"]].Value = DateTime.Now.ToString("yyyy.MM.dd");
                        }

                        r = sheet.Cells[row, 1, row, sheet.Dimension.End.Column];
                        r.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        r.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_DELETE);
                        r.Style.Font.Name = "游ゴシック";
                        r.Style.Font.Size = 11;
                    }

                }

            }
            catch (Exception e)
            {
                throw new Exception("系統の廃止に失敗しました。\n"+ e.Message);
            }
        }



        /// <summary>
        /// 見える化の場合、トリップIDから得た系統IDを路線ID(route_id)に置き換える
        /// </summary>
        private string GetRouteId(GTFSDataRoot gtfsDataRoot, RouteView routeView, bool isMieruka)
        {
            // Without isMieruka, or when the view's ID is not a key of RouteIdForTripIdDic, the
            // view's own route ID is returned.
            if (isMieruka && gtfsDataRoot.RouteIdForTripIdDic.ContainsKey(routeView.RouteId))
            {
                return gtfsDataRoot.RouteIdForTripIdDic[routeView.RouteId].Id;
            }
            return routeView.RouteId;
        }

        /// <summary>
        /// Builds "short_long" from the given dictionary, leaving out empty parts, and throws an
        /// Exception naming the ID when the view's route ID is not in it. Example: short "10" with
        /// an empty long name gives "10".
        /// </summary>
        public string GetKeitoFullName(RouteView routeView, Dictionary<string, Route> routeIdDic)
        {
            List<string> nameList = new List<string>();

            if (!routeIdDic.ContainsKey(routeView.RouteId))
            {
                throw new Exception("routes.txtに以下の系統IDが見つかりませんでした。：" + routeView.RouteId);
            }

            if (routeIdDic[routeView.RouteId].ShortName != "")
            {
                nameList.Add(routeIdDic[routeView.RouteId].ShortName);
            }

            if (routeIdDic[routeView.RouteId].LongName != "")
            {
                nameList.Add(routeIdDic[routeView.RouteId].LongName);
            }

            return string.Join("_", nameList);
        }

        /// <summary>
        /// Reads the first trip's stops; trips in a view were grouped by identical StopPattern in
        /// GetUniqueTripList, so the first trip stands for the group. An unknown stop ID throws
        /// KeyNotFoundException.
        /// </summary>
        public string GetStopPatternName(RouteView routeView, Dictionary<string, Stop> stopIdDic, bool isBMW)
        {
            List<string> nameList = new List<string>();

            foreach (RouteViewStop rvs in routeView.RouteViewTripList[0].RouteStopList)
            {
                nameList.Add(stopIdDic[rvs.StopId].Name);
            }

            if (isBMW)
            {
                return string.Join("|", nameList);
            }
            else
            {
                return string.Join("_", nameList);
            }

        }

        /// <summary>
        /// Pole IDs are joined with "_" without an isBMW switch. All-empty poles give "", so rows
        /// without pole data carry an empty pole column; poles P1 and "" give "P1_".
        /// </summary>
        public string GetStopPatternPole(RouteView routeView, Dictionary<string, Stop> stopIdDic)
        {
            List<string> poleCodeList = new List<string>();

            foreach (RouteViewStop rvs in routeView.RouteViewTripList[0].RouteStopList)
            {
                poleCodeList.Add(stopIdDic[rvs.StopId].SeparatedPoleId);
            }

            //ポールコードの配列にポールコードが空です場合は""を返すように
            bool poleFlg = false;
            foreach (string pole in poleCodeList)
            {
                if (pole != "")
                {
                    poleFlg = true;
                    break;
                }
            }
            if (poleFlg)
            {
                return string.Join("_", poleCodeList);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// With isBMW, the raw stop IDs are joined with "|" whatever stopIdMode is, and unknown
        /// stops pass through. Otherwise each stop must exist in stopDic or an Exception names it.
        /// Its code is the split ID, the replaced ID, or for any other mode the value from
        /// CompactStopIdLogic.GetCompactStopId, joined with "_".
        /// </summary>
        public string GetStopPatternCode(RouteView routeView, Dictionary<string, Stop> stopDic, Dictionary<string, CompactStopId> compactStopIdDic, StopIdMode stopIdMode, bool isBMW)
        {
            CompactStopIdLogic compactStopIdLogic = new CompactStopIdLogic();

            List<string> stopIdList = new List<string>();

            if (isBMW)
            {
                foreach (RouteViewStop stop in routeView.RouteViewTripList[0].RouteStopList)
                {
                    stopIdList.Add(stop.StopId);
                }

                return string.Join("|", stopIdList);
            }
            else
            {
                foreach (RouteViewStop stop in routeView.RouteViewTripList[0].RouteStopList)
                {
                    if (!stopDic.ContainsKey(stop.StopId))
                    {
                        throw new Exception(string.Format("stops.txtに存在しないコードがstop_times.txtで使用されています。{0}停留所コード：{1}", Environment.NewLine, stop.StopId));
                    }
                    if (stopIdMode == StopIdMode.標柱IDと分割)
                    {
                        stopIdList.Add(stopDic[stop.StopId].SeparatedStopId);
                    }
                    else if (stopIdMode == StopIdMode.特定文字を置換)
                    {
                        stopIdList.Add(stopDic[stop.StopId].ReplacedStopId);
                    }
                    else
                    {
                        stopIdList.Add(compactStopIdLogic.GetCompactStopId(stop.StopId, compactStopIdDic));
                    }
                }

                return string.Join("_", stopIdList);
            }

        }

        /// <summary>
        /// Always uses the four-part Code key of code, direction, stop codes and poles, whatever
        /// keyType is. Every occurrence after the first is listed, so three equal rows give two
        /// lines. Returns "" when there are no duplicates.
        /// </summary>
        public string CheckDuplicationKey(List<LineTable> lineTableList)
        {
            HashSet<string> hash = new HashSet<string>();
            string key = "";
            List<string> duplicationList = new List<string>();
            for (int i = 0; i < lineTableList.Count; i++)
            {
                key = lineTableList[i].corpLineCode + "###" + lineTableList[i].corpLineDirection + "###" + lineTableList[i].stopPatternCode + "###" + lineTableList[i].StopPatternPole;

                if (hash.Contains(key))
                {
                    duplicationList.Add(string.Format("事_系統コード：{0}、事_向：{1}、停車パターン(停留所コード)：{2}、停車パターン(ポールコード)：{3}", lineTableList[i].corpLineCode, lineTableList[i].corpLineDirection, lineTableList[i].stopPatternCode, lineTableList[i].StopPatternPole));
                }
                else
                {
                    hash.Add(key);
                }
            }

            if (duplicationList.Count > 0)
            {
                return "以下の行が重複しています。路線対応表を確認し、不要な行を削除してください（フラグではなく物理的に消してください）。" + Environment.NewLine + string.Join(Environment.NewLine, duplicationList);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the first non-empty colour in list order, which the setter has already stored as
        /// "R:G:B", or Constants.DEFAULT_LINE_COLOR when every row's colour is empty.
        /// </summary>
        public string GetDefaultLineColor(List<LineTable> lineTableList)
        {
            //戻り値(初期値)
            string lineColor = Constants.DEFAULT_LINE_COLOR;

            //路線対応表をもとにデフォルトの路線色を決める
            foreach (LineTable line in lineTableList)
            {
                if(line.LineColor != "")
                {
                    lineColor = line.LineColor;
                    break;
                }
            }
            return lineColor;
        }

        /// <summary>
        /// Appends missing option headers to targetHeaders in place and returns only the ones it
        /// appended.
        /// </summary>
        public List<string> AddOptionHeaders(List<string> targetHeaders)
        {
            List<string> addedHeaders = new List<string>();
            foreach (string optionHeader in optionHeaders)
            {
                if (!targetHeaders.Contains(optionHeader))
                {
                    targetHeaders.Add(optionHeader);
                    addedHeaders.Add(optionHeader);
                }
            }
            return addedHeaders;
        }

        /// <summary>
        /// Inserts one column after the last used column, writes the header in row 1 and records
        /// its index in headerDic. Dictionary.Add throws if the name is already present, and the
        /// sheet must already contain cells for Dimension to be read.
        /// </summary>
        public void AddColumn(string columnName, ExcelWorksheet sheet, ref Dictionary<string, int> headerDic)
        {
            int newColumnIndex = sheet.Dimension.End.Column + 1;
            sheet.InsertColumn(sheet.Dimension.End.Column + 1, 1);
            headerDic.Add(columnName, newColumnIndex);
            sheet.Cells[1, newColumnIndex].Value = columnName;
        }
    }
}
