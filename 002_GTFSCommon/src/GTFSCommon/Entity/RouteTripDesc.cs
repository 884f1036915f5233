/*
 * Holds one row of route and trip description data. It pairs a route's current and earlier
 * description with a trip's description, a train note code and text, and the delete, unnecessary
 * and combined flags kept as strings. RowIndex records the row position and starts at -1.
 */
using GTFSCommon.Common;

namespace GTFSCommon.Entity
{
    public class RouteTripDesc
    {
        /// <summary>路線ID</summary>
        public string RouteId { get; set; }

        /// <summary>路線説明</summary>
        public string RouteDesc { get; set; }

        /// <summary>路線説明（変更前）</summary>
        public string RouteDescOld { get; set; }

        /// <summary>便ID</summary>
        public string TripId { get; set; }

        /// <summary>
        /// JpTripDescOld, set next to this field, holds the earlier value in the same way
        /// RouteDescOld does for RouteDesc.
        /// </summary>
        public string JpTripDesc { get; set; }

        public string JpTripDescOld { get; set; }

        public string TrainNoteCode { get; set; }

        public string TrainNote { get; set; }

        /// <summary>削除フラグ</summary>
        public string DeleteFlg { get; set; }

        /// <summary>不要フラグ</summary>
        public string UnnecessaryFlg { get; set; }

        /// <summary>削除or不要フラグ</summary>
        public string DeleteOrUnnecessaryFlg { get; set; }

        public int RowIndex { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RouteTripDesc()
        {
            RouteId = "";
            RouteDesc = "";
            RouteDescOld = "";
            TripId = "";
            JpTripDesc = "";
            JpTripDescOld = "";
            TrainNoteCode = "";
            TrainNote = "";
            DeleteFlg = "";
            UnnecessaryFlg = "";
            DeleteOrUnnecessaryFlg = "";
            // Starts at -1, outside any zero-based index, until a caller assigns the row position.
            RowIndex = -1;
        }
    }
}
