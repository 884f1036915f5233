using System.Collections.Generic;

using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.IO;

namespace GTFSCommon.Logic.DataCheck
{
    /// <summary>
    /// 不正定期運賃をチェックするクラス
    /// </summary>
    public class WrongPass
    {
        /// <summary>
        /// 定期料金リスト
        /// </summary>
        public List<IntermediateFare> InterPassList { get; set; }

        /// <summary>
        /// 出力ファイルパス
        /// </summary>
        public string OutputFolderPath { get; set; }

        /// <summary>
        /// 定期料金の期間
        /// </summary>
        public int PassTerm { get; set; }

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
                return _outputDataCheck;
            }
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="outputFolderPath"></param>
        /// <param name="tripIdDic"></param>
        /// <param name="outputDataCheck"></param>
        public WrongPass(string outputFolderPath, Dictionary<string, List<string>> tripIdDic, OutputDataCheck outputDataCheck)
        {
            OutputFolderPath = outputFolderPath;
            this.tripIdDic = tripIdDic;
            // PassTerm defaults to 1 and appears in messages as "定期料金(1ヵ月)". Setting it to 3
            // changes the text to "定期料金(3ヵ月)" and nothing else.
            this.PassTerm = 1;
            this._outputDataCheck = outputDataCheck;
        }

        /// <summary>
        /// 定期運賃データの不正運賃をチェックする
        /// </summary>
        public void CheckLackPass()
        {
            // InterPassList is not set by the constructor; it must be assigned before this call,
            // or the loop throws NullReferenceException.
            for (int i = 0; i < this.InterPassList.Count; i++)
            {
                for (int index = 0; index < this.InterPassList[i].StopList.Count; index++)
                {
                    //運賃欠落の場合
                    if (this.InterPassList[i].StopList[index].NoteType == FareCommentType.運賃欠落 ||
                        this.InterPassList[i].StopList[index].NoteType == FareCommentType.運賃欠落_同一発着 ||
                        this.InterPassList[i].StopList[index].NoteType == FareCommentType.ポールコードを除去し一致した運賃を採用 ||
                        this.InterPassList[i].StopList[index].NoteType == FareCommentType.ポールコードを除去し発着反転し一致した運賃を採用)
                    {
                        // Pole-code-stripped matches count as missing passes (E51), the same way
                        // as in the fare check.
                        this.AddErrorLackPass(this.InterPassList[i], this.InterPassList[i].StopList[index]);
                    }

                    //運賃加算による欠落が発生した場合
                    if (this.InterPassList[i].StopList[index].NoteType == FareCommentType.同じ発着の運賃を採用 ||
                        this.InterPassList[i].StopList[index].NoteType == FareCommentType.発着反転し運賃を採用 ||
                        this.InterPassList[i].StopList[index].NoteType == FareCommentType.発着反転し同じ発着の運賃を採用)
                    {
                        this.AddErrorShortagePass(this.InterPassList[i], this.InterPassList[i].StopList[index]);
                    }

                    //運賃区間が重複している場合
                    if (this.InterPassList[i].StopList[index].NoteType == FareCommentType.複数運賃あり判別不能)
                    {
                        this.AddErrorDuplicationPass(this.InterPassList[i], this.InterPassList[i].StopList[index]);
                    }
                }
            }
        }

        /// <summary>
        /// 運賃が欠落しているエラーを追加
        /// </summary>
        /// <param name="interFare">中間運賃</param>
        /// <param name="stop">停留所リスト</param>
        private void AddErrorLackPass(IntermediateFare interFare, StopForInterFare stop)
        {
            // If the route/pattern key is absent from tripIdDic, nothing is recorded for this
            // stop.
            List<string> TripIdList = new List<string>();

            string summary = "";
            string tripKey = interFare.RouteId + "###" + interFare.PatternId;
            if (this.tripIdDic.ContainsKey(tripKey) == true)
            {
                TripIdList = tripIdDic[tripKey];

                for (int i = 0; i < TripIdList.Count; i++)
                {
                    summary = string.Format("定期料金({0}ヵ月)が欠落しています。便ID:{1}、発停留所:{2}（stop_id:{3}）、着停留所:{4}（stop_id:{5}）",
                                            this.PassTerm, TripIdList[i], stop.FromStopName, stop.FromStopId, stop.ToStopName, stop.ToStopId);

                    // Only category, type, code, file, column, line and detail are passed. Trip
                    // ID, stop names, stop IDs and zones appear only inside the summary text.
                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.運賃欠落, ErrorType.エラー,
                                                                   "E51", "stop_times.txt／pass_rules.txt", "", -1, summary);
                    this._outputDataCheck.AddDataError(errorPlace);

                    //特定カテゴリファイルに出力
                    this._outputDataCheck.WriteErrorFile(CategoryType.運賃欠落, errorPlace);
                }
            }
        }

        /// <summary>
        /// 運賃記述不足による欠落のエラーを追加
        /// </summary>
        /// <param name="interFare">中間運賃</param>
        /// <param name="stop">停留所リスト</param>
        private void AddErrorShortagePass(IntermediateFare interFare, StopForInterFare stop)
        {
            List<string> TripIdList = new List<string>();

            string summary = "";
            string tripKey = interFare.RouteId + "###" + interFare.PatternId;
            if (this.tripIdDic.ContainsKey(tripKey) == true)
            {
                TripIdList = tripIdDic[tripKey];

                for (int i = 0; i < TripIdList.Count; i++)
                {
                    summary = string.Format("同区間の定期料金({0}ヵ月)記述不足による欠落。便ID:{1}、発停留所:{2}（stop_id:{3}）、着停留所:{4}（stop_id:{5}）",
                                            this.PassTerm, TripIdList[i], stop.FromStopName, stop.FromStopId, stop.ToStopName, stop.ToStopId);

                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.運賃欠落, ErrorType.警告,
                                                                   "W11", "stop_times.txt／pass_rules.txt", "", -1, summary);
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
        private void AddErrorDuplicationPass(IntermediateFare interFare, StopForInterFare stop)
        {
            List<string> TripIdList = new List<string>();

            string summary = "";
            string tripKey = interFare.RouteId + "###" + interFare.PatternId;
            if (this.tripIdDic.ContainsKey(tripKey) == true)
            {
                TripIdList = tripIdDic[tripKey];

                for (int i = 0; i < TripIdList.Count; i++)
                {
                    summary = string.Format("定期料金({0}ヵ月)区間が重複しています。便ID:{1}、発停留所:{2}（stop_id:{3}）、着停留所:{4}（stop_id:{5}）",
                                            this.PassTerm, TripIdList[i], stop.FromStopName, stop.FromStopId, stop.ToStopName, stop.ToStopId);

                    // Ambiguous duplicate pass sections are recorded as E52 under the 運賃欠落
                    // category.
                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.運賃欠落, ErrorType.エラー,
                                                                   "E52", "stop_times.txt／pass_rules.txt", "", -1, summary);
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
        public void SameSectionDifferencePass(List<IntermediateFare> interFareList)
        {
            // This method checks the list passed in, not InterPassList. Each fare's key must exist
            // in tripIdDic, because the indexer throws KeyNotFoundException otherwise.
            List<string> tripIdList = new List<string>();
            string tripKey = "";
            string summary = "";
            foreach (var interFare in interFareList)
            {
                tripKey = interFare.RouteId + "###" + interFare.PatternId;
                tripIdList = tripIdDic[tripKey];

                List<int> fareList = interFare.GetUniqueFareList();

                // Two or more distinct pass amounts raise warning W12, e.g. "料金:8000/8500円".
                if (fareList.Count >= 2)
                {
                    //エラーメッセージ出力
                    for (int i = 0; i < tripIdList.Count; i++)
                    {
                        // Only the first stop pair is named, so StopList must be non-empty for
                        // flagged passes.
                        summary = string.Format("定期料金({0}ヵ月)に運賃差異があります。便ID:{1}、発停留所:{2}（stop_id:{3}）、着停留所:{4}（stop_id:{5}）、料金:{6}円",
                                                this.PassTerm, tripIdList[i],
                                                interFare.StopList[0].FromStopName, interFare.StopList[0].FromStopId,
                                                interFare.StopList[0].ToStopName, interFare.StopList[0].ToStopId,
                                                string.Join("/", fareList));

                        DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.運賃差異, ErrorType.警告,
                                                                       "W12", "pass_rules.txt", "", -1, summary);
                        this._outputDataCheck.AddDataError(errorPlace);

                        //特定カテゴリファイルに出力
                        this._outputDataCheck.WriteErrorFile(CategoryType.運賃差異, errorPlace);
                    }
                }
            }
        }
    }
}
