using System.Collections.Generic;

namespace GTFSCommon.Entity.RouteView
{
    public class RouteViewTrip
    {
        /// <summary>
        /// どの便IDの停車パターンを表しているかを指定
        /// </summary>
        public string TripId { get; set; }

        public string DirectionId { get; set; }

        /// <summary>
        /// 指定便でどのような停車パターンで停車しているかを指定
        /// </summary>
        public List<RouteViewStop> RouteStopList { get; set; } = new List<RouteViewStop>();

        public string ServiceId { get; set; }
    }
}
