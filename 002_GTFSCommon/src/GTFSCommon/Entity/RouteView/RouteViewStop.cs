/*
 * Holds one stop of a route-view trip: the stop ID with the raw arrival and departure text, all
 * set by the constructor.
 */
namespace GTFSCommon.Entity.RouteView
{
    /// <summary>
    /// 路線図
    /// </summary>
    public partial class RouteViewStop
    {
        /// <summary>標柱ID</summary>
        public string StopId { get; set; }

        /// <summary>到着時刻</summary>
        public string ArrivalTime { get; set; }

        /// <summary>出発時刻</summary>
        public string DepartureTime { get; set; }

        public RouteViewStop(string stopId, string arrivalTime, string departureTime)
        {
            this.StopId = stopId;
            this.ArrivalTime = arrivalTime;
            this.DepartureTime = departureTime;
        }
    }
}
