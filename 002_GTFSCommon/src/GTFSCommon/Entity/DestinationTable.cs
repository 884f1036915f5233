/*
 * Holds one destination entry: the received headsign code, the via text, the destination name,
 * delete and abolished flags, a note, and the route ID with its short and long names. The
 * constructor sets every string to empty and both flags to false.
 */
using GTFSCommon.Common;


namespace GTFSCommon.Entity
{
    /// <summary>
    /// 要素（GTFS共通で使うものはココメントを入れる）
    /// 行き先表.diaDataで使用する。
    /// 行き先マスタ.gtfsDataでは使用しないので、上の変数に記述する
    /// </summary>
    public class DestinationTable
    {

        /// <summary>受信側行先コード</summary>
        public string HeadsignReceived { get; set; }

        /// <summary>経由</summary>
        public string Via { get; set; }

        /// <summary>行先名</summary>
        public string DestinationName { get; set; }

        /// <summary>削除フラグ</summary>
        public bool Delete { get; set; }

        /// <summary>廃止フラグ</summary>
        public bool Abolished { get; set; }

        /// <summary>備考</summary>
        public string Note { get; set; }

        /// <summary>路線ID</summary>
        public string RouteId { get; set; }
        /// <summary>路線表示名</summary>
        public string RouteShortName { get; set; }

        /// <summary>路線正式名称</summary>
        public string RouteLongName { get; set; }


        public DestinationTable()
        {
            // 初期化
            this.HeadsignReceived = "";
            this.Via = "";
            this.DestinationName = "";
            // Unlike the flags in DateTable and RouteTripDesc, Delete and Abolished are real
            // booleans rather than strings, so they start false.
            this.Delete = false;
            
            this.Abolished = false;
            this.Note = "";

            this.RouteId = "";
            this.RouteShortName = "";
            this.RouteLongName = "";
        }
    }
}
