/*
 * Holds the column headings of the route correspondence table as constants. Being const, each
 * value is compiled into the code that uses it, so a changed heading reaches other assemblies only
 * after they are rebuilt.
 */
namespace GTFSCommon.Util
{
    /// <summary>
    /// 路線対応表の列見出し
    /// </summary>
    public class ExcelRowDataUtil
    {
        public const string HEADER_CORP_CODE_OLD = "会社コード";
        public const string HEADER_CORP_LINE_CODE = "路線コード";
        public const string HEADER_CORP_LINE_NAME_OLD = "路線名";
        public const string HEADER_CORP_LINE_DIRECTION_OLD = "向";
        /// <summary>
        /// Headings with the 事_ prefix pair with unprefixed ones above, e.g. 事_会社コード with 会社コード.
        /// </summary>
        public const string HEADER_CORP_CODE_RECEIVED = "事_会社コード";
        public const string HEADER_CORP_NAME_RECEIVED = "事_会社名";
        public const string HEADER_CORP_LINE_CODE_RECEIVED = "事_系統コード";
        public const string HEADER_CORP_LINE_NAME_RECEIVED = "事_系統名";
        /// <summary>
        /// Here and below, each *_RECEIVED_OLD value is its *_RECEIVED value with 元 appended, so
        /// renaming one heading of a pair means checking the other.
        /// </summary>
        public const string HEADER_CORP_LINE_NAME_RECEIVED_OLD = "事_系統名元";
        public const string HEADER_CORP_LINE_DIRECTION_RECEIVED = "事_向";
        public const string HEADER_BUS_STOP_PATTERN_CODE_RECEIVED = "停車パターン(停留所コード)";
        public const string HEADER_BUS_STOP_PATTERN_CODE_RECEIVED_OLD = "停車パターン(停留所コード)元";
        public const string HEADER_BUS_STOP_PATTERN_NAME_RECEIVED = "停車パターン";
        public const string HEADER_BUS_STOP_PATTERN_NAME_RECEIVED_OLD = "停車パターン元";
        public const string HEADER_BUS_STOP_PATTERN_POLE_RECEIVED = "停車パターン(ポールコード)";
        public const string HEADER_BUS_STOP_PATTERN_POLE_RECEIVED_OLD = "停車パターン(ポールコード)元";
        public const string HEADER_BUS_FLAG2 = "深夜";
        public const string HEADER_LINE_COLOR = "路線色";
        public const string HEADER_DELETE_FLAG = "廃止";
        public const string HEADER_USELESS_FLAG = "不要";
        public const string HEADER_DELETE_FLAG2 = "削除";
        public const string HEADER_UPDATE_DATE = "更新日";
        public const string HEADER_NOTE1 = "備考1";
        public const string HEADER_NOTE2 = "備考2";
    }
}
