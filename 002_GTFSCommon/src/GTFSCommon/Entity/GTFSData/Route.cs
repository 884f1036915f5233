using System.Collections.Generic;
using System.Linq;

namespace GTFSCommon.Entity.GTFSData
{
    /// <summary>
    /// routesファイルを表すクラスです
    /// </summary>
    public class Route
    {
        public string Id { get; set; }
        public string ShortName { get; set; }
        public string LongName { get; set; }
        public string Color { get; set; }

        /// <summary>
        /// ShortNameとLongNameをセットして返す処理
        /// </summary>
        /// <returns></returns>
        public string GetFullName()
        {
            List<string> tmpStrs = new List<string>();

            if (ShortName != "")
            {
                tmpStrs.Add(ShortName);
            }

            if (LongName != "")
            {
                tmpStrs.Add(LongName);
            }

            return string.Join("_", tmpStrs);
        }
    }
}
