/*
 * Holds one fare_attributes.txt row, keeping fare_id and price as raw strings rather than parsed
 * values. Static column lists support header checks: fare_id and price are both required and must
 * be non-empty, while the four optional headers are listed as not checked.
 */
using System;
using System.Collections.Generic;

namespace GTFSCommon.Entity.GTFSData
{
    /// <summary>
    /// 票价属性 fare_attributes.txt
    /// https://developers.google.com/transit/gtfs/reference/fare_attributes-file?hl=zh-cn
    /// </summary>
    public class FareAttribute
    {
        /// <summary>
        /// 票价编号 fare_id
        /// </summary>
        public String FareId { get; set; }
        /// <summary>
        /// 价格 price
        /// </summary>
        public String Price { get; set; }

        /// <summary>
        /// 必填头信息
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<string> REQUIRED_COLUMNS = Array.AsReadOnly("fare_id,price".Split(','));

        /// <summary>
        /// 不能为空头
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<string> NOEMPTY_COLUMNS = Array.AsReadOnly("fare_id,price".Split(','));

        /// <summary>
        /// 可选头，不做检查
        /// </summary>
        public static System.Collections.Generic.List<string> optionaldHeaders = new List<string>()
        { "currency_type", "payment_method", "transfers", "transfer_duration" };

        /// <summary>
        /// Both fields start as empty strings rather than null, so an unassigned value reads as ""
        /// until a caller sets it.
        /// </summary>
        public FareAttribute()
        {
            FareId = "";
            Price = "";
        }
    }
}
