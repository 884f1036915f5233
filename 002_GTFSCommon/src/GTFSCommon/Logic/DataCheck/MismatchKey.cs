/*
 * Cross-checks the parsed GTFS tables for values that refer to nothing, plus a few warnings about
 * unused stops, trips that never run and stops without a reading. Each finding goes to the shared
 * OutputDataCheck. CheckMismatchKey runs every check on one GTFSDataRoot in a fixed sequence. Most
 * checks follow one pattern: build a HashSet of the ids present in the referenced table, scan the
 * referencing table for values missing from that set, then report each collected row. Each finding
 * is both added to the output object and written to the error file under the integrity category.
 * Reported rows are a list index plus 2, a StopTime RowNo, or -1 when no row is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.IO;
using GTFSCommon.Util;
namespace GTFSCommon.Logic.DataCheck
{
    /// <summary>
    /// 整合性不正チェック
    /// </summary>
    public class MismatchKey
    {
          /// <summary>
          /// Set only by the constructor; every check in this class reports into this same object.
          /// </summary>
          private OutputDataCheck _outputDataCheck;

        /// <summary>
        /// データエラー出力処理
        /// </summary>
        public OutputDataCheck OutputDataCheck
        {
            get { return _outputDataCheck; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="outputDataCheck">データエラー出力処理</param>
        public MismatchKey(OutputDataCheck outputDataCheck)
        {
            // No null check is made here, so a null argument only fails when a check first has
            // something to report.
            _outputDataCheck = outputDataCheck;
        }

        /// <summary>
        /// 整合性不正チェック
        /// </summary>
        /// <param name="gtfsRoot"></param>
        public void CheckMismatchKey(GTFSDataRoot gtfsRoot)
        {
            // The checks only read the lists and do not use each other's results, so this sequence
            // only decides the order in which findings are reported.
            CheckAgencyID(gtfsRoot.AgencyList, gtfsRoot.RouteList);

            CheckStopID(gtfsRoot.StopList, gtfsRoot.StopTimeList);

            CheckTripID(gtfsRoot.TripList, gtfsRoot.StopTimeList);
            // These two trip checks run in opposite directions: first stop_times rows whose
            // trip_id has no trip, then trips that no stop_times row uses.
            CheckTripIDForStopTime(gtfsRoot.TripList, gtfsRoot.StopTimeList);

            CheckRouteIDFromTrip(gtfsRoot.RouteList, gtfsRoot.TripList);

            // Both calendar lists are passed because a service_id counts as defined if it appears
            // in either file.
            CheckServiceIDFromCalendar(gtfsRoot.CalendarList, gtfsRoot.CalendarDateList, gtfsRoot.TripList);

            CheckFareID(gtfsRoot.FareAttributeList, gtfsRoot.FareRuleList);
            CheckRouteIDfromFareRule(gtfsRoot.RouteList, gtfsRoot.FareRuleList);
            // Origin and destination ids are checked against stop zone ids, not stop ids.
            CheckOriginID(gtfsRoot.StopList, gtfsRoot.FareRuleList);
            CheckDestinationID(gtfsRoot.StopList, gtfsRoot.FareRuleList);

            CheckNoServiceTrip(gtfsRoot.TripList, gtfsRoot.CalendarList, gtfsRoot.CalendarDateList);
            // IsStopAndPole decides whether stops with location_type 1 are left out of the
            // unused-stop warning.
            CheckNoUseStop(gtfsRoot.StopList, gtfsRoot.StopTimeList, gtfsRoot.IsStopAndPole());

            // The readings dictionary is keyed by stop name or stop id, and either key satisfies
            // the check.
            CheckNoPhoneticStop(gtfsRoot.StopList, gtfsRoot.GetHrktDic());
        }

        /// <summary>
        /// routesファイルのagency_idの整合性チェック
        /// </summary>
        /// <param name="agencyList">agencyリスト</param>
        /// <param name="routeList">routeリスト</param>
        public void CheckAgencyID(List<Agency> agencyList, List<Route> routeList)
        {
            string strMessage = "";

            // agencyのagency_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            // Duplicate agency ids collapse into one set entry, so they neither add nor hide
            // findings here.
            foreach (Agency agency in agencyList)
            {
                hs.Add(agency.Id);
            }

            // routeのagency_idないしはagency_idに対応するagencyが存在しないデータを異常と見なす
            List<Route> wrongRouteList = new List<Route>();
            // Holds the list index of each wrong route, kept in step with wrongRouteList so entry
            // i of both describes the same route.
            List<int> wrongRouteRowNoList = new List<int>();
            for (int i = 0; i < routeList.Count; i++)
            {
                // A route whose AgencyId is empty also lands here unless some agency has an empty
                // id; such rows are dropped in the reporting loop below.
                if (!hs.Contains(routeList[i].AgencyId))
                {
                    wrongRouteList.Add(routeList[i]);
                    wrongRouteRowNoList.Add(i);
                }
            }

            // 異常データへのエラー付与
            for (int i = 0; i < wrongRouteList.Count; i++)
            {
                // Empty agency_id values are collected but never reported by this check.
                if (wrongRouteList[i].AgencyId == "")
                {
                    continue;
                }
                strMessage = string.Format("事業者マスター（agency.txt）に存在しないagency_idが記述されています。agency_id:{0}",
                    wrongRouteList[i].AgencyId);
                // The row is the list index plus 2, so the route at index 0 is reported as row 2
                // and index 5 as row 7.
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.エラー,
                    "E42",
                    "routes.txt",
                    "agency_id",
                    wrongRouteRowNoList[i] + 2,
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                // Each finding is both recorded and written to the error file, once per offending
                // row, so repeated bad values give repeated findings.
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }

        /// <summary>
        /// stop_timesファイルのstop_idの整合性チェック
        /// </summary>
        /// <param name="stopList">stopリスト</param>
        /// <param name="stopTimeList">stop_timeリスト</param>
        public void CheckStopID(List<Stop> stopList, List<StopTime> stopTimeList)
        {
            string strMessage = "";

            // stopのstop_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            foreach (Stop stop in stopList)
            {
                hs.Add(stop.Id);
            }

            // stop_timeのstop_idないしはstop_idに対応するstopが存在しないデータを異常と見なす
            List<StopTime> wrongStopTimeList = new List<StopTime>();
            List<int> wrongStopTimeRowNoList = new List<int>();
            for (int i = 0; i < stopTimeList.Count; i++)
            {
                // A stop_time that references the same unknown stop as another row is reported
                // again for its own row.
                if (!hs.Contains(stopTimeList[i].StopId))
                {
                    wrongStopTimeList.Add(stopTimeList[i]);
                    // Unlike the route-based checks, the row comes from the StopTime's own RowNo
                    // and is reported without adding 2.
                    wrongStopTimeRowNoList.Add(stopTimeList[i].RowNo);
                }
            }

            // 異常データへのエラー付与
            for (int i = 0; i < wrongStopTimeList.Count; i++)
            {
                // Empty stop_id values are skipped at report time, after being collected.
                if (wrongStopTimeList[i].StopId == "")
                {
                    continue;
                }
                strMessage = string.Format("停留所マスター（stops.txt）に存在しないstop_idが記述されています。stop_id:{0}",
                    wrongStopTimeList[i].StopId);
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.エラー,
                    "E43",
                    "stop_times.txt",
                    "stop_id",
                    wrongStopTimeRowNoList[i],
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }

        /// <summary>
        /// Warns (W04) about stops that no stop_times row references. When isStopAndPole is true,
        /// stops with LocationType "1" are skipped entirely. Example: stop P has location_type 1
        /// and stop P_1 has none, and stop_times uses only P_1; in that mode P is not checked and
        /// nothing is reported, while with the flag false P would get a warning.
        /// </summary>
        public void CheckNoUseStop(List<Stop> stopList, List<StopTime> stopTimeList, bool isStopAndPole)
        {
            string strMessage = "";

            // stop_timeのstop_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            // Here the set is built from the referencing side, stop_times, and the stops are
            // tested against it.
            foreach (StopTime stopTime in stopTimeList)
            {
                hs.Add(stopTime.StopId);
            }

            // stopのstop_idないしはstop_idに対応する停留所が使用されていない停留所を異常と見なす
            // ※ただし停留所・標柱のGTFSならば標柱は参照しない
            List<string> noUseStopList = new List<string>();
            List<int> noUseStopRowNoList = new List<int>();
            for (int i = 0; i < stopList.Count; i++) {
                if (isStopAndPole) {
                    // The comparison is with the string "1", so a location_type written any other
                    // way is not skipped.
                    if (stopList[i].LocationType == "1") continue; // 停留所標柱GTFSのときは標柱はスキップする。
                }
                if (!hs.Contains(stopList[i].Id)) {
                    noUseStopList.Add(stopList[i].Id);
                    // Stores the list index; it becomes the reported row after adding 2.
                    noUseStopRowNoList.Add(i);
                }
            }

            // 異常データへのエラー付与
            for (int i = 0; i < noUseStopList.Count; i++)
            {
                // A stop with an empty id is never warned about, even if unused.
                if (noUseStopList[i] == "")
                {
                    continue;
                }
                strMessage = string.Format("停留所マスター（stops.txt）にどの便でも使用されていない停留所が含まれています。stop_id:{0}",
                    noUseStopList[i]);
                // Reported as a warning rather than an error, unlike the reference checks.
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.警告, 
                    "W04", 
                    "stops.txt",
                    "stop_id", 
                    noUseStopRowNoList[i] + 2,
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }

        /// <summary>
        /// stop_timesファイルのtrip_idの整合性チェック
        /// </summary>
        /// <param name="tripList">tripリスト</param>
        /// <param name="stopTimeList">stop_timeリスト</param>
        public void CheckTripID(List<Trip> tripList, List<StopTime> stopTimeList)
        {
            string strMessage = "";

            // tripのtrip_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            foreach(Trip trip in tripList)
            {
                hs.Add(trip.Id);
            }

            // stop_timeのtrip_idないしはtrip_idに対応するtripが存在しないデータを異常と見なす
            List<StopTime> wrongStopTimeList = new List<StopTime>();
            List<int> wrongStopTimeRowNoList = new List<int>();
            for(int i=0;i< stopTimeList.Count; i++)
            {
                // Trip ids are matched by exact string, so an id that differs only in case or
                // spacing is reported.
                if (!hs.Contains(stopTimeList[i].TripId))
                {
                    wrongStopTimeList.Add(stopTimeList[i]);
                    // Uses the row number stored on the StopTime, as CheckStopID does.
                    wrongStopTimeRowNoList.Add(stopTimeList[i].RowNo);
                }
            }

            // 異常データへのエラー付与
            for(int i=0;i< wrongStopTimeList.Count; i++)
            {
                // Empty trip_id values are collected but not reported.
                if (wrongStopTimeList[i].TripId == "")
                {
                    continue;
                }
                strMessage = string.Format("便マスター（trips.txt）に存在しないtrip_idが記述されています。trip_id:{0}",
                    wrongStopTimeList[i].TripId);
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.エラー,
                    "E44",
                    "stop_times.txt",
                    "trip_id",
                    wrongStopTimeRowNoList[i],
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }

        /// <summary>
        /// tripsファイルのtrip_idの整合性チェック
        /// </summary>
        /// <param name="tripList">tripリスト</param>
        /// <param name="stopTimeList">stop_timeリスト</param>
        public void CheckTripIDForStopTime(List<Trip> tripList, List<StopTime> stopTimeList)
        {
            string strMessage = "";

            // stop_timeのtrip_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            // The set comes from stop_times and the trips are tested against it, the reverse of
            // CheckTripID.
            foreach (StopTime stopTime in stopTimeList)
            {
                hs.Add(stopTime.TripId);
            }

            // tripのtrip_idないしはtrip_idに対応するstop_timeが存在しないデータを異常と見なす
            List<Trip> wrongTripList = new List<Trip>();
            // No row numbers are gathered for this check.
            for (int i = 0; i < tripList.Count; i++)
            {
                if (!hs.Contains(tripList[i].Id))
                {
                    wrongTripList.Add(tripList[i]);

                }
            }

            // 異常データへのエラー付与
            for (int i = 0; i < wrongTripList.Count; i++)
            {
                // A trip with an empty id is never reported as unused.
                if (wrongTripList[i].Id == "")
                {
                    continue;
                }
                strMessage = string.Format("通過時刻マスター（stop_times.txt）に存在しないtrip_idが記述されています。trip_id:{0}",
                    wrongTripList[i].Id);
                // Row is -1 for every finding here because no row number was collected.
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.エラー,
                    "E53",
                    "trips.txt",
                    "trip_id",
                    -1,
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }

        /// <summary>
        /// tripsファイルのroute_idの整合性チェック
        /// </summary>
        /// <param name="routeList">routeリスト</param>
        /// <param name="tripList">tripリスト</param>
        public void CheckRouteIDFromTrip(List<Route> routeList, List<Trip> tripList)
        {
            string strMessage = "";

            // routeのroute_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            foreach (Route route in routeList)
            {
                hs.Add(route.Id);
            }

            // tripのroute_idないしはroute_idに対応するrouteが存在しないデータを異常と見なす
            List<Trip> wrongTripList = new List<Trip>();
            List<int> wrongTripRowNoList = new List<int>();
            for(int i=0;i< tripList.Count; i++)
            {
                // This check has no empty-value skip, so a trip with an empty RouteId is reported
                // unless some route also has an empty id.
                if (!hs.Contains(tripList[i].RouteId))
                {
                    wrongTripList.Add(tripList[i]);
                    wrongTripRowNoList.Add(i);
                }
            }

            // 異常データへのエラー付与
            for(int i=0; i<wrongTripList.Count; i++)
            {
                // The message shows the trip's route_id, which may be empty.
                strMessage = string.Format("路線マスター（routes.txt）に存在しないroute_idが記述されています。route_id:{0}",
                    wrongTripList[i].RouteId);
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.エラー,
                    "E37",
                    "trips.txt",
                    "route_id",
                    //フィールドのコードを行数に変換
                    wrongTripRowNoList[i]+2,
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }

        /// <summary>
        /// tripsファイルのservice_idの整合性チェック
        /// </summary>
        /// <param name="calendarList">calendarリスト</param>
        /// <param name="calendarDateList">calendar_dateリスト</param>
        /// <param name="tripList">tripリスト</param>
        public void CheckServiceIDFromCalendar(List<Calendar> calendarList, List<CalendarDate> calendarDateList, List<Trip> tripList)
        {
            string strMessage = "";

            // calendarのservice_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            foreach (Calendar calendar in calendarList)
            {
                hs.Add(calendar.ServiceId);
            }
            // calendar_dates ids are added to the same set, so a service defined only in
            // calendar_dates.txt, with no calendar.txt row, passes.
            foreach (CalendarDate calendarDate in calendarDateList)
            {
                hs.Add(calendarDate.ServiceId);
            }


            // tripのservice_idないしはservice_idに対応するcalendarが存在しないデータを異常と見なす
            List<Trip> wrongTripList = new List<Trip>();
            List<int> wrongTripRowNoList = new List<int>();
            for (int i = 0; i < tripList.Count; i++)
            {
                // As in the route check, empty service_id values are reported too.
                if (!hs.Contains(tripList[i].ServiceId))
                {
                    wrongTripList.Add(tripList[i]);
                    wrongTripRowNoList.Add(i);
                }
            }

            // 異常データへのエラー付与
            for (int i = 0; i < wrongTripList.Count; i++)
            {
                // Row is index plus 2; a trip at index 3 is reported as row 5.
                strMessage = string.Format("運行日情報（calendar.txt／calendar_dates.txt）に存在しないservice_idが記述されています。service_id:{0}",
                    wrongTripList[i].ServiceId);
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.エラー,
                    "E38",
                    "trips.txt",
                    "service_id",
                    //フィールドのコードを行数に変換
                    wrongTripRowNoList[i]+2,
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }

        /// <summary>
        /// fare_rulesファイルのfare_idの整合性チェック
        /// </summary>
        /// <param name="fareAttributeList">fare_attributeリスト</param>
        /// <param name="fareRuleList">fare_ruleリスト</param>
        public void CheckFareID(List<FareAttribute> fareAttributeList, List<FareRule> fareRuleList)
        {
            string strMessage = "";

            // fare_attributeのfare_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            foreach (FareAttribute fareAttribute in fareAttributeList)
            {
                hs.Add(fareAttribute.FareId);
            }

            // fare_ruleのfare_idないしはfare_idに対応するfare_attributeが存在しないデータを異常と見なす
            List<FareRule> wrongFareRuleList = new List<FareRule>();
            List<int> wrongFareRuleRowNoList = new List<int>();
            for (int i = 0; i < fareRuleList.Count; i++)
            {
                // Each fare rule is tested on its own, so several rules naming the same unknown
                // fare_id give one finding each.
                if (!hs.Contains(fareRuleList[i].FareId))
                {
                    wrongFareRuleList.Add(fareRuleList[i]);
                    wrongFareRuleRowNoList.Add(i);
                }
            }

            // 異常データへのエラー付与
            for (int i = 0; i < wrongFareRuleList.Count; i++)
            {
                // Empty fare_id values are skipped only when reporting.
                if (wrongFareRuleList[i].FareId == "")
                {
                    continue;
                }
                strMessage = string.Format("運賃属性マスター（fare_attributes.txt）に存在しないfare_idが記述されています。fare_id:{0}",
                    wrongFareRuleList[i].FareId);
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.エラー,
                    "E39",
                    "fare_rules.txt",
                    "fare_id",
                    //フィールドのコードを行数に変換
                    wrongFareRuleRowNoList[i]+2,
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }

        /// <summary>
        /// fare_rulesファイルのroute_idの整合性チェック
        /// </summary>
        /// <param name="routeList">routeリスト</param>
        /// <param name="fareRuleList">fare_ruleリスト</param>
        public void CheckRouteIDfromFareRule(List<Route> routeList, List<FareRule> fareRuleList)
        {
            string strMessage = "";
            // routeのroute_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            foreach (Route route in routeList)
            {
                hs.Add(route.Id);
            }

            // fare_ruleのroute_idないしはroute_idに対応するrouteが存在しないデータを異常と見なす
            List<FareRule> wrongFareRuleList = new List<FareRule>();
            List<int> wrongFareRuleRowNoList = new List<int>();
            for (int i = 0; i < fareRuleList.Count; i++)
            {
                // Empty route_id values are filtered out while collecting, so only non-empty ids
                // absent from routes are reported.
                if(fareRuleList[i].RouteId != "" && !hs.Contains(fareRuleList[i].RouteId))
                {
                    wrongFareRuleList.Add(fareRuleList[i]);
                    wrongFareRuleRowNoList.Add(i);
                }
            }

            // 異常データへのエラー付与
            for (int i = 0; i < wrongFareRuleList.Count; i++)
            {
                strMessage = string.Format("路線マスター（routes.txt）に存在しないroute_idが記述されています。route_id:{0}",
                    wrongFareRuleList[i].RouteId);
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.エラー,
                    "E40",
                    "fare_rules.txt",
                    "route_id",
                    //フィールドのコードを行数に変換
                    wrongFareRuleRowNoList[i]+2,
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }


        /// <summary>
        /// fare_rulesファイルのorigin_idの整合性チェック
        /// </summary>
        /// <param name="stopList">stopリスト</param>
        /// <param name="fareRuleList">fare_ruleリスト</param>
        public void CheckOriginID(List<Stop> stopList, List<FareRule> fareRuleList)
        {
            string strMessage = "";
            // stopのzone_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            foreach (Stop stop in stopList)
            {
                // Stops without a zone put their empty ZoneId into the set; this has no effect
                // because empty origin_id values are never tested.
                hs.Add(stop.ZoneId);
            }

            // fare_ruleのorigin_idないしはorigin_idに対応するzone_idが存在しないデータを異常と見なす
            List<FareRule> wrongFareRuleList = new List<FareRule>();
            List<int> wrongFareRuleRowNoList = new List<int>();
            for (int i = 0; i < fareRuleList.Count; i++)
            {
                // Only non-empty origin_id values that match no stop zone_id are collected.
                if (fareRuleList[i].OriginId != "" && !hs.Contains(fareRuleList[i].OriginId))
                {
                    wrongFareRuleList.Add(fareRuleList[i]);
                    wrongFareRuleRowNoList.Add(i);
                }
            }

            // 異常データへのエラー付与
            for (int i = 0; i < wrongFareRuleList.Count; i++)
            {
                strMessage = string.Format("停留所マスター（stops.txt）に存在しないzone_idが記述されています。zone_id:{0}",
                    wrongFareRuleList[i].OriginId);
                // Uses the same code as the destination check; the field name origin_id is what
                // tells the two apart.
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.エラー,
                    "E41",
                    "fare_rules.txt",
                    "origin_id",
                    //フィールドのコードを行数に変換
                    wrongFareRuleRowNoList[i]+2,
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }

        /// <summary>
        /// fare_rulesファイルのdestination_idの整合性チェック
        /// </summary>
        /// <param name="stopList">stopリスト</param>
        /// <param name="fareRuleList">fare_ruleリスト</param>
        public void CheckDestinationID(List<Stop> stopList, List<FareRule> fareRuleList)
        {
            string strMessage = "";
            // stopのzone_idをListに変換
            HashSet<string> hs = new HashSet<string>();
            foreach (Stop stop in stopList)
            {
                // The zone set is rebuilt here instead of shared with CheckOriginID, so each check
                // can be called alone.
                hs.Add(stop.ZoneId);
            }

            // fare_ruleのdestination_idないしはdestination_idに対応するzone_idが存在しないデータを異常と見なす
            List<FareRule> wrongFareRuleList = new List<FareRule>();
            List<int> wrongFareRuleRowNoList = new List<int>();
            for (int i = 0; i < fareRuleList.Count; i++)
            {
                // Mirrors the origin test: only non-empty destination_id values missing from the
                // zone set are collected.
                if (fareRuleList[i].DestinationId != "" && !hs.Contains(fareRuleList[i].DestinationId))
                {
                    wrongFareRuleList.Add(fareRuleList[i]);
                    wrongFareRuleRowNoList.Add(i);
                }
            }

            // 異常データへのエラー付与
            for (int i = 0; i < wrongFareRuleList.Count; i++)
            {
                strMessage = string.Format("停留所マスター（stops.txt）に存在しないzone_idが記述されています。zone_id:{0}",
                    wrongFareRuleList[i].DestinationId);
                // Same code E41 as the origin check, reported against the destination_id field.
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.整合性不正,
                    ErrorType.エラー,
                    "E41",
                    "fare_rules.txt",
                    "destination_id",
                    //フィールドのコードを行数に変換
                    wrongFareRuleRowNoList[i]+2,
                    strMessage
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
            }
        }

        /// <summary>
        /// Warns (W05) about each trip whose service_id runs on no day at all. For every trip it
        /// scans both calendar lists in full, so the cost grows with trips times calendar rows.
        /// </summary>
        public void CheckNoServiceTrip(List<Trip> tripList, List<Calendar> calendarList, List<CalendarDate> calendarDateList)
        {
            string strMessage = "";

            for (int i = 0; i < tripList.Count; i++)
            {
                // A calendar row counts as running if any day from Monday to Sunday equals 1, and
                // a calendar_dates row counts if its ExceptionType is 1. The trip is flagged only
                // when neither kind is found. Example: a calendar row with all seven days 0 and
                // only ExceptionType 2 dates gives counts 0 and 0, so the trip is warned. A
                // service with no rows in either list is flagged too.
                if (calendarList.Where(c => c.ServiceId == tripList[i].ServiceId).Where
                    (c => !((c.Monday != 1) && (c.Tuesday != 1)
                    && (c.Wednesday != 1) && (c.Thursday != 1)
                    && (c.Friday != 1) && (c.Saturday != 1)) || c.Sunday == 1).Count() == 0
                    && calendarDateList.Where(cd => cd.ServiceId == tripList[i].ServiceId).Where
                    (cd => cd.ExceptionType == 1).Count() == 0 )
                {
                    strMessage = string.Format("一日も運行しない設定の便が存在します。trip_id:{0}", tripList[i].Id);
                    // The message names three files and leaves the field empty; the row is the
                    // trip's list index plus 2.
                    DataErrorPlace dataError = new DataErrorPlace(
                            CategoryType.整合性不正,
                            ErrorType.警告,
                            "W05",
                            "trips.txt/calendar.txt/calendar_dates.txt",
                            "",
                            i + 2,
                            strMessage
                            );
                    _outputDataCheck.AddDataError(dataError);
                    _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
                }
            }
        }

        /// <summary>
        /// 停留所に読みが設定されているかどうかのチェック
        /// </summary>
        /// <param name="stopList">stopリスト</param>
        /// <param name="hrktDic">読みDictionary（stop_idまたは停留所名がkey）</param>
        public void CheckNoPhoneticStop(List<Stop> stopList, Dictionary<string, string> hrktDic)
        {
            string strMessage = "";

            for (int i = 0; i < stopList.Count; i++)
            {
                //ストップの名称がなければtrue
                if (stopList[i].Name == "")
                {
                    // Stops without a name are not checked at all, even if their id has no
                    // reading.
                    continue;
                }

                //Dictionaryに停留所のキーがなければtrue
                if (!(hrktDic.ContainsKey(stopList[i].Name) || hrktDic.ContainsKey(stopList[i].Id)))
                {
                    // A reading stored under either the stop name or the stop id satisfies the
                    // check.
                    strMessage = string.Format("よみが設定されていない停留所が存在します。{0}（stop_id：{1}）", stopList[i].Name, stopList[i].Id);
                    // Reported against translations.txt with no row, since the missing reading has
                    // no line of its own.
                    DataErrorPlace dataError = new DataErrorPlace(
                            CategoryType.整合性不正,
                            ErrorType.エラー,
                            "E50",
                            "translations.txt",
                            "",
                            -1,
                            strMessage
                            );
                    _outputDataCheck.AddDataError(dataError);
                    _outputDataCheck.WriteErrorFile(CategoryType.整合性不正, dataError);
                }
            }
        }
    }
}
