namespace GTFSCommon.Entity.GTFSData
{
    public class Trip
    {
        public string Id { get; set; }
        public string RouteId { get; set; }
        public string ServiceId { get; set; }
        public string DirectionId { get; set; }
        public Trip() { }
    }
}
