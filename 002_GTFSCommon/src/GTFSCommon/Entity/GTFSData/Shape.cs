/*
 * Describes one point of a shape: required, non-empty columns for ID, latitude, longitude and
 * sequence, shape_dist_traveled as an optional header, and typed properties for each.
 */
using GTFSCommon.Common;
using GTFSCommon.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GTFSCommon.Entity.GTFSData
{
    public class Shape
    {
        /// <summary>
        /// 必須列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_COLUMNS
            = Array.AsReadOnly(new string[] { "shape_id", "shape_pt_lat", "shape_pt_lon", "shape_pt_sequence" });

        /// <summary>
        /// 空欄不可列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS
            = Array.AsReadOnly(new string[] { "shape_id", "shape_pt_lat", "shape_pt_lon", "shape_pt_sequence" });


        /// <summary>
        /// オプションヘッダーリスト
        /// </summary>
        public static List<string> optionaldHeaders = new List<string> { "shape_dist_traveled" };


        public string Id { get; set; }
        public double Lat { get; set; }
        public  double Lon { get; set; }
        public  int Sequence  { get; set; }
        public  double ShapeDistTraveled { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Shape()
        {
            Id = "";
            // Each numeric field starts at -1 instead of 0, and ShapeDistTraveled, backed by an
            // optional column, keeps -1 unless something assigns it.
            Lat = -1;
            Lon = -1;
            Sequence = -1;
            ShapeDistTraveled = -1;
        }

    }
}
