/*
 * Holds one finding from a data check: its category and severity, an error code, the file, column
 * and row it points to, and a detail text. It can also carry optional trip, boarding and alighting
 * stop and zone, and fare fields. Both constructors fill every string field, so none starts as
 * null unless a null argument is passed in. The parameterless constructor also picks a default
 * category and severity.
 */
using GTFSCommon.Common;

namespace GTFSCommon.Entity
{
    public class DataErrorPlace
    {
        /// <summary>カテゴリ</summary>
        public CategoryType Category { get; set; }

        /// <summary>エラータイプ</summary>                
        public ErrorType ErrorType { get; set; }

        /// <summary>エラーコード</summary>
        public string ErrorCode { get; set; }

        /// <summary>ファイル名</summary>
        public string FileName { get; set; }

        /// <summary>カラム名</summary>
        public string ColumnName { get; set; }

        /// <summary>行番</summary>        
        public int LineNo { get; set; }

        /// <summary>概要</summary>
        public string ErrorDetail { get; set; }

        /// <summary>便ID</summary>
        public string TripId { get; set; }

        public string ErrorSummary { get; set; }

        /// <summary>乗車標柱名</summary>
        public string FromStopName { get; set; }

        /// <summary>乗車標柱ID</summary>
        public string FromStopId { get; set; }

        /// <summary>乗車順知帯ID</summary>
        public string FromZoneId { get; set; }

        /// <summary>降車標柱名</summary>
        public string ToStopName { get; set; }

        /// <summary>降車標柱ID</summary>
        public string ToStopId { get; set; }

        /// <summary>降車順知帯ID</summary>
        public string ToZoneId { get; set; }

        /// <summary>運賃</summary>
        public string Fare { get; set; }

        /// <summary>
        /// LineNo is not set here, so it stays 0 until a caller assigns it.
        /// </summary>
        public DataErrorPlace()
        {
            // Defaults are CategoryType.不足ファイル and ErrorType.エラー, so an object built without
            // arguments reports at that category and severity until both are overwritten.
            Category = CategoryType.不足ファイル;

            ErrorType = ErrorType.エラー;

            ErrorCode = "";

            FileName = "";

            ColumnName = "";

            ErrorDetail = "";

            TripId = "";
            ErrorSummary = "";
            FromStopName = "";
            FromStopId = "";
            FromZoneId = "";
            ToStopName = "";
            ToStopId = "";
            ToZoneId = "";
            Fare = "";
        }

        /// <summary>
        /// Stores the seven location and detail arguments exactly as given, so a null string
        /// argument stays null. The trip, stop, zone, fare and summary fields start empty and are
        /// filled afterwards by the caller when a finding needs them.
        /// </summary>
        public DataErrorPlace(CategoryType category, ErrorType errorType, string errorCode, string fileName, string columnName, int lineNo, string errorDetail)
        {
            this.Category = category;

            this.ErrorType = errorType;

            this.ErrorCode = errorCode;

            this.FileName = fileName;

            this.ColumnName = columnName;

            this.LineNo = lineNo;

            this.ErrorDetail = errorDetail;

            this.TripId = "";
            this.ErrorSummary = "";
            this.FromStopName = "";
            this.FromStopId = "";
            this.FromZoneId = "";
            this.ToStopName = "";
            this.ToStopId = "";
            this.ToZoneId = "";
            this.Fare = "";
        }
    }
}
