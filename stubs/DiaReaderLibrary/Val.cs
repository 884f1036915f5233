// Stand-in for DiaReaderLibrary (the timetable reader's own library, which can't be had): only the public
// string members of the base classes that GTFSCommon.Entity.LineTable / StationTable use and don't hold.
namespace DiaReaderLibrary.Val
{
    /// <summary>
    /// 路線対応表(要素)
    /// </summary>
    public class LineTable
    {
        public string corpCode { get; set; }
        public string lineCode { get; set; }
        public string lineName { get; set; }
        public string lineDirection { get; set; }
        public string midnightFlg { get; set; }
        public string updateDate { get; set; }
    }

    /// <summary>
    /// 駅対応表(要素)
    /// </summary>
    public class StationTable
    {
        public string stationCode { get; set; }
        public string stationName { get; set; }
        public string poleCode { get; set; }
        public string stopCode { get; set; }
        public string stopName { get; set; }
        public string stopYomi { get; set; }
        public string stopPoleCode { get; set; }
        public string stopNameBefore { get; set; }
        public string stopYomiBefore { get; set; }
        public string deleteFlg { get; set; }
        public string updateDate { get; set; }
    }
}
