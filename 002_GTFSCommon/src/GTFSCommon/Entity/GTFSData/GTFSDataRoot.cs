using System.Collections.Generic;

namespace GTFSCommon.Entity.GTFSData
{
    public class GTFSDataRoot
    {
        public List<Agency> AgencyList { get; set; } = null;
        public List<Route> RouteList { get; set; } = null;
        public List<Stop> StopList { get; set; } = null;
        public List<Trip> TripList { get; set; } = null;
        public List<StopTime> StopTimeList { get; set; } = null;
        public List<Calendar> CalendarList { get; set; } = null;
        public List<CalendarDate> CalendardateList { get; set; } = null;
        public List<Transfer> TransferList { get; set; } = null;
        public List<Service> ServiceList { get; set; } = null;
        public Dictionary<string, Stop> StopIdDic { get; set; } = null;
        public Dictionary<string, Route> RouteIdDic { get; set; } = null;
        public Dictionary<string, RouteForTripId> RouteIdForTripIdDic { get; set; } = null;
        public Dictionary<string, Service> ServiceIdDic { get; set; } = null;
    }
}
