/*
 * Holds one trips.txt row together with per-stop lists filled later; StopPattern and the arrival
 * and departure minute lists are parallel by index, as GTFSDataRoot.GetTripListForStopTime builds
 * them. The helpers slice those lists by an inclusive index range for timetable text and ride
 * time, map the stop pattern to short IDs, and derive a route ID from the part of the trip ID
 * after "系統". RouteViewTrip and GTFSDataRoot.CreateRouteId use that derived ID.
 */
using GTFSCommon.Common;
using GTFSCommon.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GTFSCommon.Entity.GTFSData
{
    public class Trip
    {
        /// <summary>
        /// 経路ID
        /// </summary>
        public string RouteId { get; set; }

        /// <summary>
        /// サービスID
        /// </summary>
        public string ServiceId { get; set; }

        /// <summary>
        /// 便ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 行先表示
        /// </summary>
        public string Headsign { get; set; }

        /// <summary>
        /// 方向ID
        /// </summary>
        public string DirectionId { get; set; }

        /// <summary>
        /// 標柱ID
        /// </summary>
        public List<string> StopPattern { get; set; }

        /// <summary>
        /// 乗車条件(時刻表作成で使用)
        /// </summary>
        public List<int> PickupTypePattern { get; set; }

        /// <summary>
        /// 降車条件(時刻表作成で使用)
        /// </summary>
        public List<int> DropOffTypePattern { get; set; }

        /// <summary>
        /// 到着時刻のリスト(時刻表作成で使用)
        /// ※intなのは時間加算を考慮して
        /// </summary>
        public List<int> ArrivalTimeList { get; set; }

        /// <summary>
        /// 出発時刻のリスト(時刻表作成で使用)
        /// ※intなのは時間加算を考慮して
        /// </summary>
        public List<int> DepartureTimeList { get; set; }

        /// <summary>
        /// ブロックID
        /// </summary>
        public string BlockId { get; set; }

        /// <summary>
        /// 第二種データ(列車備考)
        /// </summary>
        public string JpTripDesc { get; set; }

        /// <summary>
        /// 第二種データシンボル(列車備考記号)
        /// </summary>
        public string JpTripDescSymbol { get; set; }

        /// <summary>
        /// 形状ID
        /// </summary>
        public string ShapeId { get; set; }

        /// <summary>
        /// 必須ヘッダーリスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_COLUMNS
            = Array.AsReadOnly(new string[] { "route_id", "service_id", "trip_id" });

        /// <summary>
        /// 空欄不可列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS
            = Array.AsReadOnly(new string[] { "route_id", "service_id", "trip_id" });

        /// <summary>
        /// オプションヘッダーリスト
        /// </summary>
        public static List<string> optionaldHeaders = new List<string> {
                                                        "trip_headsign"
                                                        , "trip_short_name"
                                                        , "direction_id"
                                                        , "block_id"
                                                        , "shape_id"
                                                        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Trip()
        {
            // Every string starts as "" and every list empty but non-null, so StopPattern can be
            // joined and counted before stop times are attached.
            RouteId = "";
            ServiceId = "";
            Id = "";
            Headsign = "";
            DirectionId = "";
            StopPattern = new List<string>();
            PickupTypePattern = new List<int>();
            DropOffTypePattern = new List<int>();
            BlockId = "";
            JpTripDesc = "";
            JpTripDescSymbol = "";
            ArrivalTimeList = new List<int>();
            DepartureTimeList = new List<int>();

            ShapeId = "";
        }


        /// <summary>
        /// 標柱の部分リストを取得する
        /// </summary>
        /// <param name="startIndex">開始</param>
        /// <param name="endIndex">終了</param>
        /// <returns>標柱リスト</returns>
        public List<string> GetStopPatternParts(int startIndex, int endIndex)
        {
            // Returns the stops from startIndex to endIndex inclusive. Indexes outside StopPattern
            // make the list indexer throw ArgumentOutOfRangeException, and a reversed range
            // returns an empty list.
            if (StopPattern.Count == 0) return new List<string>();
            var parts = new List<string>();
            for (var i = startIndex; i <= endIndex; i++)
            {
                parts.Add(StopPattern[i]);
            }
            return parts;
        }

        /// <summary>
        /// 部分的な出発時刻、到着時刻を加工したテキストを取得
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public string GetStopTimeParts(int startIndex, int endIndex)
        {
            // An endIndex beyond either list returns "" instead of throwing; startIndex is not
            // checked.
            if (ArrivalTimeList.Count == 0 || (ArrivalTimeList.Count - 1) < endIndex) return "";
            if (DepartureTimeList.Count == 0 || (DepartureTimeList.Count - 1) < endIndex) return "";

            // Example with startIndex 0, endIndex 2, arrivals 600, 610, 620 and departures 602,
            // 612, 622: the list becomes 600, 612, 610, 622, that is, the first stop's arrival,
            // the middle stop's departure and then arrival, and the last stop's departure. When
            // startIndex equals endIndex only that stop's arrival is added.
            var parts = new List<int>();
            for (var i = startIndex; i <= endIndex; i++)
            {
                if (i == startIndex)
                {
                    // 始発は到着時刻を使用
                    parts.Add(ArrivalTimeList[i]);
                }
                else if (i == endIndex)
                {
                    // 終点は出発時刻を使用
                    parts.Add(DepartureTimeList[i]);
                }
                else
                {
                    parts.Add(DepartureTimeList[i]);
                    parts.Add(ArrivalTimeList[i]);
                }
            }
            return string.Join(Constants.SPLIT_STRING, parts);
        }

        /// <summary>
        /// 乗車時間を取得
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public int GetRideTime(int startIndex, int endIndex)
        {
            if (ArrivalTimeList.Count == 0 || (ArrivalTimeList.Count - 1) < endIndex) return 0;
            if (DepartureTimeList.Count == 0 || (DepartureTimeList.Count - 1) < endIndex) return 0;

            // Ride time in minutes is the last stop's departure minus the first stop's arrival;
            // with the lists above, indexes 0 to 2 give 622 - 600 = 22. An out-of-range endIndex
            // returns 0.
            var arr = ArrivalTimeList[startIndex];
            var dep = DepartureTimeList[endIndex];

            return dep - arr;
        }



        /// <summary>
        /// (改定20180730)標柱リストを短縮IDに変換して出力
        /// </summary>
        /// <returns></returns>
        public string GetStopPatternUseShortId(Dictionary<string, string> stopShortIdDic)
        {
            // Stops missing from stopShortIdDic are dropped, not kept as raw IDs, so the output
            // can have fewer parts than StopPattern.
            var names = new List<string>();
            foreach (var stopId in StopPattern)
            {
                if (stopShortIdDic.ContainsKey(stopId))
                {
                    names.Add(stopShortIdDic[stopId]);
                }
            }

            return string.Join(Constants.SPLIT_STRING, names);
        }

        /// <summary>
        /// (改定20180730)Trip.Idから路線IDを取得
        /// </summary>
        /// <returns></returns>
        public string GetRouteIdForTripId()
        {
            if (Id == "") return "";

            // Takes everything after the first "系統", which is two characters long, hence pos + 2.
            // Example: "A系統12" gives "12"; an ID ending in "系統" gives "", as does an ID without
            // it.
            int pos = Id.IndexOf("系統");
            if (pos == -1) return "";

            return Id.Substring(pos + 2, Id.Length - pos - 2);

        }
    }
}
