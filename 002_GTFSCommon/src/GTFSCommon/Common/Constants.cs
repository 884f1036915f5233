using System.Drawing;

namespace GTFSCommon.Common
{
    /// <summary>
    /// Shared constants. The Excel colours are static fields rather than const because
    /// System.Drawing.Color is a struct, and C# allows const only for numeric types, bool, char,
    /// strings, enums and null references.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// 区切り文字列
        /// </summary>
        public const string SPLIT_STRING = "###";

        /// <summary>
        /// 代表運賃
        /// </summary>
        public const string EMPTY_FARE = "9999";

        /// <summary>
        /// チェック先端で出力時は、日時などのデータ分を縦方向に追加で
        /// ずらす。
        /// </summary>
        public const int ADJUST_LINE_COUNT = 2;

        /// <summary>
        /// バスマップで使用する路線のデフォルトの色
        /// </summary>
        public const string DEFAULT_LINE_COLOR = "94:160:189";

        #region "Excel出力用カラーコード"
        /// <summary>
        /// 通常データの新規作成時のカラー
        /// </summary>
        /// <returns>LightYellow</returns>
        public static Color COLOR_INDEX_NEW = Color.FromArgb(255, 255, 153);

        /// <summary>
        /// 通常データの変更時のカラー
        /// </summary>
        public static Color COLOR_INDEX_UPDATE = Color.FromArgb(153, 204, 255);

        /// <summary>
        /// 通常データの削除時のカラー
        /// </summary>
        public static Color COLOR_INDEX_DELETE = Color.FromArgb(128, 128, 128);


        /// <summary>
        /// Errorの重大度に応じた色
        /// </summary>
        public static Color COLOR_INDEX_ERROR = Color.LightPink;
        #endregion

    }
}
