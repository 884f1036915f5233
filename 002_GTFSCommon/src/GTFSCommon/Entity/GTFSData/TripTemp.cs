/*
 * Holds a trip's ID, service, route and route display fields within this assembly; RouteId has no
 * initialiser and starts null, while the other properties start as "".
 */
namespace GTFSCommon.Entity.GTFSData
{
    class TripTemp
    {
        public string Id { get; set; } = "";
        public string ServiceId { get; set; } = "";
        public string RouteId { get; set; } //逆検索用（serviceId→routeId)

        public string RouteColor { get; set; } = "";
        public string RouteDesc { get; set; } = "";
        public string RouteHeadsign { get; set; } = "";
    }
}
