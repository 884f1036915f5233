namespace GTFSCommon.Entity.RouteView
{
    public class RouteViewStop
    {
        /// <summary>
        /// その停車パターンで止まる停留所を指定したい時は、ここを使う
        /// </summary>
        public string StopId { get; set; }

        /// <summary>
        /// その停車パターンで止まる順番を指定
        /// </summary>
        public string StopSequence { get; set; }
    }
}
