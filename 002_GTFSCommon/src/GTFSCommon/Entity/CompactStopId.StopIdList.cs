/*
 * Adds to CompactStopId a list of stop ID strings, which starts empty rather than null.
 */
using System.Collections.Generic;

namespace GTFSCommon.Entity
{
    public partial class CompactStopId
    {
        public List<string> StopIdList { get; set; } = new List<string>();
    }
}
