/*
 * Describes one stop pair used for fare work. It carries the row number and the stop IDs in plain,
 * separated, compact and replaced forms; IntermediateFare.AddStop fills at most one of the
 * alternate forms. It also holds the stop names, the pair's stop indices and the number of stops
 * between them, a list of fares and a note type.
 */
using GTFSCommon.Common;
using System.Collections.Generic;

namespace GTFSCommon.Entity
{
    /// <summary>
    /// （抽象）運賃、標柱情報。
    /// 交差する標柱を複数取る可能性があるので、
    /// 逆走を含む他標柱交差運賃の運賃配列は、後で代入する
    /// 
    /// </summary>
    public class StopForInterFare
    {
        /// <summary>
        /// RowNo, FromIndex, ToIndex and ViaCount are not set by the constructor, so they stay 0
        /// until AddStop or another caller assigns them.
        /// </summary>
        public int RowNo { get; set; }

        public string FromStopId { get; set; }

        public string ToStopId { get; set; }

        public string FromStopIdSeparated { get; set; }

        public string ToStopIdSeparated { get; set; }

        public string FromStopIdCompact { get; set; }

        public string ToStopIdCompact { get; set; }

        public string FromStopIdReplaced { get; set; }

        public string ToStopIdReplaced { get; set; }

        public string FromStopName { get; set; }

        public string ToStopName { get; set; }

        /// <summary>
        /// 起点となるStopのIndex（ここだけ見たい場合に）
        /// </summary>
        public int FromIndex { get; set; }

        /// <summary>
        /// 終点となるStopのIndex（ここだけ見たい場合に）
        /// </summary>
        public int ToIndex { get; set; }

        /// <summary>
        /// 経由する標柱の数
        /// </summary>
        public int ViaCount { get; set; }

        /// <summary>
        /// StopForInterFare自身に含まれる運賃一覧
        /// </summary>
        public List<int> FareList { get; set; }

        /// <summary>
        /// 特殊記号の説明
        /// </summary>
        public FareCommentType NoteType { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StopForInterFare()
        {
            FromStopId = "";
            ToStopId = "";
            FromStopIdSeparated = "";
            ToStopIdSeparated = "";
            FromStopIdCompact = "";
            ToStopIdCompact = "";
            FromStopIdReplaced = "";
            ToStopIdReplaced = "";
            FromStopName = "";
            ToStopName = "";
            // The note type starts as FareCommentType.未確定 until a caller classifies the pair.
            NoteType = FareCommentType.未確定;
            // The fare list starts empty, so IntermediateFare.GetUniqueFareList skips this pair
            // until exactly one fare has been added.
            FareList = new List<int>();
        }
    }
}
