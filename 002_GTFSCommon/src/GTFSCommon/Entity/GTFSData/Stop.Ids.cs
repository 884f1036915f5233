/*
 * Adds code and stop ID string properties to Stop, both null until set.
 */
namespace GTFSCommon.Entity.GTFSData
{
    public partial class Stop
    {
        public string Code { get; set; }

        /// <summary>
        /// どのモードでも元のstop_idが入る
        /// </summary>
        public string StopId { get; set; }
    }
}
