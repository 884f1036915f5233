namespace GTFSCommon.Entity.GTFSData
{
    public class StopTime
    {
        public string TripId { get; set; }
        public string StopId { get; set; }
        public string StopSequence { get; set; }

        public StopTime() { }
    }
}
