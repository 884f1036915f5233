/*
 * Holds one calendar_dates.txt row, which adds service on one date (type 1) or removes it (type
 * 2), plus the column lists used to validate the file. Date stays text: GTFSDataRoot parses it to
 * an integer where it needs date ranges and compares it as text elsewhere.
 */
using System;
using System.Collections.Generic;

namespace GTFSCommon.Entity.GTFSData
{
    /// <summary>
    /// 服务可用性例外 calendar_dates.txt
    /// https://developers.google.com/transit/gtfs/reference/calendar_dates-file?hl=zh-cn
    /// </summary>
    public partial class CalendarDate
    {
        /// <summary>
        /// 服务编号
        /// </summary>
        public String ServiceId { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public String Date { get; set; }
        /// <summary>
        /// 异常类型
        /// 1： 指定日期适用服务
        /// 2： 指定日期移除服务
        /// </summary>
        public int ExceptionType { get; set; }
        /// <summary>
        /// 异常类型字符串，只是为了显示效果
        /// </summary>
        public string ExceptionTypeString { get; set; }

        /// <summary>
        /// 必填头信息
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<string> REQUIRED_COLUMNS = Array.AsReadOnly("service_id,date,exception_type".Split(','));

        /// <summary>
        /// 不能为空头
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<string> NOEMPTY_COLUMNS = Array.AsReadOnly("service_id,date,exception_type".Split(','));

        /// <summary>
        /// 可选头，不做检查
        /// </summary>
        public static System.Collections.Generic.List<string> optionaldHeaders = new System.Collections.Generic.List<string>() { };

        /// <summary>
        /// ExceptionType is left at 0, which is neither 1 nor 2, so a default instance passes no
        /// test for added or removed service until it is set.
        /// </summary>
        public CalendarDate()
        {
            ServiceId = "";
            Date = "";
            ExceptionTypeString = "";
        }
    }
}
