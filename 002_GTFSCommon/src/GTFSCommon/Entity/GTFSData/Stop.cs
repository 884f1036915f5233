namespace GTFSCommon.Entity.GTFSData
{
    public class Stop
    {
        /// <summary>
        /// SO_REMOVECSVのバス停ID、もしくはstopIdMode指定なしの場合は文字列置換を行ったstop_idが入る
        /// </summary>
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// どのモードでも元のstop_idが入る
        /// </summary>
        public string StopId { get; set; }

        /// <summary>
        /// 標柱IDと分割をしたときのstop_idが入る
        /// </summary>
        public string SeparatedStopId {get; set;}

        /// <summary>
        /// 標柱IDと分割をしたときの標柱IDが入る
        /// </summary>
        public string SeparatedPoleId { get; set; }

        /// <summary>
        /// 特定文字を置換をしたときのstop_idが入る
        /// </summary>
        public string ReplacedStopId { get; set; }
    }
}
