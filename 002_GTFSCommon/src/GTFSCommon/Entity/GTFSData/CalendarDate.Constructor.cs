/*
 * Gives CalendarDate a constructor that stores the service ID, date string and exception type
 * exactly as given, with no checks or parsing.
 */
namespace GTFSCommon.Entity.GTFSData
{
    /// <summary>
    /// 運行日の選択クラス
    /// 0：毎週、1：隔週
    /// </summary>
    public partial class CalendarDate
    {
        public CalendarDate(string serviceId, string date, int exceptionType)
        {
            this.ServiceId = serviceId;
            this.Date = date;
            this.ExceptionType = exceptionType;
        }
    }
}
