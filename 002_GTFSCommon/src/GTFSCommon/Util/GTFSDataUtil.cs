/*
 * Finds a route's agency by linear scans over GTFSDataRoot's route and agency lists, returning an
 * empty string when nothing matches.
 */
namespace GTFSCommon.Util
{
    public class GTFSDataUtil
    {
        /// <summary>
        /// 路線IDから運行会社のIDを取得
        /// </summary>
        /// <param name="gtfsDataRoot"></param>
        /// <param name="routeId"></param>
        /// <returns>空文字:対象データなし</returns>
        public static string GetAgencyId(Entity.GTFSData.GTFSDataRoot gtfsDataRoot, string routeId)
        {
            foreach (Entity.GTFSData.Route route in gtfsDataRoot.RouteList)
            {
                // The first route with the ID wins.
                if (route.Id == routeId)
                {
                    return route.AgencyId;
                }
            }

            return "";
        }

        /// <summary>
        /// 路線IDから運行会社の名前を取得
        /// </summary>
        /// <param name="gtfsDataRoot"></param>
        /// <param name="routeId"></param>
        /// <returns>空文字:対象データなし</returns>
        public static string GetAgencyName(Entity.GTFSData.GTFSDataRoot gtfsDataRoot, string routeId)
        {
            string agencyId = "";
            foreach (Entity.GTFSData.Route route in gtfsDataRoot.RouteList)
            {
                // Unlike GetAgencyId, the scan continues, so the last matching route's agency is
                // used; an unknown route leaves the ID empty, which then matches only an agency
                // whose ID is empty.
                if (route.Id == routeId)
                {
                    agencyId = route.AgencyId;
                }
            }

            foreach (Entity.GTFSData.Agency agency in gtfsDataRoot.AgencyList)
            {
                if (agency.Id == agencyId)
                {
                    return agency.Name;
                }
            }

            return "";
        }
    }
}
