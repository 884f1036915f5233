/*
 * Represents one agency.txt row together with the column lists that validation compares with the
 * file: REQUIRED_COLUMNS must exist in the header, NOEMPTY_COLUMNS must not be blank, and
 * optionaldHeaders names the columns that may also appear. Both properties start as "" so callers
 * can compare with "" without null checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GTFSCommon.Entity.GTFSData
{
    /// <summary>
    /// 事業者（agency）
    /// </summary>
    public class Agency
    {
        /// <summary>
        /// agency_name is the only column that must exist and be non-blank; agency_id is only
        /// optional, so Id may legitimately stay "".
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_COLUMNS
            = Array.AsReadOnly(new string[] { "agency_name" });

        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS
            = Array.AsReadOnly(new string[] { "agency_name" });

        /// <summary>事業者ＩＤ TransXXのrouteIdsに相当</summary>
        public string Id { get; set; }

        /// <summary>事業者名</summary>
        public string Name { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Agency()
        {
            // 事業者ＩＤ
            Id = "";

            // 事業者名
            Name = "";
        }

        /// <summary>
        /// A mutable static list, unlike the read-only collections above, so anything that changes
        /// it affects every later check.
        /// </summary>
        public static List<string> optionaldHeaders = new List<string>(
            new string[] { "agency_id", "agency_url", "agency_timezone", "agency_lang", "agency_phone", "agency_fare_url" }
        );
    }
}
