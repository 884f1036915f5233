/*
 * Turns intermediate fare records into data-check errors and warnings, one record per trip.
 * CheckLackFare walks every stop pair of every intermediate fare and, by the pair's NoteType,
 * hands it to one of three private builders that emit E47 errors, W10 warnings or E49 errors.
 * SameSectionDifferenceFare separately emits W06 warnings for fares whose fare list holds two or
 * more amounts. Both paths expand a fare into its trips through the shared tripIdDic, keyed as
 * RouteId + "###" + PatternId, and pass each record to the shared OutputDataCheck.
 */
using System.Collections.Generic;

using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.IO;

namespace GTFSCommon.Logic.DataCheck
{
    /// <summary>
    /// 不正運賃をチェックするクラス
    /// </summary>
    public class WrongFare
    {
        #region プロパティ

        /// <summary>
        /// 出力ファイルパス
        /// </summary>
        public string OutputFolderPath { get; set; }

        /// <summary>
        /// 中間運賃リスト
        /// </summary>
        private List<IntermediateFare> interFareList;

        /// <summary>
        /// 経路（系統）、パターンで分類したtrip_idリスト 一括作成用
        /// </summary>
        Dictionary<string, List<string>> tripIdDic;

        /// <summary>
        /// データチェック出力クラス
        /// </summary>
        private OutputDataCheck _outputDataCheck;

        /// <summary>
        /// データチェック出力クラス
        /// </summary>
        public OutputDataCheck OutputDataCheck
        {
            get
            {
                // Returns the instance given to the constructor, so the caller and the checks
                // below share the same output object.
                return _outputDataCheck;
            }
        }

        #endregion

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="outputFolderPath"></param>
        /// <param name="interFareList"></param>
        /// <param name="tripIdDic"></param>
        /// <param name="outputDataCheck"></param>
        public WrongFare(string outputFolderPath, List<IntermediateFare> interFareList, Dictionary<string, List<string>> tripIdDic, OutputDataCheck outputDataCheck)
        {
            OutputFolderPath = outputFolderPath;
            // Only references are stored; the list and dictionary are the caller's own objects, so
            // changes the caller makes to them later are seen by the checks.
            this.interFareList = interFareList;
            this.tripIdDic = tripIdDic;
            this._outputDataCheck = outputDataCheck;
        }

        /// <summary>
        /// 運賃データの不正運賃をチェックする
        /// </summary>
        public void CheckLackFare()
        {
            // Outer loop runs over fares, inner loop over each fare's stop pairs; an empty fare
            // list or an empty StopList produces no records.
            for (int i = 0; i < this.interFareList.Count; i++)
            {
                for (int index = 0; index < this.interFareList[i].StopList.Count; index++)
                {
                    //運賃欠落の場合
                    if (this.interFareList[i].StopList[index].NoteType == FareCommentType.運賃欠落 ||
                        this.interFareList[i].StopList[index].NoteType == FareCommentType.運賃欠落_同一発着 ||
                        this.interFareList[i].StopList[index].NoteType == FareCommentType.ポールコードを除去し一致した運賃を採用 ||
                        this.interFareList[i].StopList[index].NoteType == FareCommentType.ポールコードを除去し発着反転し一致した運賃を採用)
                    {
                        // Each of the four note types listed above leads to an E47 error record
                        // for every trip of the fare's route and pattern. A stop whose NoteType
                        // matches none of the listed values is skipped.
                        this.AddErrorLackFare(this.interFareList[i], this.interFareList[i].StopList[index]);
                    }

                    //運賃加算による欠落が発生した場合
                    if (this.interFareList[i].StopList[index].NoteType == FareCommentType.同じ発着の運賃を採用 ||
                        this.interFareList[i].StopList[index].NoteType == FareCommentType.発着反転し運賃を採用 ||
                        this.interFareList[i].StopList[index].NoteType == FareCommentType.発着反転し同じ発着の運賃を採用)
                    {
                        // The three note types above lead to W10 warning records instead of
                        // errors.
                        this.AddErrorShortageFare(this.interFareList[i], this.interFareList[i].StopList[index]);
                    }

                    //運賃区間が重複している場合
                    if (this.interFareList[i].StopList[index].NoteType == FareCommentType.複数運賃あり判別不能)
                    {
                        // Only this single note type leads to E49 records.
                        this.AddErrorDuplicationFare(this.interFareList[i], this.interFareList[i].StopList[index]);
                    }
                }
            }
        }

        /// <summary>
        /// 運賃が欠落しているエラーを追加
        /// </summary>
        /// <param name="interFare">中間運賃</param>
        /// <param name="stop">停留所リスト</param>
        private void AddErrorLackFare(IntermediateFare interFare, StopForInterFare stop)
        {
            // The empty list is replaced only when the key is found; if the route/pattern key is
            // absent from tripIdDic, the method returns without reporting anything.
            List<string> TripIdList = new List<string>();
            string summary = "";
            // The key must match the format tripIdDic was built with, e.g. RouteId "R1" and
            // PatternId "2" give "R1###2".
            string tripKey = interFare.RouteId + "###" + interFare.PatternId;
            if (this.tripIdDic.ContainsKey(tripKey) == true)
            {
                TripIdList = this.tripIdDic[tripKey];

                // One record per trip of the pattern: a pattern with 3 trips and one missing stop
                // pair yields 3 E47 records.
                for (int i = 0; i < TripIdList.Count; i++)
                {
                    summary = string.Format("運賃が欠落しています。便ID:{0}、発停留所:{1}（stop_id:{2}）、着停留所:{3}（stop_id:{4}）", TripIdList[i], stop.FromStopName, stop.FromStopId, stop.ToStopName, stop.ToStopId);

                    // The record has no line or column (LineNo -1, empty ColumnName) and an empty
                    // Fare. Zone ids come from the intermediate fare, while stop names and ids
                    // come from the stop pair.
                    DataErrorPlace errorPlace = new DataErrorPlace()
                    {
                        Category = CategoryType.運賃欠落,
                        ErrorType = ErrorType.エラー,
                        ErrorCode = "E47",
                        FileName = "stop_times.txt／fare_rules.txt",
                        ColumnName = "",
                        LineNo = -1,
                        ErrorDetail = summary,
                        TripId = TripIdList[i],
                        ErrorSummary = "運賃が欠落しています",
                        FromStopName = stop.FromStopName,
                        FromStopId = stop.FromStopId,
                        FromZoneId = interFare.FromZoneId,
                        ToStopName = stop.ToStopName,
                        ToStopId = stop.ToStopId,
                        ToZoneId = interFare.ToZoneId,
                        Fare = ""
                    };

                    // Each record reaches OutputDataCheck twice, in this order: first through
                    // AddDataError, then through WriteErrorFile for the missing-fare category.
                    this._outputDataCheck.AddDataError(errorPlace);

                    // 特定カテゴリファイルに出力
                    this._outputDataCheck.WriteErrorFile(CategoryType.運賃欠落, errorPlace);
                }
            }
        }

        /// <summary>
        /// 運賃記述不足による欠落のエラーを追加
        /// </summary>
        /// <param name="interFare">中間運賃</param>
        /// <param name="stop">停留所リスト</param>
        private void AddErrorShortageFare(IntermediateFare interFare, StopForInterFare stop)
        {
            // Uses the same key lookup and per-trip expansion as AddErrorLackFare. Only the
            // message, the warning level and code W10 differ, and a missing key likewise reports
            // nothing.
            List<string> TripIdList = new List<string>();
            string summary = "";
            string tripKey = interFare.RouteId + "###" + interFare.PatternId;
            if (this.tripIdDic.ContainsKey(tripKey) == true)
            {
                TripIdList = this.tripIdDic[tripKey];

                for (int i = 0; i < TripIdList.Count; i++)
                {
                    summary = string.Format("同区間の運賃記述不足による欠落。便ID:{0}、発停留所:{1}（stop_id:{2}）、着停留所:{3}（stop_id:{4}）", TripIdList[i], stop.FromStopName, stop.FromStopId, stop.ToStopName, stop.ToStopId);

                    // Category stays the missing-fare category, so these warnings go to the same
                    // category file as the E47 records.
                    DataErrorPlace errorPlace = new DataErrorPlace()
                    {
                        Category = CategoryType.運賃欠落,
                        ErrorType = ErrorType.警告,
                        ErrorCode = "W10",
                        FileName = "stop_times.txt／fare_rules.txt",
                        ColumnName = "",
                        LineNo = -1,
                        ErrorDetail = summary,
                        TripId = TripIdList[i],
                        ErrorSummary = "同区間の運賃記述不足による欠落",
                        FromStopName = stop.FromStopName,
                        FromStopId = stop.FromStopId,
                        FromZoneId = interFare.FromZoneId,
                        ToStopName = stop.ToStopName,
                        ToStopId = stop.ToStopId,
                        ToZoneId = interFare.ToZoneId,
                        Fare = ""
                    };

                    this._outputDataCheck.AddDataError(errorPlace);

                    //特定カテゴリファイルに出力
                    this._outputDataCheck.WriteErrorFile(CategoryType.運賃欠落, errorPlace);
                }
            }
        }

        /// <summary>
        /// 運賃区間重複のエラーを追加
        /// </summary>
        /// <param name="interFare">中間運賃</param>
        /// <param name="stop">停留所リスト</param>
        private void AddErrorDuplicationFare(IntermediateFare interFare, StopForInterFare stop)
        {
            // Same structure again, differing only in the message and code E49.
            List<string> TripIdList = new List<string>();
            string summary = "";
            string tripKey = interFare.RouteId + "###" + interFare.PatternId;
            if (this.tripIdDic.ContainsKey(tripKey) == true)
            {
                TripIdList = tripIdDic[tripKey];

                for (int i = 0; i < TripIdList.Count; i++)
                {
                    summary = string.Format("運賃区間が重複しています。便ID:{0}、発停留所:{1}（stop_id:{2}）、着停留所:{3}（stop_id:{4}）", TripIdList[i], stop.FromStopName, stop.FromStopId, stop.ToStopName, stop.ToStopId);

                    // Although these records are about overlapping fare sections, Category and the
                    // category file are the missing-fare ones, as for E47 and W10.
                    DataErrorPlace errorPlace = new DataErrorPlace()
                    {
                        Category = CategoryType.運賃欠落,
                        ErrorType = ErrorType.エラー,
                        ErrorCode = "E49",
                        FileName = "stop_times.txt／fare_rules.txt",
                        ColumnName = "",
                        LineNo = -1,
                        ErrorDetail = summary,
                        TripId = TripIdList[i],
                        ErrorSummary = "運賃区間が重複しています",
                        FromStopName = stop.FromStopName,
                        FromStopId = stop.FromStopId,
                        FromZoneId = interFare.FromZoneId,
                        ToStopName = stop.ToStopName,
                        ToStopId = stop.ToStopId,
                        ToZoneId = interFare.ToZoneId,
                        Fare = ""
                    };

                    this._outputDataCheck.AddDataError(errorPlace);

                    //特定カテゴリファイルに出力
                    this._outputDataCheck.WriteErrorFile(CategoryType.運賃欠落, errorPlace);
                }
            }
        }

        /// <summary>
        /// 中間運賃に支払方式が異なる同区間が複数のある場合、警告を出力
        /// </summary>
        /// <param name="interFareList"></param>
        public void SameSectionDifferenceFare(List<IntermediateFare> interFareList)
        {
            // Works on the list passed in, not on the interFareList field, so the caller chooses
            // which fares are checked.
            List<string> tripIdList = new List<string>();
            string tripKey = "";
            string summary = "";
            foreach (var interFare in interFareList)
            {
                tripKey = interFare.RouteId + "###" + interFare.PatternId;
                // Unlike the three builders, this lookup uses the indexer without ContainsKey.
                // Every fare's route/pattern key must therefore be in tripIdDic, or a
                // KeyNotFoundException is thrown.
                tripIdList = tripIdDic[tripKey];

                // Two or more amounts in this list mean the section has differing fares; one
                // amount or none produces no warning for this fare.
                List<int> fareList = interFare.GetUniqueFareList();

                if (fareList.Count >= 2)
                {
                    //エラーメッセージ出力
                    for (int i = 0; i < tripIdList.Count; i++)
                    {
                        // Stop names and ids come from StopList[0] only, so StopList must not be
                        // empty. The amounts are joined with "/", e.g. a list of 200 and 250
                        // becomes "200/250" in both the message and the Fare field.
                        summary = string.Format("便ID:{0}、発停留所:{1}（stop_id:{2}）、着停留所:{3}（stop_id:{4}）、料金:{5}円",
                                                tripIdList[i],
                                                interFare.StopList[0].FromStopName, interFare.StopList[0].FromStopId,
                                                interFare.StopList[0].ToStopName, interFare.StopList[0].ToStopId,
                                                string.Join("/", fareList));

                        DataErrorPlace errorPlace = new DataErrorPlace()
                        {
                            Category = CategoryType.運賃差異,
                            ErrorType = ErrorType.警告,
                            ErrorCode = "W06",
                            FileName = "fare_rules.txt",
                            ColumnName = "",
                            LineNo = -1,
                            ErrorDetail = summary,
                            TripId = tripIdList[i],
                            ErrorSummary = "運賃差異",
                            FromStopName = interFare.StopList[0].FromStopName,
                            FromStopId = interFare.StopList[0].FromStopId,
                            FromZoneId = interFare.FromZoneId,
                            ToStopName = interFare.StopList[0].ToStopName,
                            ToStopId = interFare.StopList[0].ToStopId,
                            ToZoneId = interFare.ToZoneId,
                            Fare = string.Join("/", fareList)
                        };

                        // As in the builders, the record is added first and then written, but here
                        // it goes to the fare-difference category file.
                        this._outputDataCheck.AddDataError(errorPlace);

                        //特定カテゴリファイルに出力
                        this._outputDataCheck.WriteErrorFile(CategoryType.運賃差異, errorPlace);
                    }
                }
            }
        }
    }
}
