/*
 * Describes a pass attribute row: column lists for required headers, for values that may not be
 * empty, and for optional headers, plus holders for the pass ID, price and term.
 */
using GTFSCommon.Common;
using GTFSCommon.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GTFSCommon.Entity.GTFSData
{
    public class PassAttribute
    {
        /// <summary>
        /// 必須列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_COLUMNS
            = Array.AsReadOnly(new string[] { "pass_id", "price", "pass_term" });

        /// <summary>
        /// 空欄不可列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS
            = Array.AsReadOnly(new string[] { "pass_id", "price", "pass_term" });

        /// <summary>
        /// オプションヘッダーリスト
        /// </summary>
        public static List<string> optionaldHeaders = new List<string> {
                    "currency_type"};

        public string PassId { get; set; }

        public string Price { get; set; }

        public string PassTerm { get; set; }

        /// <summary>
        /// Every value starts as an empty string, not null; currency_type, though listed as
        /// optional, has no property here, so only these three values are held.
        /// </summary>
        public PassAttribute()
        {
            PassId = "";
            Price = "";
            PassTerm = "";
        }
    }
}
