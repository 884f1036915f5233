/*
 * Holds one stops.txt row: IDs, name, zone, location type, parent and platform, plus the split
 * stop, pole and zone IDs and the replaced stop ID that StopIdMode.標柱IDと分割 and StopIdMode.特定文字を置換
 * read elsewhere. Latitude and longitude are set together through SetLatLon, which always keeps
 * the raw text. Only when the Stop was built for CheckOutputTarget.GTFSTool and both coordinates
 * parse and lie inside the fixed bounding box does it also derive 1/256-second and
 * degree-minute-second values through CoordinateUtil. ReplaceStopId fills ReplacedStopId from Id
 * and turns argument errors into messages for the user.
 */
using GTFSCommon.Common;
using GTFSCommon.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GTFSCommon.Entity.GTFSData
{
    public partial class Stop
    {
        /// <summary>
        /// Fixed at construction; decides whether SetLatLon derives the converted coordinates at
        /// all.
        /// </summary>
        private CheckOutputTarget _mode;

        /// <summary>
        /// 経度(東端)
        /// </summary>
        /// <remarks>AIシステムのデータ最東端</remarks>
        private const double LON_EAST_END = 153.59d;

        /// <summary>
        /// 経度(西端)
        /// </summary>
        /// <remarks>AIシステムのデータ最西端</remarks>
        private const double LON_WEST_END = 122.56d;

        /// <summary>
        /// 緯度(北端)
        /// </summary>
        /// <remarks>AIシステムのデータ最北端</remarks>
        private const double LAT_NORTH_END = 45.33d;

        /// <summary>
        /// 緯度(南端)
        /// </summary>
        /// <remarks>AIシステムのデータ最南端</remarks>
        private const double LAT_SOUTH_END = 20.25d;


        /// <summary>
        /// Raw coordinate text and the values derived from it; only SetLatLon writes them, so the
        /// derived values always come from the last text it received or keep earlier values when
        /// that text was out of bounds.
        /// </summary>
        private string _lat;
        private string _lon;
        private long _latJapan256;
        private long _lonJapan256;
        private int[] _latJapanDms;
        private int[] _lonJapanDms;

        /// <summary>
        /// 停留所ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 緯度
        /// </summary>
        public string Lat { get { return (_lat); } }
        /// <summary>
        /// 経度
        /// </summary>
        public string Lon { get { return (_lon); } }
        /// <summary>
        /// 緯度(1/256秒)
        /// </summary>
        public long LatJapan256 { get { return (_latJapan256); } }
        /// <summary>
        /// 経度(1/256秒)
        /// </summary>
        public long LonJapan256 { get { return (_lonJapan256); } }
        /// <summary>
        /// 緯度(度分秒)
        /// </summary>
        public int[] LatJapanDms { get { return (_latJapanDms); } }
        /// <summary>
        /// 経度(度分秒)
        /// </summary>
        public int[] LonJapanDms { get { return (_lonJapanDms); } }
        /// <summary>
        /// 制御ゾーンID
        /// </summary>
        public string ZoneId { get; set; }
        /// <summary>
        /// 停留場地点区分
        /// </summary>
        public string LocationType { get; set; }
        /// <summary>
        /// 親停留所ID
        /// </summary>
        public string ParentStation { get; set; }
        /// <summary>
        /// 分割停留所ID
        /// </summary>
        public string SeparatedStopId { get; set; }
        /// <summary>
        /// 分割ポールID
        /// </summary>
        public string SeparatedPoleId { get; set; }
        /// <summary>
        /// 分割制御ゾーンID
        /// </summary>
        public string SeparatedZoneId { get; set; }
        /// <summary>
        /// 変換後標柱ID
        /// </summary>
        public string ReplacedStopId { get; set; }
        /// <summary>
        /// PLATFORM情報
        /// </summary>
        public string PlatformCode { get; set; }

        /// <summary>
        /// 緯度/経度を設定
        /// </summary>
        /// <param name="lat">緯度</param>
        /// <param name="lon">経度</param>
        public void SetLatLon(string lat, string lon)
        {
            // The raw text is stored first, so Lat and Lon reflect the input even when no
            // conversion follows.
            _lat = lat;
            _lon = lon;

            double latValue = 0;
            double lonValue = 0;
            // Conversion needs both values to parse and the mode to be GTFSTool; in every other
            // case the else branch resets the derived values to zero.
            if (double.TryParse(lat, out latValue) && double.TryParse(lon, out lonValue)
                && _mode == CheckOutputTarget.GTFSTool)
            {
                // A coordinate outside the bounding box returns early without touching the derived
                // fields, so they keep their previous values, which on a new Stop are 0 and null
                // arrays. Example: latitude 50.0 exceeds LAT_NORTH_END (45.33) and returns here.
                if (latValue > LAT_NORTH_END || latValue < LAT_SOUTH_END)
                    return;

                if (lonValue > LON_EAST_END || lonValue < LON_WEST_END)
                    return;

                // Degrees are converted to milliseconds of arc and passed with longitude first;
                // the result's Y is stored as latitude and X as longitude.
                var point = CoordinateUtil.ToJapanGeodesy(
                    CoordinateUtil.DegreeToMillisecond(lonValue),
                    CoordinateUtil.DegreeToMillisecond(latValue));

                _latJapan256 = point.Y;
                _lonJapan256 = point.X;

                // The converted point is turned back into degrees and then split into
                // degree-minute-second parts.
                _latJapanDms = CoordinateUtil.DegreeToDms(
                    CoordinateUtil.MillisecondToDegree(point.Y));


                _lonJapanDms = CoordinateUtil.DegreeToDms(
                    CoordinateUtil.MillisecondToDegree(point.X));
            }
            else
            {
                _latJapan256 = 0;
                _lonJapan256 = 0;
                // Four-element zero arrays let callers read the parts without a null check when no
                // conversion took place.
                _latJapanDms = new int[4];
                _lonJapanDms = new int[4];
            }
        }

        /// <summary>
        /// 標柱IDを置換する
        /// </summary>
        /// <param name="before">置換前</param>
        /// <param name="after">置換後</param>
        public void ReplaceStopId(string before, string after)
        {
            // string.Replace throws ArgumentNullException for a null before and ArgumentException
            // for an empty before; both are rethrown as Exception with a user message and the
            // original as inner exception. The null catch has to come first because
            // ArgumentNullException derives from ArgumentException. A null Id raises
            // NullReferenceException, which is not caught here.
            try
            {
                this.ReplacedStopId = this.Id.Replace(before, after);
            }
            catch (ArgumentNullException aEx)
            {
                throw new Exception("パラメータにNullが指定されています。\n開発者にお問い合わせください。\n" + aEx.Message, aEx);
            }
            catch (ArgumentException aEx)
            {
                throw new Exception("不正なパラメータが指定されています。\n開発者にお問い合わせください。\n" + aEx.Message, aEx);
            }
        }

        /// <summary>
        /// 必須列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_COLUMNS
            = Array.AsReadOnly(new string[] { "stop_id", "stop_name", "stop_lat", "stop_lon" });

        /// <summary>
        /// 空欄不可列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS
            = Array.AsReadOnly(new string[] { "stop_id", "stop_name", "stop_lat", "stop_lon" });

        /// <summary>
        /// オプションカラムリスト
        /// </summary>
        public static List<string> optionaldHeaders = new List<string> { "stop_code"
                                                        , "stop_desc"
                                                        , "zone_id"
                                                        , "stop_url"
                                                        , "location_type"
                                                        , "parent_station"
                                                        , "stop_timezone"
                                                        , "wheelchair_boarding"
                                                        , "platform_code"};

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mode">チェック結果出力先</param>
        public Stop(CheckOutputTarget mode)
        {
            // Every string starts as "", while the derived coordinates keep their defaults of 0
            // and null until SetLatLon runs.
            _lat = "";
            _lon = "";

            Id = "";
            Name = "";
            ZoneId = "";
            LocationType = "";
            ParentStation = "";
            SeparatedStopId = "";
            SeparatedPoleId = "";
            SeparatedZoneId = "";
            ReplacedStopId = "";
            PlatformCode = "";
            _mode = mode;

        }
    }
}
