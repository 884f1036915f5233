/*
 * Reconciles a station correspondence sheet, held as an EPPlus worksheet and as StationTable rows,
 * with the stops of a GTFS feed. GetAddStopList, GetUpdateStopList and GetDeleteStopList compare
 * the two under one key rule set by keyType and isDirect, and return new stops, changed rows and
 * rows to retire. AddStop, UpdateStop and DeleteStop then write those results into the sheet;
 * UpdateStop and DeleteStop rebuild the same key from each row's cells so the dictionaries line up
 * with sheet rows. Header helpers report missing required columns, list absent optional ones,
 * append columns and add degree-minute-second coordinates, and PutColor marks rows whose
 * coordinates are unusable. The instance carries state between calls: the three extraction methods
 * write progress to the dynamic statusBar, and GetUpdateStopList refills UpdateYomiHash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Util;
using OfficeOpenXml;

namespace GTFSCommon.Logic
{
    /// <summary>
    /// An instance is bound to one key rule for its whole life, since keyType and isDirect are set
    /// only in the constructor. The lists produced by the Get methods and the sheet writes that
    /// consume them therefore need the same instance, or instances built with identical settings,
    /// or the keys will not match.
    /// </summary>
    public class StationTableLogic
    {
        //キー種別
        private string keyType;
        //直接指定
        private bool isDirect;

        //ポール名称をコピー
        public bool IsCopyPlatformCode { get; set; }

        //読みを更新した停留所リスト
        public HashSet<string> UpdateYomiHash { get; set; }

        //ステータスバー
        private object statusBar = null;

        //選択可能な項目リスト
        private List<string> optionHeaders = new List<string>() { "事_停留所コード_加工前" ,
                                                                    "事_停留所コード元" ,
                                                                    "緯度_変更" , "経度_変更" ,
                                                                    "ポール名称" , "度(緯)" , "分(緯)" , "秒(緯)" , "小数(緯)" , "度(経)" , "分(経)" , "秒(経)" , "小数(経)" ,
                                                                    "非表示" , "事_ポール名称" , "事_ポール名称元" , "県コード" ,
                                                                    "路線コード" , "第2読み" , "山手線内" , "環状線内" ,
                                                                    "電車特定" , "近郊区間" , "市内中心駅" ,
                                                                    "フリー区間1" , "フリー区間2" , "フリー区間3" , "フリー区間4" , "フリー区間5" , "フリー区間6" , "フリー区間7" , "フリー区間8" , "フリー区間9" , "フリー区間10" ,
                                                                    "フリー区間11" , "フリー区間12" , "フリー区間13" , "フリー区間14" , "フリー区間15" , "フリー区間16" , "フリー区間17" , "フリー区間18" , "フリー区間19" , "フリー区間20" };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="keyType">キー種別</param>
        /// <param name="statusBar">ステータスバー</param>
        /// <param name="isDirect">直接指定の場合、True</param>
        public StationTableLogic(string keyType, object statusBar, bool isDirect)
        {
            // keyType is only ever compared with the literals "Code" and "Name"; no branch in this
            // class handles any other value.
            this.keyType = keyType;
            // statusBar is typed object and used through dynamic, so the object passed in must
            // expose a writable Text property at run time. GetAddStopList, GetUpdateStopList and
            // GetDeleteStopList set it while they run, and runtime binding fails if it is null.
            this.statusBar = statusBar;
            // Platform-name copying is on by default; AddStop is the only method that reads this
            // flag, so callers can switch it off any time before calling AddStop.
            IsCopyPlatformCode = true;
            // isDirect decides the Code-mode key: true keys on the stop code alone, false keys on
            // stop code and pole code joined by "###", for example "1001" versus "1001###2".
            this.isDirect = isDirect;
            // UpdateYomiHash starts empty and is cleared at the start of each GetUpdateStopList
            // call, so afterwards it holds only the reading changes found by the most recent call.
            UpdateYomiHash = new HashSet<string>();
        }

        /// <summary>
        /// 駅テーブルを作成する。
        /// </summary>
        /// <param name="gtfsDataRoot">GTFSデータ</param>
        /// <returns>駅テーブル</returns>
        public List<StationTable> GetStationTableList(GTFSDataRoot gtfsDataRoot)
        {
            // Builds one row per GTFS stop in feed order, with the raw stop ID as the code;
            // stopPoleCode and BaseCorpStopCode are not assigned by this overload.
            List<StationTable> stationTableList = new List<StationTable>();

            foreach (Stop stop in gtfsDataRoot.StopList)
            {
                StationTable st = new StationTable();
                st.stopCode = stop.Id;
                st.stopName = stop.Name;
                st.LatitudeReceived = stop.Lat;
                st.LongitudeReceived = stop.Lon;

                //翻訳データが存在しない場合は空にする。
                if (gtfsDataRoot.TranslationList == null)
                {
                    st.stopYomi = "";
                }
                //あり場合は読みを取得する。
                else
                {
                    // The null test is made on TranslationList but the lookup goes through
                    // TranslationDic, so the dictionary must be populated whenever the list is;
                    // GetReading calls ContainsKey on it directly.
                    st.stopYomi = GetReading(stop, gtfsDataRoot.TranslationDic);
                }

                st.PlatformCode = stop.PlatformCode;

                stationTableList.Add(st);
            }

            return stationTableList;
        }

        /// <summary>
        /// 駅テーブルを作成する。
        /// </summary>
        /// <param name="gtfsDataRoot">GTFSデータ</param>
        /// <param name="compactStopIdDic">短縮ID情報</param>
        /// <param name="stopIdMode">停留所IDの加工の有無</param>
        /// <returns>駅テーブル</returns>
        public List<StationTable> GetStationTableList(GTFSDataRoot gtfsDataRoot, Dictionary<string, CompactStopId> compactStopIdDic, StopIdMode stopIdMode)
        {
            // Same shape as the overload above, but the stored code depends on stopIdMode while
            // BaseCorpStopCode always keeps the raw GTFS ID, so each row can be traced back to its
            // feed stop after its code is shortened, split or rewritten.
            List<StationTable> stationTableList = new List<StationTable>();

            foreach (Stop stop in gtfsDataRoot.StopList)
            {
                StationTable st = new StationTable();

                //停留所IDを短縮IDに置換
                if (stopIdMode == StopIdMode.短縮IDに置換)
                {
                    // Shortened mode looks the raw ID up in compactStopIdDic directly; an ID with
                    // no entry falls back to the raw ID, so a stop "S_0001" missing from the
                    // dictionary keeps "S_0001" as its code.
                    if (compactStopIdDic.ContainsKey(stop.Id))
                    {
                        st.stopCode = compactStopIdDic[stop.Id].CompactId;
                    }
                    else
                    {
                        st.stopCode = stop.Id;
                    }
                }
                //標柱IDと分割
                else if (stopIdMode == StopIdMode.標柱IDと分割)
                {
                    // Split mode is the only mode that fills stopPoleCode; both parts are taken as
                    // already computed on the Stop.
                    st.stopCode = stop.SeparatedStopId;
                    st.stopPoleCode = stop.SeparatedPoleId;
                }
                //特定文字を置換
                else if (stopIdMode == StopIdMode.特定文字を置換)
                {
                    // Replace mode uses ReplacedStopId as already computed on the Stop and leaves
                    // the pole code unassigned.
                    st.stopCode = stop.ReplacedStopId;
                }
                else
                {
                    // Any remaining mode, including 加工しない, keeps the raw ID as the code.
                    st.stopCode = stop.Id;
                }
                // Unlike GetAddStopList, this overload records the raw ID here in every mode,
                // 加工しない included.
                st.BaseCorpStopCode = stop.Id;
                st.stopName = stop.Name;
                st.LatitudeReceived = stop.Lat;
                st.LongitudeReceived = stop.Lon;

                //翻訳データが存在しない場合は空にする。
                if (gtfsDataRoot.TranslationList == null)
                {
                    st.stopYomi = "";
                }
                //ある場合は読みを取得する。
                else
                {
                    st.stopYomi = GetReading(stop, gtfsDataRoot.TranslationDic);
                }

                st.PlatformCode = stop.PlatformCode;

                stationTableList.Add(st);
            }

            return stationTableList;
        }

        /// <summary>
        /// 停留所マスタEXCELのヘッダーをチェックする。
        /// </summary>
        /// <param name="headers"></param>
        public List<string> CheckStationTableHeader(List<string> headers)
        {
            // Starts from a copy of the 19 required names so the static HEADERS list is left
            // unchanged, then strikes out each name found in headers. What remains, in HEADERS
            // order, is the list of missing columns. An empty headers list returns all 19; a name
            // appearing twice in headers is removed once, which is enough because HEADERS holds
            // each name once.
            List<string> addedHeader = new List<string>(HEADERS);

            for (int i = 0; i < headers.Count; i++)
            {
                if (addedHeader.Contains(headers[i]))
                {
                    addedHeader.Remove(headers[i]);
                }
            }

            // An empty result means every required column is present.
            return addedHeader;
        }

        /// <summary>
        /// 追加する停留所リストを返す。
        /// </summary>
        /// <param name="gtfsDataRoot">GTFSデータ</param>
        /// <param name="stationTableList">駅テーブル</param>
        /// <param name="compactStopIdDic">短縮ID情報</param>
        /// <param name="stopIdMode">停留所IDの加工の有無</param>
        /// <returns>追加する停留所リスト</returns>
        public List<StationTable> GetAddStopList(GTFSDataRoot gtfsDataRoot, List<StationTable> stationTableList, Dictionary<string, CompactStopId> compactStopIdDic, StopIdMode stopIdMode)
        {
            ((dynamic)statusBar).Text = "追加された停留所を抽出";

            // Works on a copy of the GTFS stop list so removing matched stops leaves
            // gtfsDataRoot.StopList as it was; whatever survives the matching below has no row in
            // the sheet and is returned as new.
            List<Stop> stopList = new List<Stop>(gtfsDataRoot.StopList);
            List<StationTable> addstopList = new List<StationTable>();

            //短縮ID情報抽出用
            CompactStopIdLogic compactLog = new CompactStopIdLogic();
            // stopCode and poleCode are reassigned for every GTFS stop inside the loop and hold
            // the key that stop would have in the sheet under the current stopIdMode.
            string stopCode = "";
            string poleCode = "";

            // For each sheet row, every still-unmatched GTFS stop is compared with it and removed
            // on a match, so one sheet row can absorb several GTFS stops, for instance two stops
            // sharing a name in Name mode. The work grows with rows times stops.
            foreach (StationTable stationTable in stationTableList)
            {
                // 既存の駅マスタから削除されたものを除く処理
                for (int i = stopList.Count - 1; i >= 0; i--)
                {
                    // The inner loop runs from the end towards index 0 so RemoveAt(i) shifts only
                    // elements already visited; a forward loop would skip the stop that slides
                    // into index i after a removal.
                    if (keyType == "Code")
                    {
                        //停留所IDを標柱IDと分割
                        if (stopIdMode == StopIdMode.標柱IDと分割)
                        {
                            // Split mode compares both parts; the other modes set an empty pole
                            // code for comparison.
                            stopCode = stopList[i].SeparatedStopId;
                            poleCode = stopList[i].SeparatedPoleId;
                        }
                        //特定コードを置換
                        else if (stopIdMode == StopIdMode.特定文字を置換)
                        {
                            stopCode = stopList[i].ReplacedStopId;
                            poleCode = "";
                        }
                        else
                        {
                            // Shortened and unprocessed modes both go through GetCompactStopId, so
                            // the code compared here is whatever that method returns for the raw
                            // ID.
                            stopCode = compactLog.GetCompactStopId(stopList[i].Id, compactStopIdDic); ;
                            poleCode = "";
                        }

                        //直接指定の場合
                        if (isDirect == true)
                        {
                            // Direct mode ignores the pole code, so a GTFS stop whose code matches
                            // any row counts as existing whatever its pole.
                            if (stopCode == stationTable.stopCode)
                            {
                                stopList.RemoveAt(i);
                            }
                        }
                        //重複未対応
                        else
                        {
                            // Otherwise both parts must match: a row with code "1001" and pole "2"
                            // does not absorb a stop split into "1001" and "3", and outside split
                            // mode the row's pole code must be empty to match.
                            if (stopCode == stationTable.stopCode && poleCode == stationTable.stopPoleCode)
                            {
                                stopList.RemoveAt(i);
                            }
                        }
                    }
                    else if (keyType == "Name")
                    {
                        // Name mode compares the raw stop name only and ignores codes entirely.
                        if (stopList[i].Name == stationTable.stopName)
                        {
                            stopList.RemoveAt(i);
                        }
                    }
                }
            }

            // 残った停留所リストを追加するリストに入れる
            foreach (Stop stop in stopList)
            {
                // Each surviving stop becomes a new row whose code is derived by the same mode
                // rules used in the matching above, so on a later run the row matches this stop.
                StationTable st = new StationTable();

                //標柱IDと分割
                if (stopIdMode == StopIdMode.標柱IDと分割)
                {
                    st.stopCode = stop.SeparatedStopId;
                    st.stopPoleCode = stop.SeparatedPoleId;
                }
                //特定文字を置換
                else if (stopIdMode == StopIdMode.特定文字を置換)
                {
                    st.stopCode = stop.ReplacedStopId;
                    st.stopPoleCode = "";
                }
                else
                {
                    st.stopCode = compactLog.GetCompactStopId(stop.Id, compactStopIdDic);
                    st.stopPoleCode = "";
                }

                st.stopName = stop.Name;
                // TranslationDic must be non-null when this method runs, because GetReading calls
                // ContainsKey on it.
                st.stopYomi = GetReading(stop, gtfsDataRoot.TranslationDic);
                st.LatitudeReceived = stop.Lat;
                st.LongitudeReceived = stop.Lon;

                //加工しない場合
                if (stopIdMode == StopIdMode.加工しない)
                {
                    // In 加工しない mode the pre-processing code column is left empty; every other mode
                    // records the raw GTFS ID so the derived code can be traced back.
                    st.BaseCorpStopCode = "";
                }
                else
                {
                    st.BaseCorpStopCode = stop.Id;
                }

                st.PlatformCode = stop.PlatformCode;

                addstopList.Add(st);
            }

            // Result order follows GTFS stop order, which is the order AddStop appends the rows
            // in.
            return addstopList;
        }

        /// <summary>
        /// 更新する停留所リストを返す。
        /// </summary>
        /// <param name="gtfsDataRoot">GTFSデータ</param>
        /// <param name="stationTableList">駅テーブル</param>
        /// <param name="compactStopIdDic">短縮ID情報</param>
        /// <param name="stopIdMode">停留所IDの加工の有無</param>
        /// <returns>更新列リスト</returns>
        public Dictionary<string, StationTable> GetUpdateStopList(GTFSDataRoot gtfsDataRoot, List<StationTable> stationTableList, Dictionary<string, CompactStopId> compactStopIdDic, StopIdMode stopIdMode)
        {
            // Keyed by the same string UpdateStop rebuilds from sheet cells, so the key form used
            // here (code, code###pole, or name) must stay in step with UpdateStop and with the
            // keyType and isDirect settings.
            Dictionary<string, StationTable> updateStopList = new Dictionary<string, StationTable>();

            //短縮ID情報抽出用
            CompactStopIdLogic compactLog = new CompactStopIdLogic();

            //標柱IDと分割の場合
            string targetStopId = "";
            // targetStopId and targetPoleId hold the current GTFS stop's code and pole as the
            // sheet would show them; the lambdas below capture them and run during Count and
            // First, before the next iteration reassigns them.
            string targetPoleId = "";

            // 読み
            string receiptYomi = "";
            int percent = 0;

            //読みを更新した停留所
            UpdateYomiHash.Clear();

            // Drives the search from the GTFS side: each stop looks for a sheet row that shares
            // its key but differs in at least one tracked field, or that is flagged deleted.
            for(int i = 0; i < gtfsDataRoot.StopList.Count; i++)
            {
                // Integer arithmetic: with 8 stops the third gives (3 * 100) / 8 = 37. The loop
                // body never runs for an empty list, so this division never sees a zero count.
                percent = (i + 1) * 100 / gtfsDataRoot.StopList.Count;
                ((dynamic)statusBar).Text = $"更新された停留所を抽出 [{percent}%]";

                //停留所IDを標柱IDと分割
                if (stopIdMode == StopIdMode.標柱IDと分割)
                {
                    targetStopId = gtfsDataRoot.StopList[i].SeparatedStopId;
                    targetPoleId = gtfsDataRoot.StopList[i].SeparatedPoleId;
                }
                //特定コードを置換
                else if (stopIdMode == StopIdMode.特定文字を置換)
                {
                    targetStopId = gtfsDataRoot.StopList[i].ReplacedStopId;
                    targetPoleId = "";
                }
                else
                {
                    // Shortened and unprocessed modes use GetCompactStopId, as GetAddStopList and
                    // GetDeleteStopList do, so all three derive the same code for a stop.
                    targetStopId = compactLog.GetCompactStopId(gtfsDataRoot.StopList[i].Id, compactStopIdDic);
                    targetPoleId = "";
                }

                // The reading is fetched once per stop and reused in every predicate and in the
                // change check further down; like GetAddStopList, this needs a non-null
                // TranslationDic.
                receiptYomi = GetReading(gtfsDataRoot.StopList[i], gtfsDataRoot.TranslationDic);

                // Replaced by the matched row in the Code and Name branches before its fields are
                // read.
                StationTable stationBefore = new StationTable();

                // The try covers the lookup and the build: an InvalidOperationException anywhere
                // inside skips only this stop, while the duplicate-key Exception thrown below is
                // not caught here and ends the whole method.
                try
                {
                    // Four predicates follow, one per isDirect and keyType combination; each is
                    // evaluated twice, once by Count to test for a hit and once by First to fetch
                    // the first hit in list order.
                    if (isDirect == true)
                    {
                        if (keyType == "Code")
                        {

                            // 駅マスタの中から停留所IDが等しく、かついずれかの情報に変更がある物を取得
                            if (stationTableList.Count(sta => (targetStopId == sta.stopCode &&
                                                                (gtfsDataRoot.StopList[i].Name != sta.stopName ||
                                                                gtfsDataRoot.StopList[i].Lat != sta.LatitudeReceived ||
                                                                gtfsDataRoot.StopList[i].Lon != sta.LongitudeReceived ||
                                                                receiptYomi != sta.stopYomi ||
                                                                gtfsDataRoot.StopList[i].PlatformCode != sta.PlatformCode ||
                                                                sta.deleteFlg == "1"))) > 0)
                            {
                                // Direct Code match: same code, pole ignored, and any of name,
                                // latitude, longitude, reading or platform code differing, or
                                // deleteFlg "1" on the row. Coordinates are compared as strings,
                                // so "35.1" and "35.10" count as a change.
                                stationBefore = stationTableList.First(sta => (targetStopId == sta.stopCode &&
                                                                                (gtfsDataRoot.StopList[i].Name != sta.stopName ||
                                                                                gtfsDataRoot.StopList[i].Lat != sta.LatitudeReceived ||
                                                                                gtfsDataRoot.StopList[i].Lon != sta.LongitudeReceived ||
                                                                                receiptYomi != sta.stopYomi ||
                                                                                gtfsDataRoot.StopList[i].PlatformCode != sta.PlatformCode ||
                                                                                sta.deleteFlg == "1")));
                            }
                            else
                            {
                                // 何もしない
                                continue;
                            }
                        }
                        else if (keyType == "Name")
                        {
                            // 駅マスタの中から駅名が一致し、かついずれかの情報に変更がある物を取得
                            if (stationTableList.Count(sta => gtfsDataRoot.StopList[i].Name == sta.stopName &&
                                                                (targetStopId != sta.stopCode ||
                                                                gtfsDataRoot.StopList[i].Lat != sta.LatitudeReceived ||
                                                                gtfsDataRoot.StopList[i].Lon != sta.LongitudeReceived ||
                                                                receiptYomi != sta.stopYomi ||
                                                                gtfsDataRoot.StopList[i].PlatformCode != sta.PlatformCode ||
                                                                sta.deleteFlg == "1")) > 0)
                            {
                                // Direct Name match: the name must be equal and the code is one of
                                // the fields allowed to differ, so a stop renumbered under an
                                // unchanged name is found here; the pole code is not compared.
                                stationBefore = stationTableList.First(sta => (gtfsDataRoot.StopList[i].Name == sta.stopName &&
                                                                                (targetStopId != sta.stopCode ||
                                                                                gtfsDataRoot.StopList[i].Lat != sta.LatitudeReceived ||
                                                                                gtfsDataRoot.StopList[i].Lon != sta.LongitudeReceived ||
                                                                                receiptYomi != sta.stopYomi ||
                                                                                gtfsDataRoot.StopList[i].PlatformCode != sta.PlatformCode ||
                                                                                sta.deleteFlg == "1")));
                            }
                            else
                            {
                                // 何もしない
                                continue;
                            }
                        }
                    }
                    else
                    {
                        if (keyType == "Code")
                        {
                            // 駅マスタの中から停留所IDが等しく、かついずれかの情報に変更がある物を取得
                            if (stationTableList.Count(sta => (targetStopId == sta.stopCode &&
                                                                targetPoleId == sta.stopPoleCode &&
                                                                (gtfsDataRoot.StopList[i].Name != sta.stopName ||
                                                                gtfsDataRoot.StopList[i].Lat != sta.LatitudeReceived ||
                                                                gtfsDataRoot.StopList[i].Lon != sta.LongitudeReceived ||
                                                                receiptYomi != sta.stopYomi ||
                                                                gtfsDataRoot.StopList[i].PlatformCode != sta.PlatformCode ||
                                                                sta.deleteFlg == "1"))) > 0)
                            {
                                // Split-key Code match: code and pole must both equal the target
                                // before any other field is considered. When several rows share
                                // the key, only the first changed one in list order is used.
                                stationBefore = stationTableList.First(sta => (targetStopId == sta.stopCode &&
                                                                                targetPoleId == sta.stopPoleCode &&
                                                                                (gtfsDataRoot.StopList[i].Name != sta.stopName ||
                                                                                gtfsDataRoot.StopList[i].Lat != sta.LatitudeReceived ||
                                                                                gtfsDataRoot.StopList[i].Lon != sta.LongitudeReceived ||
                                                                                receiptYomi != sta.stopYomi ||
                                                                                gtfsDataRoot.StopList[i].PlatformCode != sta.PlatformCode ||
                                                                                sta.deleteFlg == "1")));
                            }
                            else
                            {
                                // 何もしない
                                continue;
                            }
                        }
                        else if (keyType == "Name")
                        {
                            // 駅マスタの中から駅名が一致し、かついずれかの情報に変更がある物を取得
                            if (stationTableList.Count(sta => (gtfsDataRoot.StopList[i].Name == sta.stopName &&
                                                                (targetStopId != sta.stopCode ||
                                                                targetPoleId != sta.stopPoleCode ||
                                                                gtfsDataRoot.StopList[i].Lat != sta.LatitudeReceived ||
                                                                gtfsDataRoot.StopList[i].Lon != sta.LongitudeReceived ||
                                                                receiptYomi != sta.stopYomi ||
                                                                gtfsDataRoot.StopList[i].PlatformCode != sta.PlatformCode ||
                                                                sta.deleteFlg == "1"))) > 0)
                            {
                                // Name match outside direct mode: a differing pole code alone is
                                // enough to count as a change.
                                stationBefore = stationTableList.First(sta => (gtfsDataRoot.StopList[i].Name == sta.stopName &&
                                                                                (targetStopId != sta.stopCode ||
                                                                                targetPoleId != sta.stopPoleCode ||
                                                                                gtfsDataRoot.StopList[i].Lat != sta.LatitudeReceived ||
                                                                                gtfsDataRoot.StopList[i].Lon != sta.LongitudeReceived ||
                                                                                receiptYomi != sta.stopYomi ||
                                                                                gtfsDataRoot.StopList[i].PlatformCode != sta.PlatformCode ||
                                                                                sta.deleteFlg == "1")));
                            }
                            else
                            {
                                // 何もしない
                                continue;
                            }
                        }
                    }

                    // 見つかった場合、駅マスタのデータを更新するリストに添える
                    StationTable station = new StationTable(stationBefore);

                    //加工しない場合
                    if (stopIdMode == StopIdMode.加工しない)
                    {
                        // From here the changes are laid on the object built from the matched row,
                        // and each changed field also keeps its previous value in a Before or Old
                        // field so UpdateStop can write both. BaseCorpStopCode follows the same
                        // rule as in GetAddStopList.
                        station.BaseCorpStopCode = "";
                    }
                    else
                    {
                        station.BaseCorpStopCode = gtfsDataRoot.StopList[i].Id;
                    }


                    // 駅名が等しくない場合
                    if (gtfsDataRoot.StopList[i].Name != stationBefore.stopName)
                    {
                        // In Name mode the match already required equal names, so this branch only
                        // takes effect in Code mode.
                        station.stopName = gtfsDataRoot.StopList[i].Name;
                        station.stopNameBefore = stationBefore.stopName;
                    }

                    // 停留所IDが等しくない場合
                    if (targetStopId != stationBefore.stopCode || (isDirect == false && targetPoleId != stationBefore.stopPoleCode))
                    {
                        // Fires when the code differs, or the pole differs outside direct mode;
                        // Code mode required both to match, so only Name mode reaches it. The
                        // previous identifier kept is the stored code in 加工しない mode and the
                        // previous raw GTFS ID in every other mode, where the stored code is
                        // derived.
                        if (stopIdMode == StopIdMode.加工しない)
                        {
                            station.StopCodeBefore = stationBefore.stopCode;
                        }
                        else
                        {
                            station.StopCodeBefore = stationBefore.BaseCorpStopCode;
                        }
                        station.stopCode = targetStopId;
                        station.stopPoleCode = targetPoleId;
                    }

                    // 緯度が等しくない場合
                    if (gtfsDataRoot.StopList[i].Lat != stationBefore.LatitudeReceived)
                    {
                        // Coordinates are replaced as text and the old text kept: "35.681"
                        // replacing "35.680" leaves LatitudeReceivedOld as "35.680".
                        station.LatitudeReceived = gtfsDataRoot.StopList[i].Lat;
                        station.LatitudeReceivedOld = stationBefore.LatitudeReceived;
                    }

                    // 経度が等しくない場合
                    if (gtfsDataRoot.StopList[i].Lon != stationBefore.LongitudeReceived)
                    {
                        station.LongitudeReceived = gtfsDataRoot.StopList[i].Lon;
                        station.LongitudeReceivedOld = stationBefore.LongitudeReceived;
                    }

                    // 読み
                    if (receiptYomi != stationBefore.stopYomi)
                    {
                        // A reading change also adds the stop code to UpdateYomiHash; this happens
                        // before the duplicate check below, so an entry that then triggers the
                        // duplicate exception has already been added.
                        station.stopYomi = receiptYomi;
                        station.stopYomiBefore = stationBefore.stopYomi;
                        UpdateYomiHash.Add(station.stopCode);
                    }

                    // 廃止フラグが立っていた場合
                    if (stationBefore.deleteFlg == "1")
                    {
                        // A row flagged deleted whose stop is back in GTFS is revived by setting
                        // the flag to "0"; deleteFlg appears in every predicate above, so such a
                        // row is picked up even when nothing else differs.
                        station.deleteFlg = "0";
                    }

                    // ポール名称
                    if (gtfsDataRoot.StopList[i].PlatformCode != stationBefore.PlatformCode)
                    {
                        // The platform code follows the same new-plus-old pattern as the other
                        // fields.
                        station.PlatformCode = gtfsDataRoot.StopList[i].PlatformCode;
                        station.PlatformCodeOld = stationBefore.PlatformCode;
                    }

                    // The dictionary key is rebuilt from the updated object using the same rules
                    // as CheckDuplicationKey, GetDeleteStopList and the sheet-side keys in
                    // UpdateStop.
                    string updateKey = "";

                    if(keyType == "Code")
                    {
                        //直接指定の場合
                        if (isDirect == true)
                        {
                            updateKey = station.stopCode;
                        }
                        //重複未対応
                        else
                        {
                            // Non-direct keys join code and pole with "###": code "1001" with an
                            // empty pole gives "1001###".
                            updateKey = station.stopCode + "###" + station.stopPoleCode;
                        }
                    }
                    else if (keyType == "Name")
                    {
                        updateKey = station.stopName;
                    }

                    // Two GTFS stops producing the same key raise an error instead of one
                    // overwriting the other; the message shows an empty pole code as (空欄) so the
                    // blank is visible.
                    if (updateStopList.ContainsKey(updateKey) == false)
                    {
                        updateStopList.Add(updateKey, station);
                    }
                    else
                    {
                        if(keyType == "Code")
                        {
                            string tmpPoleCode = station.stopPoleCode;
                            if(tmpPoleCode == "")
                            {
                                tmpPoleCode = "(空欄)";
                            }
                            throw new Exception(string.Format("以下の行が重複しております。駅対応表、及びGTFSデータを確認してください。\n事_停留所コード:{0}、事_ポールコード:{1}", station.stopCode, tmpPoleCode));
                        }
                        else if(keyType == "Name")
                        {
                            // Name-mode duplicates report only the name.
                            throw new Exception(string.Format("以下の行が重複しております。駅対応表、及びGTFSデータを確認してください。\n事_停留所名:{0}", station.stopName));
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // The stop is skipped and no entry is added for it; the loop moves on to the
                    // next stop.
                    continue;
                }
            }

            // Holds only rows that matched and changed; unchanged rows and new stops are absent
            // from the result.
            return updateStopList;
        }

        /// <summary>
        /// 廃止する停留所リストを返す。
        /// </summary>
        /// <param name="gtfsDataRoot">GTFSデータ</param>
        /// <param name="stationTableList">駅テーブル</param>
        /// <param name="compactStopIdDic">短縮ID情報</param>
        /// <param name="stopIdMode">停留所IDの加工の有無</param>
        /// <returns>廃止列リスト</returns>
        public Dictionary<string,StationTable> GetDeleteStopList(GTFSDataRoot gtfsDataRoot, List<StationTable> stationTableList, Dictionary<string, CompactStopId> compactStopIdDic, StopIdMode stopIdMode)
        {
            // Keyed like GetUpdateStopList, so DeleteStop can find each row by the key it rebuilds
            // from the sheet cells.
            Dictionary<string, StationTable> deleteStopList = new Dictionary<string, StationTable>();

            //短縮ID情報抽出用
            CompactStopIdLogic compactLog = new CompactStopIdLogic();
            string stopCode = "";
            string poleCode = "";

            //路線データ破損等による異常値対策
            if (gtfsDataRoot.StopList.Count == 0)
            {
                // An empty GTFS stop list returns nothing rather than flagging every row, so an
                // empty or broken feed cannot retire the whole sheet.
                return deleteStopList;
            }

            // 既存の駅マスタから削除されたものを除く処理
            for (int i = 0; i < stationTableList.Count; i++)
            {
                ((dynamic)statusBar).Text = $"削除された停留所を抽出 [{(i + 1) * 100 / stationTableList.Count}%]";

                // Rows whose code and pole are both empty are skipped in every key mode, Name mode
                // included, so this method never retires such a row.
                if (stationTableList[i].stopCode == "" && stationTableList[i].stopPoleCode == "")
                {
                    continue;
                }

                // 特定路線経由の停留所は削除しない
                if (stationTableList[i].SpecificLineCode != "")
                {
                    // Rows with a specific line code stay as they are whatever GTFS contains;
                    // CheckDuplicationKey leaves them out too.
                    continue;
                }

                // GTFSに車庫停留所が追加されている場合があるため一致する停留所IDが
                // 一件であることを確認するべきでない
                bool delJudge = false;
                // Stops at the first GTFS stop carrying this row's key; further matches are
                // neither counted nor needed.
                foreach (Stop stop in gtfsDataRoot.StopList)
                {
                    if (keyType == "Code")
                    {
                        //停留所IDを標柱IDと分割
                        if (stopIdMode == StopIdMode.標柱IDと分割)
                        {
                            stopCode = stop.SeparatedStopId;
                            poleCode = stop.SeparatedPoleId;
                        }
                        //特定コードを置換
                        else if (stopIdMode == StopIdMode.特定文字を置換)
                        {
                            stopCode = stop.ReplacedStopId;
                            poleCode = "";
                        }
                        else
                        {
                            // Key derivation here matches GetAddStopList and GetUpdateStopList, so
                            // a stop seen as existing there also counts as present here.
                            stopCode = compactLog.GetCompactStopId(stop.Id, compactStopIdDic);
                            poleCode = "";
                        }

                        //直接指定の場合
                        if (isDirect == true)
                        {
                            if (stationTableList[i].stopCode == stopCode)
                            {
                                delJudge = true;
                                break;
                            }
                        }
                        //重複未対応
                        else
                        {
                            // Outside direct mode both parts must match, so a row is kept only
                            // while some stop still has the same code and pole.
                            if (stationTableList[i].stopCode == stopCode && stationTableList[i].stopPoleCode == poleCode)
                            {
                                delJudge = true;
                                break;
                            }
                        }
                    }
                    else if (keyType == "Name")
                    {
                        // Name mode keeps the row if any GTFS stop has the same name.
                        if (stationTableList[i].stopName == stop.Name)
                        {
                            delJudge = true;
                            break;
                        }
                    }
                }

                // 見つからなかった場合
                if (delJudge == false)
                {
                    // 廃止フラグを立てて削除するリストに入れる
                    StationTable delStop = new StationTable();
                    // deleteFlg "1" is set on the value taken from stationTableList at index i;
                    // GetUpdateStopList later treats a row carrying that flag as changed and
                    // resets it when its stop is found again.
                    delStop = stationTableList[i];
                    delStop.deleteFlg = "1";

                    string updateKey = "";

                    if (keyType == "Code")
                    {
                        //直接指定の場合
                        if (isDirect == true)
                        {
                            updateKey = delStop.stopCode;
                        }
                        //重複未対応
                        else
                        {
                            updateKey = delStop.stopCode + "###" + delStop.stopPoleCode;
                        }
                    }
                    else if (keyType == "Name")
                    {
                        updateKey = delStop.stopName;
                    }

                    // A repeated key among the unmatched rows throws; the message always shows
                    // code and pole, even in Name mode, with an empty pole shown as (空欄).
                    if (deleteStopList.ContainsKey(updateKey) == false)
                    {
                        deleteStopList.Add(updateKey, delStop);
                    }
                    else
                    {
                        string tmpPoleCode = delStop.stopPoleCode;
                        if (tmpPoleCode == "")
                        {
                            tmpPoleCode = "(空欄)";
                        }
                        throw new Exception(string.Format("以下のコードを持つ行が重複しております。駅対応表を確認してください。\n事_駅コード:{0}、事_ポールコード:{1}", delStop.stopCode, tmpPoleCode));
                    }
                }

                continue;
            }

            // Contains only rows absent from GTFS; rows already retired are included again, and
            // DeleteStop recolours them without touching their date.
            return deleteStopList;
        }

        /// <summary>
        /// 追加処理を実行する。
        /// </summary>
        /// <param name="sheet">駅対応表</param>
        /// <param name="headerDic">ヘッダー辞書</param>
        /// <param name="addStationList">追加する停留所</param>
        public void AddStop(ExcelWorksheet sheet, Dictionary<string, int> headerDic, List<StationTable> addStationList)
        {
            // range and targetRow are reused for each new row. The whole loop sits in one try, so
            // a failure part way through leaves the rows already written in the sheet.
            ExcelRange range = null;
            int targetRow = -1;

            try
            {
                //新規追加行に色を付ける。
                foreach (StationTable st in addStationList)
                {
                    // The target is recomputed from the used range for every entry, so each new
                    // stop goes one row below the current last used row, which after the previous
                    // entry's writes is that entry's row.
                    targetRow = sheet.Dimension.End.Row + 1;
                    // Every write in this block is guarded by headerDic, so a sheet lacking a
                    // column simply gets no value there; column numbers come from the caller's
                    // header dictionary.
                    if (headerDic.ContainsKey("事_停留所コード"))
                    {
                        sheet.Cells[targetRow, headerDic["事_停留所コード"]].Value = st.stopCode;
                    }
                    if (headerDic.ContainsKey("事_停留所名"))
                    {
                        sheet.Cells[targetRow, headerDic["事_停留所名"]].Value = st.stopName;
                    }
                    if (headerDic.ContainsKey("事_ポールコード"))
                    {
                        // stopPoleCode is only non-empty for stops derived in split mode.
                        sheet.Cells[targetRow, headerDic["事_ポールコード"]].Value = st.stopPoleCode;
                    }
                    if (headerDic.ContainsKey("事_読み"))
                    {
                        sheet.Cells[targetRow, headerDic["事_読み"]].Value = StringUtil.ChangeKatanaka(st.stopYomi);
                    }
                    if (headerDic.ContainsKey("事_緯度"))
                    {
                        sheet.Cells[targetRow, headerDic["事_緯度"]].Value = st.LatitudeReceived;
                    }
                    if (headerDic.ContainsKey("事_経度"))
                    {
                        sheet.Cells[targetRow, headerDic["事_経度"]].Value = st.LongitudeReceived;
                    }
                    if (headerDic.ContainsKey("廃止"))
                    {
                        // New rows start as not retired (0), and further down they are also marked
                        // hidden (非表示 = 1).
                        sheet.Cells[targetRow, headerDic["廃止"]].Value = 0;
                    }
                    if (headerDic.ContainsKey("更新日"))
                    {
                        // 更新日 is written as text in year.month.day form from the local clock, the
                        // same format UpdateStop and DeleteStop use.
                        sheet.Cells[targetRow, headerDic["更新日"]].Value = DateTime.Now.ToString("yyyy.MM.dd");
                    }
                    if (headerDic.ContainsKey("事_停留所コード_加工前"))
                    {
                        sheet.Cells[targetRow, headerDic["事_停留所コード_加工前"]].Value = st.BaseCorpStopCode;
                    }
                    if (headerDic.ContainsKey("事_ポール名称"))
                    {
                        // The GTFS platform code always goes to 事_ポール名称 and goes to ポール名称 only
                        // when IsCopyPlatformCode is true.
                        sheet.Cells[targetRow, headerDic["事_ポール名称"]].Value = StringUtil.EditValueForExcel(st.PlatformCode);
                    }

                    //ポール名称をコピーの場合
                    if (IsCopyPlatformCode == true)
                    {
                        if (headerDic.ContainsKey("ポール名称"))
                        {
                            sheet.Cells[targetRow, headerDic["ポール名称"]].Value = StringUtil.EditValueForExcel(st.PlatformCode);
                        }
                    }

                    if (headerDic.ContainsKey("非表示"))
                    {
                        sheet.Cells[targetRow, headerDic["非表示"]].Value = 1;
                    }

                    // The whole row, from column 1 to the last used column, gets the new-row
                    // colour and a fixed font face and size.
                    range = sheet.Cells[targetRow, 1, targetRow, sheet.Dimension.End.Column];
                    range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                    range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_NEW);
                    range.Style.Font.Name = "游ゴシック";
                    range.Style.Font.Size = 11;
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception with a Japanese prefix; only the
                // original message survives, not its type or stack.
                throw new Exception("停留所の追加に失敗しました。\n" + e.Message);
            }
        }

        /// <summary>
        /// 変更処理を実行する。
        /// </summary>
        /// <param name="sheet">駅対応表</param>
        /// <param name="headerDic">ヘッダー辞書</param>
        /// <param name="updateStationList">更新する停留所</param>
        public void UpdateStop(ExcelWorksheet sheet, Dictionary<string, int> headerDic, Dictionary<string, StationTable> updateStationList)
        {
            // changeCol collects the column numbers edited in the current row so only those cells
            // are coloured; it is cleared for each matched row.
            ExcelRange range = null;
            string updateKey = "";
            List<int> changeCol = new List<int>();
            try
            {
                //変更があるものに色を付ける。
                for (int i = 2; i <= sheet.Dimension.End.Row; i++)
                {
                    // Rows start at 2 because row 1 is the header. The key is rebuilt from the
                    // cells in the same form GetUpdateStopList used, so a row with code 1001 and
                    // pole 2 yields "1001###2" outside direct mode and matches only if the update
                    // list holds that key.
                    if (keyType == "Code")
                    {
                        //直接指定の場合
                        if (isDirect == true)
                        {
                            updateKey = ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_停留所コード"]]);
                        }
                        //重複未対応
                        else
                        {
                            updateKey = ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_停留所コード"]]) 
                                + "###" + ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_ポールコード"]]);
                        }
                    }
                    else if (keyType == "Name")
                    {
                        updateKey = ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_停留所名"]]);
                    }

                    // Every headerDic lookup in this block uses the indexer, so all the columns it
                    // names, including 県コード and the 元 columns, must exist, or KeyNotFoundException
                    // ends the run through the catch below.
                    if (updateStationList.ContainsKey(updateKey) == true)
                    {
                        StationTable station = updateStationList[updateKey];

                        //変更した列
                        changeCol.Clear();

                        // Each tracked field compares the cell text from ExcelUtil.GetValue with
                        // the new value; only a differing cell is written and its column recorded
                        // for colouring.
                        if (ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_停留所名"]]) != station.stopName)
                        {
                            sheet.Cells[i, headerDic["事_停留所名"]].Value = station.stopName;
                            changeCol.Add(headerDic["事_停留所名"]);
                        }
                        // The 元 column is written on every matched row with whatever the entry
                        // carries, replacing any earlier content.
                        sheet.Cells[i, headerDic["事_停留所名元"]].Value = station.stopNameBefore;

                        if (ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_緯度"]]) != station.LatitudeReceived)
                        {
                            sheet.Cells[i, headerDic["事_緯度"]].Value = station.LatitudeReceived;
                            changeCol.Add(headerDic["事_緯度"]);
                        }
                        sheet.Cells[i, headerDic["事_緯度元"]].Value = station.LatitudeReceivedOld;

                        if (ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_経度"]]) != station.LongitudeReceived)
                        {
                            sheet.Cells[i, headerDic["事_経度"]].Value = station.LongitudeReceived;
                            changeCol.Add(headerDic["事_経度"]);
                        }
                        sheet.Cells[i, headerDic["事_経度元"]].Value = station.LongitudeReceivedOld;

                        if (ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_読み"]]) != station.stopYomi)
                        {
                            sheet.Cells[i, headerDic["事_読み"]].Value = station.stopYomi;
                            changeCol.Add(headerDic["事_読み"]);
                        }
                        sheet.Cells[i, headerDic["事_読み元"]].Value = station.stopYomiBefore;
                        // 更新日 is refreshed for every matched row, even if no tracked cell turns
                        // out to differ.
                        sheet.Cells[i, headerDic["更新日"]].Value = DateTime.Now.ToString("yyyy.MM.dd");

                        //加工前停留所IDが停留所IDと異なる場合は書き込む
                        if (station.stopCode != station.BaseCorpStopCode)
                        {
                            // Only written when it differs from the stored code; in 加工しない mode
                            // BaseCorpStopCode is empty, so unless the code itself is empty the
                            // cell is set to empty.
                            sheet.Cells[i, headerDic["事_停留所コード_加工前"]].Value = station.BaseCorpStopCode;
                        }

                        //ポールコードが変わっていたら書き込む
                        if (ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_ポールコード"]]) != station.stopPoleCode)
                        {
                            sheet.Cells[i, headerDic["事_ポールコード"]].Value = station.stopPoleCode;
                            changeCol.Add(headerDic["事_ポールコード"]);
                        }
                        // 事_停留所コード元 receives StopCodeBefore, which GetUpdateStopList sets only
                        // when the code or pole changed.
                        sheet.Cells[i, headerDic["事_停留所コード元"]].Value = station.StopCodeBefore;

                        if (ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_ポール名称"]]) != station.PlatformCode)
                        {
                            // The platform code, like the 廃止 and 県コード values below, goes through
                            // EditValueForExcel when written, while the comparison uses the
                            // unconverted value.
                            sheet.Cells[i, headerDic["事_ポール名称"]].Value = StringUtil.EditValueForExcel(station.PlatformCode);
                            changeCol.Add(headerDic["事_ポール名称"]);
                        }
                        sheet.Cells[i, headerDic["事_ポール名称元"]].Value = StringUtil.EditValueForExcel(station.PlatformCodeOld);

                        //廃止フラグが変わっていたら書き込む。
                        if (ExcelUtil.GetValue(sheet.Cells[i, headerDic["廃止"]]) != station.deleteFlg)
                        {
                            // A revived row carries deleteFlg "0" here, so a cell still reading
                            // "1" is changed and coloured.
                            sheet.Cells[i, headerDic["廃止"]].Value = StringUtil.EditValueForExcel(station.deleteFlg);
                            changeCol.Add(headerDic["廃止"]);
                        }

                        //県コードが変わっていたら書き込む。
                        if (ExcelUtil.GetValue(sheet.Cells[i, headerDic["県コード"]]) != station.PrefectureCode)
                        {
                            sheet.Cells[i, headerDic["県コード"]].Value = StringUtil.EditValueForExcel(station.PrefectureCode);
                            changeCol.Add(headerDic["県コード"]);
                        }

                        //変更した列を色付け
                        for (int j = 0; j < changeCol.Count; j++)
                        {
                            // Only the changed cells get the update colour; unchanged cells and
                            // the 元 columns keep their formatting.
                            range = sheet.Cells[i, changeCol[j]];
                            range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                            range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_UPDATE);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Same wrapping as AddStop: the original message follows a Japanese prefix.
                throw new Exception("停留所の変更に失敗しました。\n" + e.Message);
            }
        }

        /// <summary>
        /// 廃止処理を実行する。
        /// </summary>
        /// <param name="sheet">駅対応表</param>
        /// <param name="headerDic">ヘッダー辞書</param>
        /// <param name="deleteStopList">廃止する停留所</param>
        public void DeleteStop(ExcelWorksheet sheet, Dictionary<string, int> headerDic, Dictionary<string, StationTable> deleteStopList)
        {
            ExcelRange range = null;
            string updateKey = "";

            try
            {
                //廃止になったものに色を付ける。
                for (int i = 2; i <= sheet.Dimension.End.Row; i++)
                {
                    // Keys are rebuilt exactly as in UpdateStop, so the keys from
                    // GetDeleteStopList line up with sheet rows.
                    if (keyType == "Code")
                    {
                        //直接指定の場合
                        if (isDirect == true)
                        {
                            updateKey = ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_停留所コード"]]);
                        }
                        //重複未対応
                        else
                        {
                            updateKey = ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_停留所コード"]]) + "###" + ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_ポールコード"]]);
                        }
                    }
                    else if (keyType == "Name")
                    {
                        updateKey = ExcelUtil.GetValue(sheet.Cells[i, headerDic["事_停留所名"]]);
                    }

                    if (deleteStopList.ContainsKey(updateKey) == true)
                    {
                        //行にまだ廃止フラグが立っていない場合は立てる
                        if (ExcelUtil.GetValue(sheet.Cells[i, headerDic["廃止"]]) != "1")
                        {
                            // A row already marked "1" keeps its 更新日; only a row changing from not
                            // retired to retired gets the current date.
                            sheet.Cells[i, headerDic["廃止"]].Value = "1";
                            sheet.Cells[i, headerDic["更新日"]].Value = DateTime.Now.ToString("yyyy.MM.dd");
                        }

                        // The whole row is coloured as deleted in both cases, so rows retired on
                        // an earlier run are highlighted again.
                        range = sheet.Cells[i, 1, i, sheet.Dimension.End.Column];
                        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_DELETE);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("停留所の廃止に失敗しました。\n" + e.Message);
            }
        }

        /// <summary>
        /// 数値を含まない行に色を付ける。
        /// </summary>
        /// <param name="sheet">駅対応表</param>
        /// <param name="headerDic">ヘッダー辞書</param>
        public void PutColor(ExcelWorksheet sheet, Dictionary<string, int> headerDic)
        {
            ExcelRange range = null;
            string recordLat = "";
            string recordLon = "";

            try
            {
                //緯度経度に数値が入っていない(0も含む)場合は色を付ける。
                for (int i = 2; i <= sheet.Dimension.End.Row; i++)
                {
                    // Both coordinate columns must be in headerDic, as must the eight
                    // degree-minute-second columns below; a missing one raises
                    // KeyNotFoundException, which the catch rethrows.
                    recordLat = ExcelUtil.GetValue(sheet.Cells[i, headerDic[@"事_緯度"]]);
                    recordLon = ExcelUtil.GetValue(sheet.Cells[i, headerDic[@"事_経度"]]);

                    double dNoUse;

                    // A value counts as bad when double.TryParse rejects it or it is exactly the
                    // text "0"; an empty cell fails to parse, while "0.0" parses and is not caught
                    // by the text test.
                    if (!double.TryParse(recordLat, out dNoUse) || recordLat == "0" || 
                        !double.TryParse(recordLon, out dNoUse) || recordLon == "0")
                    {
                        //緯度
                        if (!double.TryParse(recordLat, out dNoUse) || recordLat == "0")
                        {
                            // Only the failing coordinate cell gets the error colour, but all
                            // eight degree-minute-second cells are coloured whenever either
                            // coordinate fails.
                            range = sheet.Cells[i, headerDic[@"事_緯度"]];
                            range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                            range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);
                        }
                        //経度
                        if (!double.TryParse(recordLon, out dNoUse) || recordLon == "0")
                        {
                            range = sheet.Cells[i, headerDic[@"事_経度"]];
                            range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                            range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);
                        }

                        range = sheet.Cells[i, headerDic["度(緯)"]];
                        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);

                        range = sheet.Cells[i, headerDic["分(緯)"]];
                        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);

                        range = sheet.Cells[i, headerDic["秒(緯)"]];
                        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);

                        range = sheet.Cells[i, headerDic["小数(緯)"]];
                        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);

                        range = sheet.Cells[i, headerDic["度(経)"]];
                        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);

                        range = sheet.Cells[i, headerDic["分(経)"]];
                        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);

                        range = sheet.Cells[i, headerDic["秒(経)"]];
                        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);

                        range = sheet.Cells[i, headerDic["小数(経)"]];
                        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(Constants.COLOR_INDEX_ERROR);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("色付け処理中にエラーが発生しました。\n" + e.Message);
            }
        }

        /// <summary>
        /// 翻訳データから読みを返す。
        /// </summary>
        /// <param name="stop">停留所</param>
        /// <param name="translationDic">翻訳データ</param>
        /// <returns>読み</returns>
        public string GetReading(Stop stop, Dictionary<string, string> translationDic)
        {
            // Looks up by stop ID first and falls back to the stop name, so a translation keyed by
            // ID wins when both exist; with neither, the empty string is passed to ChangeKatanaka.
            // translationDic must be non-null.
            string stopReading = "";
            if (translationDic.ContainsKey(stop.Id) == true)
            {
                stopReading = translationDic[stop.Id];
            }
            else if (translationDic.ContainsKey(stop.Name) == true)
            {
                stopReading = translationDic[stop.Name];
            }

            //カタカナに変換
            stopReading = StringUtil.ChangeKatanaka(stopReading);

            return stopReading;
        }

        /// <summary>
        /// オプションヘッダーを追加する。
        /// </summary>
        /// <param name="targetHeaders">対象列名</param>
        /// <returns>追加するオプション項目名</returns>
        public List<string> AddOptionHeaders(List<string> targetHeaders)
        {
            // Returns the optional column names not yet in targetHeaders, in optionHeaders order,
            // without changing either list; an empty targetHeaders gets every option name back.
            List<string> AddHeaders = new List<string>();

            foreach(string header in optionHeaders)
            {
                if (targetHeaders.Contains(header) == false)
                {
                    AddHeaders.Add(header);
                }
            }

            return AddHeaders;
        }

        /// <summary>
        /// 停留所コードカラムを挿入する。
        /// </summary>
        /// <param name="headerDic">ヘッダー辞書</param>
        /// <param name="stopList">GTFS</param>
        /// <param name="sheet">駅対応表</param>
        /// <param name="isValueInsert">値を挿入するか</param>
        public void AddBaseStopCode(ref Dictionary<string, int> headerDic,List<Stop> stopList, ExcelWorksheet sheet, bool isValueInsert)
        {
            string stopCode = "";
            string poleCode = "";

            int stopCodeBefore = -1;
            // The new column goes just past the last used column and is registered in headerDic
            // before any row is filled; Dictionary.Add throws if 事_停留所コード_加工前 is already mapped,
            // so this must run only on sheets lacking that column.
            stopCodeBefore = sheet.Dimension.End.Column + 1; 
            sheet.InsertColumn(stopCodeBefore, 1);
            headerDic.Add("事_停留所コード_加工前", stopCodeBefore);

            // Row 1 receives the header text; each later row gets the raw GTFS ID found for its
            // code, or an empty string.
            for (int j = 1; j <= sheet.Dimension.End.Row; j++)
            {
                //ヘッダーに挿入
                if (j == 1)
                {
                    sheet.Cells[j, stopCodeBefore].Value = "事_停留所コード_加工前";
                }
                //停留所マスタから値を挿入
                else if (isValueInsert == true)
                {
                    // Reads the row's code and pole through headerDic, so both 事_停留所コード and
                    // 事_ポールコード must be mapped when isValueInsert is true.
                    stopCode = ExcelUtil.GetValue(sheet.Cells[j, headerDic["事_停留所コード"]]);
                    poleCode = ExcelUtil.GetValue(sheet.Cells[j, headerDic["事_ポールコード"]]);

                    //短縮IDと標柱IDの組み合わせで存在する場合
                    if (stopList.Count(s => (s.SeparatedStopId == stopCode & s.SeparatedPoleId == poleCode)) > 0)
                    {
                        // First tries the split pair, code equal to SeparatedStopId and pole equal
                        // to SeparatedPoleId; the non-short-circuit & gives the same result as &&
                        // for bools. A row with 1001 and 2 takes the ID of the stop split into
                        // 1001 and 2.
                        Stop stop = stopList.First(s => (s.SeparatedStopId == stopCode & s.SeparatedPoleId == poleCode));
                        sheet.Cells[j, stopCodeBefore].Value = stop.Id;
                    }
                    else if (stopList.Count(s => (s.Id == stopCode)) > 0)
                    {
                        // Otherwise the row's code is matched against the raw ID, which covers
                        // rows whose code was never processed; with no match the cell is set
                        // empty.
                        Stop stop = stopList.First(s => (s.Id == stopCode));
                        sheet.Cells[j, stopCodeBefore].Value = stop.Id;
                    }
                    else
                    {
                        sheet.Cells[j, stopCodeBefore].Value = "";
                    }
                }
                //停留所マスタから値を挿入しない場合
                else
                {
                    sheet.Cells[j, stopCodeBefore].Value = "";
                }
            }
        }

        /// <summary>
        /// 列に座標を追加する。
        /// </summary>
        /// <param name="headers">対象列名</param>
        /// <param name="stationList2D">駅対応表</param>
        public void AddColumnCoordinate(List<string> headers, ref List<List<string>> stationList2D)
        {
            // stationList2D is a header row followed by data rows of strings; eight cells are
            // appended to every row, names on row 0 and values elsewhere, in
            // latitude-then-longitude order so values line up under their names.
            int[] dmsLon = new int[0];
            int[] dmsLat = new int[0];
            StationTable station = new StationTable();
            //駅対応表をリストで取得し
            for (int j = 0; j < stationList2D.Count(); j++)
            {
                // 1行目であればヘッダー行のため、度分秒の列名を追加
                if (j == 0)
                {
                    stationList2D[j].Add("度(緯)");
                    stationList2D[j].Add("分(緯)");
                    stationList2D[j].Add("秒(緯)");
                    stationList2D[j].Add("小数(緯)");

                    stationList2D[j].Add("度(経)");
                    stationList2D[j].Add("分(経)");
                    stationList2D[j].Add("秒(経)");
                    stationList2D[j].Add("小数(経)");
                }
                else
                {
                    station = new StationTable();
                    // headers.IndexOf locates the columns; 事_緯度 and 事_経度 must be present in
                    // headers and in every row, or the list indexer throws.
                    station.LatitudeReceived = stationList2D[j][headers.IndexOf("事_緯度")];
                    station.LongitudeReceived = stationList2D[j][headers.IndexOf("事_経度")];
                   
                    // The 変更 columns are optional: each is read only when its header exists and
                    // the row is long enough, because a row shorter than the header list lacks its
                    // trailing cells.
                    if(headers.IndexOf("緯度_変更") > -1 && stationList2D[j].Count > headers.IndexOf("緯度_変更"))
                    {
                        station.LatitudeKNB = stationList2D[j][headers.IndexOf("緯度_変更")];
                    }

                    if(headers.IndexOf("経度_変更") > -1 && stationList2D[j].Count > headers.IndexOf("経度_変更"))
                    {
                        station.LongitudeKNB = stationList2D[j][headers.IndexOf("経度_変更")];
                    }

                    // GetLatLonDms replaces dmsLon and dmsLat through ref; four elements of each
                    // are read and appended under the degree, minute, second and fraction names
                    // added to the header row.
                    GetLatLonDms(station, ref dmsLon, ref dmsLat);
                    stationList2D[j].Add(dmsLat[0].ToString());
                    stationList2D[j].Add(dmsLat[1].ToString());
                    stationList2D[j].Add(dmsLat[2].ToString());
                    stationList2D[j].Add(dmsLat[3].ToString());

                    stationList2D[j].Add(dmsLon[0].ToString());
                    stationList2D[j].Add(dmsLon[1].ToString());
                    stationList2D[j].Add(dmsLon[2].ToString());
                    stationList2D[j].Add(dmsLon[3].ToString());
                }
            }
        }

        /// <summary>
        /// 指定した列を駅対応表に追加する。
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="sheet">駅対応表</param>
        /// <param name="headerDic">ヘッダー辞書</param>
        public void AddColumn(string columnName, ExcelWorksheet sheet, ref Dictionary<string, int> headerDic)
        {
            // The column number is taken before insertion and equals the one passed to
            // InsertColumn, one past the last used column; headerDic.Add throws if columnName is
            // already mapped.
            int columnNum = sheet.Dimension.End.Column + 1;
            sheet.InsertColumn(sheet.Dimension.End.Column + 1, 1);
            headerDic.Add(columnName, columnNum);
            // Writing the header text puts the new column inside the used range, so the next
            // AddColumn call lands one column further right.
            sheet.Cells[1, columnNum].Value = columnName;
        }

        /// <summary>
        /// 使用するキーが重複しているかチェックする。
        /// </summary>
        /// <param name="stationTableList">駅対応表リスト</param>
        /// <returns>重複エラー文言</returns>
        public string CheckDuplicationKey(List<StationTable> stationTableList)
        {
            // Builds each row's key with the same rules as the extraction methods and remembers
            // every key seen; each repeat after the first occurrence adds a line, so three rows
            // sharing code 1001 in direct mode yield two lines.
            HashSet<string> stationTableKeys = new HashSet<string>();
            string checkData = "";

            List<string> duplicateDatas = new List<string>();

            for (int i = 0; i < stationTableList.Count; i++)
            {
                // 特定路線経由の停留所は対象外
                if (stationTableList[i].SpecificLineCode != "")
                {
                    // Rows tied to a specific line are left out, as in GetDeleteStopList, which
                    // never retires them.
                    continue;
                }

                if (keyType == "Code")
                {
                    //直接指定の場合
                    if (isDirect == true)
                    {
                        checkData = stationTableList[i].stopCode;
                    }
                    //重複未対応
                    else
                    {
                        checkData = stationTableList[i].stopCode + "###" + stationTableList[i].stopPoleCode;
                    }
                }
                else if (keyType == "Name")
                {
                    checkData = stationTableList[i].stopName;
                }

                if (stationTableKeys.Contains(checkData) == true)
                {
                    if (keyType == "Code")
                    {
                        //直接指定の場合
                        if (isDirect == true)
                        {
                            duplicateDatas.Add(string.Format("事_停留所コード：{0}",
                                stationTableList[i].stopCode));
                        }
                        //重複未対応
                        else
                        {
                            duplicateDatas.Add(string.Format("事_停留所コード：{0}、事_ポールコード：{1}",
                                stationTableList[i].stopCode,
                                stationTableList[i].stopPoleCode));
                        }
                    }
                    else if (keyType == "Name")
                    {
                        duplicateDatas.Add(string.Format("事_停留所名：{0}",
                            stationTableList[i].stopName));
                    }
                }
                else
                {
                    stationTableKeys.Add(checkData);
                }
            }

            // Returns the empty string when no key repeats, otherwise a heading line followed by
            // one line per repeat, joined with Environment.NewLine.
            if (duplicateDatas.Count > 0)
            {
                return "以下の行が重複しています。駅対応表を確認し、不要な行を削除してください（フラグではなく物理的に消してください）。" + Environment.NewLine +
                string.Join(Environment.NewLine, duplicateDatas);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 体系座系から度分秒を取得する。
        /// </summary>
        /// <param name="station">駅対応表Key</param>
        /// <param name="dmsLon">経度の度分秒</param>
        /// <param name="dmsLat">緯度の度分秒</param>
        public void GetLatLonDms(StationTable station, ref int[] dmsLon, ref int[] dmsLat)
        {
            // Each coordinate prefers the 変更 value (LongitudeKNB, LatitudeKNB) over the received
            // one. A non-empty 変更 value that fails to parse gives 0 without falling back to the
            // received value, and a value that is empty in both places also stays 0.
            double dLon = 0;
            double dLat = 0;

            if(station.LongitudeKNB != "")
            {
                double.TryParse(station.LongitudeKNB, out dLon);
            }
            else if(station.LongitudeReceived != "")
            {
                double.TryParse(station.LongitudeReceived, out dLon);
            }

            if (station.LatitudeKNB != "")
            {
                double.TryParse(station.LatitudeKNB, out dLat);
            }
            else if (station.LatitudeReceived != "")
            {
                double.TryParse(station.LatitudeReceived, out dLat);
            }

            CoordinateUtil cu = new CoordinateUtil();
            // DegreeToDms receives longitude first, then latitude, and fills dmsLon and dmsLat
            // through ref.
            cu.DegreeToDms(dLon, dLat, ref dmsLon, ref dmsLat);

        }


        //必須ヘッダー
        private static List<string> HEADERS = new List<string>
                { "外駅コード" , "駅コード" , "バス停名" , "バス停読み" , "ポールコード" ,
                        "事_停留所コード" ,  "事_停留所名" , "事_緯度" , "事_経度" , "事_読み" ,"事_ポールコード",  "事_停留所名元" , "事_緯度元" , "事_経度元"  ,  "事_読み元" , "廃止" ,
                        "不要" , "削除" , "更新日"};
    }
}
