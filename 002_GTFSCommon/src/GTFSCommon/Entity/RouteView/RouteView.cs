/*
 * Holds one group of trips that share a route and a stop pattern, as RouteViewLogic.GetRouteView
 * builds them, with the route ID chosen for the group and its colour. The constructor also
 * composes two display strings, RouteHeadsign from the trips' headsigns and RouteDesc from block
 * IDs, the route's description and the trips' descriptions. SheetName starts empty and is filled
 * later by RouteViewLogic.SetSheetName.
 */
using System.Collections.Generic;
using System.Linq;
using GTFSCommon.Entity.GTFSData;

namespace GTFSCommon.Entity.RouteView
{
    /// <summary>
    /// 路線図（路線）
    /// </summary>
    public class RouteView
    {
        /// <summary>路線ＩＤ TransXXのrouteIdsに相当</summary>
        public string RouteId { get; set; }

        /// <summary>路線色</summary>
        public string RouteColor { get; set; }

        /// <summary>
        /// 行き先・経由表示用の文字列
        /// ※不要になったため、出力しないが、今後必要になった時のために残しておく
        /// </summary>
        public string RouteHeadsign { get; set; }

        /// <summary>
        /// 路線表示用の文字列
        /// </summary>
        public string RouteDesc { get; set; }

        /// <summary>便リスト</summary>
        public List<RouteViewTrip> RouteViewTripList { get; set; }

        /// <summary>停留所シート名（標柱図作成ツール用）</summary>
        public string SheetName { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isMieruka">
        /// 見える化の場合、全便のトリップIDから得た路線IDが一致すれば、それを路線IDとする
        /// </param>
        public RouteView(GTFSDataRoot gtfsRoot, string routeId, string routeColor, string routeDesc, List<RouteViewTrip> routeViewTripList, bool isMieruka)
        {
            // With isMieruka, the group takes the route ID derived from its trip IDs, but only
            // when every trip yields the same non-empty value; one empty value or one mismatch
            // falls back to routeId. Example: trips deriving "12" and "12" give "12", while "12"
            // and "13" give routeId. An empty trip list also falls back to routeId.
            if (isMieruka)
            {
                string searchedRouteId = "";

                foreach (RouteViewTrip routeviewTrip in routeViewTripList)
                {
                    // トリップIDに : が含まれない場合は当事者がイレギュラーな操作をした場合か、仕様が変更された場合。どちらにせよ、対象外
                    if (routeviewTrip.RouteIdForTripId == "")
                    {
                        searchedRouteId = "";
                        break;
                    }

                    if (searchedRouteId == "")
                    {
                        searchedRouteId = routeviewTrip.RouteIdForTripId;
                    }
                    else if (searchedRouteId != routeviewTrip.RouteIdForTripId)
                    {
                        // トリップIDにおける路線IDが異なる。この場合も対象外
                        searchedRouteId = "";
                        break;
                    }
                }

                // 変わっていたらこっち
                if (searchedRouteId == "")
                {
                    this.RouteId = routeId;
                }
                else
                {
                    this.RouteId = searchedRouteId;
                }
            }
            else
            {
                // ※GTFSの路線ID、diaDataの路線ID、路線ナンバリング.RouteIDの3つが存在
                // GTFSの路線IDは、路線ナンバリング.RouteIDにトリップ情報を付加した文字列に等しい
                // この形式では、識別記号によって命名規則が異なるため、トリップ情報からの分割は、単なる解析だけでは不可能。
                this.RouteId = routeId;
            }


            // The trip list is stored by reference, not copied, so later changes to it show in
            // this view.
            this.RouteColor = routeColor;
            this.RouteViewTripList = routeViewTripList;

            // 旧型式のためデータは初期値を設定。別途指定する必要あり
            SheetName = "";

            #region RouteHeadsign generate
            RouteHeadsign = "";
            RouteDesc = "";

            List<string> serviceRouteList = new List<string>();
            List<string> headsignList = new List<string>();
            List<string> jpTripDesc = new List<string>();
            string tmpStr = "";

            // Collects non-empty block IDs, headsigns and trip descriptions. A description is
            // "[symbol]" followed by the text, so symbol "S" with text "Y" gives "[S]Y", and
            // either part may be missing.
            foreach (RouteViewTrip trip in routeViewTripList)
            {
                if (trip.BlockId != "")
                {
                    serviceRouteList.Add(trip.BlockId);
                }

                // TripHeadsignに値があれば
                if (trip.TripHeadsign != "")
                {
                    headsignList.Add(trip.TripHeadsign);
                }

                tmpStr = "";

                if (trip.JpTripDescSymbol != "")
                {
                    tmpStr = "[" + trip.JpTripDescSymbol + "]";
                }

                if (trip.JpTripDesc != "")
                {
                    tmpStr += trip.JpTripDesc;
                }

                if(tmpStr!= "")
                jpTripDesc.Add(tmpStr);
            }

            // 重複を解消
            IEnumerable<string> svrRouteColumns = serviceRouteList.Distinct();
            // Duplicates are removed before joining with "、". RouteDesc sections follow a fixed
            // order: block IDs, then the route description, then trip descriptions. Example:
            // blocks B1 and B1, route description "X" and no trip descriptions give
            // "接続系統：B1、路線情報：X".
            IEnumerable<string> hsgColumns = headsignList.Distinct();
            IEnumerable<string> tripDescColumns = jpTripDesc.Distinct();

            if (hsgColumns.Count() > 0)
            {
                RouteHeadsign = "行先／経由：" + string.Join("、", hsgColumns);
            }

            if (svrRouteColumns.Count() > 0)
            {
                RouteDesc = "接続系統：" + string.Join("、", svrRouteColumns);
            }

            // routesのroute_desc(RouteDesc)
            if (routeDesc != "")
            {
                if (RouteDesc != "")
                    RouteDesc += "、";

                RouteDesc += "路線情報：" + routeDesc;
            }



            if (tripDescColumns.Count() > 0)
            {
                if (RouteDesc != "")
                    RouteDesc += "、";

                RouteDesc += "便情報：" + string.Join("、", tripDescColumns);
            }
            #endregion
        }
    }
}
