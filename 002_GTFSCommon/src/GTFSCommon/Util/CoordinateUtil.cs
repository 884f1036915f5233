/*
 * Coordinate helpers: an ellipsoid-based distance between two longitude/latitude points,
 * conversion of integer coordinates through the MpgTransform Tky2Jgd instance, and conversions
 * between decimal degrees, milliseconds of arc and degree-minute-second arrays. The static methods
 * stand alone. The instance DegreeToDms splits degrees into milliseconds of arc, converts them
 * with Tky2Jgd.ToTky and rounds to hundredths of a second. The jisKen field maps Japanese
 * prefecture names to code strings 1 to 47, with その他 mapped to 0.
 */
using GTFSCommon.Entity;
using System;

using System.Drawing;
using System.Collections.Generic;

namespace GTFSCommon.Util
{
    public class CoordinateUtil
    {
        public static double GetDistance(double lonA, double latA, double lonB, double latB)
        {
            // Longitude precedes latitude in each argument pair. a1e2 is a times (1 minus e2)
            // precomputed, and the result is in the length unit of a.
            double a = 6378137;
            double e2 = 0.00669438002301188;
            double a1e2 = 6335439.32708317;

            double radLatA = Deg2rad(latA);
            double radLonA = Deg2rad(lonA);
            double radLatB = Deg2rad(latB);
            double radLonB = Deg2rad(lonB);

            double radLatDiff = radLatA - radLatB;
            double radLatAvg = (radLatA + radLatB) / 2.0;
            double radLonDiff = radLonA - radLonB;

            double sinLat = Math.Sin(radLatAvg);
            double W2 = 1.0 - e2 * (sinLat * sinLat);
            // M and N are the meridian and prime-vertical curvature radii at the mean latitude.
            // The latitude difference is scaled by M and the longitude difference by N times the
            // cosine of the mean latitude, and the two are combined as legs of a right triangle.
            double M = a1e2 / (Math.Sqrt(W2) * W2);
            double N = a / Math.Sqrt(W2);

            double t1 = M * radLatDiff;
            double t2 = N * Math.Cos(radLatAvg) * radLonDiff;
            double distance = Math.Sqrt((t1 * t1) + (t2 * t2));

            return distance;
        }

        private static double Deg2rad(double deg)
        {
            return (deg * Math.PI / 180);
        }

        public static System.Drawing.Point ToJapanGeodesy(Int32 lon, Int32 lat)
        {
            MpgCommon.PointLL pll = new MpgCommon.PointLL(lon, lat);
            // A 0,0 point is returned as is without calling the library.
            if (lon == 0 && lat == 0)
            {
                return (System.Drawing.Point)pll;
            }

            // A null instance is reported as an error asking to check that Mpg.lic is placed
            // beside the tool.
            MpgTransform.Tky2Jgd tky2jgd = MpgTransform.Tky2Jgd.GetInstance("latest");
            if (tky2jgd == null)
                throw new Exception("シリアル番号が不正です。Mpg.licが本ツールと同じ場所に配置されている事を確認してください。");

            try
            {
                // Any conversion failure is rethrown with the library's message appended.
                pll = tky2jgd.ToTky(pll);
            }
            catch (Exception ex)
            {
                throw new Exception("緯度経度の変換に失敗しました。開発者にお問い合わせください。" + Environment.NewLine + ex.Message);
            }

            return (System.Drawing.Point)pll;
        }

        /// <summary>
        /// 度をミリ秒に変換する
        /// </summary>
        /// <param name="degree"></param>
        public static int DegreeToMillisecond(double degree)
        {
            // One degree is 3,600,000 milliseconds, so 35.5 gives 127,800,000; Math.Round rounds
            // exact halves to even, and the Int32 result only holds about plus or minus 596
            // degrees.
            return (Int32)Math.Round(degree * 3600 * 1000);
        }

        /// <summary>
        /// ミリ秒を度に変換する
        /// </summary>
        /// <param name="millisecond"></param>
        public static double MillisecondToDegree(int millisecond)
        {
            double degree = millisecond;
            // Rounded to six decimals, so 127,800,001 gives 35.5 rather than 35.50000028.
            return Math.Round(degree / (3600 * 1000), 6);
        }

        /// <summary>
        /// 度から度分秒に変換
        /// </summary>
        /// <param name="coordinate">座標</param>
        public static int[] DegreeToDms(double coordinate)
        {
            // Zero returns an empty array, not four zeros, so callers must check the length before
            // indexing.
            if (coordinate == 0)
            {
                return new int[] { };
            }

            int d = (int)Math.Floor(coordinate);
            int m;
            int s;

            double m1 = ((coordinate % 1) * 60);
            m = (int)Math.Floor(m1);
            // The fourth element is hundredths of a second. For 35.51 the floating-point seconds
            // land within a hair of 36; either way the result is [35, 30, 36, 0], with the carry
            // below absorbing a 99.99 that rounds to 100.
            double s1 = (((coordinate % 1) - m / 60.0) * 3600);
            s = (int)Math.Floor(s1);
            double a = s1 % 1;
            int millS = (int)Math.Round(a * 100);
            // Rounding can reach 100 hundredths; carrying into seconds, minutes and degrees keeps
            // each field in range.
            if (millS == 100)
            {
                millS = 0;
                s = s + 1;
                if (s == 60)
                {
                    s = 0;
                    m = m + 1;
                    if (m == 60)
                    {
                        m = 0;
                        d = d + 1;
                    }
                }
            }

            int[] dms = { d, m, s, millS };
            return dms;
        }

        public void DegreeToDms(double targetLon, double targetLat, ref int[] dmsLon, ref int[] dmsLat)
        {
            // Truncation toward zero splits each coordinate into degrees, minutes, seconds and
            // thousandths of a second.
            int latDeg = (int)(targetLat);           //目的地緯度/度
            double latMin = (targetLat - latDeg) * 60;      //目的地緯度/分
            int latM = (int)(latMin);                //目的地緯度/分
            double latSec = (latMin - latM) * 60;      //目的地緯度/秒
            int latS = (int)(latSec);                //目的地緯度/秒
            double latI = (latSec - latS) * 1000;      //目的地緯度/秒・小数以下
            int latMilli = (int)Math.Round(latI);      //目的地緯度/秒・小数以下

            int lonDeg = (int)(targetLon);           //目的地経度/度
            double lonMin = (targetLon - lonDeg) * 60;      //目的地経度/分
            int lonM = (int)(lonMin);                //目的地経度/分
            double lonSec = (lonMin - lonM) * 60;      //目的地経度/秒
            int lonS = (int)(lonSec);                //目的地経度/秒
            double lonI = (lonSec - lonS) * 1000;      //目的地経度/秒・小数以下
            int lonMilli = (int)Math.Round(lonI);      //目的地経度/秒・小数以下

            //元データの座標
            int latHenkan = ((latDeg * 3600000) + (latM * 60000) + (latS * 1000) + latMilli);
            // The parts are recombined into milliseconds of arc for PointLL; 35.5 degrees gives
            // 127,800,000.
            int lonHenkan = ((lonDeg * 3600000) + (lonM * 60000) + (lonS * 1000) + lonMilli);

            // 経緯度を度分秒に変換
            MpgTransform.Tky2Jgd tky2jgd = MpgTransform.Tky2Jgd.GetInstance("latest");
            // This check runs before the positive-value guard, so a null instance throws even for
            // points the guard below skips.
            if (tky2jgd == null) throw new Exception("シリアル番号が不正です。Mpg.licが本ツールと同じ場所に配置されている事を確認してください。");

            // 0,0 で変換はエラーになるので、それだけは回避
            if (latHenkan > 0 && lonHenkan > 0)
            {
                //経度変換
                MpgCommon.PointLL p = new MpgCommon.PointLL(lonHenkan, latHenkan);
                // Only points with both values positive are converted; others keep the split
                // above. Integer division then splits the converted millisecond values back into
                // degree, minute, second and millisecond parts.
                p = tky2jgd.ToTky(p);
                latDeg = p.Y / (3600000);
                latM = (p.Y - (latDeg * 3600000)) / 60000;
                latS = (p.Y - (latDeg * 3600000) - (latM * 60000)) / 1000;
                latMilli = (p.Y - (latDeg * 3600000) - (latM * 60000) - (latS * 1000));

                lonDeg = p.X / (3600000);    //地図上の座標の[度に変換]
                lonM = (p.X - (lonDeg * 3600000)) / 60000; //地図上の座標の[度→分に変換]
                lonS = (p.X - (lonDeg * 3600000) - (lonM * 60000)) / 1000;  //地図上の座標の[分→秒に変換]
                lonMilli = (p.X - (lonDeg * 3600000) - (lonM * 60000) - (lonS * 1000)); //地図上の座標の[秒→ミリ秒に変換]
            }

            //四捨五入
            int oneColumn;
            // Milliseconds are rounded half up to hundredths of a second: 125 becomes 13, and 995
            // becomes 100, which carries into seconds and beyond.
            oneColumn = latMilli % 10;  //1桁目を取得

            latMilli = latMilli / 10;  //10ミリ秒刻みに変換
            if (oneColumn > 4)
            {
                latMilli = latMilli + 1;  //小数点1桁を繰り上げ
            }
            if (latMilli == 100)
            {
                latMilli = 0;
                latS = latS + 1;
                if (latS == 60)
                {
                    latS = 0;
                    latM = latM + 1;
                    if (latM == 60)
                    {
                        latM = 0;
                        latDeg = latDeg + 1;
                    }
                }
            }

            oneColumn = lonMilli % 10;  //1桁目を取得

            lonMilli = lonMilli / 10;  //10ミリ秒刻みに変換
            if (oneColumn > 4)
            {
                lonMilli = lonMilli + 1;  //小数点1桁を繰り上げ
            }
            if (lonMilli == 100)
            {
                lonMilli = 0;
                lonS = lonS + 1;
                if (lonS == 60)
                {
                    lonS = 0;
                    lonM = lonM + 1;
                    if (lonM == 60)
                    {
                        lonM = 0;
                        lonDeg = lonDeg + 1;
                    }
                }
            }

            //変換して取得した度分秒
            dmsLat = new int[] { latDeg, latM, latS, latMilli };
            // Both ref arguments are replaced by new arrays of degrees, minutes, seconds and
            // hundredths; their incoming contents are never read.
            dmsLon = new int[] { lonDeg, lonM, lonS, lonMilli };
        }

        #region フィールド
        /// <summary>
        /// 停留所データの県コードと対応した文字
        /// </summary>
        public Dictionary<string, string> jisKen = new Dictionary<string, string>()
            {
                {"北海道","1"},
                {"青森県","2"},
                {"岩手県","3"},
                {"宮城県","4"},
                {"秋田県","5"},
                {"山形県","6"},
                {"福島県","7"},
                {"茨城県","8"},
                {"栃木県","9"},
                {"群馬県","10"},
                {"埼玉県","11"},
                {"千葉県","12"},
                {"東京都","13"},
                {"神奈川県","14"},
                {"新潟県","15"},
                {"富山県","16"},
                {"石川県","17"},
                {"福井県","18"},
                {"山梨県","19"},
                {"長野県","20"},
                {"岐阜県","21"},
                {"静岡県","22"},
                {"愛知県","23"},
                {"三重県","24"},
                {"滋賀県","25"},
                {"京都府","26"},
                {"大阪府","27"},
                {"兵庫県","28"},
                {"奈良県","29"},
                {"和歌山県","30"},
                {"鳥取県","31"},
                {"島根県","32"},
                {"岡山県","33"},
                {"広島県","34"},
                {"山口県","35"},
                {"徳島県","36"},
                {"香川県","37"},
                {"愛媛県","38"},
                {"高知県","39"},
                {"福岡県","40"},
                {"佐賀県","41"},
                {"長崎県","42"},
                {"熊本県","43"},
                {"大分県","44"},
                {"宮崎県","45"},
                {"鹿児島県","46"},
                {"沖縄県","47"},
                {"その他","0"}
            };
        #endregion
    }
}
