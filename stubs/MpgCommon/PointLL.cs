// Stand-in for MpgCommon (a licensed coordinate library that can't be had): only the members that
// GTFSCommon.Util.CoordinateUtil calls. A point in milliseconds of arc.
namespace MpgCommon
{
    /// <summary>
    /// 経緯度(ミリ秒)の点
    /// </summary>
    public class PointLL
    {
        /// <summary>経度(ミリ秒)</summary>
        public int X { get; set; }

        /// <summary>緯度(ミリ秒)</summary>
        public int Y { get; set; }

        public PointLL(int lon, int lat)
        {
            X = lon;
            Y = lat;
        }

        public static explicit operator System.Drawing.Point(PointLL point)
        {
            return new System.Drawing.Point(point.X, point.Y);
        }
    }
}
