/*
 * Holds on GTFSDataRoot the calendar-date, transfer and service lists and a service lookup keyed
 * by string; each starts as null, so readers must check before use.
 */
using System.Collections.Generic;

namespace GTFSCommon.Entity.GTFSData
{
    public partial class GTFSDataRoot
    {
        public List<CalendarDate> CalendardateList { get; set; } = null;
        public List<Transfer> TransferList { get; set; } = null;
        public List<Service> ServiceList { get; set; } = null;
        public Dictionary<string, Service> ServiceIdDic { get; set; } = null;
    }
}
