namespace GTFSCommon.Entity.GTFSData
{
    /// <summary>
    /// 運行日クラス
    /// </summary>
    public class Calendar
    {
        public string Id { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
    }
}
