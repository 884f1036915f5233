/*
 * Carries a route's ID and short and long names as plain settable properties.
 */
namespace GTFSCommon.Entity.GTFSData
{
    public class RouteForTripId
    {
        public string Id { get; set; }
        public string ShortName { get; set; }
        public string LongName { get; set; }
    }
}
