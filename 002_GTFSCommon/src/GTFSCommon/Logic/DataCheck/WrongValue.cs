using System.Collections.ObjectModel;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.IO;
using GTFSCommon.Util;
using System.Collections.Generic;
using GTFSCommon.Entity;
using GTFSCommon.Common;
using System;
using System.Linq;

namespace GTFSCommon.Logic.DataCheck
{
    /// <summary>
    /// Holds the OutputDataCheck given at construction and runs independent value checks against
    /// it. The four constants form the latitude and longitude box that CheckLatLon tests against.
    /// The methods fall into checks on a single file and checks that compare several files or
    /// entities.
    /// </summary>
    public class WrongValue
    {
        #region 定数

        /// <summary>
        /// 東端
        /// </summary>
        private const double LON_EAST_END = 153.59;

        /// <summary>
        /// 西端
        /// </summary>
        private const double LON_WEST_END = 122.56;

        /// <summary>
        /// 北端
        /// </summary>
        private const double LAT_NORTH_END = 45.33;

        /// <summary>
        /// 南端
        /// </summary>
        private const double LAT_SOUTH_END = 20.25;

        #endregion

        #region プロパティ

        /// <summary>
        /// データチェッククラス
        /// </summary>
        private OutputDataCheck _outputDataCheck;

        /// <summary>
        /// データチェッククラスを取得
        /// </summary>
        public OutputDataCheck OutputDataCheck
        {
            // Returns the same instance that was passed to the constructor, so callers can reach
            // the object these checks report into.
            get { return _outputDataCheck; }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// WrongValue
        /// </summary>
        /// <param name="outputDataCheck">データチェッククラス</param>
        public WrongValue(OutputDataCheck outputDataCheck)
        {
            // Stored without a null check. The check methods call AddDataError and WriteErrorFile
            // on it only when they find something, so a null here fails only at the first finding.
            this._outputDataCheck = outputDataCheck;
        }

        #endregion

        #region ファイル同士の関係性なしチェック

        /// <summary>
        /// Reports E08 for every data row whose value is the empty string in a column listed in
        /// noEmptyColumns. text holds the file's raw lines with the header at index 0, so the
        /// reported row number i + 1 is the 1-based line in the file. For example, text[3] is
        /// reported as row 4.
        /// </summary>
        public void CheckValueEmpty(string fileName, ReadOnlyCollection<string> noEmptyColumns, List<string> text)
        {

            // With no lines there is not even a header, and reading text[0] below would throw.
            if (text.Count == 0) { return; }

            string[] headerRow = text[0].ChangeStringToArray(',', true);
            string[] rowValue = null;

            // Data rows start at index 1. The header and the rows are split with the same
            // ChangeStringToArray call using ',' and true, so field positions line up between
            // them.
            for (int i = 1; i < text.Count; i++)
            {
                rowValue = StringUtil.ChangeStringToArray(text[i], ',', true);

                // A row whose field count differs from the header's cannot be matched to column
                // names by position, so it is skipped without any report. With a 5-field header, a
                // 4-field row gets no E08 even if its values are blank.
                if (headerRow.Length != rowValue.Length) { continue; }

                foreach (string column in noEmptyColumns)
                {
                    // A required column that is missing from the header is passed over without a
                    // report. This method judges only columns the file actually has.
                    if (Array.IndexOf(headerRow, column) > -1)
                    {
                        // Array.IndexOf returns the first match, so if a column name appears twice
                        // in the header only its first position is checked.
                        if (rowValue[Array.IndexOf(headerRow, column)] == "")
                        {
                            // One error is raised per blank required cell, so a row with two blank
                            // required columns yields two E08 errors.
                            DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値が空欄,
                                                                               ErrorType.エラー,
                                                                               "E08",
                                                                               fileName,
                                                                               column,
                                                                               i + 1,
                                                                               "値が必須ですが空欄になっています。");

                            // Each finding is added to the collected errors and then written to
                            // its category's error file. Every check in this class repeats this
                            // two-step pattern with matching categories.
                            _outputDataCheck.AddDataError(errorPlace);
                            _outputDataCheck.WriteErrorFile(CategoryType.値が空欄, errorPlace);
                        }
                    }
                }
            }
        }

        #endregion

        #region  ファイル同士の関係性ありチェック

        /// <summary>
        /// routesレベルの入力チェック
        /// </summary>
        public void CheckValueEmptyRoutes(List<string> routesText, List<string> agencyText)
        {

            // Both files must have at least a header line. If either is empty, neither E09 nor E10
            // is checked, even though E10 looks only at routes.
            if (routesText.Count == 0 || agencyText.Count == 0) { return; }

            string[] rowValue = null;

            // isAgencyExist becomes true at the first well-formed agency row with a non-empty
            // agency_id, and the loop stops there.
            bool isAgencyExist = false;
            string[] headerRow = agencyText[0].ChangeStringToArray(',', true);

            for (int i = 1; i < agencyText.Count; i++)
            {
                rowValue = agencyText[i].ChangeStringToArray(',', true);

                // Malformed agency rows cannot set the flag. If the only filled agency_id is in a
                // row with the wrong field count, E09 stays off for all routes.
                if (headerRow.Length != rowValue.Length) { continue; }

                if (Array.IndexOf(headerRow, "agency_id") > -1)
                {
                    if (rowValue[Array.IndexOf(headerRow, "agency_id")] != "")
                    {
                        isAgencyExist = true;
                        break;
                    }
                }
            }

            // headerRow and rowValue are reused for routes.txt from here on.
            headerRow = routesText[0].ChangeStringToArray(',', true);
            rowValue = null;
            bool existRow;
            bool isOk;

            for (int i = 1; i < routesText.Count; i++)
            {
                rowValue = StringUtil.ChangeStringToArray(routesText[i], ',', true);
                // A routes row whose field count does not match the header is skipped for both E09
                // and E10.
                if (headerRow.Length != rowValue.Length) { continue; }

                //agency_id
                if (isAgencyExist)
                {
                    // E09 also needs routes.txt to have an agency_id header. Without that column,
                    // no route row is reported even when agency.txt has ids.
                    if (Array.IndexOf(headerRow, "agency_id") > -1)
                    {
                        if (rowValue[Array.IndexOf(headerRow, "agency_id")] == "")
                        {
                            DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値が空欄,
                                                                    ErrorType.エラー,
                                                                    "E09",
                                                                    "routes.txt",
                                                                    "agency_id",
                                                                    i + 1,
                                                                    "agency.txtにagency_idが入っている場合はagency_idは必須です。");

                            _outputDataCheck.AddDataError(errorPlace);
                            _outputDataCheck.WriteErrorFile(CategoryType.値が空欄, errorPlace);
                        }
                    }
                }

                //route_short_name／route_long_name
                if ((Array.IndexOf(headerRow, "route_short_name") < 0) || (Array.IndexOf(headerRow, "route_long_name") < 0))
                {
                    //どちらかのヘッダーがなかった場合
                    //組み合わせ条件を満たさないので無視
                }
                else
                {
                    //どちらのヘッダーもあった場合
                    existRow = true;
                    // existRow tracks whether route_short_name is filled and isOk whether
                    // route_long_name is filled. Both start true for each row and turn false only
                    // on an empty value. The inner header lookups below always succeed here,
                    // because this branch is reached only when both headers exist.
                    isOk = true;
                    if (Array.IndexOf(headerRow, "route_short_name") > -1)
                    {
                        if (rowValue[Array.IndexOf(headerRow, "route_short_name")] == "")
                        {
                            existRow = false;
                        }
                    }

                    if (Array.IndexOf(headerRow, "route_long_name") > -1)
                    {
                        if (rowValue[Array.IndexOf(headerRow, "route_long_name")] == "")
                        {
                            isOk = false;
                        }
                    }

                    // E10 is raised only when both names are empty. A short name of 'A' with an
                    // empty long name passes, and so does the reverse.
                    if (existRow == false && isOk == false)
                    {
                        DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値が空欄,
                                                                    ErrorType.エラー,
                                                                    "E10",
                                                                    "routes.txt",
                                                                    "route_short_name／route_long_name",
                                                                    i + 1,
                                                                    "どちらかには値が入っている必要があります。");

                        _outputDataCheck.AddDataError(errorPlace);
                        _outputDataCheck.WriteErrorFile(CategoryType.値が空欄, errorPlace);
                    }
                }
            }
        }

        /// <summary>
        /// 運賃レベルの入力チェック
        /// </summary>
        public void CheckValueEmptyFareRules(List<string> fareRulesText, int isFlatFare)
        {

            // Checks each fare_rules.txt row. E11 is raised when exactly one of origin_id and
            // destination_id is filled. E12 is raised when route_id, origin_id and destination_id
            // are all empty and isFlatFare equals -1. With no lines there is no header to read, so
            // the method returns.
            if (fareRulesText.Count == 0) { return; }

            string[] rowValue = null;
            string[] headerRow = fareRulesText[0].ChangeStringToArray(',', true);

            rowValue = null;
            bool isOK;
            bool hasOrigin;
            bool hasDestination;

            // As in the other raw-text checks, index 0 is the header and row i is reported as line
            // i + 1.
            for (int i = 1; i < fareRulesText.Count; i++)
            {
                rowValue = StringUtil.ChangeStringToArray(fareRulesText[i], ',', true);

                // A row whose field count differs from the header's is checked for neither E11 nor
                // E12.
                if (headerRow.Length != rowValue.Length) { continue; }

                // The three flags are reset for every row. Each starts true and flips only when
                // its column exists and the value is the empty string, so a column missing from
                // the header counts as filled.
                isOK = true;
                hasOrigin = true;
                hasDestination = true;

                //route_id/origin_id/destination_id
                if (Array.IndexOf(headerRow, "route_id") > -1)
                {
                    if (rowValue[Array.IndexOf(headerRow, "route_id")] == "")
                    {
                        isOK = false;
                    }
                }

                if (Array.IndexOf(headerRow, "origin_id") > -1)
                {
                    if (rowValue[Array.IndexOf(headerRow, "origin_id")] == "")
                    {
                        hasOrigin = false;
                    }
                }

                if (Array.IndexOf(headerRow, "destination_id") > -1)
                {
                    if (rowValue[Array.IndexOf(headerRow, "destination_id")] == "")
                    {
                        hasDestination = false;
                    }
                }

                // True when exactly one of the pair is filled. Example: origin_id 'Z1' with an
                // empty destination_id gives hasOrigin true and hasDestination false, so E11 is
                // raised. When both are filled or both are empty, this branch is skipped.
                if ((hasOrigin == false & hasDestination) || (hasOrigin && hasDestination == false))
                {
                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値が空欄,
                                                                    ErrorType.エラー,
                                                                    "E11",
                                                                    "fare_rules.txt",
                                                                    "origin_id／destination_id",
                                                                    i + 1,
                                                                    "両方に値が入っている必要があります。");

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.値が空欄, errorPlace);
                }
                else if (hasOrigin == false && hasDestination == false && isOK == false && isFlatFare == -1)
                {
                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値が空欄,
                                                                    ErrorType.エラー,
                                                                    "E12",
                                                                    "fare_rules.txt",
                                                                    "route_id／origin_id／destination_id",
                                                                    i + 1,
                                                                    "運賃を特定出来ません。");

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.値が空欄, errorPlace);
                }
            }
        }

        /// <summary>
        /// 時刻表のVALUEチェック
        /// </summary>
        public void CheckValueStopTime(List<StopTime> stopTimeList, List<string> columns)
        {
            // Checks parsed stop times. W11 is raised for rows that forbid both pickup and
            // drop-off. E15 is raised for arrival or departure times that match neither time
            // pattern. Row numbers come from each StopTime's RowNo, not from list position.
            if (stopTimeList.Count == 0) { return; }

            string errorMessage = "";

            // 乗車区分＆降車区分（休止中も含め一つ以上停車場所がある）
            if (columns.IndexOf("pickup_type") > -1 && columns.IndexOf("drop_off_type") > -1)
            {
                // Runs only when columns, the stop_times header names, contains both pickup_type
                // and drop_off_type. The query pairs each stop time with its list index and keeps
                // the indexes where both types are 1, so the loop can look each row up again.
                IEnumerable<int> query = stopTimeList.Select((x, i) => new { x, i })
                                       .Where(x => x.x.PickupType == 1 && x.x.DropOffType == 1)
                                       .Select(x => x.i);

                // y indexes back into stopTimeList, and the row reported is that entry's RowNo.
                foreach (int y in query)
                {
                    errorMessage = "乗車／降車共に「不可(1)」が記述されています。";

                    // W11 is a warning, not an error, and one is raised per matching stop time.
                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                    ErrorType.警告,
                                                                    "W11",
                                                                    "stop_times.txt",
                                                                    "pickup_type/drop_off_type",
                                                                    stopTimeList[y].RowNo,
                                                                    errorMessage);

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                }
            }

            // The time-format check runs for every stop time whatever columns exist. Arrival and
            // departure are judged separately, so one row can produce two E15 errors.
            for (int i = 0; i < stopTimeList.Count; i++)
            {
                errorMessage = "時刻表記の書式に誤りがあります。";

                //arrival_time
                if (StringUtil.IsMatch(stopTimeList[i].GetArrivalTime(), @"^\d{1,2}:\d{2}$") == false
                    && StringUtil.IsMatch(stopTimeList[i].GetArrivalTime(), @"^\d{1,2}:\d{2}:\d{2}$") == false)
                {
                    // A value fails only when it matches neither pattern. '7:05', '07:05' and
                    // '25:30:00' pass, because hours take one or two digits with no upper limit.
                    // '7:5' and '7:05:0' fail.
                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                    ErrorType.エラー,
                                                                    "E15",
                                                                    "stop_times.txt",
                                                                    "arrival_time",
                                                                    stopTimeList[i].RowNo,
                                                                    errorMessage);

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                }

                //depart_time
                if (StringUtil.IsMatch(stopTimeList[i].GetDepartureTime(), @"^\d{1,2}:\d{2}$") == false
                  && StringUtil.IsMatch(stopTimeList[i].GetDepartureTime(), @"^\d{1,2}:\d{2}:\d{2}$") == false)
                {
                    // Same rule, message and code as arrival_time, reported against the
                    // departure_time column.
                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                    ErrorType.エラー,
                                                                    "E15",
                                                                    "stop_times.txt",
                                                                    "departure_time",
                                                                    stopTimeList[i].RowNo,
                                                                    errorMessage);

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                }
            }
        }

        /// <summary>
        /// カレンダーのVALUEチェック
        /// </summary>
        /// <param name="calendarList">カレンダー情報リスト</param>
        public void CheckValueCalendar(List<Calendar> calendarList)
        {
            // Each weekday column of calendar.txt must be exactly '0' or '1' as stored in its
            // string property. Any other text, including an empty value or '01', gets one error
            // per entry and day. The codes run from E16 for monday to E22 for sunday in day order.
            if (calendarList.Count == 0) { return; }

            string errorMessage = "";

            //monday
            IEnumerable<int> query = calendarList.Select((x, i) => new { x, i })
                                       .Where(x => x.x.MondayString != "0" && x.x.MondayString != "1")
                                       .Select(x => x.i);

            foreach (int y in query)
            {
                //CSVの行NO:y+2
                errorMessage = "「0」「1」以外の値が記述されています。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E16",
                                                                "calendar.txt",
                                                                "monday",
                                                                y + 2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }

            //tuesday
            query = calendarList.Select((x, i) => new { x, i })
                                               .Where(x => x.x.TuesdayString != "0" && x.x.TuesdayString != "1")
                                               .Select(x => x.i);

            // Same rule as monday. The seven day blocks differ only in the property, the column
            // name and the code, so any change to the allowed values has to be made in all seven.
            foreach (int y in query)
            {
                //CSVの行NO:y+2
                errorMessage = "「0」「1」以外の値が記述されています。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E17",
                                                                "calendar.txt",
                                                                "tuesday",
                                                                y + 2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }

            //wednesday
            query = calendarList.Select((x, i) => new { x, i })
                                               .Where(x => x.x.WednesdayString != "0" && x.x.WednesdayString != "1")
                                               .Select(x => x.i);

            foreach (int y in query)
            {
                //CSVの行NO:y+2
                errorMessage = "「0」「1」以外の値が記述されています。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E18",
                                                                "calendar.txt",
                                                                "wednesday",
                                                                y + 2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }

            //thursday
            query = calendarList.Select((x, i) => new { x, i })
                                               .Where(x => x.x.ThursdayString != "0" && x.x.ThursdayString != "1")
                                               .Select(x => x.i);

            foreach (int y in query)
            {
                //CSVの行NO:y+2
                errorMessage = "「0」「1」以外の値が記述されています。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E19",
                                                                "calendar.txt",
                                                                "thursday",
                                                                y + 2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }

            //friday
            query = calendarList.Select((x, i) => new { x, i })
                                               .Where(x => x.x.FridayString != "0" && x.x.FridayString != "1")
                                               .Select(x => x.i);

            foreach (int y in query)
            {
                //CSVの行NO:y+2
                errorMessage = "「0」「1」以外の値が記述されています。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E20",
                                                                "calendar.txt",
                                                                "friday",
                                                                y + 2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }

            //saturday
            query = calendarList.Select((x, i) => new { x, i })
                                               .Where(x => x.x.SaturdayString != "0" && x.x.SaturdayString != "1")
                                               .Select(x => x.i);

            foreach (int y in query)
            {
                //CSVの行NO:y+2
                errorMessage = "「0」「1」以外の値が記述されています。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E21",
                                                                "calendar.txt",
                                                                "saturday",
                                                                y + 2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }

            //sunday
            query = calendarList.Select((x, i) => new { x, i })
                                               .Where(x => x.x.SundayString != "0" && x.x.SundayString != "1")
                                               .Select(x => x.i);

            foreach (int y in query)
            {
                //CSVの行NO:y+2
                errorMessage = "「0」「1」以外の値が記述されています。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E22",
                                                                "calendar.txt",
                                                                "sunday",
                                                                y + 2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }
        }

        /// <summary>
        /// 有効期限終了日のチェック
        /// </summary>
        /// <param name="root">GTFSデータ</param>
        public void CheckTimeLimit(GTFSDataRoot root)
        {
            // Finds the latest service date in the feed. It warns with W15 when that date is less
            // than DataCheckLogic.DEADLINE_APPROACHING days away, and raises error E55 once it has
            // passed. lastDate starts at -1, so any parsed yyyyMMdd integer replaces it. Comparing
            // the dates as integers works because yyyyMMdd digits sort in date order.
            int lastDate = -1;
            string fileName = "calendar_dates.txt";
            string columnName = "date";
            string errorMessage = "";

            // calendar_datesの最終日付
            foreach (CalendarDate calendarDate in root.CalendarDateList)
            {
                int date;
                // Dates that do not parse as integers are skipped here rather than reported. Their
                // format is reported by CheckValueCalendarDate.
                if (int.TryParse(calendarDate.Date, out date))
                {
                    if (lastDate < date)
                    {
                        lastDate = date;
                    }
                }
            }

            // calendar_datesが無い場合はcalendarの終了日
            if (root.CalendarDateList.Count == 0)
            {
                // calendar.txt end_date is used only when calendar_dates has no entries at all. If
                // it has entries but none of them parse, lastDate stays -1 and calendar is not
                // consulted. The reported file and column switch along with the source.
                fileName = "calendar.txt";
                columnName = "end_date";

                foreach (Calendar calendar in root.CalendarList)
                {
                    int endDate;
                    if (int.TryParse(calendar.EndDateString, out endDate))
                    {
                        if (lastDate < endDate)
                        {
                            lastDate = endDate;
                        }
                    }
                }
            }

            string lastDateString = lastDate.ToString();
            // If no date parsed, lastDate is -1, and '-1' fails yyyyMMdd parsing, so the method
            // ends without a report. An 8-digit integer that is no real date, such as one with
            // month 13, ends the method the same way.
            if (DateTime.TryParseExact(lastDateString, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime lastDateCalc) == false) { return; }
            DateTime dateTimeNow = DateTime.Now;
            // lastDateCalc is midnight of the last date, while now includes the time of day, and
            // TimeSpan.Days truncates toward zero. If the last date is today, the gap is a
            // negative number of hours under one day, so Days is 0 and the warning is given, not
            // the expiry error. The error starts on the day after the last date, when the gap
            // reaches a full negative day.
            TimeSpan dateDiff = lastDateCalc - dateTimeNow;

            // Example: a last date three days ahead, checked at 10:00, gives a gap of 2 days 14
            // hours. Days is then 2, so W15 is raised whenever DEADLINE_APPROACHING is above 2.
            if (dateDiff.Days >= 0 && dateDiff.Days < DataCheckLogic.DEADLINE_APPROACHING)
            {
                errorMessage = "有効期限終了日が迫っています。終了日：" + lastDate;

                // Row -1 is used because this finding is about the feed as a whole, not about one
                // line.
                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.その他のエラー,
                                                                ErrorType.警告,
                                                                "W15",
                                                                fileName,
                                                                columnName,
                                                                -1,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.その他のエラー, errorPlace);
            }

            // The two conditions cannot both hold, so at most one of W15 and E55 is raised per
            // call.
            if (dateDiff.Days < 0)
            {
                errorMessage = "有効期限終了日が過ぎています。終了日：" + lastDate;

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.その他のエラー,
                                                                ErrorType.エラー,
                                                                "E55",
                                                                fileName,
                                                                columnName,
                                                                -1,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.その他のエラー, errorPlace);
            }
        }

        /// <summary>
        /// calendar_datesのVALUEチェック
        /// </summary>
        /// <param name="calendarDateList">カレンダー情報(追加、除外日) 情報リスト</param>
        public void CheckValueCalendarDate(List<CalendarDate> calendarDateList)
        {
            // Checks calendar_dates entries. E23 is raised when date is not exactly eight digits,
            // and E24 when exception_type is not '1' or '2'. Row numbers are the list index + 2,
            // as in the calendar checks. Only the shape of the date is checked here, so eight
            // digits that form no real day still pass.
            if (calendarDateList.Count == 0) { return; }

            string errorMessage = "";

            // date
            IEnumerable<int> query = calendarDateList.Select((x, i) => new { x, i })
                                      .Where(x => StringUtil.IsMatch(x.x.Date, @"^\d{8}$") == false)
                                      .Select(x => x.i);

            // One E23 per entry. A value with separators, or with seven or nine digits, fails.
            foreach (int y in query)
            {
                errorMessage = "日付の書式に誤りがあります。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E23",
                                                                "calendar_dates.txt",
                                                                "date",
                                                                y + 2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }

            // exception_type
            query = calendarDateList.Select((x, i) => new { x, i })
                                      .Where(x => x.x.ExceptionTypeString != "1" && x.x.ExceptionTypeString != "2")
                                      .Select(x => x.i);

            // This is checked independently of date, so one entry can get both E23 and E24.
            foreach (int y in query)
            {
                errorMessage = "「1」「2」以外の値が記述されています。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E24",
                                                                "calendar_dates.txt",
                                                                "exception_type",
                                                                y + 2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }


            // pre calendar date
            Dictionary<string, int> lastCalendarDictionary = new Dictionary<string, int>();

            for (int i = 0; i < calendarDateList.Count; i++)
            {
                int calendarDate;

                if (int.TryParse(calendarDateList[i].Date, out calendarDate) == false) { continue; }

                if (lastCalendarDictionary.ContainsKey(calendarDateList[i].ServiceId))
                {
                    if (lastCalendarDictionary[calendarDateList[i].ServiceId] < calendarDate)
                    {
                        lastCalendarDictionary[calendarDateList[i].ServiceId] = calendarDate;
                    }
                }
                else
                {
                    lastCalendarDictionary.Add(calendarDateList[i].ServiceId, calendarDate);
                }
            }
        }

        /// <summary>
        /// fare_attributesのVALUEチェック
        /// </summary>
        /// <param name="fareAttributeList">運賃属性 情報リスト</param>
        public void CheckValueFareAttribute(List<FareAttribute> fareAttributeList)
        {
            // Reports E25 for each fare attribute whose price does not parse as a decimal. The
            // parse uses the current culture and the default number style, which accepts a sign,
            // surrounding spaces and group separators. So '-100' passes, and '1,000' passes under
            // a culture that groups with commas. An empty value or one with a currency word
            // attached fails.
            if (fareAttributeList.Count == 0) { return; }

            string errorMessage = "";
            IEnumerable<int> query = fareAttributeList.Select((x, i) => new { x, i })
                                      .Where(x => decimal.TryParse(x.x.Price, out var _) == false)
                                      .Select(x => x.i);

            foreach (int y in query)
            {
                errorMessage = "数字以外の値が記述されています。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E25",
                                                                "fare_attributes.txt",
                                                                "price",
                                                                y + 2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }
        }

        /// <summary>
        /// tripsのVALUEチェック
        /// </summary>
        /// <param name="tripList">便 情報リスト</param>
        public void CheckValueTrip(List<Trip> tripList, List<string> columns)
        {
            // direction_id is checked only when trips.txt has that column. An empty value is
            // allowed. Anything other than '0' or '1' gets E27, reported at list index + 2.
            if (tripList.Count == 0) { return; }

            string errorMessage = "";

            // direction_id
            if (columns.IndexOf("direction_id") > -1)
            {
                IEnumerable<int> query = tripList.Select((x, i) => new { x, i })
                                            .Where(x => x.x.DirectionId != "" && x.x.DirectionId != "0" && x.x.DirectionId != "1")
                                            .Select(x => x.i);

                foreach (int y in query)
                {
                    errorMessage = "「0」「1」以外の値が記述されています。";

                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                    ErrorType.エラー,
                                                                    "E27",
                                                                    "trips.txt",
                                                                    "direction_id",
                                                                    y + 2,
                                                                    errorMessage);

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                }
            }
        }

        /// <summary>
        /// feed_infoのVALUEチェック
        /// </summary>
        /// <param name="endDate">提供終了日</param>
        public void CheckValueEndDate(string endDate)
        {
            // Checks feed_end_date. An empty value is skipped, a malformed one gives E26, and a
            // valid one is compared with now for W03 (ending soon) or E45 (ended). All findings
            // use row 2, the line after the header of feed_info.txt.
            if (endDate == "") { return; }

            // Double quotes are removed first, so a quoted value is judged by its digits. The
            // empty test above runs before this, so a value made only of quotes becomes empty here
            // and then fails the format check with E26.
            endDate = endDate.Replace("\"", "");

            string errorMessage = "";
            // Both tests are needed. The pattern rejects anything but eight digits, and
            // TryParseExact rejects eight digits that form no real day, such as month 13 or day
            // 32.
            if (StringUtil.IsMatch(endDate, @"^\d{8}$") == false || DateTime.TryParseExact(endDate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _) == false)
            {
                errorMessage = "日付の書式に誤りがあります。";

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                ErrorType.エラー,
                                                                "E26",
                                                                "feed_info.txt",
                                                                "feed_end_date",
                                                                2,
                                                                errorMessage);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
            }
            else
            {
                // Slicing into 4, 2 and 2 digits works because the value has just matched eight
                // digits and parsed as yyyyMMdd, so year, month and day are all in range for the
                // DateTime constructor.
                DateTime endDateCalc = new DateTime(Util.StringUtil.ParseInt(endDate.Substring(0, 4)), Util.StringUtil.ParseInt(endDate.Substring(4, 2)), Util.StringUtil.ParseInt(endDate.Substring(6, 2)));
                DateTime dateTimeNow = DateTime.Now;
                // Same day-truncation rule as CheckTimeLimit. An end date of today gives Days 0
                // and the W03 warning, and E45 starts on the following day.
                TimeSpan errorcheck_date_diff = endDateCalc - dateTimeNow;

                if (errorcheck_date_diff.Days >= 0 && errorcheck_date_diff.Days < DataCheckLogic.DEADLINE_APPROACHING)
                {
                    errorMessage = "提供終了日が迫っています。";

                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.その他のエラー,
                                                                    ErrorType.警告,
                                                                    "W03",
                                                                    "feed_info.txt",
                                                                    "feed_end_date",
                                                                    2,
                                                                    errorMessage);

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.その他のエラー, errorPlace);
                }

                if (errorcheck_date_diff.Days < 0)
                {
                    errorMessage = "提供終了日が過ぎています。";

                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.その他のエラー,
                                                                    ErrorType.エラー,
                                                                    "E45",
                                                                    "feed_info.txt",
                                                                    "feed_end_date",
                                                                    2,
                                                                    errorMessage);

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.その他のエラー, errorPlace);
                }
            }
        }

        /// <summary>
        /// stopsのLatLonチェック
        /// </summary>
        /// <param name="stopList">停留所 情報リスト</param>
        public void CheckLatLon(List<Stop> stopList)
        {

            // Reports E31 for each stop whose latitude lies outside LAT_SOUTH_END..LAT_NORTH_END,
            // and E32 for a longitude outside LON_WEST_END..LON_EAST_END. The bounds are
            // inclusive, so a value equal to an end passes. Row numbers are the list index + 2,
            // and an empty list simply produces nothing.
            double lat = 0;
            double lon = 0;
            string errorMessage = "";

            for (int i = 0; i < stopList.Count; i++)
            {
                // Both values must parse as double, using the current culture, before either check
                // runs. A stop with a valid latitude but a non-numeric longitude gets no E31
                // either.
                if (double.TryParse(stopList[i].Lat, out lat) && double.TryParse(stopList[i].Lon, out lon))
                {
                    // Example: a stop at latitude 0 and longitude 0 is below both the southern and
                    // western ends, so it gets both E31 and E32.
                    if (lat > LAT_NORTH_END || lat < LAT_SOUTH_END)
                    {
                        errorMessage = "緯度が日本以外の地点を指している可能性があります。緯度：" + lat + "";

                        DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                        ErrorType.エラー,
                                                                        "E31",
                                                                        "stops.txt",
                                                                        "stop_lat",
                                                                        i + 2,
                                                                        errorMessage);

                        _outputDataCheck.AddDataError(errorPlace);
                        _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                    }

                    if (lon > LON_EAST_END || lon < LON_WEST_END)
                    {
                        errorMessage = "経度が日本以外の地点を指している可能性があります。経度：" + lon + "";

                        DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                        ErrorType.エラー,
                                                                        "E32",
                                                                        "stops.txt",
                                                                        "stop_lon",
                                                                        i + 2,
                                                                        errorMessage);

                        _outputDataCheck.AddDataError(errorPlace);
                        _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                    }
                }
            }
        }

        /// <summary>
        /// stop_timesでひとつしか停留所が登録されていないtripのチェック
        /// </summary>
        /// <param name="stopTimeList">時刻表情報リスト</param>
        public void CheckOneStopTrip(List<StopTime> stopTimeList)
        {
            // Groups stop times by TripId and raises E33 for each trip that has exactly one stop
            // time. Groups come only from existing rows, so a trip with no stop times never
            // appears.
            var hitList = stopTimeList.GroupBy(st => st.TripId);

            string errorMessage = "";

            foreach (var group in hitList)
            {
                if (group.Count() == 1)
                {
                    // With a group of one, the first match by TripId is that single row, so its
                    // RowNo points at the line in question.
                    int index = stopTimeList.FindIndex(st => st.TripId == group.Key);
                    errorMessage = "停留所が１つしか存在しない便があります。trip_id：" + group.Key + "";

                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                    ErrorType.エラー,
                                                                    "E33",
                                                                    "stop_times.txt",
                                                                    "",
                                                                    stopTimeList[index].RowNo,
                                                                    errorMessage);

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                }
            }
        }

        /// <summary>
        /// 停留所間の距離が近すぎるか否か(停留所属性がある場合はStop,Poleのみ見る)
        /// </summary>
        /// <param name="stopList">停留所 情報リスト</param>
        public void CheckNearStops(List<Stop> stopList, bool isStopAndPole)
        {
            // Compares every pair of stops once, since compare_i starts at i + 1. It warns with
            // W02 when CoordinateUtil.GetDistance returns 2 or less. For n stops that is n(n-1)/2
            // comparisons, for example 4,950 for 100 stops.
            double difference_meter = -1;//メートル単位の停留所間の距離。
            String errorMessage = "";
            double o_longitude = 0; //Original longitude=経度。比較元の経度。
            double o_latitude = 0;  //Original latitude=緯度。比較元の緯度。
            double compare_longitude = 0;   //Compare longitude=経度。比較先の経度。
            double compare_latitude = 0;    //Compare latitude=緯度。比較先の緯度。


            for (int i = 0; i < stopList.Count; i++)
            {

                // With isStopAndPole set, location_type '1' entries are left out on both sides of
                // a pair. Otherwise every stop takes part.
                if (isStopAndPole && stopList[i].LocationType == "1") { continue; }

                for (int compare_i = (i + 1); compare_i < stopList.Count; compare_i++)
                {
                    if (isStopAndPole && stopList[compare_i].LocationType == "1") { continue; }

                    // 緯度・経度が「0」の場合は、対象外とする
                    if (stopList[i].Lon == "0" || stopList[i].Lat == "0" || stopList[compare_i].Lon == "0" || stopList[compare_i].Lat == "0")
                    {
                        continue;
                    }

                    if (stopList[i].Id == stopList[compare_i].Id)//番号が同じ場合は比較の必要が無い。
                    {
                        continue;
                    }


                    // Only the exact text '0' is skipped above, so '0.0' reaches this point.
                    // Coordinates that do not parse skip the pair silently. Stops sharing an Id
                    // are also never compared with each other.
                    if (double.TryParse(stopList[i].Lon, out o_longitude) == false ||
                        double.TryParse(stopList[i].Lat, out o_latitude) == false ||
                        double.TryParse(stopList[compare_i].Lon, out compare_longitude) == false ||
                        double.TryParse(stopList[compare_i].Lat, out compare_latitude) == false)
                    {
                        continue;
                    }

                    // A pair with either point outside longitude -180..180 or latitude -90..90 is
                    // skipped rather than measured.
                    if (-180.0 <= o_longitude && o_longitude <= 180.0 &&
                        -180.0 <= compare_longitude && compare_longitude <= 180.0 &&
                        -90.0 <= o_latitude && o_latitude <= 90.0 &&
                        -90.0 <= compare_latitude && compare_latitude <= 90.0
                        )
                    {
                        difference_meter = CoordinateUtil.GetDistance(o_longitude, o_latitude, compare_longitude, compare_latitude);

                        if (difference_meter <= 2)// GPSの測定精度である約2メートルで判定する。
                                                  // 100メートルとかだと、バス専用ターミナル発着でも、この指摘内容が出てくるはずである。
                                                  // 誤った指摘をしないよう、GPSの精度である2メートルとした。
                        {
                            errorMessage = "停留所間の距離が近すぎます（2m以内）。１つ目のstop_id：" + stopList[i].Id + "、２つ目のstop_id：" + stopList[compare_i].Id + "";

                            // Reported with row -1 because the finding concerns two rows, and both
                            // stop_ids go in the message. Three stops all within 2 of one another
                            // yield three warnings, one per pair.
                            DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                          ErrorType.警告,
                                                                          "W02",
                                                                          "stops.txt",
                                                                          "stop_lon/stop_lat",
                                                                          -1,
                                                                          errorMessage);

                            _outputDataCheck.AddDataError(errorPlace);
                            _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GTFS項目名取得
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="fieldName">項目名</param>
        /// <returns></returns>
        public String GetGTFSFieldName(String fileName, String fieldName)
        {

            // Maps an entity property name to its GTFS column name for the given file. For
            // example, ('stops.txt', 'Lat') gives 'stop_lat' and ('trips.txt', 'Id') gives
            // 'trip_id'. The same property name maps differently per file, which is why the file
            // is matched first.
            if (fileName == "agency.txt")
            {
                if (fieldName == "Id") { return "agency_id"; }
                if (fieldName == "Name") { return "agency_name"; }
            }
            else

            if (fileName == "stops.txt")
            {
                if (fieldName == "Id") { return "stop_id"; }
                if (fieldName == "Name") { return "stop_name"; }
                if (fieldName == "Lat") { return "stop_lat"; }
                if (fieldName == "Lon") { return "stop_lon"; }
                if (fieldName == "ZoneId") { return "zone_id"; }
                if (fieldName == "LocationType") { return "location_type"; }
            }
            else

            if (fileName == "routes.txt")
            {
                if (fieldName == "Id") { return "route_id"; }
                if (fieldName == "AgencyId") { return "agency_id"; }
                if (fieldName == "ShortName") { return "route_short_name"; }
                if (fieldName == "LongName") { return "route_long_name"; }
                if (fieldName == "Desc") { return "route_desc"; }
                if (fieldName == "Color") { return "route_color"; }
            }
            else

            if (fileName == "trips.txt")
            {
                if (fieldName == "RouteId") { return "route_id"; }
                if (fieldName == "ServiceId") { return "service_id"; }
                if (fieldName == "Id") { return "trip_id"; }
                if (fieldName == "Headsign") { return "trip_headsign"; }
                if (fieldName == "DirectionId") { return "direction_id"; }
                if (fieldName == "BlockId") { return "block_id"; }
                if (fieldName == "JpTripDesc") { return "jp_trip_desc"; }
                if (fieldName == "JpTripDescSymbol") { return "jp_trip_desc_symbol"; }
            }
            else

            if (fileName == "stop_times.txt")
            {
                if (fieldName == "TripId") { return "trip_id"; }
                if (fieldName == "ArrivalTime") { return "arrival_time"; }
                if (fieldName == "DepartureTime") { return "departure_time"; }
                if (fieldName == "StopId") { return "stop_id"; }
                // The property name here is StopSequenceString, so only that exact text maps to
                // stop_sequence. 'StopSequence' would be returned unchanged.
                if (fieldName == "StopSequenceString") { return "stop_sequence"; }
                if (fieldName == "StopHeadsign") { return "stop_headsign"; }
                if (fieldName == "PickupType") { return "pickup_type"; }
                if (fieldName == "DropOffType") { return "drop_off_type"; }
                if (fieldName == "ShapeDistTraveled") { return "shape_dist_traveled"; }
            }
            else

            if (fileName == "calendar.txt")
            {
                if (fieldName == "ServiceId") { return "service_id"; }
                if (fieldName == "MondayString") { return "monday"; }
                if (fieldName == "TuesdayString") { return "tuesday"; }
                if (fieldName == "WednesdayString") { return "wednesday"; }
                if (fieldName == "ThursdayString") { return "thursday"; }
                if (fieldName == "FridayString") { return "friday"; }
                if (fieldName == "SaturdayString") { return "saturday"; }
                if (fieldName == "SundayString") { return "sunday"; }
                if (fieldName == "StartDateString") { return "start_date"; }
                if (fieldName == "EndDateString") { return "end_date"; }
            }
            else

            if (fileName == "calendar_dates.txt")
            {
                if (fieldName == "ServiceId") { return "service_id"; }
                if (fieldName == "Date") { return "date"; }
                if (fieldName == "ExceptionTypeString") { return "exception_type"; }
            }
            else

            if (fileName == "fare_attributes.txt")
            {
                if (fieldName == "FareId") { return "fare_id"; }
                if (fieldName == "Price") { return "price"; }
            }
            else

            if (fileName == "fare_rules.txt")
            {
                if (fieldName == "FareId") { return "fare_id"; }
                if (fieldName == "RouteId") { return "route_id"; }
                if (fieldName == "OriginId") { return "origin_id"; }
                if (fieldName == "DestinationId") { return "destination_id"; }
                if (fieldName == "ContainsId") { return "contains_id"; }
            }
            else

            if (fileName == "translations.txt")
            {
                if (fieldName == "TransId") { return "trans_id"; }
                if (fieldName == "Lang") { return "lang"; }
                // TranslationWord maps to 'translation', which does not follow the name pattern of
                // most other entries.
                if (fieldName == "TranslationWord") { return "translation"; }
            }

            // Reached for an unknown file, and also for a known file whose field has no mapping.
            // For example, ('agency.txt', 'Url') returns 'Url' as given.
            return fieldName;
        }

        /// <summary>
        /// stopsとfare_ruleのzone_idチェック
        /// </summary>
        /// <param name="stopList">停留所情報リスト</param>
        /// <param name="fareRuleList">運賃ルール情報リスト</param>
        public void CheckValueEmptyZoneId(List<Stop> stopList, List<FareRule> fareRuleList)
        {
            // Raises a single E05 when any fare rule uses origin_id or destination_id while no
            // stop has a zone_id. Both lists must be non-empty for the check to run. Example: one
            // rule with origin_id 'A' and every stop with an empty ZoneId gives E05. A single stop
            // with any non-empty ZoneId clears it, whether or not that value matches.
            if (stopList.Count == 0) { return; }
            if (fareRuleList.Count == 0) { return; }

            bool existZone_id = false;
            bool existOriginOrDestination = false;

            // zoneIdのチェック
            if (stopList.Count(s => s.ZoneId != "") > 0)
            {
                existZone_id = true;
            }

            // originIdまたはdestinationIdのチェック
            if (fareRuleList.Count(f => f.OriginId != "") > 0 || fareRuleList.Count(f => f.DestinationId != "") > 0)
            {
                existOriginOrDestination = true;
            }

            if (existOriginOrDestination)
            {
                if (existZone_id == false)
                {
                    // Row -1 is used because the finding concerns the stops file as a whole.
                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                    ErrorType.エラー,
                                                                    "E05",
                                                                    "stops.txt",
                                                                    "zone_id",
                                                                    -1,
                                                                    "運賃データが存在する場合は、zone_idは必須です。");

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                }
            }
        }

        /// <summary>
        /// 同一区間の距離(shape_dist_traveled)のばらつきを判定
        /// </summary>
        /// <param name="stopTimes">時刻表情報リスト</param>
        /// <param name="stopIdDic">停留所ディクショナリー</param>
        public void CheckDistanceSame(List<StopTime> stopTimes, Dictionary<string, Stop> stopIdDic)
        {
            // Collects the shape_dist_traveled interval from every trip for each ordered pair of
            // consecutive stops, then warns W13 when the intervals for the same pair disagree too
            // much. Pairs are keyed by both stops' Id and Name, so A to B and B to A are separate
            // sections.
            Dictionary<string, List<StopTime>> stopTimesTripDict = new Dictionary<string, List<StopTime>>();
            Dictionary<string, List<int>> shapeDistTripDict = new Dictionary<string, List<int>>();
            List<StopTime> stopTimesList = new List<StopTime>();
            List<string> stopTimesTripKeys = new List<string>();
            List<string> showKeys;
            string shapeDictKey = "";

            int maxDist = -1;
            int minDist = -1;
            int intervalDist = -1;
            List<string> arrayShow = new List<string>();
            string message = "";


            // stopTimesをtrip毎にDictionaryにする
            foreach (StopTime stopTime in stopTimes)
            {
                if (stopTimesTripDict.ContainsKey(stopTime.TripId))
                {
                    stopTimesTripDict[stopTime.TripId].Add(stopTime);
                }
                else
                {
                    // Keeps input order within each trip. Sorting by StopSequence happens in the
                    // next loop.
                    stopTimesTripDict.Add(stopTime.TripId, new List<StopTime> { stopTime });
                }
            }

            stopTimesTripKeys = stopTimesTripDict.Keys.ToList();
            foreach (string key in stopTimesTripKeys)
            {
                // Sorted by StopSequence so that neighbours in the list are consecutive stops of
                // the trip. OrderBy is stable, so equal sequence numbers keep their input order.
                stopTimesList = stopTimesTripDict[key].OrderBy(st => st.StopSequence).ToList();

                for (int i = 0; i < (stopTimesList.Count - 1); i++)
                {
                    // A ShapeDistTravel of -1 on either end skips only that pair. The trip's other
                    // pairs still count.
                    if (stopTimesList[i].ShapeDistTravel == -1 || stopTimesList[i + 1].ShapeDistTravel == -1) { continue; }

                    // Example: stops at 1200 and 1650 give an interval of 450.
                    intervalDist = stopTimesList[i + 1].ShapeDistTravel - stopTimesList[i].ShapeDistTravel;

                    // Pairs with a stop that is missing from stopIdDic are skipped, because its
                    // name cannot be looked up for the key.
                    if (stopIdDic.ContainsKey(stopTimesList[i].StopId) == false ||
                       stopIdDic.ContainsKey(stopTimesList[i + 1].StopId) == false)
                    {
                        continue;
                    }

                    // The key layout is fromId|fromName|toId|toName. The output step splits it on
                    // '|' and reads the names at positions 1 and 3 and the ids at 0 and 2.
                    shapeDictKey = stopIdDic[stopTimesList[i].StopId].Id + "|" +
                                 stopIdDic[stopTimesList[i].StopId].Name + "|" +
                                 stopIdDic[stopTimesList[i + 1].StopId].Id + "|" +
                                 stopIdDic[stopTimesList[i + 1].StopId].Name;

                    if (shapeDistTripDict.ContainsKey(shapeDictKey))
                    {
                        shapeDistTripDict[shapeDictKey].Add(intervalDist);
                    }
                    else
                    {
                        shapeDistTripDict.Add(shapeDictKey, new List<int> { intervalDist });
                    }
                }
            }

            // 出力用データ
            showKeys = shapeDistTripDict.Keys.ToList();


            foreach (string key in showKeys)
            {
                arrayShow = key.Split('|').ToList();
                // Each key's list holds at least one interval. With a single trip, min equals max
                // and none of the conditions below can fire.
                maxDist = ArrayUtil.GetMax(shapeDistTripDict[key]);
                minDist = ArrayUtil.GetMin(shapeDistTripDict[key]);


                // The message lists the departure name with its code, the arrival name with its
                // code, and then the minimum and maximum interval.
                message = "発：" + arrayShow[1] + "(コード：" + arrayShow[0] + ")、着：" + arrayShow[3] + "(コード：" + arrayShow[2] + ")、最小距離：" + minDist + "m、最大距離：" + maxDist + "m";

                // Short sections, with a minimum under 300, warn when the spread is 300 or more.
                // Intervals 250 and 600 spread 350 and warn, while 250 and 500 spread 250 and do
                // not.
                if (minDist < 300)
                {
                    if (Math.Abs(maxDist - minDist) < 300)
                    {
                        continue;
                    }
                    else
                    {
                        // Every W13 uses row -1 because a section spans many trips. The message
                        // carries the stop names, ids and the min and max interval instead.
                        DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                           ErrorType.警告,
                                                                           "W13",
                                                                           "stop_times.txt",
                                                                           "shape_dist_traveled",
                                                                           -1,
                                                                           "300m未満で距離差が300m以上の区間があります。" + message);

                        _outputDataCheck.AddDataError(errorPlace);
                        _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                    }
                }
                else
                {
                    // Longer sections warn when the spread is 500 or more, or else when the
                    // longest is at least twice the shortest. Intervals 400 and 850 spread 450,
                    // but 800 ≤ 850, so they warn. Intervals 1000 and 1400 spread 400, and 2000 >
                    // 1400, so they do not.
                    if (Math.Abs(maxDist - minDist) >= 500)
                    {
                        DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                          ErrorType.警告,
                                                                          "W13",
                                                                          "stop_times.txt",
                                                                          "shape_dist_traveled",
                                                                          -1,
                                                                          "300m以上で距離差が500m以上の区間があります。" + message);
                        _outputDataCheck.AddDataError(errorPlace);
                        _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                    }
                    else if (minDist * 2 <= maxDist)
                    {
                        // Tried only when the 500 spread rule did not fire, so a section that
                        // meets both rules gets one W13 carrying the 500 text.
                        DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.値不正,
                                                                          ErrorType.警告,
                                                                          "W13",
                                                                          "stop_times.txt",
                                                                          "shape_dist_traveled",
                                                                          -1,
                                                                          "300m以上で距離差が倍以上の区間があります。" + message);
                        _outputDataCheck.AddDataError(errorPlace);
                        _outputDataCheck.WriteErrorFile(CategoryType.値不正, errorPlace);
                    }
                }
            }
        }

        /// <summary>
        /// 停車時刻の秒に0以外が生成されているか否かを判定
        /// </summary>
        /// <param name="stopTimes">時刻表情報リスト</param>
        /// <param name="stopIdDic">停留所ディクショナリー</param>
        public void CheckSecond(List<StopTime> stopTimes, Dictionary<string, Stop> stopIdDic)
        {
            // Warns W14 for every stop time whose arrival or departure seconds are not 0. The
            // message names the trip, the stop, its name and sequence, and only the time or times
            // with non-zero seconds. The message list is reused and cleared at the start of each
            // stop time.
            List<string> message = new List<string>();
            int depTimeSecond = -1;
            int arrTimeSecond = -1;

            foreach (StopTime stopTime in stopTimes)
            {
                message.Clear();
                arrTimeSecond = stopTime.GetArrivalTimeSecond();
                depTimeSecond = stopTime.GetDepartureTimeSecond();

                // Stop times whose stop is not in stopIdDic are skipped, because the message needs
                // the stop's name.
                if (stopIdDic.ContainsKey(stopTime.StopId) == false)
                {
                    continue;
                }

                // Example: if arrTimeSecond is 30 and depTimeSecond is 0, the message gets the
                // lead text and the arrival time only, joined with '、'.
                if (depTimeSecond != 0 || arrTimeSecond != 0)
                {
                    message.Add("停車時刻の秒に0以外が記載されています。便番号:"
                                                                          + stopTime.TripId
                                                                          + "、停留所:"
                                                                          + stopTime.StopId

                                                                          + "(名称:"
                                                                          + stopIdDic[stopTime.StopId].Name
                                                                          + "、"
                                                                          + stopTime.StopSequence
                                                                          + "番目)");

                    if (arrTimeSecond != 0)
                    {
                        message.Add("着時刻:" + stopTime.GetArrivalTime());
                    }

                    if (depTimeSecond != 0)
                    {
                        message.Add("発時刻:" + stopTime.GetDepartureTime());
                    }

                    // One warning is raised per stop time, so a trip whose times all carry seconds
                    // produces one W14 per stop.
                    DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.その他のエラー,
                                                                       ErrorType.警告,
                                                                       "W14",
                                                                       "stop_times.txt",
                                                                       "arrival_time/departure_time",
                                                                       -1,
                                                                       string.Join("、", message));

                    _outputDataCheck.AddDataError(errorPlace);
                    _outputDataCheck.WriteErrorFile(CategoryType.その他のエラー, errorPlace);

                }
            }
        }

        /// <summary>
        /// demand区間が存在するか判定
        /// </summary>
        /// <param name="root">GTFSデータ</param>
        public void CheckDemand(GTFSDataRoot root)
        {

            // Reports one W16 warning per trip id returned by root.GetDemandTrip(). The variable
            // errorCode holds the message text, while the code itself is W16.
            List<string> demandTripList = root.GetDemandTrip();
            string errorCode = "";

            // An empty list ends the method without any report.
            if (demandTripList.Count == 0) { return; }

            // Trip ids are reported as returned, so an id that appears twice gives two warnings.
            foreach (string tripId in demandTripList)
            {
                errorCode = "デマンド区間が含まれています。便ID：" + tripId;

                DataErrorPlace errorPlace = new DataErrorPlace(CategoryType.その他のエラー,
                                                                   ErrorType.警告,
                                                                   "W16",
                                                                   "stop_times.txt",
                                                                   "pickup_type／drop_off_type",
                                                                   -1,
                                                                   errorCode);

                _outputDataCheck.AddDataError(errorPlace);
                _outputDataCheck.WriteErrorFile(CategoryType.その他のエラー, errorPlace);

            }
        }

        #endregion
    }
}
