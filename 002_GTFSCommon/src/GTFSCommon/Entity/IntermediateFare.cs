/*
 * Gathers the stop pairs of one route pattern that fall under one fare condition. AddStop appends
 * a StopForInterFare for each pair and fills the one alternate form of the stop ID that the
 * StopIdMode asks for. GetFareKey joins the route and zone IDs with "###" to build a lookup key,
 * with options to reverse direction or use the separated zone IDs. GetUniqueFareList collects the
 * distinct fares from stop pairs that have exactly one fare each. The fare lists on the stop pairs
 * are filled after AddStop, so GetUniqueFareList only finds something once they have been filled.
 */
using GTFSCommon.Common;
using System.Collections.Generic;
using System.Linq;

namespace GTFSCommon.Entity
{
    /// <summary>
    /// （抽象）運賃、標柱間の情報。
    /// 同一標柱間、同一の運賃/注記とならないことが前提とする。
    /// </summary>
    public class IntermediateFare
    {
        public string RouteId { get; set; }
        public string RouteName { get; set; }
        /// <summary>
        /// PatternId is not read anywhere in this class. Neither GetFareKey nor the constructor
        /// touches it.
        /// </summary>
        public int PatternId { get; set; }

        public string FromZoneId { get; set; }

        public string ToZoneId { get; set; }


        /// <summary>
        /// The separated zone IDs are used only by GetFareKey when isSeparated is true. Leaving
        /// either one empty makes that path return "".
        /// </summary>
        public string SeparatedFromZoneId { get; set; }

        public string SeparatedToZoneId { get; set; }

        /// <summary>該当の標柱間と、告示運賃配列</summary>
        public List<StopForInterFare> StopList { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>        
        public IntermediateFare()
        {
            RouteId = "";
            RouteName = "";
            FromZoneId = "";
            ToZoneId = "";
            SeparatedFromZoneId = "";
            SeparatedToZoneId = "";
            StopList = new List<StopForInterFare>();
        }

        /// <summary>
        /// 標柱間の情報を追加する
        /// </summary>
        public void AddStop(int rowNo, Entity.GTFSData.Stop fromStop, Entity.GTFSData.Stop toStop, Dictionary<string, CompactStopId> compactStopIdDic, StopIdMode stopIdMode, int fromIndex, int toIndex)
        {
            // ViaCount is the number of stops strictly between the two indices. For example,
            // fromIndex 2 and toIndex 5 give 5 - 2 - 1 = 2, adjacent stops give 0, and a toIndex
            // at or below fromIndex gives a negative count.
            StopForInterFare st = new StopForInterFare
            {
                RowNo = rowNo,
                FromStopId = fromStop.Id,
                ToStopId = toStop.Id,
                FromStopName = fromStop.Name,
                ToStopName = toStop.Name,
                FromIndex = fromIndex,
                ToIndex = toIndex,
                ViaCount = toIndex - fromIndex - 1
            };

            // 標柱IDと分割
            if (stopIdMode == StopIdMode.標柱IDと分割)
            {
                st.FromStopIdSeparated = fromStop.SeparatedStopId;
                st.ToStopIdSeparated = toStop.SeparatedStopId;
            }
            // 短縮IDに置換
            else if (stopIdMode == StopIdMode.短縮IDに置換)
            {
                // A stop missing from the dictionary leaves its compact ID at the default "". The
                // dictionary is read only in this mode, so other modes never touch it.
                if (compactStopIdDic.ContainsKey(fromStop.Id))
                {
                    st.FromStopIdCompact = compactStopIdDic[fromStop.Id].CompactId;
                }
                if (compactStopIdDic.ContainsKey(toStop.Id))
                {
                    st.ToStopIdCompact = compactStopIdDic[toStop.Id].CompactId;
                }
            }
            // 特定文字の置換
            else if (stopIdMode == StopIdMode.特定文字を置換)
            {
                st.FromStopIdReplaced = fromStop.ReplacedStopId;
                st.ToStopIdReplaced = toStop.ReplacedStopId;
            }

            // Entries are appended in call order, and no duplicate check is made on the stop pair.
            StopList.Add(st);
        }

        /// <summary>
        /// FareKeyを取得する。
        /// 入力の内容により、正常にFareKeyを作成できないときは、空文字を返す。
        /// </summary>        
        /// <param name="fareType">運賃条件種別</param>
        public string GetFareKey(FareConditionType fareType, bool isTurn, bool isSeparated)
        {
            // Any fareType other than the three handled below falls through and returns "".
            string result = "";

            if (fareType == FareConditionType.路線IDと発着)
            {
                // 発着逆
                if (isTurn)
                {
                    // 標柱ID分割版
                    if (isSeparated)
                    {
                        // On the separated path, a key is built only when both separated zone IDs
                        // are non-empty; otherwise the result is "" so the caller can tell that no
                        // key was formed.
                        if (SeparatedToZoneId != "" && SeparatedFromZoneId != "")
                            result = RouteId + "###" + SeparatedToZoneId + "###" + SeparatedFromZoneId;
                        else
                            result = "";
                    }
                    // 標柱ID版
                    else
                    {
                        // With isTurn true, the zone order is swapped. For example, RouteId "R1",
                        // FromZoneId "A" and ToZoneId "B" give "R1###B###A". The plain path does
                        // not check for empty zone IDs, so empty ones yield a key like "R1######".
                        result = RouteId + "###" + ToZoneId + "###" + FromZoneId;

                    }
                }
                else
                {
                    // 標柱ID分割版
                    if (isSeparated)
                    {
                        if (SeparatedToZoneId != "" && SeparatedFromZoneId != "")
                            result = RouteId + "###" + SeparatedFromZoneId + "###" + SeparatedToZoneId;
                        else
                            result = "";
                    }
                    // 標柱ID版
                    else
                    {
                        // With the same values in forward order, the key is "R1###A###B".
                        result = RouteId + "###" + FromZoneId + "###" + ToZoneId;
                    }

                }
            }
            else if (fareType == FareConditionType.発着)
            {
                // 発着逆
                if (isTurn)
                {
                    // 標柱ID分割版
                    if (isSeparated)
                    {
                        if (SeparatedToZoneId != "" && SeparatedFromZoneId != "")
                            result = SeparatedToZoneId + "###" + SeparatedFromZoneId;
                        else
                            result = "";
                    }
                    // 標柱ID版
                    else
                    {
                        // Without the route prefix, the example values give "B###A" when reversed.
                        result = ToZoneId + "###" + FromZoneId;

                    }
                }
                else
                {
                    // 標柱ID分割版
                    if (isSeparated)
                    {
                        if (SeparatedToZoneId != "" && SeparatedFromZoneId != "")
                            result = SeparatedFromZoneId + "###" + SeparatedToZoneId;
                        else
                            result = "";
                    }
                    // 標柱ID版
                    else
                    {
                        // In forward order they give "A###B", so the same zone pair on different
                        // routes maps to the same key.
                        result = FromZoneId + "###" + ToZoneId;
                    }

                }
            }
            else if (fareType == FareConditionType.路線ID)
            {
                // 路線ID指定のとき
                result = RouteId;
            }

            return result;
        }

        /// <summary>
        /// StopListのFareListの運賃が同じものをリスト化して返す
        /// </summary>
        public List<int> GetUniqueFareList()
        {
            // 鉄道路線等では「乗降出来ない駅」の存在等により、本数字は一意となることがあるが、GTFS/DiaとしてはNGとして扱う。
            List<int> fareMaxList = new List<int>();

            // The initial -1 is never read, because every read of existFare follows an assignment.
            int existFare = -1;

            for (int stopNo = 0; stopNo < StopList.Count; stopNo++)
            {
                // Entries whose fare list has zero fares or more than one fare are skipped. For
                // example, fare lists [200], [200,220], [], [220], [200] yield [200,220], in
                // first-seen order.
                if (StopList[stopNo].FareList.Count == 1)
                {
                    existFare = StopList[stopNo].FareList[0];

                    if (!fareMaxList.Contains(existFare))
                    {
                        fareMaxList.Add(existFare);
                    }
                }

            }
            return fareMaxList;
        }
    }

}
