using GTFSCommon.Entity.GTFSData;
using System.Collections.Generic;

namespace GTFSCommon.Entity.RouteView
{
    public class RouteView
    {

        /// <summary>
        /// stopTimesの距離に表示されている路線（便IDを基に移動可能）
        /// </summary>
        public List<RouteViewTrip> RouteViewTripList { get; set; } = new List<RouteViewTrip>();

        /// <summary>
        /// 路線コード
        /// </summary>
        public string RouteId { get; set; } = "";

        public string RouteColor { get; set; } = "";

        public string RouteDesc { get; set; } = "";

        /// <summary>
        /// 改訂情報（便名、経由地表示用）
        /// </summary>
        public string RouteHeadsign { get; set; } = "";

    }
}
