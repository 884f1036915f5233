/*
 * Holds one routes.txt row with the column lists used to validate that file. Only route_id must be
 * non-blank; the short and long name columns must exist but may be empty. GetFullName builds the
 * display name that LineTableLogic uses in Name-mode keys.
 */
using GTFSCommon.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GTFSCommon.Entity.GTFSData
{
    public class Route
    {
        /// <summary>
        /// 必須列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_COLUMNS
            = Array.AsReadOnly(new string[] { "route_id", "route_short_name", "route_long_name" });

        /// <summary>
        /// 空欄不可列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS
            = Array.AsReadOnly(new string[] { "route_id" });

        /// <summary>
        /// オプションヘッダーリスト
        /// </summary>
        public static List<string> optionaldHeaders = new List<string> {
                    "agency_id", "route_type", "route_desc", "route_url", "route_color", "route_text_color"};


        /// <summary>
        /// All properties start as "", so name checks here and in GTFSDataRoot compare with ""
        /// rather than null.
        /// </summary>
        public string Id { get; set; }
        public string AgencyId { get; set; }
        public string ShortName { get; set; }
        public string LongName { get; set; }
        public string Desc { get; set; }
        public string Color { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Route()
        {
            Id = "";
            AgencyId = "";
            ShortName = "";
            LongName = "";
            Desc = "";
            Color = "";
        }

        /// <summary>
        /// 路線名取得
        /// </summary>
        /// <returns></returns>
        public string GetFullName()
        {
            // Joins whichever of short and long name are non-empty with "_": "10" and "North Loop"
            // give "10_North Loop", a long name alone gives just that name, and neither gives "".
            // GTFSDataRoot.GetRouteFullName and LineTableLogic.GetKeitoFullName build the same
            // string.
            var list = new List<string>();
            if (ShortName != "")
                list.Add(ShortName);

            if (LongName != "")
                list.Add(LongName);

            return string.Join("_", list);

        }
    }
}
