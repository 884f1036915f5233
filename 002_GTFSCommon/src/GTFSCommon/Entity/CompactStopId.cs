/*
 * Holds one row of the compact stop-ID table: a stop's ID and name, a short numeric ID, a delete
 * flag, an update date and an existence flag. The first constructor creates a new row, numbering
 * it one above the caller's current maximum and stamping today's date. The second constructor
 * rebuilds a row from stored values without renumbering. ToCSV turns a row back into one
 * comma-joined line in the order Id, Name, CompactId, DeleteFlg, UpdateDate.
 */
using System.Text;

using GTFSCommon.Entity;
using System;

namespace GTFSCommon.Entity
{
    /// <summary>
    /// 短縮標柱IDテーブル（要素）
    /// </summary>
    public partial class CompactStopId
    {
        /// <summary>標柱ID</summary>
        public string Id;

        /// <summary>標柱名</summary>
        public string Name;
        /// <summary>短縮標柱ID</summary>

        public string CompactId;

        /// <summary>削除フラグ</summary>
        public string DeleteFlg;

        /// <summary>更新日付</summary>
        public string UpdateDate;

        /// <summary>存在フラグ</summary>
        public bool ExistFlg;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CompactStopId(string id, string name, bool existFlg, int maxCompactId)
        {
            // The caller must pass the largest compact ID already in use, and the new row takes
            // the next number: a maximum of 41 yields CompactId "42". DeleteFlg is not set here
            // and stays null.
            this.Id = id;
            this.Name = name;
            this.ExistFlg = existFlg;

            // 短縮標柱IDを採番
            this.CompactId = PublishCompactId(maxCompactId).ToString();

            // 現在日付をセット
            this.SetCurrentDateTime();
        }

        /// <summary>
        /// 現在日付をセットする
        /// </summary>
        public void SetCurrentDateTime()
        {
            // Uses the local current time, written as year, month and day separated by dots;
            // AddRoute and UpdateRoute in LineTableLogic write the same format into the sheet.
            this.UpdateDate = DateTime.Now.ToString("yyyy.MM.dd");
        }

        /// <summary>
        /// 短縮標柱IDを採番する
        /// </summary>
        /// <returns>新採番した短縮標柱ID</returns>
        public int PublishCompactId(int maxCompactId)
        {
            // 連番
            return maxCompactId + 1;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CompactStopId(string id, string name, bool existFlg, string compactStopId, string deleteFlg, string updateDate)
        {
            // Restores a stored row as it is; CompactId is taken over without checks or
            // renumbering, and UpdateDate keeps the stored text.
            this.Id = id;
            this.Name = name;
            this.ExistFlg = existFlg;
            this.CompactId = compactStopId;
            this.DeleteFlg = deleteFlg;
            this.UpdateDate = updateDate;
        }
        /// <summary>
        /// CSVに書き込む文字列を返却
        /// </summary>
        public string ToCSV()
        {
            // Values are appended as they are, without quoting, so a comma inside Name adds a
            // column to the line. A null field such as DeleteFlg from the first constructor
            // becomes an empty field.
            StringBuilder sb = new StringBuilder();

            sb.Append(this.Id).Append(",");
            sb.Append(this.Name).Append(",");
            sb.Append(this.CompactId).Append(",");
            sb.Append(this.DeleteFlg).Append(",");
            sb.Append(this.UpdateDate);

            return sb.ToString();
        }

    }
}
