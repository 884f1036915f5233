using System;
using System.Collections.Generic;

namespace GTFSCommon.Entity.GTFSData
{
    /// <summary>
    /// 票价规则 fare_rules.txt
    /// https://developers.google.com/transit/gtfs/reference/fare_rules-file?hl=zh-cn
    /// </summary>
    public class FareRule
    {
        /// <summary>
        /// 票价编号
        /// </summary>
        public String FareId { get; set; }
        /// <summary>
        /// 票价
        /// </summary>
        public String Fare { get; set; }
        /// <summary>
        /// 路线编号
        /// </summary>
        public String RouteId { get; set; }
        /// <summary>
        /// 始发地编号
        /// </summary>
        public String OriginId { get; set; }
        /// <summary>
        /// 目的地编号
        /// </summary>
        public String DestinationId { get; set; }
        /// <summary>
        /// 出发站点编号
        /// </summary>
        public String DepartureStopId { get; set; }

        /// <summary>
        /// 到达站点编号
        /// </summary>
        public String ArrivalStopId { get; set; }


        /// <summary>
        /// 行程中应包含的站点编号列表（任意顺序）
        /// </summary>
        public String ContainsId { get; set; }

        /// <summary>
        /// 联程票时的首站编号
        /// </summary>
        public String SeparatedOriginId { get; set; }

        /// <summary>
        /// 联程票时的终点站编号
        /// </summary>
        public String SeparatedDestinationId { get; set; }


        /// <summary>
        /// 必填头信息
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<string> REQUIRED_COLUMNS = Array.AsReadOnly("fare_id".Split(','));

        /// <summary>
        /// 不能为空头
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<string> NOEMPTY_COLUMNS = Array.AsReadOnly("fare_id".Split(','));

        /// <summary>
        /// 可选头，不做检查
        /// </summary>
        public static System.Collections.Generic.List<string> optionaldHeaders = new List<string>()
        { "route_id", "origin_id", "destination_id", "contains_id" };

        /// <summary>
        /// All ten properties start as "", so a column missing from a row reads as empty, never
        /// null, and callers need no null checks.
        /// </summary>
        public FareRule()
        {
            // Only fare_id is required and must be non-empty; every other id may stay "".
            FareId = "";
            // Fare, the stop ids and the separated origin/destination ids are in neither the
            // required list nor optionaldHeaders, so no header check covers them.
            Fare = "";
            RouteId = "";
            OriginId = "";
            DestinationId = "";
            DepartureStopId = "";
            ArrivalStopId = "";
            ContainsId = "";
            SeparatedOriginId = "";
            SeparatedDestinationId = "";
        }
    }
}
