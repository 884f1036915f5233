/*
 * Pairs a service Id with a list of route IDs and one route's ID, colour, description and headsign
 * text; every member but Id starts non-null.
 */
using System.Collections.Generic;

namespace GTFSCommon.Entity.GTFSData
{
    public class Service
    {
        public string Id { get; set; }
        public List<string> RouteIdList { get; set; } = new List<string>();
        public string RouteId { get; set; } = "";
        public string RouteColor { get; set; } = "";
        public string RouteDesc { get; set; } = "";
        public string RouteHeadsign { get; set; } = "";

    }
}
