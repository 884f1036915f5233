/*
 * Holds one stop_times.txt row. Arrival and departure are write-only properties: setting one
 * stores the text and caches a minute count from StringUtil.ChangeTimeToMinute and an
 * hour-and-minute number from DateUtil.ConvertTimeTextFormat, which the Get...Minute and
 * Get...HourMinute methods return without recomputing. The seconds getters instead parse the
 * stored text on each call. RowNo keeps the source line for error and warning messages.
 */
using GTFSCommon.Common;
using GTFSCommon.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GTFSCommon.Entity.GTFSData
{
    public class StopTime
    {
        /// <summary>
        /// Time text and its two cached conversions; they stay consistent because the setters write
        /// all three together.
        /// </summary>
        private string _arrivalTime;
        private int _arrivalTimeMinute;
        private int _arrivalTimeHourMinute;
        private string _departureTime;
        private int _departureTimeMinute;
        private int _departureTimeHourMinute;

        /// <summary>
        /// 便ID
        /// </summary>
        public string TripId { get; set; }
     
        /// <summary>
        /// 到着時刻
        /// </summary>
        public string ArrivalTime {
            set
            {
                // All three values are refreshed on every set, so a later set fully replaces the
                // earlier caches.
                _arrivalTime = value;
                _arrivalTimeMinute = StringUtil.ChangeTimeToMinute(value);
                _arrivalTimeHourMinute = DateUtil.ConvertTimeTextFormat(value);
            }
        }

        /// <summary>
        /// 到着時刻
        /// </summary>
        /// <returns></returns>
        public string GetArrivalTime()
        {
            return _arrivalTime;
        }

        /// <summary>
        /// 到着時刻秒取得
        /// </summary>
        /// <returns></returns>
        public int GetArrivalTimeSecond()
        {
            // Expects hh:mm:ss; any other number of parts, or a seconds part that is not a number,
            // gives 0. Example: "08:15:30" gives 30 and "08:15" gives 0.
            var timeList = _arrivalTime.Split(':').ToList();

            if (timeList.Count != 3) return 0;

            int tmp;
            if (int.TryParse(timeList[2], out tmp))
            {
                return tmp;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 到着時刻(分単位)
        /// </summary>
        /// <returns></returns>
        public int GetArrivalTimeMinute()
        {
            return _arrivalTimeMinute;
        }

        /// <summary>
        /// 到着時刻(時間+分)
        /// </summary>
        /// <returns></returns>
        public int GetArrivalTimeHourMinute()
        {
            return _arrivalTimeHourMinute;
        }


        /// <summary>
        /// 出発時刻
        /// </summary>
        public string DepartureTime {
            set
            {
                _departureTime = value;
                _departureTimeMinute = StringUtil.ChangeTimeToMinute(value);
                _departureTimeHourMinute = DateUtil.ConvertTimeTextFormat(value);
            }
        }

        /// <summary>
        /// 出発時刻
        /// </summary>
        /// <returns></returns>
        public string GetDepartureTime()
        {
            return _departureTime;
        }

        /// <summary>
        /// 出発時刻秒取得
        /// </summary>
        /// <returns></returns>
        public int GetDepartureTimeSecond()
        {
            // Same parsing as GetArrivalTimeSecond, applied to the departure text.
            var timeList = _departureTime.Split(':').ToList();

            if (timeList.Count != 3) return 0;

            int tmp;
            if (int.TryParse(timeList[2], out tmp))
            {
                return tmp;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 出発時刻(分単位)
        /// </summary>
        /// <returns></returns>
        public int GetDepartureTimeMinute()
        {
            return _departureTimeMinute;
        }

        /// <summary>
        /// 出発時刻(時間+分)
        /// </summary>
        /// <returns></returns>
        public int GetDepartureTimeHourMinute()
        {
            return _departureTimeHourMinute;
        }

        /// <summary>
        /// 標柱ID
        /// </summary>
        public string StopId { get; set; }

        /// <summary>
        /// 停車順
        /// </summary>
        public int StopSequence { get; set; }

        /// <summary>
        /// 停留所行先
        /// </summary>
        public string StopHeadsign { get; set; }

        /// <summary>
        /// 乗車条件
        /// </summary>
        public int PickupType { get; set; }

        /// <summary>
        /// 降車条件
        /// </summary>
        public int DropOffType { get; set; }

        /// <summary>
        /// 走行距離
        /// </summary>
        public int ShapeDistTravel { get; set; }

        /// <summary>
        /// 行番号
        /// (Error or Warning情報で使用するためのメンバ)
        /// </summary>
        public int RowNo { get; set; }

        /// <summary>
        /// 必須ヘッダーリスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_COLUMNS
            = Array.AsReadOnly(new string[] { "trip_id", "arrival_time", "departure_time", "stop_id", "stop_sequence" });

        /// <summary>
        /// 空欄不可列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS
            = Array.AsReadOnly(new string[] { "trip_id", "arrival_time", "departure_time", "stop_id", "stop_sequence" });

        /// <summary>
        /// オプションヘッダーリスト
        /// </summary>
        public static List<string> optionaldHeaders = new List<string> {
                                                        "stop_headsign"
                                                        , "pickup_type"
                                                        , "drop_off_type"
                                                        , "shape_dist_traveled"
                                                        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StopTime()
        {
            // Time text starts as "" while the cached minute values stay 0 until a setter runs;
            // PickupType and DropOffType default to 0, which neither GetDemandTrip nor
            // GetNoBoardingTrip flags.
            TripId = "";
            _arrivalTime = "";
            _departureTime = "";
            StopId = "";
            StopHeadsign = "";
        }
    }
}
