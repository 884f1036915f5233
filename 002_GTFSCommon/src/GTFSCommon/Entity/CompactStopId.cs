using System.Collections.Generic;

namespace GTFSCommon.Entity
{
    public class CompactStopId
    {
        public List<string> StopIdList { get; set; } = new List<string>();
        public string CompactId { get; set; } = "";
    }
}
