// Stand-in for MpgTransform.Tky2Jgd (a licensed datum converter that can't be had). GetInstance is its
// licence check (a valid serial in Mpg.lic): this stand-in has no licence, so it always refuses (null).
// ToTky converts JGD2000 to the Tokyo datum for real: GRS80 -> ECEF -> three-parameter shift -> Bessel.
using System;
using MpgCommon;

namespace MpgTransform
{
    /// <summary>
    /// 測地系変換(世界測地系⇔日本測地系)
    /// </summary>
    public class Tky2Jgd
    {
        // 日本測地系→世界測地系の平行移動量(m)
        private const double DX = -146.414;
        private const double DY = 507.337;
        private const double DZ = 680.507;

        private Tky2Jgd()
        {
        }

        /// <summary>
        /// ライセンスを確認してインスタンスを取得する。ライセンスが無いため常にnull
        /// </summary>
        public static Tky2Jgd GetInstance(string version)
        {
            return null;
        }

        /// <summary>
        /// 世界測地系(JGD2000)の経緯度(ミリ秒)を日本測地系に変換する
        /// </summary>
        public PointLL ToTky(PointLL point)
        {
            double lat = point.Y / 3600000.0 * Math.PI / 180;
            double lon = point.X / 3600000.0 * Math.PI / 180;
            double[] xyz = ToXyz(lat, lon, 6378137.0, 1 / 298.257222101);
            double[] latLon = ToLatLon(xyz[0] - DX, xyz[1] - DY, xyz[2] - DZ, 6377397.155, 1 / 299.152813);
            return new PointLL((int)Math.Round(latLon[1] * 180 / Math.PI * 3600000), (int)Math.Round(latLon[0] * 180 / Math.PI * 3600000));
        }

        private static double[] ToXyz(double lat, double lon, double a, double f)
        {
            double e2 = f * (2 - f);
            double n = a / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
            return new double[] { n * Math.Cos(lat) * Math.Cos(lon), n * Math.Cos(lat) * Math.Sin(lon), n * (1 - e2) * Math.Sin(lat) };
        }

        private static double[] ToLatLon(double x, double y, double z, double a, double f)
        {
            double e2 = f * (2 - f);
            double p = Math.Sqrt(x * x + y * y);
            double lat = Math.Atan2(z, p * (1 - e2));
            for (int i = 0; i < 10; i++)
            {
                double n = a / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
                lat = Math.Atan2(z + e2 * n * Math.Sin(lat), p);
            }
            return new double[] { lat, Math.Atan2(y, x) };
        }
    }
}
