/*
 * Pairs the stop IDs at both ends of one transfer.
 */
namespace GTFSCommon.Entity.GTFSData
{
    public class Transfer
    {
        public string FromStopId { get; set; }
        public string ToStopId { get; set; }
    }
}
