/*
 * Enumerations shared across the common library cover flags, fare kinds, check error severity and
 * category, fare note outcomes, fare matching conditions, stop ID display modes, check output
 * destinations and change kinds. Every member has an explicitly assigned value, so inserting or
 * reordering members never shifts existing numbers, and an integer cast to one of these types
 * keeps its meaning.
 */
namespace GTFSCommon.Common
{
    /// <summary>
    /// No member has the value 0, so a default or unassigned ExceptionFlag holds a number that
    /// matches neither YES nor NO.
    /// </summary>
    public enum ExceptionFlag
    {
        YES = 1,
        NO = 2
    }

    /// <summary>
    /// OFF is 0, so a field of this type that is never assigned reads as OFF.
    /// </summary>
    public enum CalendarFlag
    {
        ON = 1,
        OFF = 0
    }

    public enum FareType
    {
        Fare = 1,
        /// <summary>
        /// The numbers do not follow the digits in the names: Pass3 is 3 but Pass6 is 4.
        /// </summary>
        Pass1 = 2,
        Pass3 = 3,
        Pass6 = 4
    }

    /// <summary>
    /// エラー種別
    /// </summary>
    public enum  ErrorType
    {
        エラー = 0,
        警告 = 1
    }

    /// <summary>
    /// エラー分類
    /// </summary>
    public enum CategoryType
    { 
        不足ファイル = 0,
        エンコード不正 = 1,
        必須列不足 = 2,
        値が空欄 = 3,
        列数不正 = 4,
        値の重複 = 5,
        値不正 = 6,
        時刻逆転 = 7,
        整合性不正 = 8,
        運賃差異 = 9,
        運賃欠落 = 10,
        ダイヤ重複 = 11,
        その他のエラー =12
    }

    /// <summary>
    /// 運賃備考タイプ
    /// </summary>
    public enum FareCommentType
    {
        未確定 = 0,
        正常 = 1,
        運賃欠落 = 2,
        運賃欠落_同一発着 = 3,
        複数運賃あり判別不能 = 4,
        同じ発着の運賃を採用 = 5,
        発着反転し運賃を採用 = 6,
        発着反転し同じ発着の運賃を採用 = 7,
        ポールコードを除去し一致した運賃を採用 = 8,
        ポールコードを除去し発着反転し一致した運賃を採用 = 9,
        /// <summary>
        /// Values 12 to 16 follow the same order as 5 to 9 with the 乗車または降車禁止_ prefix, each 7
        /// higher, so 5 pairs with 12 and 9 with 16.
        /// </summary>
        乗車または降車禁止 = 10,
        乗車または降車禁止_運賃あり = 11,
        乗車または降車禁止_同じ発着の運賃を採用 = 12,
        乗車または降車禁止_発着反転し運賃を採用 = 13,
        乗車または降車禁止_発着反転し同じ発着の運賃を採用 = 14,
        乗車または降車禁止_ポールコードを除去し一致した運賃を採用 = 15,
        乗車または降車禁止_ポールコードを除去し発着反転し一致した運賃を採用 = 16
    }

    /// <summary>
    /// 運賃条件タイプ
    /// </summary>
    public enum FareConditionType
    {
        路線IDと発着 = 1,
        発着 = 2,
        路線ID = 3,
    }

    /// <summary>
    /// 標柱IDの使用方法
    /// </summary>
    public enum StopIdMode
    {
        /// <summary>
        /// そのまま使用する
        /// </summary>
        加工しない = 0,
        /// <summary>
        /// 加工しない(標柱IDをそのまま使用する)の別名
        /// </summary>
        PREFIX_CODE = 0,
        /// <summary>
        /// 短縮IDを使用して表示する
        /// </summary>
        /// <remarks>NO~にし、停留所IDを表示する</remarks>
        短縮IDに置換 = 1,
        /// <summary>
        ///標柱IDと分割して表示する
        /// </summary>
        /// <remarks>表記を「{0}({1})」とする</remarks>
        標柱IDと分割 = 2,

        /// <summary>
        /// 特定文字を置換して表示する
        /// </summary>
        特定文字を置換 = 3,

    }

    /// <summary>
    /// チェック結果出力先
    /// </summary>
    public enum CheckOutputTarget
    {
        /// <summary>
        /// チェック君先端
        /// </summary>
        CheckerWeb = 1,

        /// <summary>
        /// GTFS-Tool
        /// </summary>
        GTFSTool = 2,

        /// <summary>
        /// チェック君実行ファイル
        /// </summary>
        CheckerExe = 3,
    }

    /// <summary>
    ///  変更区分
    /// </summary>
    public enum ChangeType
    {
        変更なし = 0,
        追加 = 1,
        更新 = 2,
        削除 = 3
    }

}
