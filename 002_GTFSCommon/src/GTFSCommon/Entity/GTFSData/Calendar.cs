/*
 * Holds one calendar.txt row: the service ID, one running flag per weekday in both integer and
 * raw-text form, and the start and end dates, also as integers and text. GetWeekFlg joins the
 * integer flags into a weekday signature, which GTFSDataRoot.GetWeekFlg returns per service.
 */
using System;
using System.Collections.ObjectModel;

namespace GTFSCommon.Entity.GTFSData
{
    /// <summary>
    /// 運行日クラス
    /// </summary>
    public class Calendar
    {
        /// <summary>
        /// 必須ヘッダーリスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_COLUMNS
            = Array.AsReadOnly(new string[] { "service_id", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday", "sunday", "start_date", "end_date" });

        /// <summary>
        /// 空欄不可列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS
            = Array.AsReadOnly(new string[] { "service_id", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday", "sunday", "start_date", "end_date" });

        /// <summary>
        /// Service key that GTFSDataRoot matches against Trip.ServiceId and CalendarDate.ServiceId.
        /// </summary>
        public string ServiceId { get; set; } = "";
        /// <summary>
        /// The integer flags are what GTFSDataRoot and RouteViewLogic compare with 1; any other
        /// value, including the default 0, counts as not running on that day.
        /// </summary>
        public int Monday { get; set; }
        public int Tuesday { get; set; }
        public int Wednesday { get; set; }
        public int Thursday { get; set; }
        public int Friday { get; set; }
        public int Saturday { get; set; }
        public int Sunday { get; set; }
        /// <summary>
        /// Raw text of each weekday column, kept beside the parsed integer and not checked against
        /// it here.
        /// </summary>
        public string MondayString { get; set; } = "";
        public string TuesdayString { get; set; } = "";
        public string WednesdayString { get; set; } = "";
        public string ThursdayString { get; set; } = "";
        public string FridayString { get; set; } = "";
        public string SaturdayString { get; set; } = "";
        public string SundayString { get; set; } = "";

        /// <summary>開始日(yyyyMMdd)</summary>
        public int StartDate { get; set; }

        /// <summary>終了日(yyyyMMdd)</summary>
        public int EndDate { get; set; }
        /// <summary>
        /// Text forms of the dates; the integer forms are the ones GTFSDataRoot compares
        /// numerically when it builds service date ranges.
        /// </summary>
        public string StartDateString { get; set; } = "";
        public string EndDateString { get; set; } = "";

        /// <summary>
        /// 月曜～日曜の運行フラグを連結した文字列(例:1111100)
        /// </summary>
        public string GetWeekFlg()
        {
            // Each flag is written with all its decimal digits, so a value other than 0 or 1, such
            // as 2 or 10, changes the pattern or its length.
            return string.Concat(Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday);
        }
    }
}
