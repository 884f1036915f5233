namespace GTFSCommon.Entity.GTFSData
{
    /// <summary>
    /// 運行日の選択クラス
    /// 0：毎週、1：隔週
    /// </summary>
    public class CalendarDate
    {
        public string ServiceId { get; set; }
        public string Date { get; set; }
        public int ExceptionType { get; set; }


        public CalendarDate() { }

        public CalendarDate(string serviceId, string date, int exceptionType)
        {
            this.ServiceId = serviceId;
            this.Date = date;
            this.ExceptionType = exceptionType;
        }
    }
}
