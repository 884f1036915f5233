/*
 * Groups a feed's trips into route views. GetUniqueTripList keys trips by route ID plus their
 * exact stop sequence, and GetRouteView turns each group into a RouteView whose trips carry
 * weekday text from calendar.txt and a stop list sorted by stop_sequence. CheckStopPattern
 * requires each trip's stops to match the first trip's, to appear in order within them or to
 * contain them in order, and the group's route must exist in routes.txt; either failure throws.
 * SetSheetName later gives each view a sheet name unique per route ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Entity.RouteView;

namespace GTFSCommon.Logic
{
    public partial class RouteViewLogic
    {
        public List<RouteView> GetRouteView(GTFSDataRoot gtfsDataRoot, bool isMieruka)
        {
            List<RouteView> rtn = new List<RouteView>();


            string[] splitStr = new string[] { "###" };
            string[] split;

            string routeId = "";
            List<RouteViewTrip> RouteViewTripList = new List<RouteViewTrip>();

            Route sameRoute = new Route();

            bool existsRoute = false;

            // Each key is "route###stop###stop…", so split[0] below recovers the route ID.
            var uniqueTripDic = GetUniqueTripList(gtfsDataRoot);

            //便数分回す
            foreach (string key in uniqueTripDic.Keys)
            {


                split = key.Split(splitStr,StringSplitOptions.None);
                routeId = split[0];

                RouteViewTripList = new List<RouteViewTrip>();
                foreach (Trip trip in uniqueTripDic[key])
                {
                    // The stop list comes from TripIdDic rather than from trip.StopPattern, so
                    // CheckStopPattern compares what stop_times holds for each trip in the group.
                    var RouteViewTrip = new RouteViewTrip(trip, 
                                                            GetWeekString(gtfsDataRoot, trip.ServiceId),
                                                            GetRouteViewStopList(gtfsDataRoot, trip.Id));

                    RouteViewTripList.Add(RouteViewTrip);
                }

                CheckStopPattern(RouteViewTripList);

                sameRoute = new Route();
                existsRoute = false;
                // A linear search through RouteList rather than RouteIdDic; a route missing from
                // it stops the whole build with an Exception.
                foreach (Route searchResult in gtfsDataRoot.RouteList)
                {
                    if (searchResult.Id == routeId)
                    {
                        sameRoute = searchResult;
                        existsRoute = true;
                        break;
                    }
                }

                if (existsRoute == false)
                {
                    throw new Exception("route_id：" + routeId + "がroutes.txtに見つかりませんでした。");
                }

                var RouteView = new RouteView(gtfsDataRoot, sameRoute.Id, sameRoute.Color, sameRoute.Desc, RouteViewTripList,isMieruka);

                rtn.Add(RouteView);
            }


            return rtn;
        }

        /// <summary>
        /// route_idごとの routes 経路の連なり を取得して返却する
        /// ※同一route の pattern違いの trip（routes.txt に登録済みの route を分割したもの）も 区別対象とする
        /// </summary>
        /// <param name="gtfsDataRoot"></param>
        /// <returns></returns>
        public Dictionary<string, List<Trip>> GetUniqueTripList(GTFSDataRoot gtfsDataRoot)
        {
            // Example: T1 and T2 on R1 stopping A, B and T3 on R1 stopping A, C give "R1###A###B"
            // → [T1, T2] and "R1###A###C" → [T3]; within a group, trips keep TripList order. A
            // trip with an empty StopPattern gets the key "R1###".
            Dictionary<string, List<Trip>> dicStopIdList = new Dictionary<string, List<Trip>>();
            foreach (var trip in gtfsDataRoot.TripList )
            {
                //経路テーブルのキー値は「<route_id>###<stop_id>###<stop_id>###…」
                string routeStopIdKey = trip.RouteId + "###" + string.Join( "###", trip.StopPattern);

                //経路テーブルに本経路が登録済みなら、既存便リストの最後尾に当便を加える
                if (dicStopIdList.ContainsKey(routeStopIdKey))
                {
                    List<Trip> sameTripList = dicStopIdList[routeStopIdKey];
                    sameTripList.Add(trip);

                    dicStopIdList[routeStopIdKey] = sameTripList;
                }
                //経路テーブルに本経路が未登録なら、追加
                else
                {
                    List<Trip> sameTripList = new List<Trip>(){ trip };
                    dicStopIdList.Add(trip.RouteId + "###" + string.Join("###", trip.StopPattern), sameTripList);
                }

            }
            return dicStopIdList;
        }

        public List<RouteViewStop> GetRouteViewStopList(GTFSDataRoot gtfsDataRoot, string tripId)
        {
            List<RouteViewStop> rtn = new List<RouteViewStop>();
            List<StopTime> stopTimeList = null;
            // Returns an empty list for an unknown trip. Otherwise the Sort below reorders the
            // list stored in TripIdDic itself, so later readers of that dictionary see it sorted;
            // the sort is not stable for equal stop_sequence values.
            if(gtfsDataRoot.TripIdDic.ContainsKey(tripId) == true)
            {
                stopTimeList = gtfsDataRoot.TripIdDic[tripId];
            }
            else
            {
                return rtn;
            }

            // 停留所並び順順にソートしておく
            stopTimeList.Sort((stA,stB) => (stA.StopSequence - stB.StopSequence));

            foreach(var stopTime in stopTimeList)
            {
                var routeViewStop = new RouteViewStop(
                    stopTime.StopId,
                    stopTime.GetArrivalTime(),
                    stopTime.GetDepartureTime());

                rtn.Add(routeViewStop);
            }
            return rtn;
        }
        
        public string GetWeekString(GTFSDataRoot gtfsDataRoot, string serviceId)
        {
            // Reads the first calendar row for the service and returns "" when there is none.
            // Examples: all seven days give "平土日", Monday and Wednesday only give "月水", and
            // Saturday only gives "土".
            string rtn = "";
            foreach(var calendar in gtfsDataRoot.CalendarList)
            {
                if(calendar.ServiceId != serviceId)
                {
                    continue;
                }
                
                // calendar.txtの月曜～日曜を順にチェックして
                // 「月～金にすべて運行する」条件に満たない場合は
                // チェックした順に月火水木金・土・日と連結させて返す
                if (calendar.Monday == 1 && calendar.Tuesday == 1 && calendar.Wednesday == 1 && calendar.Thursday == 1 && calendar.Friday == 1)
                {
                    rtn += "平";
                }
                else
                {
                    if (calendar.Monday == 1)
                    {
                        rtn += "月";
                    }
                    if (calendar.Tuesday == 1)
                    {
                        rtn += "火";
                    }
                    if (calendar.Wednesday == 1)
                    {
                        rtn += "水";
                    }
                    if (calendar.Thursday == 1)
                    {
                        rtn += "木";
                    }
                    if (calendar.Friday == 1)
                    {
                        rtn += "金";
                    }
                }
                if (calendar.Saturday == 1)
                {
                    rtn += "土";
                }
                if (calendar.Sunday == 1)
                {
                    rtn += "日";
                }
                break;
            }
            return rtn;
        }


        /// <summary>
        /// Every trip is checked against the first one; the first trip compares equal with itself.
        /// Equal stop counts must match position by position. A shorter trip must appear in order
        /// within the base stops, and a longer trip must contain the base stops in order. Any
        /// failure throws an Exception naming the trip.
        /// </summary>
        public void CheckStopPattern(List<RouteViewTrip> tripList)
        {

            if (tripList.Count == 0) { return; }

            var baseStopList = tripList[0].RouteStopList;
            //便数分回す
            foreach (RouteViewTrip trip in tripList)
            {
                //停車パターンの停留所数が同じだったらidを比較、違ったら終了
                if(baseStopList.Count == trip.RouteStopList.Count)
                {
                    for(int i = 0;i < trip.RouteStopList.Count; i++)
                    {
                        if(baseStopList[i].StopId != trip.RouteStopList[i].StopId)
                        {
                            throw new Exception("停留所パターンの異なる便が含まれています。" + "\n便ID：" + trip.TripId);
                        }
                    }
                    continue;
                }

                if(baseStopList.Count > trip.RouteStopList.Count)
                {
                    //1個でも該当停留所idが欠けていたら終了
                    int hitCount = 0;
                    int startIndex = 0;
                    // startIndex stays on the last match, so each next stop is searched from there
                    // on. Example with base A, B, C: trip A, C passes, while trip C, A fails
                    // because C matches at index 2 and the search for A starts there and runs off
                    // the end. A repeated stop in the shorter list can match the same base entry
                    // twice.
                    for (int i_trip = 0; i_trip < trip.RouteStopList.Count; i_trip++)
                    {
                        for (int i_baseStop = startIndex; i_baseStop < baseStopList.Count; i_baseStop++)
                        {
                            if (baseStopList[i_baseStop].StopId == trip.RouteStopList[i_trip].StopId)
                            {
                                hitCount++;
                                break;
                            }
                            else
                            {
                                startIndex ++;
                            }
                        }
                    }
                    //hitCountの数が一致しなかったら終了
                    if (hitCount != trip.RouteStopList.Count)
                    {
                        throw new Exception("停留所パターンの異なる便が含まれています。" + "\n便ID：" + trip.TripId);
                    }
                    continue;
                }
                else
                {
                    //1個でも該当停留所idが欠けていたら終了
                    int hitCount = 0;
                    int startIndex = 0;
                    // Mirrors the branch above with the roles swapped: each base stop is searched
                    // for in the longer trip from the last match onward.
                    for (int i_baseStop = 0; i_baseStop < baseStopList.Count; i_baseStop++)
                    {
                        for (int i_trip = startIndex; i_trip < trip.RouteStopList.Count; i_trip++)
                        {
                            
                            if (trip.RouteStopList[i_trip].StopId != baseStopList[i_baseStop].StopId)
                            {
                                startIndex++;
                            }
                            else
                            {
                                hitCount++;
                                break;
                            }
                        }
                    }
                    //hitCountの数が一致しなかったら終了
                    if (hitCount != baseStopList.Count)
                    {
                        throw new Exception("停留所パターンの異なる便が含まれています。" + "\n便ID：" + trip.TripId);
                    }
                }
            }
        }


        /// <summary>
        /// シート名を生成して格納し直す<br/>
        /// routeViewListを参照渡しすることで、外側で取得したListインスタンス自体に変更を加えている<br/>
        /// なので、Returnでの返却はしていないが、変更自体は反映される<br/>
        /// </summary>
        /// <param name="routeViewList"></param>
        public void SetSheetName(ref List<RouteView> routeViewList)
        {
            // Counts route IDs as it goes: the first view of a route gets the bare route ID and
            // later views get "_1", "_2" and so on. Example: routes R1, R1, R2 give "R1", "R1_1"
            // and "R2".
            Dictionary<string, int> dic = new Dictionary<string, int>();

            for (int i = 0; i < routeViewList.Count; i++)
            {
                var routeView = routeViewList[i];
                if (dic.ContainsKey(routeView.RouteId))
                {
                    dic[routeView.RouteId] = dic[routeView.RouteId] + 1;
                }
                else
                {
                    dic.Add(routeView.RouteId, 0);
                }

                //見栄え改善　ただの連番ではなく、ルート名を使うように
                if (dic[routeView.RouteId] == 0)
                {
                    routeView.SheetName = routeView.RouteId;
                }
                else
                {
                    routeView.SheetName = routeView.RouteId + "_" + dic[routeView.RouteId];
                }

                routeViewList[i] = routeView;
            }
        }
    }
}
