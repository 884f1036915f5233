/*
 * Holds one row of a service-date table: the service code, weekday text and flag, note number, a
 * start and end date, a free-form date detail, a delete flag and a change marker. A copy
 * constructor duplicates a row field by field. ExistsUnkobi tells whether the row carries any
 * service information.
 */
using GTFSCommon.Common;


namespace GTFSCommon.Entity
{
    /// <summary>
    /// 日付表（要素）
    /// </summary>
    public class DateTable
    {
        /// <summary>曜日種別コード</summary>
        public string ServiceId { get; set; }

        /// <summary>曜日</summary>
        public string Week { get; set; }

        /// <summary>注記</summary>
        public string NoteNo { get; set; }

        /// <summary>曜日フラグ</summary>
        public string WeekFlg { get; set; }

        /// <summary>日付（単体）</summary>
        public int StartDate { get; set; }
        /// <summary>
        /// Neither constructor sets EndDate or StartDate, so both stay 0 in a new row.
        /// </summary>
        public int EndDate { get; set; }
        /// <summary>
        /// Defaults to false in a new row. ExistsUnkobi does not consult it.
        /// </summary>
        public bool IsDateDetail { get; set; }

        /// <summary>運行日詳細</summary>
        public string DateDetail { get; set; }

        /// <summary>削除フラグ</summary>
        public string Delete { get; set; }

        /// <summary>備考</summary>
        public string Note { get; set; }

        public ChangeType DateTableChangeType { get; set; }

        public DateTable()
        {
            // 初期化
            this.ServiceId = "";        // 曜日種別コード
            this.Week = "";        // 曜日
            this.NoteNo = "";        // 注記
            this.WeekFlg = "";        // 曜日フラグ
            this.DateDetail = "";        // 運行日詳細
            // Delete starts as the string "0", not empty, unlike the other text fields.
            this.Delete = "0";        // 削除フラグ
            this.Note = "";        // 備考
            this.DateTableChangeType = ChangeType.変更なし;        // 運行日表の変更区分
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="dateTable">コピー元</param>
        public DateTable(DateTable dateTable)
        {
            // データの代入            
            this.ServiceId = dateTable.ServiceId.ToString();        // 曜日種別コード
            // Every source string field must be non-null, because ToString is called on each and a
            // null one throws NullReferenceException. On a string, ToString returns the same
            // immutable instance, so sharing it with the source is harmless.
            this.Week = dateTable.Week.ToString();        // 曜日
            this.NoteNo = dateTable.NoteNo.ToString();        // 注記
            this.WeekFlg = dateTable.WeekFlg.ToString();        // 曜日フラグ
            this.StartDate = dateTable.StartDate;        // 日付（単体）
            this.EndDate = dateTable.EndDate;
            this.IsDateDetail = dateTable.IsDateDetail;
            this.DateDetail = dateTable.DateDetail.ToString();        // 運行日詳細
            this.Delete = dateTable.Delete.ToString();        // 削除フラグ
            this.Note = dateTable.Note.ToString();        // 備考
            this.DateTableChangeType = dateTable.DateTableChangeType;        // 運行日表の変更区分
        }

        /// <summary>
        /// 単体日付または日付詳細がある場合はtrue
        /// </summary>
        /// <returns>single or dateDetail</returns>
        public bool ExistsUnkobi()
        {
            // Checks only ServiceId, WeekFlg and DateDetail; StartDate, EndDate and IsDateDetail
            // are ignored. For example, all three fields "" gives false, while WeekFlg "1" with
            // the others empty gives true. A null field also counts as present, because null != ""
            // is true.
            return (ServiceId != "" || WeekFlg != "") || (DateDetail != "");
        }

    }
}
