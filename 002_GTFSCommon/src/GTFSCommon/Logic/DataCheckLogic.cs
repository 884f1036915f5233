using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.IO;
using GTFSCommon.Logic.DataCheck;
using GTFSCommon.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GTFSCommon.Logic
{
    /// <summary>
    /// Runs every GTFS data check in a fixed order. Results go to the shared OutputDataCheck, and
    /// progress is reported through OnSetProgress.
    /// </summary>
    public class DataCheckLogic
    {
        public const string ENCODE_TYPE_UTF8 = "utf-8";
        public const string ENCODE_TYPE_ASCII = "ascii";
        public const int DEADLINE_APPROACHING = 60;

        public delegate void OnSetProgressHandler(string value);
        public event OnSetProgressHandler OnSetProgress;

        public CheckOutputTarget Mode { get; set; }

        List<IntermediateFare> interFareList = new List<IntermediateFare>();
        Dictionary<string, List<String>> tripIdDic = new Dictionary<string, List<string>>();
        public List<IntermediateFare> InterPass1List { get; set; }
        public List<IntermediateFare> InterPass3List { get; set; }
        public List<IntermediateFare> InterPass6List { get; set; }

        public string OutputFolderPath { get; set; }

        //エラー出力
        OutputDataCheck _outputDataCheck;
        public OutputDataCheck OutputDataCheck { get { return _outputDataCheck; } }
        public bool IsFareCheck { get; set; }
        public bool IsDuplicationDia { get; set; }
        //コンストラクタ
        public DataCheckLogic(CheckOutputTarget mode, List<IntermediateFare> interFareList, Dictionary<string,List<String>> tripIdDic,OutputDataCheck outputDataCheck)
        {
            Mode = mode;
            this.interFareList = interFareList;
            this.tripIdDic = tripIdDic;
            _outputDataCheck = outputDataCheck;

            // Both checks are on by default. Callers switch them off through the properties after
            // construction.
            this.IsFareCheck = true;
            this.IsDuplicationDia = true;
        }

        /// <summary>
        /// エラーチェックメソッド
        /// </summary>
        /// <param name="gtfsRoot">GTFSデータコレクション</param>
        /// <param name="gtfsFolderPath">フォルダパス</param>
        /// <param name="outputPath">出力パス</param>
        public void CheckAllError(GTFSDataRoot gtfsRoot,string gtfsFolderPath,string outputPath)
        {
            FileManage fileManage = new FileManage();
            WrongColumn wc = new WrongColumn(_outputDataCheck);
            DuplicationDia dDia = new DuplicationDia(gtfsFolderPath, _outputDataCheck);

            // This list is reused by the missing-file, encoding and fare-file checks.
            List<string> filePathList = fileManage.GetFileList(gtfsFolderPath); //フォルダ内のファイルパスリスト
            GetLackFiles(filePathList);                                         //不足しているファイルをエラー出力
            // OnSetProgress is raised without a null check, so a handler must be attached before
            // CheckAllError is called.
            OnSetProgress("- 必須ファイルチェック完了");

            // Header columns are taken before any check runs. They are null when the file has no
            // lines.
            List<string> tripColumns = GetColumns(gtfsRoot.TripsTxt);
            List<string> stoptimesColumns = GetColumns(gtfsRoot.StopTimesTxt);

            //列数不正チェック
            wc.CheckColumnCount("agency.txt", gtfsRoot.AgencyTxt);
            wc.CheckColumnCount("stops.txt", gtfsRoot.StopsTxt);
            wc.CheckColumnCount("routes.txt", gtfsRoot.RoutesTxt);
            wc.CheckColumnCount("trips.txt", gtfsRoot.TripsTxt);
            wc.CheckColumnCount("stop_times.txt", gtfsRoot.StopTimesTxt);
            wc.CheckColumnCount("calendar.txt", gtfsRoot.CalendarTxt);
            wc.CheckColumnCount("calendar_dates.txt", gtfsRoot.CalendarDatesTxt);
            wc.CheckColumnCount("fare_attributes.txt", gtfsRoot.FareAttributesTxt);
            wc.CheckColumnCount("fare_rules.txt", gtfsRoot.FareRulesTxt);
            wc.CheckColumnCount("feed_info.txt", gtfsRoot.FeedInfoTxt);
            wc.CheckColumnCount("translations.txt", gtfsRoot.TranslationsTxt);

            OnSetProgress("- 列数不正チェック完了");

            //必須列チェック
            wc.CheckRequiredColumn("agency.txt", Agency.REQUIRED_COLUMNS, gtfsRoot.AgencyTxt);
            wc.CheckRequiredColumn("stops.txt", Stop.REQUIRED_COLUMNS, gtfsRoot.StopsTxt);
            wc.CheckRequiredColumn("routes.txt", Route.REQUIRED_COLUMNS, gtfsRoot.RoutesTxt);
            wc.CheckRequiredColumn("trips.txt", Trip.REQUIRED_COLUMNS, gtfsRoot.TripsTxt);
            wc.CheckRequiredColumn("stop_times.txt", StopTime.REQUIRED_COLUMNS, gtfsRoot.StopTimesTxt);
            wc.CheckRequiredColumn("calendar.txt", Calendar.REQUIRED_COLUMNS, gtfsRoot.CalendarTxt);
            wc.CheckRequiredColumn("calendar_dates.txt", CalendarDate.REQUIRED_COLUMNS, gtfsRoot.CalendarDatesTxt);
            wc.CheckRequiredColumn("fare_attributes.txt", FareAttribute.REQUIRED_COLUMNS, gtfsRoot.FareAttributesTxt);
            wc.CheckRequiredColumn("fare_rules.txt", FareRule.REQUIRED_COLUMNS, gtfsRoot.FareRulesTxt);

            // translations.txt は場合によって形式が異なるためチェックの方法を分ける
            if (gtfsRoot.TranslationsTxt.Count > 0)
            {
                // The format is decided from the first element alone. When the list is empty,
                // translations.txt gets no required-column check.
                if (Translation.GetFormatType(gtfsRoot.TranslationsTxt[0]) == GTFSFormat.Format_2)
                {
                    wc.CheckRequiredColumn("translations.txt", Translation.REQUIRED_COLUMNS, gtfsRoot.TranslationsTxt);
                }
                else
                {
                    wc.CheckTranslation(gtfsRoot.TranslationsTxt);
                }
            }



            wc.CheckAgencyId(gtfsRoot.AgencyTxt);
            wc.CheckFareRule(gtfsRoot.FareRulesTxt);
            OnSetProgress("- 必須列チェック完了");

            //必須値チェック
            WrongValue emptyChecker = new WrongValue(_outputDataCheck);
            emptyChecker.CheckValueEmpty("agency.txt", Agency.NOEMPTY_COLUMNS, gtfsRoot.AgencyTxt);
            emptyChecker.CheckValueEmpty("stops.txt", Stop.NOEMPTY_COLUMNS, gtfsRoot.StopsTxt);
            emptyChecker.CheckValueEmpty("routes.txt", Route.NOEMPTY_COLUMNS, gtfsRoot.RoutesTxt);
            emptyChecker.CheckValueEmpty("trips.txt", Trip.NOEMPTY_COLUMNS, gtfsRoot.TripsTxt);
            emptyChecker.CheckValueEmpty("stop_times.txt", StopTime.NOEMPTY_COLUMNS, gtfsRoot.StopTimesTxt);
            emptyChecker.CheckValueEmpty("calendar.txt", Calendar.NOEMPTY_COLUMNS, gtfsRoot.CalendarTxt);
            emptyChecker.CheckValueEmpty("calendar_dates.txt", CalendarDate.NOEMPTY_COLUMNS, gtfsRoot.CalendarDatesTxt);
            emptyChecker.CheckValueEmpty("fare_attributes.txt", FareAttribute.NOEMPTY_COLUMNS, gtfsRoot.FareAttributesTxt);
            emptyChecker.CheckValueEmpty("fare_rules.txt", FareRule.NOEMPTY_COLUMNS, gtfsRoot.FareRulesTxt);
            emptyChecker.CheckValueEmpty("feed_info.txt", GTFSDataRoot.NOEMPTY_COLUMNS_FEED_INFO, gtfsRoot.FeedInfoTxt);
            emptyChecker.CheckValueEmpty("translations.txt", Translation.NOEMPTY_COLUMNS, gtfsRoot.TranslationsTxt);

            emptyChecker.CheckValueEmptyRoutes(gtfsRoot.RoutesTxt,gtfsRoot.AgencyTxt);
            // The flat fare is computed once and reused by both the fare_rules empty-value check
            // and the fare check below.
            int fare = gtfsRoot.GetFlatFare();
            emptyChecker.CheckValueEmptyFareRules(gtfsRoot.FareRulesTxt, fare);

            OnSetProgress("- 必須値チェック完了");

            //ファイルエンコードチェック
            CheckFileEncode(filePathList);
            OnSetProgress("- ファイルエンコードチェック完了");


            /* 条件付き必須ファイルチェック 始まり */

            //運賃不足ファイル.

            CheckLackFareFile(filePathList, gtfsRoot);//ファイルの存在チェック

            /* 条件付き必須ファイルチェック 終わり */
            OnSetProgress("- 条件付き必須ファイルチェック完了");

            //整合チェック（zone_id）
            emptyChecker.CheckValueEmptyZoneId(gtfsRoot.StopList, gtfsRoot.FareRuleList);
            OnSetProgress("- 整合性チェック（zone_id）完了");

            //重複チェック
            Duplication duplication = new Duplication(_outputDataCheck);
            duplication.GetDuplicationAgency(gtfsRoot.AgencyList);
            duplication.GetDuplicationStop(gtfsRoot.StopList);
            duplication.GetDuplicationRoute(gtfsRoot.RouteList);
            duplication.GetDuplicationTrip(gtfsRoot.TripList);
            duplication.GetDuplicationStopTime(gtfsRoot.StopTimeList);
            duplication.GetDuplicationCalendar(gtfsRoot.CalendarList);
            duplication.GetDuplicationFareAttribute(gtfsRoot.FareAttributeList);
            OnSetProgress("- 重複チェック完了");

            //時刻逆転チェック
            GetTimeReverse(gtfsRoot.StopTimeList);
            OnSetProgress("- 時刻逆転チェック完了");

            //停留所Dic抽出
            Dictionary<string, string> stopDic = GetStopDic(gtfsRoot.StopList);
            //trip_id : route_id なDic
            Dictionary<string, string> tripRouteDic = gtfsRoot.GetTripRouteDic();



            //運賃チェック
            if (IsFareCheck && (
                (gtfsRoot.FareRuleList.Count>0 && gtfsRoot.FareAttributeList.Count>0)
                || gtfsRoot.ExistFiles.Contains("fare_rules.txt") && gtfsRoot.ExistFiles.Contains("fare_attributes.txt") // 片方が空でも存在する場合はチェック対象
                ))
            {
                WrongFare wf = new WrongFare(gtfsFolderPath, interFareList, tripIdDic, _outputDataCheck);

                //zone_idごとのstop_idのDic
                Dictionary<string, List<string>> zoneStopIdDic = GetZoneStopIdDic(gtfsRoot.StopList);

                // 料金一律か起点料金情報がある場合はエラーチェックしない
                if (fare == -1)
                {
                    wf.CheckLackFare();
                    wf.SameSectionDifferenceFare(interFareList);
                }
                OnSetProgress("- 運賃チェック完了");
            }

            if (IsFareCheck && (gtfsRoot.PassRuleList.Count > 0 && gtfsRoot.PassAttributeList.Count > 0))
            {
                WrongPass wp = new WrongPass(gtfsFolderPath, tripIdDic, _outputDataCheck);

                //zone_idごとのstop_idのDic
                Dictionary<string, List<string>> zoneStopIdDic = GetZoneStopIdDic(gtfsRoot.StopList);

                // One WrongPass instance serves all three terms. InterPassList and PassTerm must
                // be set before each CheckLackPass / SameSectionDifferencePass pair, so that the
                // pair sees that term's list.
                wp.InterPassList = InterPass1List;
                wp.PassTerm = 1;
                wp.CheckLackPass();
                wp.SameSectionDifferencePass(InterPass1List);

                wp.InterPassList = InterPass3List;
                wp.PassTerm = 3;
                wp.CheckLackPass();
                wp.SameSectionDifferencePass(InterPass3List);

                wp.InterPassList = InterPass6List;
                wp.PassTerm = 6;
                wp.CheckLackPass();
                wp.SameSectionDifferencePass(InterPass6List);
                OnSetProgress("- 定期料金チェック完了");
            }

            //値正当性チェック
            emptyChecker.CheckValueStopTime(gtfsRoot.StopTimeList, stoptimesColumns);
            emptyChecker.CheckValueCalendar(gtfsRoot.CalendarList);
            emptyChecker.CheckValueCalendarDate(gtfsRoot.CalendarDateList);
            emptyChecker.CheckValueFareAttribute(gtfsRoot.FareAttributeList);
            emptyChecker.CheckValueTrip(gtfsRoot.TripList, tripColumns);
            emptyChecker.CheckValueEndDate(gtfsRoot.EndDate);

            //stop_timesの停留所間距離チェック
            emptyChecker.CheckDistanceSame(gtfsRoot.StopTimeList, gtfsRoot.StopIdDic);

            //GTFSツールの場合、GTFSツール固有の値チェックの実施
            if (this.Mode == CheckOutputTarget.GTFSTool)
            {
                //GTFSツール固有の値
                emptyChecker.CheckSecond(gtfsRoot.StopTimeList, gtfsRoot.StopIdDic);
                emptyChecker.CheckTimeLimit(gtfsRoot);
            }

            OnSetProgress("- 値チェック完了");



            //整合性チェック
            MismatchKey mcl = new MismatchKey(_outputDataCheck);
            mcl.CheckMismatchKey(gtfsRoot);
            OnSetProgress("- 整合性チェック完了");

            //緯度経度チェック緯度経度が範囲外
            emptyChecker.CheckLatLon(gtfsRoot.StopList);
            OnSetProgress("- 緯度経度範囲チェック完了");

            //緯度経度が近い停留所チェック
            emptyChecker.CheckNearStops(gtfsRoot.StopList,gtfsRoot.IsStopAndPole());
            OnSetProgress("- 緯度経度が近い停留所チェック完了");

            //１駅しかない便チェック
            emptyChecker.CheckOneStopTrip(gtfsRoot.StopTimeList);
            OnSetProgress("- １駅しかない便チェック完了");

            ///////GTFSツール固有処理////////
            //GTFSツールかつダイヤ重複チェック条件がTrueの場合
            if (this.Mode == CheckOutputTarget.GTFSTool && this.IsDuplicationDia)
            {
                //ダイヤ重複チェック
                dDia.CheckDuplicationDia(gtfsRoot, stopDic, tripRouteDic);
            }

            /////条件付き必須ファイルチェック////

            //デマンド指定区間チェック
            if (this.Mode == CheckOutputTarget.GTFSTool)
            {
                emptyChecker.CheckDemand(gtfsRoot);
                OnSetProgress("- デマンド区間チェック完了");
            }

            //エラーファイルを閉じる
            foreach (CategoryType category in Enum.GetValues(typeof(CategoryType)))
            {
                _outputDataCheck.CloseErrorFile(category);
            }

            _outputDataCheck.DeleteErrorFile(outputPath);
        }

        /// <summary>
        /// 不足ファイルをエラーリストに追加
        /// </summary>
        /// <param name="filePathList"></param>
        public void GetLackFiles(List<string> filePathList)
        {
            List<string> requiredFiles = new List<string>();
            requiredFiles.AddRange(GTFSDataRoot.REQUIRED_FILES);
            List<string> existsFiles = filePathList.Select(file => Path.GetFileName(file)).ToList();
            // Names are compared by ordinal, case-sensitive equality against bare file names, so
            // "Stops.txt" does not satisfy "stops.txt".
            requiredFiles = GTFSDataRoot.REQUIRED_FILES.Except(existsFiles).ToList();

            foreach (string lackFile in requiredFiles)
            {
                //ファイルが存在しないため、最低限必要なファイルの欠落エラーを出力
                var errorInfo = new DataErrorPlace(CategoryType.不足ファイル, ErrorType.エラー, "E01", lackFile, "", -1, "必須ファイル欠落");
                _outputDataCheck.AddDataError(errorInfo);
                _outputDataCheck.WriteErrorFile(CategoryType.不足ファイル, errorInfo);
            }
        }

        public void CheckLackFareFile(List<string> filePathList, GTFSDataRoot gtfs)
        {
            // 料金が一つだけで0より大きい場合は不足チェックの必要なし
            List<string> allPrice = gtfs.GetAllPrice();
            // A single price above 0 skips the fare-file check. Several prices, no prices, or a
            // single price of 0 or below all go on to require both fare files.
            if (allPrice.Count == 1)
            {
                if(StringUtil.ParseInt(allPrice[0])>0)
                {
                    return;
                }
            }
            List<string> existsFiles = filePathList.Select(file => Path.GetFileName(file)).ToList();

            if (existsFiles.IndexOf("fare_rules.txt") < 0)
            {
                var errorInfo = new DataErrorPlace(CategoryType.不足ファイル, ErrorType.エラー, "E01", "fare_rules.txt", "", -1, "必須ファイル欠落");
                _outputDataCheck.AddDataError(errorInfo);
                _outputDataCheck.WriteErrorFile(CategoryType.不足ファイル, errorInfo);
            }

            if (existsFiles.IndexOf("fare_attributes.txt") < 0)
            {
                var errorInfo = new DataErrorPlace(CategoryType.不足ファイル, ErrorType.エラー, "E01", "fare_attributes.txt", "", -1, "必須ファイル欠落");
                _outputDataCheck.AddDataError(errorInfo);
                _outputDataCheck.WriteErrorFile(CategoryType.不足ファイル, errorInfo);
            }
        }

        public void CheckFileEncode(List<string> filePathList)
        {
            FileManage _fileManage = new FileManage();
            string encodeType = "";
            string fileName = "";
            string errorText = "";

            List<string> allFiles = GTFSDataRoot.ALL_FILES.ToList();
            foreach (var file in filePathList)
            {
                fileName = Path.GetFileName(file);
                errorText = "";
                // ファイルがある場合のみチェック
                if (allFiles.IndexOf(fileName) > -1)
                {
                    encodeType = _fileManage.CheckEncode(file);
                    // ASCII is accepted alongside UTF-8 because ASCII text is also valid UTF-8.
                    if (encodeType != DataCheckLogic.ENCODE_TYPE_UTF8 && encodeType != DataCheckLogic.ENCODE_TYPE_ASCII || encodeType == "識別不能")
                    {
                        errorText = string.Format("『UTF-8』以外のエンコードで作成されています：{0}", encodeType);
                        var errorInfo = new DataErrorPlace(CategoryType.エンコード不正, ErrorType.警告, "W01", fileName, "", -1, errorText);
                        _outputDataCheck.AddDataError(errorInfo);
                        _outputDataCheck.WriteErrorFile(CategoryType.エンコード不正, errorInfo);
                    }
                }
            }
        }

        public List<TimeReverse> GetTimeReverse(List<StopTime> stopTimeList)
        {
            if (stopTimeList.Count == 0) return new List<TimeReverse>();
            //trip_idの降順・stop_sequenceの昇順に並び替え
            List<StopTime> sortStopTimes = stopTimeList.OrderByDescending(st => st.TripId).ThenBy(st => st.StopSequence).ToList();
            List<TimeReverse> errlist = new List<TimeReverse>();
            TimeReverse tReverse = null;

            int count = sortStopTimes.Count();
            List<int> targetList = null;
            for (int i = 0; i < count; i++)
            {
                //到着時刻が同じ行の出発時刻よりも大きい場合はエラー
                if (sortStopTimes[i].GetArrivalTimeMinute() != -1 && sortStopTimes[i].GetDepartureTimeMinute() != -1 && sortStopTimes[i].GetArrivalTimeMinute().CompareTo(sortStopTimes[i].GetDepartureTimeMinute()) == 1)
                {
                    targetList = new List<int> { sortStopTimes[i].StopSequence, sortStopTimes[i].StopSequence };
                    tReverse = new TimeReverse(sortStopTimes[i].TripId, targetList);
                    errlist.Add(tReverse);
                }

                //次の行が存在しないか別の便の場合は次へ
                if (i + 1 >= count || sortStopTimes[i].TripId != sortStopTimes[i + 1].TripId)
                {
                    continue;
                }
                //出発時より前の到着時間の場合はエラー
                else if (sortStopTimes[i].GetDepartureTimeMinute() != -1 && sortStopTimes[i + 1].GetArrivalTimeMinute() != -1 && sortStopTimes[i].GetDepartureTimeMinute().CompareTo(sortStopTimes[i + 1].GetArrivalTimeMinute()) == 1)
                {
                    targetList = new List<int> { sortStopTimes[i].StopSequence, sortStopTimes[i + 1].StopSequence };
                    tReverse = new TimeReverse(sortStopTimes[i].TripId, targetList);
                    errlist.Add(tReverse);
                }
            }

            string errortext = "";
            // Errors are written only after the scan finishes. The same list is also returned to
            // the caller.
            foreach (TimeReverse time in errlist)
            {
                errortext = string.Format("時刻が逆転しています。trip_id:{0}、stop_sequence:{1}", time.TripId, string.Join("、", time.StopSequence));
                var errorInfo = new DataErrorPlace(CategoryType.時刻逆転, ErrorType.エラー, "E36", "stop_times.txt", "arrival_time／departure_time", -1, errortext);
                _outputDataCheck.AddDataError(errorInfo);
                _outputDataCheck.WriteErrorFile(CategoryType.時刻逆転, errorInfo);
            }
            return errlist;
        }

        /// <summary>
        /// 時刻文字列を数値に変換する
        /// </summary>
        /// <param name="str1"></param>
        /// <returns></returns>
        public int ChangeToInt(string str1)
        {
            // Removing the colons turns "12:34" into 1234 and "25:10:00" into 251000. If the
            // result cannot be parsed, TryParse leaves 0.
            string str2 = str1.Replace(":", "");
            int result1;

            int.TryParse(str2, out result1);

            return result1;
        }

        public List<string> GetColumns(List<string> text)
        {
            // The first line is taken as the header. An empty list returns null rather than an
            // empty list.
            if (text.Count < 1) return null;

            List<string> csvList = text[0].ChangeStringToArray(',', true).ToList();

            return csvList;
        }

        #region DictionaryリストKEY：stop_id
        /// <summary>
        /// stopsのDictionaryリストを作成
        /// </summary>
        /// <param name="stopList"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetStopDic(List<Stop> stopList)
        {
            Dictionary<string, string> stopDic = new Dictionary<string, string>();

            foreach (Stop stp in stopList)
            {
                // For a repeated stop_id the first stop's name is kept and later ones are ignored.
                if (!stopDic.ContainsKey(stp.Id))
                {
                    stopDic.Add(stp.Id, stp.Name);
                }
            }

            return stopDic;
        }
        #endregion

        #region DictionaryリストKEY：zone_id
        /// <summary>
        /// zone_id : List[stop_id]なDictionaryを作成
        /// </summary>
        /// <param name="stopList"></param>
        /// <returns></returns>
        public Dictionary<string, List<string>> GetZoneStopIdDic(List<Stop> stopList)
        {
            Dictionary<string, List<string>> stopIdDic = new Dictionary<string, List<string>>();

            foreach (Stop stp in stopList)
            {
                // ZoneId must not be null, because Dictionary rejects null keys. Stop ids are
                // appended in list order, duplicates included.
                if (stopIdDic.ContainsKey(stp.ZoneId))
                {
                    stopIdDic[stp.ZoneId].Add(stp.Id);
                }
                else
                {
                    stopIdDic.Add(stp.ZoneId, new List<string> { stp.Id });
                }
            }

            return stopIdDic;
        }
        #endregion

        #region エラー数を数える
        /// <summary>
        /// エラー数を数える
        /// </summary>
        /// <param name="errorList"></param>
        /// <returns></returns>
        public int CountError(List<DataErrorPlace> errorList, CategoryType cType, ErrorType eType)
        {
            // Only entries matching both category and error type are counted. An empty list gives
            // 0.
            int count = 0;

            for (int i = 0; i < errorList.Count; i++)
            {
                if (errorList[i].Category == cType && errorList[i].ErrorType == eType)
                {
                    count++;
                }
            }

            return count;
        }
        #endregion
    }
}
