/*
 * Holds a whole GTFS feed in memory: the raw text lines of each file, the entity lists parsed from
 * them, and lookup dictionaries keyed by stop, route, trip and fare IDs, none of which this class
 * fills itself. Most methods are queries over that state; ReplaceAllStopId, CreateRouteId and
 * DeleteNotUseStop write into stops or RouteIdForTripIdDic. Calendar queries combine CalendarList
 * with CalendarDateList, fare queries build keyed fare tables from FareRuleList or PassRuleList,
 * and trip queries rely on TripIdDic holding each trip's StopTime objects. GetStopPattern relies
 * on Trip.StopPattern being filled beforehand.
 */
using GTFSCommon.Common;
using GTFSCommon.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GTFSCommon.Entity.GTFSData
{
    /// <summary>
    /// GTFSデータオブジェクト
    /// </summary>
    public partial class GTFSDataRoot
    {

        /// <summary>
        /// GTFSファイルの種類
        /// </summary>
        public static readonly ReadOnlyCollection<string> ALL_FILES =
            Array.AsReadOnly(new string[] { "agency.txt", "agency_jp.txt", "stops.txt", "routes.txt", "routes_jp.txt", "trips.txt", "office_jp.txt","stop_times.txt", "calendar.txt",
            "calendar_dates.txt","fare_attributes.txt","fare_rules.txt","shapes.txt","frequencies.txt","transfers.txt",
            "feed_info.txt","translations.txt","pass_attributes.txt","pass_rules.txt"});

        /// <summary>
        /// 必要なGTFSファイルの種類
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_FILES =
            Array.AsReadOnly(new string[] { "agency.txt", "stops.txt", "routes.txt", "trips.txt","stop_times.txt","calendar.txt","translations.txt"});



        /// <summary>
        /// Columns of feed_info.txt that must not be blank; feed_info.txt is listed in ALL_FILES
        /// but not in REQUIRED_FILES, so it may be absent.
        /// </summary>
        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS_FEED_INFO =
            Array.AsReadOnly(new string[] { "feed_end_date" });


        /// <summary>
        /// 存在するファイルのリスト
        /// </summary>
        public List<string> ExistFiles;

        /// <summary>
        /// 読み込んでインポートしたagency.txtの行
        /// </summary>
        public List<string> AgencyTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたstops.txtの行
        /// </summary>
        public List<string> StopsTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたroutes.txtの行
        /// </summary>
        public List<string> RoutesTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたtrips.txtの行
        /// </summary>
        public List<string> TripsTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたstop_times.txtの行
        /// </summary>
        public List<string> StopTimesTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたcalendar.txtの行
        /// </summary>
        public List<string> CalendarTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたcalender_dates.txtの行
        /// </summary>
        public List<string> CalendarDatesTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたfare_attributes.txtの行
        /// </summary>
        public List<string> FareAttributesTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたfare_rules.txtの行
        /// </summary>
        public List<string> FareRulesTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたfeed_info.txtの行
        /// </summary>
        public List<string> FeedInfoTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたtranslations.txtの行
        /// </summary>
        public List<string> TranslationsTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたpass_attributes.txtの行
        /// </summary>
        public List<string> PassAttributesTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたpass_rules.txtの行
        /// </summary>
        public List<string> PassRulesTxt { get; set; }
        /// <summary>
        /// 読み込んでインポートしたshapes.txtの行
        /// </summary>
        public List<string> ShapesTxt { get; set; }

        /// <summary>
        /// agency.txtから生成した事業者リスト
        /// </summary>
        public List<Agency> AgencyList { get; set; }

        /// <summary>
        /// stops.txtから生成した停留所リスト
        /// </summary>
        public List<Stop> StopList { get; set; }

        /// <summary>
        /// routes.txtから生成した路線リスト
        /// </summary>
        public List<Route> RouteList { get; set; }

        /// <summary>
        /// trips.txtから生成した便リスト
        /// </summary>
        public List<Trip> TripList { get; set; }

        /// <summary>
        /// stop_times.txtから生成した発着時刻リスト
        /// </summary>
        public List<StopTime> StopTimeList { get; set; }

        /// <summary>
        /// calendar.txtから生成した運行日曜日リスト
        /// </summary>
        public List<Calendar> CalendarList { get; set; }

        /// <summary>
        /// calendar_dates.txtから生成した臨時運行日リスト
        /// </summary>
        public List<CalendarDate> CalendarDateList { get; set; }

        /// <summary>
        /// fare_attributes.txtから生成した運賃種別リスト
        /// </summary>
        public List<FareAttribute> FareAttributeList { get; set; }

        /// <summary>
        /// fare_rules.txtから生成した運賃規則リスト
        /// </summary>
        public List<FareRule> FareRuleList { get; set; }

        /// <summary>
        /// translations.txtから生成した翻訳リスト
        /// </summary>
        public List<Translation> TranslationList { get; set; }

        /// <summary>
        /// pass_attributes.txtから生成した定期券運賃種別リスト
        /// </summary>
        public List<PassAttribute> PassAttributeList { get; set; }

        /// <summary>
        /// pass_rules.txtから生成した定期券運賃規則リスト
        /// </summary>
        public List<PassRule> PassRuleList { get; set; }

        /// <summary>
        /// shapes.txtから生成した形状ファイルリスト
        /// </summary>
        public List<Shape> ShapeList { get; set; }

        /// <summary>
        /// 停留所IdをキーにしたDictionary、停留所オブジェクトで要素を引く
        /// </summary>
        public Dictionary<string, Stop> StopIdDic { get; set; }

        /// <summary>
        /// 路線IdをキーにしたDictionary、路線オブジェクトで要素を引く
        /// </summary>
        public Dictionary<string, Route> RouteIdDic { get; set; }

        /// <summary>
        /// 便IdをキーにしたDictionary、発着時刻オブジェクトで要素を引く
        /// </summary>
        public Dictionary<string, List<StopTime>> TripIdDic { get; set; }

        /// <summary>
        /// 運賃種別IDをキーにしてDictionary、運賃オブジェクトで要素を引く
        /// </summary>
        public Dictionary<string, FareAttribute> FareIdDic { get; set; }

        /// <summary>
        /// 運賃種別IDをキーにしたDictionary、軌道線区を引く
        /// </summary>
        public Dictionary<string, string> FareIdDic2 { get; set; }

        /// <summary>
        /// 停留所IdをキーにしたDictionary
        /// </summary>
        public Dictionary<string, string> TranslationDic { get; set; }

        /// <summary>
        /// calendar.txtから取る終了日
        /// </summary>
        public string EndDate { get; set; }

        /// <summary>
        /// トリップIdを引くとそのトリップの路線IDが引けるDictionary
        /// </summary>
        public Dictionary<string, Route> RouteIdForTripIdDic { get; set; }

        /// <summary>
        /// Every list and dictionary starts empty rather than null, so each query below can iterate
        /// or read Count without null checks; EndDate starts as "".
        /// </summary>
        public GTFSDataRoot()
        {
            //ファイル読み込み用
            this.AgencyTxt = new List<string>();
            this.StopsTxt = new List<string>();
            this.RoutesTxt = new List<string>();
            this.TripsTxt = new List<string>();
            this.StopTimesTxt = new List<string>();
            this.CalendarTxt = new List<string>();
            this.CalendarDatesTxt = new List<string>();
            this.FareAttributesTxt = new List<string>();
            this.FareRulesTxt = new List<string>();
            this.FeedInfoTxt = new List<string>();
            this.TranslationsTxt = new List<string>();
            this.PassAttributesTxt = new List<string>();
            this.PassRulesTxt = new List<string>();
            this.ShapesTxt = new List<string>();

            //インポート後のデータ分析用
            this.AgencyList = new List<Agency>();
            this.StopList = new List<Stop>();
            this.RouteList = new List<Route>();
            this.TripList = new List<Trip>();
            this.StopTimeList = new List<StopTime>();
            this.CalendarList = new List<Calendar>();
            this.CalendarDateList = new List<CalendarDate>();
            this.FareAttributeList = new List<FareAttribute>();
            this.FareRuleList = new List<FareRule>();
            this.TranslationList = new List<Translation>();
            this.PassAttributeList = new List<PassAttribute>();
            this.PassRuleList = new List<PassRule>();
            this.ShapeList = new List<Shape>();

            // The lookup dictionaries are not derived from the lists here; they stay empty until
            // filled after import, and methods such as CreateStopAndPoleList and GetRouteFullName
            // find nothing until then.
            this.StopIdDic = new Dictionary<string, Stop>();
            this.RouteIdDic = new Dictionary<string, Route>();
            this.TripIdDic = new Dictionary<string, List<StopTime>>();
            this.FareIdDic = new Dictionary<string, FareAttribute>();
            this.FareIdDic2 = new Dictionary<string, string>();
            this.TranslationDic = new Dictionary<string, string>();

            this.EndDate = "";
            this.ExistFiles = new List<string>();
            this.RouteIdForTripIdDic = new Dictionary<string, Route>();
        }

        /// <summary>
        ///  calendar_datesにserviceIdが存在するか判定
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public bool IsServiceIdInCalendarDates(string serviceId)
        {
            // Any calendar_dates row with this service ID counts, whether it adds or removes
            // service; IsCalendarDate gives the same answer.
            return this.CalendarDateList.Count(cd => cd.ServiceId == serviceId) > 0;
        }

        /// <summary>
        ///  serviceIdによってウィークフラグを取得する
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public string GetWeekFlg(string serviceId)
        {
            // Returns "" both when calendar.txt is empty and when the service has no row, so
            // callers cannot tell these apart; when several rows share the service ID, only the
            // first is used.
            if (this.CalendarList.Count == 0)
                return "";

            if (this.CalendarList.Count(c => c.ServiceId == serviceId) == 0)
                return "";

            Calendar calendar = this.CalendarList.First(c => c.ServiceId == serviceId);
            return calendar.GetWeekFlg();
        }

        /// <summary>
        ///  serviceIdによって始期間を取得する
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public int GetStartDate(string serviceId)
        {
            // Uses only calendar.txt; -1 means no row for the service. The overload taking
            // useCalendarDate also folds in added dates from calendar_dates.txt and takes the last
            // matching calendar row instead of the first.
            if (this.CalendarList.Count == 0)
                return -1;

            if (this.CalendarList.Count(c => c.ServiceId == serviceId) == 0)
                return -1;

            Calendar calendar = this.CalendarList.First(c => c.ServiceId == serviceId);
            return calendar.StartDate;
        }

        /// <summary>
        ///  serviceIdによって終期間を取得する
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public int GetEndDate(string serviceId)
        {
            // Like GetStartDate, -1 stands for no calendar row and the first matching row wins;
            // added dates are not considered here.
            if (this.CalendarList.Count == 0)
                return -1;

            if (this.CalendarList.Count(c => c.ServiceId == serviceId) == 0)
                return -1;

            Calendar calendar = this.CalendarList.First(c => c.ServiceId == serviceId);
            return calendar.EndDate;
        }

        /// <summary>
        /// serviceIdがカレンダーフォーマットによるものかチェックする、
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public bool IsCalendarDate(string serviceId)
        {
            // Same result as IsServiceIdInCalendarDates; the empty-list check only returns early.
            if (this.CalendarDateList.Count == 0)
                return false;

            return this.CalendarDateList.Count(c => c.ServiceId == serviceId) != 0;
        }

        /// <summary>
        /// calendar_datesとcalendarから、サービスIDの一覧を作成する
        /// </summary>
        /// <returns></returns>
        public List<string> GetServiceIdList()
        {
            // Calendar IDs are added in calendar.txt order, including any repeats within that
            // file. IDs from calendar_dates.txt are added only when not already present, so a
            // service found only there appears once, after all calendar IDs.
            List<string> serviceIdList = new List<string>();
            foreach (var c in this.CalendarList)
            {
                serviceIdList.Add(c.ServiceId);
            }
            foreach (var c in this.CalendarDateList)
            {
                if (!serviceIdList.Contains(c.ServiceId))
                {
                    serviceIdList.Add(c.ServiceId);
                }

            }
            return serviceIdList;
        }

        /// <summary>
        ///  運賃テーブルを取得する
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public Dictionary<string, List<int>> GetFareDictionary(FareConditionType mode, bool isSeparate)
        {
            // Builds a table from fare-rule key to every fare listed under that key, keeping only
            // rules of the shape that mode asks for. Example in 路線IDと発着 mode: rules R1/A/B with
            // fares 200 and 210 give "R1###A###B" → [200, 210]. In 発着 mode only rules with an
            // empty route count and give "A###B", and in 路線ID mode only rules with a route and no
            // origin or destination count and give "R1". With isSeparate, the separated origin and
            // destination IDs replace the raw ones in the key.
            Dictionary<string, List<int>> uniqueFareDic = new Dictionary<string, List<int>>();
            if (this.FareRuleList.Count == 0)
                return uniqueFareDic;

            string key = "";
            List<int> fare = new List<int>();
            foreach (var fr in this.FareRuleList)
            {
                // Reset for each rule so that a rule fitting no branch leaves key empty and is
                // skipped below instead of reusing the previous rule's key.
                key = "";
                if (mode == FareConditionType.路線IDと発着)
                {
                    if (fr.RouteId != "" && fr.OriginId != "" && fr.DestinationId != "")
                    {
                        if (isSeparate)
                        {
                            key = fr.RouteId + "###" + fr.SeparatedOriginId + "###" + fr.SeparatedDestinationId;
                        }
                        else
                        {
                            key = fr.RouteId + "###" + fr.OriginId + "###" + fr.DestinationId;
                        }
                    }
                }
                else if (mode == FareConditionType.発着)
                {
                    if (fr.RouteId == "" && fr.OriginId != "" && fr.DestinationId != "")
                    {
                        if (isSeparate)
                        {
                            key = fr.SeparatedOriginId + "###" + fr.SeparatedDestinationId;
                        }
                        else
                        {
                            key = fr.OriginId + "###" + fr.DestinationId;
                        }
                    }
                }
                else if (mode == FareConditionType.路線ID)
                {
                    if (fr.RouteId != "" && fr.OriginId == "" && fr.DestinationId == "")
                    {
                        key = fr.RouteId;
                    }
                }

                // An empty key means the rule does not have the shape this mode asks for, so it
                // adds nothing to the table.
                if (key == "")
                {

                }
                else
                {
                    if (uniqueFareDic.ContainsKey(key))
                    {
                        // Repeated keys keep every fare in rule order, not only the first or the
                        // last one.
                        uniqueFareDic[key].Add(StringUtil.ParseInt(fr.Fare));
                    }
                    else
                    {
                        fare = new List<int>() { StringUtil.ParseInt(fr.Fare) };
                        uniqueFareDic.Add(key, fare);
                    }
                }
            }
            return uniqueFareDic;
        }

        /// <summary>
        /// Uses the same key shapes as GetFareDictionary, applied to pass_rules rows. passTerm
        /// chooses the fare column that fills the lists: 1 reads Fare1, 3 reads Fare3 and 6 reads
        /// Fare6. Any other passTerm adds nothing, so the result is then empty even when keys
        /// match.
        /// </summary>
        public Dictionary<string, List<int>> GetPassDictionary(FareConditionType mode, bool isSeparate, int passTerm)
        {
            Dictionary<string, List<int>> uniqueFareDic = new Dictionary<string, List<int>>();
            if (this.PassRuleList.Count == 0)
                return uniqueFareDic;

            string key = "";
            foreach (var fr in this.PassRuleList)
            {
                key = "";
                if (mode == FareConditionType.路線IDと発着)
                {
                    if (fr.RouteId != "" && fr.OriginId != "" && fr.DestinationId != "")
                    {
                        if (isSeparate)
                        {
                            key = fr.RouteId + "###" + fr.SeparatedOriginId + "###" + fr.SeparatedDestinationId;
                        }
                        else
                        {
                            key = fr.RouteId + "###" + fr.OriginId + "###" + fr.DestinationId;
                        }
                    }
                }
                else if (mode == FareConditionType.発着)
                {
                    if (fr.RouteId == "" && fr.OriginId != "" && fr.DestinationId != "")
                    {
                        if (isSeparate)
                        {
                            key = fr.SeparatedOriginId + "###" + fr.SeparatedDestinationId;
                        }
                        else
                        {
                            key = fr.OriginId + "###" + fr.DestinationId;
                        }
                    }
                }
                else if (mode == FareConditionType.路線ID)
                {
                    if (fr.RouteId != "" && fr.OriginId == "" && fr.DestinationId == "")
                    {
                        key = fr.RouteId;
                    }
                }

                if (key == "")
                {

                }
                else
                {
                    if (passTerm == 1)
                    {
                        if (uniqueFareDic.ContainsKey(key))
                        {
                            uniqueFareDic[key].Add(StringUtil.ParseInt(fr.Fare1));
                        }
                        else
                        {
                            uniqueFareDic.Add(key, new List<int>() { StringUtil.ParseInt(fr.Fare1) });
                        }
                    }
                    else if (passTerm == 3)
                    {
                        if (uniqueFareDic.ContainsKey(key))
                        {
                            uniqueFareDic[key].Add(StringUtil.ParseInt(fr.Fare3));
                        }
                        else
                        {
                            uniqueFareDic.Add(key, new List<int>() { StringUtil.ParseInt(fr.Fare3) });
                        }
                    }
                    else if (passTerm == 6)
                    {
                        if (uniqueFareDic.ContainsKey(key))
                        {
                            uniqueFareDic[key].Add(StringUtil.ParseInt(fr.Fare6));
                        }
                        else
                        {
                            uniqueFareDic.Add(key, new List<int>() { StringUtil.ParseInt(fr.Fare6) });
                        }
                    }
                }

            }
            return uniqueFareDic;
        }

        /// <summary>
        /// Looks for rules with no route, origin or destination, which apply regardless of where
        /// the trip goes. When several exist, the last one whose fare parses as an integer wins; -1
        /// means none exists or none parses. Example: two such rules with fares "200" and "abc"
        /// give 200.
        /// </summary>
        public int GetFlatFare()
        {
            int flatFare = -1;
            foreach (var fr in this.FareRuleList)
            {
                if (fr.RouteId == "" && fr.OriginId == "" && fr.DestinationId == "")
                {
                    int parsedFare;
                    if (int.TryParse(fr.Fare, out parsedFare))
                    {
                        flatFare = parsedFare;
                    }
                }
            }
            return flatFare;
        }


        /// <summary>
        /// 停留所パターンを取得する
        /// 路線系統Idと停留所のリストを引数で渡すと新規に追加する
        /// </summary>
        /// <param name="routeIdList"></param>
        /// <param name="uniquePatternDic"></param>
        /// <returns></returns>
        public void GetStopPattern(ref List<string> routeIdList, ref Dictionary<string, Trip> uniquePatternDic,
            ref Dictionary<string,int> fareNoDic, ref Dictionary<string, List<string>> tripIdDic)
        {
            // With no trips, none of the ref arguments is touched.
            if (this.TripList.Count == 0)
                return;

            // Maps each route###stops key to the numbered pattern key assigned within this call.
            // It is local, so a pattern seen in an earlier call counts as new again, while the
            // numbers continue from whatever fareNoDic already holds.
            Dictionary<string, string> stopPatternList = new Dictionary<string, string>();
            string key = "";
            string keyForFareNo = "";
            bool isNew = false;

            // Example: T1 and T2 on R1 both stopping A, B and T3 on R1 stopping A, C. T1 finds no
            // counter for R1, sets it to 0 and gets "R1###0". T2 matches the stored pattern and is
            // appended to tripIdDic["R1###0"]. T3 is a new pattern, so the counter rises to 1 and
            // it gets "R1###1". uniquePatternDic ends with T1 and T3 as the representative trips.
            foreach (var t in this.TripList)
            {
                key = t.RouteId + "###" + string.Join("###", t.StopPattern);
                isNew = false;
                if (fareNoDic.ContainsKey(t.RouteId))
                {
                    if (!stopPatternList.ContainsKey(key))
                    {
                        fareNoDic[t.RouteId]++;
                        isNew = true;
                    }
                }
                else
                {
                    fareNoDic.Add(t.RouteId, 0);
                    isNew = true;
                }

                keyForFareNo = isNew ? t.RouteId + "###" + fareNoDic[t.RouteId] : stopPatternList[key];
                if (isNew)
                {
                    // Dictionary.Add throws if the caller passes a uniquePatternDic that already
                    // holds this numbered key.
                    uniquePatternDic.Add(keyForFareNo, t);
                    stopPatternList.Add(key, keyForFareNo);
                    if (!tripIdDic.ContainsKey(keyForFareNo))
                    {
                        tripIdDic.Add(keyForFareNo, new List<string>() { t.Id });
                    }
                }
                else
                {
                    if (tripIdDic.ContainsKey(keyForFareNo))
                    {
                        tripIdDic[keyForFareNo].Add(t.Id);
                    }
                }

                // routeIdList receives each route once, in the order of its first trip, and keeps
                // whatever the caller put in it before.
                if (!routeIdList.Contains(t.RouteId))
                {
                    routeIdList.Add(t.RouteId);
                }
            }
        }

        /// <summary>
        /// 路線IDによって路線名を取得する
        /// </summary>
        /// <param name="routeId"></param>
        /// <returns></returns>
        public string GetRouteFullName(string routeId)
        {
            // Joins short and long name with "_" when both exist and otherwise returns whichever
            // is non-empty; an unknown route ID yields "". Example: short "10" and long "North
            // Loop" give "10_North Loop". Route.GetFullName builds the same string from a Route
            // object.
            string shortName = "";
            string longName = "";

            if (this.RouteIdDic.ContainsKey(routeId))
            {
                shortName = this.RouteIdDic[routeId].ShortName;
                longName = this.RouteIdDic[routeId].LongName;

            }
            if (shortName != "" && longName != "")
            {
                return shortName + "_" + longName;
            }
            else if (shortName == "" && longName != "")
            {
                return longName;
            }
            else if (shortName != "" && longName == "")
            {
                return shortName;
            }
            else
                return "";
        }

        /// <summary>
        /// stop_times.txtから便ごとの出発時刻・到着時刻の配列を格納したDictionaryを返す
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Trip> GetTripListForStopTime()
        {
            if (this.StopTimeList.Count == 0)
                return new Dictionary<string, Trip>();

            Dictionary<string, Trip> tripList = new Dictionary<string, Trip>();
            Dictionary<string, string> tripServiceDic = this.GetTripServiceDic();
            // Sorting by trip and then by stop_sequence puts each trip's rows in travel order, so
            // StopPattern[i], ArrivalTimeList[i] and DepartureTimeList[i] built below describe the
            // same stop. OrderBy works on a copy, so StopTimeList keeps its order.
            List<StopTime> stopTimeList = this.StopTimeList.OrderBy(s => s.TripId).ThenBy(s => s.StopSequence).ToList();
            foreach (var st in stopTimeList)
            {
                if (tripList.ContainsKey(st.TripId))
                {
                    tripList[st.TripId].StopPattern.Add(st.StopId);
                    tripList[st.TripId].ArrivalTimeList.Add(st.GetArrivalTimeMinute());
                    tripList[st.TripId].DepartureTimeList.Add(st.GetDepartureTimeMinute());
                }
                else
                {
                    // A stop time whose trip is missing from trips.txt never creates an entry, so
                    // all rows of that trip are dropped. The Trip built here carries only its ID,
                    // service and the three lists, and RouteId keeps its constructor value "".
                    if (tripServiceDic.ContainsKey(st.TripId))
                    {
                        Trip t = new Trip()
                        {
                            Id = st.TripId,
                            ServiceId = tripServiceDic[st.TripId],
                            StopPattern = new List<string>() { st.StopId },
                            ArrivalTimeList = new List<int>() { st.GetArrivalTimeMinute() },
                            DepartureTimeList = new List<int>() { st.GetDepartureTimeMinute() }
                        };
                        tripList.Add(st.TripId, t);
                    }
                }
            }
            return tripList;
        }

        /// <summary>
        /// 停留所と標柱のデータが同じフィードで混在しているかを判定する
        /// </summary>
        /// <returns></returns>
        public bool IsStopAndPole()
        {
            // Only location_type "0" and "1" count; blank or other values are ignored. The scan
            // returns as soon as both kinds have been seen.
            bool isStop = false;
            bool isPole = false;
            foreach (var s in this.StopList)
            {
                if (s.LocationType == "0")
                {
                    isStop = true;
                }
                else if (s.LocationType == "1")
                {
                    isPole = true;
                }

                if (isStop && isPole)
                    return true;
            }
            return false;
        }




        /// <summary>
        /// 便のIdと路線のIdのdicを返す
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetTripRouteDic()
        {
            // When a trip ID repeats in TripList, the route of its first occurrence is kept.
            Dictionary<string, string> tripRouteDic = new Dictionary<string, string>();
            foreach (var t in this.TripList)
            {
                if (!tripRouteDic.ContainsKey(t.Id))
                {
                    tripRouteDic.Add(t.Id, t.RouteId);
                }
            }
            return tripRouteDic;
        }

        /// <summary>
        /// 便のIdとサービスIdのdicを返す
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetTripServiceDic()
        {
            // When a trip ID repeats in TripList, the service of its first occurrence is kept.
            Dictionary<string, string> tripServiceDic = new Dictionary<string, string>();
            foreach (var t in this.TripList)
            {
                if (!tripServiceDic.ContainsKey(t.Id))
                {
                    tripServiceDic.Add(t.Id, t.ServiceId);
                }
            }
            return tripServiceDic;
        }

        /// <summary>
        /// 停留所のIdの短縮idのdicを返す
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetStopShortIdDic()
        {
            // Numbers stops from 1 in StopList order; a repeated stop ID keeps its first number
            // and does not use up a number. Example: stops A, B, A, C give A → "1", B → "2", C →
            // "3".
            int counter = 0;
            Dictionary<string, string> stopShortIdDic = new Dictionary<string, string>(); ;
            foreach (var s in this.StopList)
            {
                if (!stopShortIdDic.ContainsKey(s.Id))
                {
                    stopShortIdDic.Add(s.Id, (++counter).ToString());
                }
            }
            return stopShortIdDic;
        }

        /// <summary>
        /// 読み仮名のdictionaryを返す
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetHrktDic()
        {
            // Keeps translations whose lang equals "ja-hrkt" in any letter case. Each translation
            // is keyed by its record ID and by its trans ID when those are non-empty, so a lookup
            // works with either; the first translation for a key wins.
            Dictionary<string, string> hrktDic = new Dictionary<string, string>();
            foreach (var t in this.TranslationList)
            {
                if (t.Lang.ToLower() == "ja-hrkt")
                {
                    if (t.RecordId != "")
                    {
                        if (!hrktDic.ContainsKey(t.RecordId))
                        {
                            hrktDic.Add(t.RecordId, t.TranslationWord);
                        }

                    }
                    if (t.TransId != "")
                    {
                        if (!hrktDic.ContainsKey(t.TransId))
                        {
                            hrktDic.Add(t.TransId, t.TranslationWord);
                        }

                    }
                }

            }
            return hrktDic;
        }


        /// <summary>
        /// 停留所リストの停留所IDを置換する
        /// </summary>
        /// <param name="before"></param>
        /// <param name="after"></param>
        public void ReplaceAllStopId(string before, string after)
        {
            if (this.StopList.Count == 0)
                return;

            // Each stop writes the result into its own ReplacedStopId and keeps Id unchanged;
            // Stop.ReplaceStopId rethrows argument errors as plain Exceptions.
            for (int i = 0; i < this.StopList.Count; i++)
            {
                this.StopList[i].ReplaceStopId(before, after);
            }
        }

        /// <summary>
        /// Prices are compared as text, so "200" and "0200" stay separate entries.
        /// </summary>
        public List<string> GetAllPrice()
        {
            List<string> priceList = new List<string>();
            foreach (var fa in this.FareAttributeList)
            {
                priceList.Add(fa.Price);
            }

            return priceList.Distinct().ToList();
        }

        /// <summary>
        /// Returns new CalendarDate objects for the holidays in holidayList that fall inside the
        /// service's date range and also appear in calendar_dates.txt for that service with the
        /// given exception type. The range comes from the overloads that widen it with added dates
        /// (type 1). When the service has neither calendar rows nor added dates, both bounds are -1
        /// and every parsed holiday is skipped.
        /// </summary>
        public List<CalendarDate> GetHoliday(List<string> holidayList, string serviceId, int exceptionType)
        {
            int startDate = GetStartDate(serviceId, true);
            int endDate = GetEndDate(serviceId, true);

            List<CalendarDate> holidayExceptionList = new List<CalendarDate>();
            List<string> calendarDateList = new List<string>();
            foreach (var cd in this.CalendarDateList)
            {
                if (cd.ServiceId != serviceId)
                    continue;

                if (cd.ExceptionType != exceptionType)
                    continue;
                calendarDateList.Add(cd.Date);
            }
            // Holiday entries that do not parse as integers are skipped rather than failing the
            // call.
            foreach (var h in holidayList)
            {
                int holiday;
                if (!int.TryParse(h, out holiday))
                    continue;

                if (holiday < startDate || endDate < holiday)
                    continue;

                // The comparison is on text after the holiday has been parsed and written back, so
                // surrounding spaces or leading zeros in holidayList do not prevent a match with
                // the calendar date text.
                if (calendarDateList.IndexOf(holiday.ToString()) == -1)
                    continue;

                CalendarDate calendarDate = new CalendarDate()
                {
                    ServiceId = serviceId,
                    Date = holiday.ToString(),
                    ExceptionType = exceptionType
                };

                holidayExceptionList.Add(calendarDate);
            }

            return holidayExceptionList;
        }

        /// <summary>
        /// Returns the calendar_dates entries of a service that change its regular week, leaving
        /// out dates listed in holidayList. The regular week comes from the service's calendar.txt
        /// row.
        /// </summary>
        public List<CalendarDate> GetExceptionDate(List<string> holidayList, string serviceId, int exceptionType)
        {
            List<string> regularWeek = new List<string>();
            List<CalendarDate> exceptionDateList = new List<CalendarDate>();
            // Only the first calendar row for the service defines the regular weekdays, collected
            // as single weekday characters such as 月 for Monday; with no row the list stays empty.
            foreach (var c in this.CalendarList)
            {
                if (c.ServiceId == serviceId)
                {
                    if (c.Sunday == 1)
                    {
                        regularWeek.Add("日");
                    }
                    if (c.Monday == 1)
                    {
                        regularWeek.Add("月");
                    }
                    if (c.Tuesday == 1)
                    {
                        regularWeek.Add("火");
                    }
                    if (c.Wednesday == 1)
                    {
                        regularWeek.Add("水");
                    }
                    if (c.Thursday == 1)
                    {
                        regularWeek.Add("木");
                    }
                    if (c.Friday == 1)
                    {
                        regularWeek.Add("金");
                    }
                    if (c.Saturday == 1)
                    {
                        regularWeek.Add("土");
                    }
                    break;
                }
            }

            // Keeps exceptions that change the regular week: for type 2, removals on a day the
            // service normally runs; for type 1, additions on a day it normally does not. An
            // exceptionType other than 1 or 2 returns nothing.
            foreach (var cd in this.CalendarDateList)
            {
                if (cd.ServiceId != serviceId)
                    continue;

                if (holidayList.IndexOf(cd.Date) > -1)
                    continue;

                if (cd.ExceptionType == exceptionType)
                {
                    if (exceptionType == 2)
                    {
                        // The weekday returned by DateUtil.DateToDay for the date is compared with
                        // the characters collected above.
                        if (regularWeek.IndexOf(DateUtil.DateToDay(cd.Date)) > -1)
                            exceptionDateList.Add(cd);
                    }
                    else if (exceptionType == 1)
                    {
                        if (regularWeek.IndexOf(DateUtil.DateToDay(cd.Date)) == -1)
                            exceptionDateList.Add(cd);
                    }

                }

            }

            return exceptionDateList;
        }

        /// <summary>
        /// Starts from a sentinel larger than any eight-digit yyyyMMdd value and takes the start
        /// date of the last matching calendar row. With useCalendarDate it then lowers the value to
        /// the earliest added date (type 1) of the service; removed dates (type 2) never widen the
        /// range. Unparseable dates are ignored.
        /// </summary>
        public int GetStartDate(string serviceId, bool useCalendarDate)
        {
            int startDate = 99999999;

            foreach (var c in this.CalendarList)
            {
                if (c.ServiceId == serviceId)
                {
                    startDate = c.StartDate;
                }
            }

            if (useCalendarDate)
            {
                foreach (var cd in this.CalendarDateList)
                {
                    if (cd.ServiceId == serviceId && cd.ExceptionType == 1)
                    {
                        if (int.TryParse(cd.Date, out int parsedDate))
                            startDate = startDate > parsedDate ? parsedDate : startDate;
                    }
                }
            }
            // The sentinel surviving means neither calendar.txt nor an added date named the
            // service.
            if (startDate == 99999999)
            {
                return -1;
            }
            else
            {
                return startDate;
            }
        }

        /// <summary>
        /// Mirror of the start-date overload: 0 is the not-found sentinel, the last matching
        /// calendar row sets the end date, added dates can only move it later, and a surviving 0
        /// becomes -1.
        /// </summary>
        public int GetEndDate(string serviceId, bool useCalendarDate)
        {
            int endDate = 0;

            foreach (var c in this.CalendarList)
            {
                if (c.ServiceId == serviceId)
                {
                    endDate = c.EndDate;
                }
            }

            if (useCalendarDate)
            {
                foreach (var cd in this.CalendarDateList)
                {
                    if (cd.ServiceId == serviceId && cd.ExceptionType == 1)
                    {
                        if (int.TryParse(cd.Date, out int parsedDate))
                            endDate = endDate < parsedDate ? parsedDate : endDate;
                    }

                }
            }
            if (endDate == 0)
            {
                return -1;
            }
            else
            {
                return endDate;
            }
        }



        /// <summary>
        /// Builds one trip's stop pattern in stop_sequence order, with IDs rewritten by stopIdMode,
        /// plus a pole pattern that only 標柱IDと分割 mode fills. If the trip is not in TripIdDic, both
        /// ref outputs keep the caller's values. In 短縮IDに置換 mode, stops without a compact ID fall
        /// back to their raw ID; in 標柱IDと分割 and 特定文字を置換 modes, stops missing from StopIdDic are
        /// left out of both patterns.
        /// </summary>
        public void CreateStopAndPoleList(string tripId, Dictionary<string, CompactStopId> compactStopIdDic, StopIdMode stopIdMode, ref string stopPattern, ref string polePattern)
        {
            if (!this.TripIdDic.ContainsKey(tripId))
                return;

            List<StopTime> stopTimeList = this.TripIdDic[tripId];
            // OrderBy returns a new sorted list, so the list stored in TripIdDic keeps its order.
            stopTimeList = stopTimeList.OrderBy(s => s.StopSequence).ToList();
            List<string> stopPatternList = new List<string>();
            List<string> polePatternList = new List<string>();
            foreach (var st in stopTimeList)
            {
                if (stopIdMode == StopIdMode.短縮IDに置換)
                {
                    if (compactStopIdDic.ContainsKey(st.StopId))
                    {
                        stopPatternList.Add(compactStopIdDic[st.StopId].CompactId);
                    }
                    else
                    {
                        stopPatternList.Add(st.StopId);
                    }
                }
                else if (stopIdMode == StopIdMode.標柱IDと分割)
                {
                    if (!this.StopIdDic.ContainsKey(st.StopId))
                    {
                        continue;
                    }
                    stopPatternList.Add(this.StopIdDic[st.StopId].SeparatedStopId);
                    polePatternList.Add(this.StopIdDic[st.StopId].SeparatedPoleId);
                }
                else if (stopIdMode == StopIdMode.特定文字を置換)
                {
                    if (!this.StopIdDic.ContainsKey(st.StopId))
                    {
                        continue;
                    }
                    stopPatternList.Add(this.StopIdDic[st.StopId].ReplacedStopId);
                }
                else
                {
                    stopPatternList.Add(st.StopId);
                }
            }
            // Both patterns are joined with "_". Example in 標柱IDと分割 mode: stops with split IDs S1,
            // S2 and pole IDs P1, P2 give "S1_S2" and "P1_P2". In the other modes polePattern
            // becomes "".
            stopPattern = string.Join("_", stopPatternList);
            polePattern = string.Join("_", polePatternList);
        }

        /// <summary>
        /// 便の始発の分を返す
        /// </summary>
        /// <returns></returns>
        public int GetTripStartTime(string tripId)
        {
            // Returns the arrival minute at the first stop by stop_sequence, or -1 for an unknown
            // trip; a trip entry with an empty stop-time list makes the index throw.
            if (!this.TripIdDic.ContainsKey(tripId))
                return -1;
            List<StopTime> stopTimeList = this.TripIdDic[tripId];
            stopTimeList = stopTimeList.OrderBy(s => s.StopSequence).ToList();
            return stopTimeList[0].GetArrivalTimeMinute();
        }

        /// <summary>
        /// 便の終着の分を返す
        /// </summary>
        /// <returns></returns>
        public int GetTripEndTime(string tripId)
        {
            // Uses the departure minute at the last stop, so start and end follow the same
            // arrival-at-origin and departure-at-terminus rule as Trip.GetRideTime.
            if (!this.TripIdDic.ContainsKey(tripId))
                return -1;
            List<StopTime> stopTimeList = this.TripIdDic[tripId];
            stopTimeList = stopTimeList.OrderBy(s => s.StopSequence).ToList();
            return stopTimeList[stopTimeList.Count - 1].GetDepartureTimeMinute();
        }
        /// <summary>
        /// Same ordering as GetTripStartTime, returning the first stop's ID, or "" for an unknown
        /// trip.
        /// </summary>
        public string GetTripStartStation(string tripId)
        {
            if (!this.TripIdDic.ContainsKey(tripId))
                return "";
            List<StopTime> stopTimeList = this.TripIdDic[tripId];
            stopTimeList = stopTimeList.OrderBy(s => s.StopSequence).ToList();
            return stopTimeList[0].StopId;
        }
        /// <summary>
        /// Returns the last stop's ID by stop_sequence, or "" for an unknown trip.
        /// </summary>
        public string GetTripEndStation(string tripId)
        {
            if (!this.TripIdDic.ContainsKey(tripId))
                return "";
            List<StopTime> stopTimeList = this.TripIdDic[tripId];
            stopTimeList = stopTimeList.OrderBy(s => s.StopSequence).ToList();
            return stopTimeList[stopTimeList.Count - 1].StopId;
        }

        /// <summary>
        /// Lists each distinct stop headsign once, with the route of the first trip that shows it.
        /// Stop times are read in StopTimeList order. Empty headsigns, trips missing from trips.txt
        /// and routes missing from RouteIdDic are skipped, and a later route using the same
        /// headsign is not recorded.
        /// </summary>
        public List<DestinationTable> GetDestinationTables()
        {
            Dictionary<string, string> routeDestDic = new Dictionary<string, string>();
            Dictionary<string, string> tripRouteDic = this.GetTripRouteDic();

            string routeId = "";
            string keyDetail = "";

            foreach (var st in this.StopTimeList)
            {
                if (st.StopHeadsign == "")
                {
                    continue;
                }
                if (!tripRouteDic.ContainsKey(st.TripId))
                {
                    continue;
                }
                if (routeDestDic.ContainsKey(st.StopHeadsign))
                {
                    continue;
                }
                routeId = tripRouteDic[st.TripId];
                if (!this.RouteIdDic.ContainsKey(routeId))
                    continue;
                // Route ID and names are packed with "|" and split apart below; if any of them
                // contains "|", the split yields more than three parts and that headsign is
                // dropped.
                keyDetail = $"{routeId}|{this.RouteIdDic[routeId].ShortName}|{this.RouteIdDic[routeId].LongName}";
                routeDestDic.Add(st.StopHeadsign, keyDetail);
            }

            List<DestinationTable> ret = new List<DestinationTable>();
            List<string> keyList = routeDestDic.Keys.ToList();
            string[] split = null;
            foreach (var key in keyList)
            {
                split = routeDestDic[key].Split('|');
                if (split.Length != 3)
                    continue;

                DestinationTable dt = new DestinationTable()
                {
                    HeadsignReceived = key,
                    RouteId = split[0],
                    RouteShortName = split[1],
                    RouteLongName = split[2]
                };

                ret.Add(dt);
            }

            return ret;
        }

        /// <summary>
        /// Returns one dictionary that holds two kinds of key. Each trip ID maps to its route ID,
        /// from GetTripRouteDic. For every stop with a headsign, a segment key
        /// "routeId|stopId|index|nextStopId|index+1" maps to that headsign. Example: trip T1 on R1
        /// stopping A (headsign "X"), B, C adds "R1|A|0|B|1" → "X". The last stop has no next stop
        /// and is never keyed, and the first trip to produce a segment key keeps it.
        /// </summary>
        public Dictionary<string, string> GetDestinationDic()
        {
            Dictionary<string, string> routeDestDic = this.GetTripRouteDic();

            string keyDetail = "";
            List<string> tripIdList = this.TripIdDic.Keys.ToList();
            List<StopTime> stopTimeList = new List<StopTime>();
            foreach (var tripId in tripIdList)
            {
                if (!routeDestDic.ContainsKey(tripId))
                    continue;

                // Sorted into a copy, so TripIdDic keeps its own order; indexes in the key are
                // positions after this sort, not stop_sequence values.
                stopTimeList = this.TripIdDic[tripId].OrderBy(st => st.StopSequence).ToList();
                for (int i = 0; i < stopTimeList.Count() - 1; i++)
                {
                    if (stopTimeList[i].StopHeadsign == "")
                        continue;
                    keyDetail = $"{routeDestDic[tripId]}|{stopTimeList[i].StopId}|{i}|{stopTimeList[i + 1].StopId}|{i + 1}";
                    if (!routeDestDic.ContainsKey(keyDetail))
                    {
                        routeDestDic.Add(keyDetail, stopTimeList[i].StopHeadsign);
                    }

                }
            }
            return routeDestDic;
        }
        /// <summary>
        /// 路線IDをキーとした路線オブジェクトのDictionaryを作成する
        /// 便IDを引くと路線オブジェクトが引ける
        /// 便IDを引数として与え、路線をあらかじめ取っておくのに使う
        /// </summary>
        public void CreateRouteId()
        {
            // Fills RouteIdForTripIdDic with the text after "系統" in each trip ID, mapped to the
            // Route of that trip's route_id. The first trip for each key wins, and trips whose
            // route is not in RouteIdDic are skipped. Trip IDs without "系統" all produce the key
            // "", so that key also gets an entry when such a trip has a known route. Existing
            // entries are kept, so a repeat call only adds.
            string key = "";

            foreach(var t in this.TripList)
            {
                key = t.GetRouteIdForTripId();
                if (!this.RouteIdForTripIdDic.ContainsKey(key))
                {
                    if (!this.RouteIdDic.ContainsKey(t.RouteId))
                    {
                        continue;
                    }

                    this.RouteIdForTripIdDic.Add(key, this.RouteIdDic[t.RouteId]);
                }
            }

        }

        /// <summary>
        /// Groups stop times by trip into new lists, each sorted by stop_sequence. Unlike
        /// TripIdDic, it is rebuilt from StopTimeList on every call, so GetDemandTrip and
        /// GetNoBoardingTrip see current data.
        /// </summary>
        public Dictionary<string, List<StopTime>> GetStopTimeDic()
        {
            Dictionary<string, List<StopTime>> ret = new Dictionary<string, List<StopTime>>();
            foreach (var st in this.StopTimeList)
            {
                if (ret.ContainsKey(st.TripId))
                {
                    ret[st.TripId].Add(st);
                }
                else
                {
                    ret.Add(st.TripId, new List<StopTime>() { st });
                }
            }
            List<string> keyList = ret.Keys.ToList();
            foreach (var key in keyList)
            {
                // List.Sort is not stable, so two rows with the same stop_sequence may come out in
                // either order.
                ret[key].Sort((stA, stB) => stA.StopSequence - stB.StopSequence);
            }
            return ret;
        }

        /// <summary>
        /// Lists trips that need an arrangement before riding; in GTFS, pickup or drop-off type 2
        /// means phoning the agency and 3 means coordinating with the driver. A trip is listed when
        /// its first stop's pickup is 2 or 3, its last stop's drop-off is 2 or 3, or any stop has
        /// both pickup and drop-off in 2 or 3.
        /// </summary>
        public List<string> GetDemandTrip()
        {
            Dictionary<string, List<StopTime>> trip = this.GetStopTimeDic();
            List<string> tripIdList = trip.Keys.ToList();
            List<StopTime> stopTimeList = new List<StopTime>();

            bool isRegist = false;
            List<string> retIdList = new List<string>();


            foreach (var tripId in tripIdList)
            {
                stopTimeList = trip[tripId];
                if (stopTimeList.Count == 0)
                    continue;

                isRegist = false;
                for (int i = 0; i < stopTimeList.Count; i++)
                {
                    if (i == 0 && (stopTimeList[i].PickupType == 2 || stopTimeList[i].PickupType == 3))
                    {
                        isRegist = true;
                    }
                    if (i == stopTimeList.Count - 1 && (stopTimeList[i].DropOffType == 2 || stopTimeList[i].DropOffType == 3))
                    {
                        isRegist = true;
                    }

                    if ((stopTimeList[i].PickupType == 2 || stopTimeList[i].PickupType == 3) &&
                        (stopTimeList[i].DropOffType == 2 || stopTimeList[i].DropOffType == 3))
                    {
                        isRegist = true;
                    }

                    // One hit is enough to list the trip, so the scan of that trip stops here.
                    if (isRegist)
                        break;
                }

                if (isRegist)
                    retIdList.Add(tripId);


            }
            return retIdList;
        }

        /// <summary>
        /// Lists trips with a stop where boarding or alighting is unavailable (GTFS value 1):
        /// pickup 1 at the first stop, drop-off 1 at the last stop, or either value 1 at an
        /// intermediate stop. A first stop's drop-off and a last stop's pickup are not looked at.
        /// </summary>
        public List<string> GetNoBoardingTrip()
        {
            Dictionary<string, List<StopTime>> trip = this.GetStopTimeDic();
            List<string> tripIdList = trip.Keys.ToList();
            List<StopTime> stopTimeList = new List<StopTime>();

            bool isRegist = false;
            List<string> retIdList = new List<string>();


            foreach (var tripId in tripIdList)
            {
                stopTimeList = trip[tripId];
                if (stopTimeList.Count == 0)
                    continue;

                isRegist = false;
                for (int i = 0; i < stopTimeList.Count; i++)
                {
                    if (i == 0 && (stopTimeList[i].PickupType == 1))
                    {
                        isRegist = true;
                    }
                    if (i == stopTimeList.Count - 1 && (stopTimeList[i].DropOffType == 1))
                    {
                        isRegist = true;
                    }

                    if (i != 0 && i != stopTimeList.Count - 1)
                    {
                        if ((stopTimeList[i].PickupType == 1) ||
                        (stopTimeList[i].DropOffType == 1))
                        {
                            isRegist = true;
                        }
                    }



                    if (isRegist)
                        break;
                }

                if (isRegist)
                    retIdList.Add(tripId);


            }
            return retIdList;
        }
        /// <summary>
        /// Maps each stop ID to its raw latitude and longitude text joined by "|", for example
        /// "35.1|136.9"; a repeated stop ID keeps its first position.
        /// </summary>
        public Dictionary<string, string> GetLatLonList()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            foreach (var l in this.StopList)
            {
                if (ret.ContainsKey(l.Id))
                    continue;

                ret.Add(l.Id, l.Lat + "|" + l.Lon);
            }

            return ret;
        }

        /// <summary>
        /// Removes stops that no stop time references, keeping the order of the rest. Only StopList
        /// changes; StopIdDic and StopsTxt still contain the removed stops.
        /// </summary>
        public void DeleteNotUseStop()
        {
            HashSet<string> stopId = new HashSet<string>();
            foreach (var s in this.StopTimeList)
            {
                stopId.Add(s.StopId);
            }


            for (int i = 0; i < this.StopList.Count; i++)
            {
                if (!stopId.Contains(this.StopList[i].Id))
                {
                    this.StopList.RemoveAt(i);
                    // Steps back after RemoveAt because the next stop has moved into index i;
                    // without this, that stop would never be checked.
                    i--;
                }
            }
        }
    }
}
