using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Entity.RouteView;
using GTFSCommon.Util;
using System.Collections.Generic;
using System.Linq;

namespace GTFSCommon.Logic
{
    class RouteViewLogic
    {
        /// <summary>
        /// RouteViewを返す処理です
        /// </summary>
        /// <param name="gtfsDataRoot"></param>
        /// <returns></returns>
        public List<RouteView> GetRouteView(GTFSDataRoot gtfsDataRoot, bool isMieruka)
        {
            List<CalendarDate> addList = new List<CalendarDate>();
            List<CalendarDate> removeList = new List<CalendarDate>();

            List<RouteViewTrip> routeViewTripList = new List<RouteViewTrip>();
            List<RouteViewStop> tmpStopList = new List<RouteViewStop>();

            string preTripId = "";
            string preStopSequence = "";

            foreach (StopTime stopTime in gtfsDataRoot.StopTimeList)
            {
                if (preTripId != stopTime.TripId || preStopSequence == stopTime.StopSequence)
                {
                    if (tmpStopList.Count > 0)
                    {
                        RouteViewTrip tmpRouteTrip = new RouteViewTrip();

                        tmpRouteTrip.RouteStopList = tmpStopList.ToList();
                        tmpRouteTrip.TripId = preTripId;
                        tmpRouteTrip.DirectionId = gtfsDataRoot.TripList.Where(x => x.Id == preTripId).Select(x => x.DirectionId).GetFirstValue();
                        tmpRouteTrip.ServiceId = gtfsDataRoot.TripList.Where(x => x.Id == preTripId).Select(x => x.ServiceId).GetFirstValue();

                        routeViewTripList.Add(tmpRouteTrip);
                    }

                    tmpStopList.Clear();

                }
                preTripId = stopTime.TripId;
                preStopSequence = stopTime.StopSequence;

                RouteViewStop tmpRouteStop = new RouteViewStop();
                tmpRouteStop.StopId = stopTime.StopId;
                tmpRouteStop.StopSequence = stopTime.StopSequence;

                tmpStopList.Add(tmpRouteStop);
            }

            if (tmpStopList.Count > 0)
            {
                RouteViewTrip tmpRouteTrip = new RouteViewTrip();

                tmpRouteTrip.RouteStopList = tmpStopList.ToList();
                tmpRouteTrip.TripId = preTripId;
                tmpRouteTrip.DirectionId = gtfsDataRoot.TripList.Where(x => x.Id == preTripId).Select(x => x.DirectionId).GetFirstValue();
                tmpRouteTrip.ServiceId = gtfsDataRoot.TripList.Where(x => x.Id == preTripId).Select(x => x.ServiceId).GetFirstValue();

                routeViewTripList.Add(tmpRouteTrip);

            }

            return ToRouteList(routeViewTripList, gtfsDataRoot.ServiceIdDic, gtfsDataRoot.RouteIdDic, isMieruka);
        }

        /// <summary>
        /// 個別路線と分かりやすく路線をモデルに格納します
        /// </summary>
        /// <param name="routeViewTripList"></param>
        /// <param name="serveceDic"></param>
        /// <param name="hikaeDic"></param>
        /// <param name="isMieruka"></param>
        /// <returns></returns>
        private List<RouteView> ToRouteList(List<RouteViewTrip> routeViewTripList, Dictionary<string, Service> serveceDic, Dictionary<string, Route> hikaeDic, bool isMieruka)
        {
            List<RouteView> routeViewList = new List<RouteView>();
            string tmpKey = "";
            Dictionary<string, RouteView> tmpRouteViewDic = new Dictionary<string, RouteView>();

            foreach (RouteViewTrip routeTrip in routeViewTripList)
            {
                string hikaeKeitoId = serveceDic[routeTrip.ServiceId].RouteId;
                if (isMieruka)
                {
                    if (hikaeDic.ContainsKey(hikaeKeitoId))
                    {
                        hikaeKeitoId = hikaeDic[hikaeKeitoId].Id;
                    }
                    else
                    {
                        continue;
                    }
                }

                tmpKey = CreateRouteViewKey(hikaeKeitoId, routeTrip.RouteStopList);

                //同じパターンがあったら、便IDを追加
                if (tmpRouteViewDic.ContainsKey(tmpKey))
                {

                    tmpRouteViewDic[tmpKey].RouteViewTripList.Add(routeTrip);
                }
                else
                {
                    List<RouteViewTrip> tmpRouteTripList = new List<RouteViewTrip>();
                    tmpRouteTripList.Add(routeTrip);

                    //運行日はkeitoidで除外を行う書き方に変更しているため、値を入れていない
                    RouteView tmpRouteView = new RouteView
                    {
                        RouteId = hikaeKeitoId,
                        RouteColor = serveceDic[routeTrip.ServiceId].RouteColor,
                        RouteDesc = serveceDic[routeTrip.ServiceId].RouteDesc,
                        RouteHeadsign = serveceDic[routeTrip.ServiceId].RouteHeadsign,
                        RouteViewTripList = tmpRouteTripList,
                    };

                    tmpRouteViewDic.Add(tmpKey, tmpRouteView);

                }
            }

            routeViewList = tmpRouteViewDic.Values.ToList();

            return routeViewList;
        }

        /// <summary>
        /// StopTimeを基にRouteのKeyを作成します
        /// </summary>
        /// <param name="routeId"></param>
        /// <param name="routeStopList"></param>
        /// <returns></returns>
        public string CreateRouteViewKey(string routeId, List<RouteViewStop> routeStopList)
        {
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
