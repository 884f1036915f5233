/*
 * Finds repeated identifiers in parsed GTFS tables and reports each repeat as an error through the
 * OutputDataCheck given to the constructor. The list-based checks group records by their
 * identifier and treat the first record of each group as the original and every later record as a
 * duplicate. For each duplicate they build a DataErrorPlace with code E34 and row position -1,
 * then pass it to AddDataError and WriteErrorFile in that order. The stop-time check instead
 * tracks trip and sequence pairs in a dictionary, reports E35 and returns nothing. Every method
 * returns at once on an empty list, and a null list throws when Count is read.
 */
using System.Collections.Generic;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.IO;

namespace GTFSCommon.Logic.DataCheck
{
    /// <summary>
    /// 値の重複に関するデータチェック処理を実行します。
    /// </summary>
    public class Duplication
    {
        #region プロパティ
        /// <summary>
        /// データチェック結果を出力する場合に使用する<see cref="GTFSCommon.IO.OutputDataCheck"/>オブジェクトを取得します。
        /// </summary>
        private OutputDataCheck _outputDataCheck;
        /// <summary>
        /// データチェック結果を出力する場合に使用する<see cref="GTFSCommon.IO.OutputDataCheck"/>オブジェクトを取得します。
        /// </summary>
        public OutputDataCheck OutputDataCheck => _outputDataCheck;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// <see cref="GTFSCommon.Logic.DataCheck.Duplication"/>クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="outputDataCheck">データチェック結果の出力処理を実行する<see cref="GTFSCommon.IO.OutputDataCheck"/>オブジェクト</param>
        public Duplication(OutputDataCheck outputDataCheck)
        {
            this._outputDataCheck = outputDataCheck;
        }
        #endregion

        #region ロジック
        /// <summary>
        /// 事業者情報に関する値の重複があるかどうかをチェックします。
        /// </summary>
        /// <param name="agencyList">事業者情報(agency.txt)</param>
        /// <returns>戻り値を格納したList</returns>
        public List<Agency> GetDuplicationAgency(List<Agency> agencyList)
        {
            // Returns only the extra records. With ids A, B, A, A the result holds the second and
            // third A, while the first A and B are not reported. An empty input yields a new empty
            // list without touching the output object.
            var duplicationList = new List<Agency>();
            string message = "";
            if (agencyList.Count == 0)
            {
                return new List<Agency>();
            }

            duplicationList = new List<Agency>();

            // エラーデータ赤ければ返す
            duplicationList = agencyList.GroupBy(a => a.Id).SelectMany(grp => grp.Skip(1)).ToList();

            message = "";
            // GroupBy keeps records in input order within each group, so Skip(1) removes exactly
            // the earliest record per id. Every record left here is a later repeat.
            foreach (Agency agency in duplicationList)
            {
                message = string.Format("値が重複しています。agency_id:{0}", agency.Id);
                // The row position is -1, so the error names the file and column but no row, and
                // the message carries the id.
                DataErrorPlace error = new DataErrorPlace(CategoryType.値の重複, ErrorType.エラー, "E34", "agency.txt", "agency_id", -1, message);

                // The same error object goes to AddDataError and then to WriteErrorFile under the
                // 値の重複 category. Both calls happen once per duplicate, so an id that appears three
                // times yields two errors.
                _outputDataCheck.AddDataError(error);
                _outputDataCheck.WriteErrorFile(CategoryType.値の重複, error);
            }

            return duplicationList;
        }

        /// <summary>
        /// 停留所情報に関する値の重複があるかどうかをチェックします。
        /// </summary>
        /// <param name="stopList">停留所情報(stops.txt)</param>
        /// <returns>戻り値を格納したList</returns>
        public List<Stop> GetDuplicationStop(List<Stop> stopList)
        {
            // Uses the same grouping as the agency check, keyed by the stop Id.
            var duplicationList = new List<Stop>();
            string message = "";
            if (stopList.Count == 0)
            {
                return new List<Stop>();
            }

            duplicationList = new List<Stop>();

            // エラーデータ赤ければ返す
            duplicationList = stopList.GroupBy(a => a.Id).SelectMany(grp => grp.Skip(1)).ToList();

            message = "";
            foreach (Stop stop in duplicationList)
            {
                // Repeats of an empty-string Id are not reported, but they stay in the returned
                // list. With Ids "", "", S1, S1 the method writes one error for S1 and returns
                // both the second "" and the second S1.
                if (stop.Id == "")
                {
                    continue;
                }

                message = string.Format("値が重複しています。stop_id:{0}", stop.Id);
                DataErrorPlace error = new DataErrorPlace(CategoryType.値の重複, ErrorType.エラー, "E34", "stops.txt", "stop_id", -1, message);

                _outputDataCheck.AddDataError(error);
                _outputDataCheck.WriteErrorFile(CategoryType.値の重複, error);
            }

            return duplicationList;
        }

        /// <summary>
        /// 系統情報に関する値の重複があるかどうかをチェックします。
        /// </summary>
        /// <param name="routeList">系統情報(routes.txt)</param>
        /// <returns>戻り値を格納したList</returns>
        public List<Route> GetDuplicationRoute(List<Route> routeList)
        {
            // Uses the same grouping as the agency check, keyed by the route Id.
            var duplicationList = new List<Route>();
            string message = "";
            if (routeList.Count == 0)
            {
                return new List<Route>();
            }

            duplicationList = new List<Route>();

            // エラーデータ赤ければ返す
            duplicationList = routeList.GroupBy(a => a.Id).SelectMany(grp => grp.Skip(1)).ToList();

            message = "";
            foreach (Route route in duplicationList)
            {
                message = string.Format("値が重複しています。route_id:{0}", route.Id);
                DataErrorPlace error = new DataErrorPlace(CategoryType.値の重複, ErrorType.エラー, "E34", "routes.txt", "route_id", -1, message);

                _outputDataCheck.AddDataError(error);
                _outputDataCheck.WriteErrorFile(CategoryType.値の重複, error);
            }

            return duplicationList;
        }

        /// <summary>
        /// 便に関する値の重複があるかどうかをチェックします。
        /// </summary>
        /// <param name="tripList">便情報(trips.txt)</param>
        /// <returns>戻り値を格納したList</returns>
        public List<Trip> GetDuplicationTrip(List<Trip> tripList)
        {
            // Uses the same grouping as the agency check, keyed by the trip Id.
            var duplicationList = new List<Trip>();
            string message = "";
            if (tripList.Count == 0)
            {
                return new List<Trip>();
            }

            duplicationList = new List<Trip>();

            // エラーデータ赤ければ返す
            duplicationList = tripList.GroupBy(a => a.Id).SelectMany(grp => grp.Skip(1)).ToList();

            message = "";
            foreach (Trip trip in duplicationList)
            {
                message = string.Format("値が重複しています。trip_id:{0}", trip.Id);
                DataErrorPlace error = new DataErrorPlace(CategoryType.値の重複, ErrorType.エラー, "E34", "trips.txt", "trip_id", -1, message);

                _outputDataCheck.AddDataError(error);
                _outputDataCheck.WriteErrorFile(CategoryType.値の重複, error);
            }

            return duplicationList;
        }

        /// <summary>
        /// 時刻に関する値の重複があるかどうかをチェックします。
        /// </summary>
        /// <param name="stopTimeList">時刻情報(stop_times.txt)</param>
        public void GetDuplicationStopTime(List<StopTime> stopTimeList)
        {
            // Unlike the other checks, this one returns nothing, so callers only see its results
            // through the output object.
            if (stopTimeList.Count == 0)
            {
                return;
            }

            string message = "";

            // Only the keys matter; the values are empty strings. The first row for a pair is
            // stored, and every later row is reported. A trip T1 with stop_sequence 3 appearing
            // three times gives two E35 errors.
            Dictionary<string, string> checkDic = new Dictionary<string, string>();
            string key = "";

            foreach (StopTime stopTime in stopTimeList)
            {
                // Rows with a StopSequence of -1 take no part in the check and are neither stored
                // nor reported.
                if (stopTime.StopSequence == -1)
                {
                    continue;
                }

                // Joins trip id and sequence with "###", so trip T1 and sequence 3 become
                // "T1###3".
                key = stopTime.TripId + "###" + stopTime.StopSequence;

                if (checkDic.ContainsKey(key))
                {
                    // エラー情報追加
                    message = string.Format("値が重複しています。trip_id:{0}、stop_sequence:{1}", stopTime.TripId, stopTime.StopSequence);
                    // E35 points at the stop_sequence column, while the E34 checks name the id
                    // column.
                    DataErrorPlace error = new DataErrorPlace(CategoryType.値の重複, ErrorType.エラー, "E35", "stop_times.txt", "stop_sequence", -1, message);

                    _outputDataCheck.AddDataError(error);
                    _outputDataCheck.WriteErrorFile(CategoryType.値の重複, error);
                }
                else
                {
                    checkDic.Add(key, "");
                }
            }
        }

        /// <summary>
        /// 運行カレンダーに関する値の重複があるかどうかをチェックします。
        /// </summary>
        /// <param name="calendarList">運行カレンダー情報(calendar.txt)</param>
        /// <returns>戻り値を格納したList</returns>
        public List<Calendar> GetDuplicationCalendar(List<Calendar> calendarList)
        {
            // Keyed by ServiceId: every calendar row after the first with the same service_id is a
            // duplicate.
            var duplicationList = new List<Calendar>();
            string message = "";

            if (calendarList.Count == 0)
            {
                return new List<Calendar>();
            }

            duplicationList = new List<Calendar>();

            // エラーデータ赤ければ返す
            duplicationList = calendarList.GroupBy(a => a.ServiceId).SelectMany(grp => grp.Skip(1)).ToList();

            message = "";
            foreach (Calendar calendar in duplicationList)
            {
                message = string.Format("値が重複しています。service_id:{0}", calendar.ServiceId);
                DataErrorPlace error = new DataErrorPlace(CategoryType.値の重複, ErrorType.エラー, "E34", "calendar.txt", "service_id", -1, message);

                _outputDataCheck.AddDataError(error);
                _outputDataCheck.WriteErrorFile(CategoryType.値の重複, error);
            }

            return duplicationList;
        }

        /// <summary>
        /// 運賃情報に関する値の重複があるかどうかをチェックします。
        /// </summary>
        /// <param name="fareAttributeList">運賃情報(fare_attributes.txt)</param>
        /// <returns>戻り値を格納したList</returns>
        public List<FareAttribute> GetDuplicationFareAttribute(List<FareAttribute> fareAttributeList)
        {
            // Uses the same grouping as the agency check, keyed by FareId.
            var duplicationList = new List<FareAttribute>();
            string message = "";

            if (fareAttributeList.Count == 0)
            {
                return new List<FareAttribute>();
            }

            duplicationList = new List<FareAttribute>();

            // エラーデータ赤ければ返す
            duplicationList = fareAttributeList.GroupBy(a => a.FareId).SelectMany(grp => grp.Skip(1)).ToList();

            message = "";
            foreach (FareAttribute fareAttribute in duplicationList)
            {
                // As with stops, repeats of an empty FareId are returned but not reported.
                if (fareAttribute.FareId == "")
                {
                    continue;
                }

                message = string.Format("値が重複しています。fare_id:{0}", fareAttribute.FareId);
                DataErrorPlace error = new DataErrorPlace(CategoryType.値の重複, ErrorType.エラー, "E34", "fare_attributes.txt", "fare_id", -1, message);

                _outputDataCheck.AddDataError(error);
                _outputDataCheck.WriteErrorFile(CategoryType.値の重複, error);
            }

            return duplicationList;
        }
        #endregion
    } // Duplication
} // GTFSCommon.Logic.DataCheck

//EOF
