/*
 * Describes a pass rule row: pass_id and route_id are required and may not be empty, while
 * origin_id and destination_id are optional headers. The object holds those values together with
 * three fare strings, departure and arrival stop IDs, and separated origin and destination IDs,
 * none of which this class fills in beyond the constructor defaults.
 */
using GTFSCommon.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GTFSCommon.Entity.GTFSData
{
    public class PassRule
    {
        /// <summary>
        /// 必須列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_COLUMNS
            = Array.AsReadOnly(new string[] { "pass_id", "route_id" });

        /// <summary>
        /// 空欄不可列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS
            = Array.AsReadOnly(new string[] { "pass_id", "route_id" });

        /// <summary>
        /// オプションヘッダーリスト
        /// </summary>
        public static List<string> optionaldHeaders = new List<string> {
                    "origin_id", "destination_id"};

        public string PassId { get; set; }

        public string Fare1 { get; set; }

        public string Fare3 { get; set; }

        public string Fare6 { get; set; }

        public string RouteId { get; set; }

        public string OriginId { get; set; }

        public string DestinationId { get; set; }

        public string DepartureStopId { get; set; }

        public string ArrivalStopId { get; set; }

        public string SeparatedOriginId { get; set; }

        public string SeparatedDestinationId { get; set; }

        /// <summary>
        /// All eleven string properties start as empty strings, so any field never assigned later
        /// reads as empty rather than null.
        /// </summary>
        public PassRule()
        {
            PassId = "";
            Fare1 = "";
            Fare3 = "";
            Fare6 = "";
            RouteId = "";
            OriginId = "";
            DestinationId = "";
            DepartureStopId = "";
            ArrivalStopId = "";
            SeparatedOriginId = "";
            SeparatedDestinationId = "";
        }
    }
}
