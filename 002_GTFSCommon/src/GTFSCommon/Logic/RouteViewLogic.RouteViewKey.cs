/*
 * Builds a string key for a route view by joining the route ID and then each stop's ID, in list
 * order, with "===".
 */
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Entity.RouteView;
using GTFSCommon.Util;
using System.Collections.Generic;
using System.Linq;

namespace GTFSCommon.Logic
{
    partial class RouteViewLogic
    {
        /// <summary>
        /// StopTimeを基にRouteのKeyを作成します
        /// </summary>
        /// <param name="routeId"></param>
        /// <param name="routeStopList"></param>
        /// <returns></returns>
        public string CreateRouteViewKey(string routeId, List<RouteViewStop> routeStopList)
        {
            // Example: route R1 with stops S001_1 and S002_1 gives "R1===S001_1===S002_1"; an
            // empty stop list gives just "R1". A change in stop order or a repeated stop gives a
            // different key.
            List<string> stopNameList = new List<string>();

            stopNameList.Add(routeId);
            foreach (RouteViewStop rs in routeStopList)
            {
                stopNameList.Add(rs.StopId);
            }

            return string.Join("===", stopNameList);
        }
    }
}
