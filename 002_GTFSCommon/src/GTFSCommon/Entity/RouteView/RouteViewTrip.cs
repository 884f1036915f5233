/*
 * Holds the per-trip data that RouteView and LineTableLogic read: trip, direction, service and
 * block IDs, headsign, trip description fields, weekday text from RouteViewLogic.GetWeekString and
 * the ordered stop list. RouteIdForTripId is the value Trip.GetRouteIdForTripId derives from the
 * trip ID; RouteView compares it across trips in isMieruka mode.
 */
using System.Collections.Generic;
using GTFSCommon.Entity.GTFSData;

namespace GTFSCommon.Entity.RouteView
{
    /// <summary>
    /// 路線図（便）
    /// </summary>
    public class RouteViewTrip
    {
        /// <summary>便ＩＤ TransXXのtripIndexに相当</summary>
        public string TripId { get; set; }

        public string DirectionId { get; set; }

        public string ServiceId { get; set; }

        public string Week { get; set; }

        public string TripHeadsign { get; set; }

        public string BlockId { get; set; }

        public string JpTripDesc { get; set; }

        public string JpTripDescSymbol { get; set; }

        /// <summary>標柱リスト</summary>
        public List<RouteViewStop> RouteStopList { get; set; }

        /// <summary>
        /// routeIdはtripIdの路線IDと合致していなくてもよいらしいので、
        /// GTFSにおける設計思想(路線ごとにtripIdのつけ方、ひいてはデータ構造が異なる)
        /// またはtripIdの文字列解析による路線名抽出に対応するために
        /// 後補正(利用者のPC性能)により路線名の整理を共通化する仕組みを追加
        /// 
        /// 『【路線図】トリップID解析』による路線ID補正
        /// </summary>
        public string RouteIdForTripId { get; set; }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RouteViewTrip()
        {
            // 便ＩＤ TransXXのtripIndexに相当
            TripId = "";

            DirectionId = "";

            ServiceId = "";

            Week = "";

            TripHeadsign = "";

            BlockId = "";

            JpTripDesc = "";

            JpTripDescSymbol = "";

            RouteStopList = new List<RouteViewStop>();

            RouteIdForTripId = "";
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RouteViewTrip(Trip trip, string week, List<RouteViewStop> routeStopList)
        {
            // Copies the trip's fields; the stop list is kept by reference. RouteIdForTripId is ""
            // when the trip ID contains no "系統", which makes RouteView fall back to the route's
            // own ID.
            TripId = trip.Id;

            DirectionId = trip.DirectionId;

            ServiceId = trip.ServiceId;

            TripHeadsign = trip.Headsign;

            BlockId = trip.BlockId;

            JpTripDesc = trip.JpTripDesc;

            JpTripDescSymbol = trip.JpTripDescSymbol;

            Week = week;

            RouteStopList = routeStopList;

            RouteIdForTripId = trip.GetRouteIdForTripId();

        }


    }
}
