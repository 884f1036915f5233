/*
 * Reads an OfficeOpenXml cell as text: an empty cell gives an empty string, a General-formatted
 * cell its raw value, and any other format the Text the cell displays.
 */
using OfficeOpenXml;

namespace GTFSCommon.Util
{
    public class ExcelUtil
    {
        /// <summary>
        /// ExcelRangeの値を取得する
        /// </summary>
        /// <param name="range">Excelのセル</param>
        /// <returns>引数のセルの値</returns>
        public static string GetValue(ExcelRange range)
        {
            if (range.Value == null)
            {
                return "";
            }

            string format = range.Style.Numberformat.Format;
            if (format == "General")
            {
                return range.Value.ToString();
            }
            else
            {
                return range.Text;
            }
        }
    }
}
