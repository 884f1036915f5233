namespace GTFSCommon.Entity.RouteView
{
    public partial class RouteViewStop
    {
        /// <summary>
        /// その停車パターンで止まる順番を指定
        /// </summary>
        public string StopSequence { get; set; }
    }
}
