/*
 * Records a span of one trip's stop pattern, from a start index to an end index, together with the
 * trip and service IDs and the share of the pattern that span covers, as a whole percentage.
 */
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Util;
using System;
using System.Linq;

namespace GTFSCommon.Entity.DataCheck
{
    public class TripParts
    {
        /// <summary>
        /// 開始インデックス
        /// </summary>
        public byte StartIndex { get; set; }
        /// <summary>
        /// 終了インデックス
        /// </summary>
        public byte EndIndex { get; set; }

        /// <summary>
        /// 乗車可否割合
        /// </summary>
        public int Rate { get; set; }

        /// <summary>
        /// 便ID
        /// </summary>
        public string TripId { get; set; }

        /// <summary>
        /// サービスID
        /// </summary>
        public string ServiceId { get; set; }

        public TripParts()
        {
            TripId = "";
            ServiceId = "";
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <param name="trip"></param>
        public TripParts(byte startIndex, byte endIndex, Trip trip)
        {
            StartIndex = startIndex;
            EndIndex = endIndex;
            TripId = trip.Id;
            ServiceId = trip.ServiceId;

            // Both ends count, so indices 2 to 5 give 4; against a pattern of 10 elements Rate is
            // 4 / 10 * 100 = 40, and the int cast truncates, so a span of 1 out of 3 gives 33.
            double length = endIndex - startIndex + 1;
            double count = trip.StopPattern.Count();

            this.Rate = (int)(length / count * 100);
        }
    }
}
