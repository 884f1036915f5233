/*
 * Detects trips whose stop times overlap, either over the whole trip or over a run of consecutive
 * stops, and reports warning W07 or W08 through the shared OutputDataCheck. GetTripPartsList
 * splits one trip into segments between pairs of its stops. It files each segment in a dictionary
 * under a key built from the segment's short stop ids and its stop times, so trips with identical
 * stops and times land in the same list. CheckDuplicationDia fills that dictionary for every trip
 * in TripList found among the stop-time trips. For each set of colliding trips it keeps only the
 * segment group with the highest average rate, then chooses between a full-overlap and a
 * partial-overlap warning for that group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.DataCheck;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.IO;
using GTFSCommon.Util;

namespace GTFSCommon.Logic.DataCheck
{
    /// <summary>
    /// 値の重複に関するデータチェック処理を実行します。
    /// </summary>
    public class DuplicationDia
    {
        #region const @定数
        /// <summary>
        /// Segments for which Trip.GetRideTime returns less than this value are not recorded.
        /// Reaching such a segment ends the scan for that start stop.
        /// </summary>
        private const int RIDE_TIME_LOWER_LIMIT = 10;
        #endregion

        #region プロパティ
        /// <summary>
        /// 処理結果の出力先フォルダパスを取得または設定します。
        /// </summary>
        public string OutputFolderPath { get; set; }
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
        /// <see cref="GTFSCommon.Logic.DataCheck.DuplicationDia"/>クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="outputFolderPath">処理結果の出力先フォルダパス</param>
        /// <param name="outputDataCheck">データチェック結果の出力処理を実行する<see cref="GTFSCommon.IO.OutputDataCheck"/>オブジェクト</param>
        public DuplicationDia(string outputFolderPath, OutputDataCheck outputDataCheck)
        {
            this.OutputFolderPath = outputFolderPath;
            this._outputDataCheck = outputDataCheck;
        }
        #endregion

        #region ロジック
        /// <summary>
        /// ダイヤ重複に関してチェックします。
        /// </summary>
        /// <param name="gtfsRoot">GTFS情報(GTFSDataRoot)</param>
        /// <param name="stopDic">Key:停留所ID、Value:停留所名</param>
        /// <param name="tripRouteDic">Key:便ID、Value:系統ID</param>
        public void CheckDuplicationDia(GTFSDataRoot gtfsRoot, Dictionary<string, string> stopDic, Dictionary<string, string> tripRouteDic)
        {
            // Trips in TripList without an entry here are skipped in the first pass. The
            // partial-overlap branch also looks trips up here by id.
            Dictionary<string, Trip> tripDicForStopTime = gtfsRoot.GetTripListForStopTime(); // Key:便ID
            Dictionary<string, string> stopShortIdDic = gtfsRoot.GetStopShortIdDic(); // Key:停留所ID

            // If there are no stop-time trips, no stop names or no trip-to-route entries, nothing
            // is checked or reported.
            if(tripDicForStopTime.Count == 0 || stopDic.Count == 0 || tripRouteDic.Count == 0)
            {
                return;
            }

            #region 変数 @ローカル変数
            List<TripParts> tripPartsList = new List<TripParts>();
            bool isAll = true; // 重複率が100%の場合:true
            string message = "";
            string startStopName = "";
            string lastStopName = "";
            string removeKey = "";
            List<string> routes = new List<string>(); // 系統ID
            List<string> services = new List<string>(); // 曜日ID
            List<string> shortIds = new List<string>(); // 停留所ID
            List<int> rates = new List<int>(); // 重複率
            List<string> tripIdList = new List<string>(); // 便ID
            List<string> tripList = new List<string>(); // 便リスト
            List<string> tripRateList = new List<string>(); // 便リスト(重複率付き)
            // Keys combine the short stop ids and the time string from GetStopTimeParts. For
            // example, short ids s1, s2, s3 and time string t give "s1###s2###s3@@@t".
            Dictionary<string, List<TripParts>> tripPartsDicForStopTime = new Dictionary<string, List<TripParts>>(); // 停車時刻用パーツリスト格納用（Key:停留所IDと時刻を繋いだ文字列）
            Dictionary<string, double> averageDic = new Dictionary<string, double>();
            Dictionary<string, List<TripParts>> excludedTripPartsDic = new Dictionary<string, List<TripParts>>(); // 重複除外用パーツリスト格納用（Key:便IDを"###"で繋いだ文字列）
            Trip tmpTrip = new Trip();
            // dictionaryCount bounds all three loops in turn: first the number of trips in
            // TripList, then the number of segment keys, then the number of kept groups.
            int dictionaryCount = gtfsRoot.TripList.Count();
            List<string> keys;
            int i;
            #endregion

            // 1便ごとにリストを取得
            for (i = 0; i < dictionaryCount; i++)
            {
                if(tripDicForStopTime.ContainsKey((gtfsRoot.TripList[i].Id)))
                {
                    // 各便の区間重複確認用docPartsリスト、区間内リスト
                    GetTripPartsList(tripDicForStopTime[gtfsRoot.TripList[i].Id], stopShortIdDic, ref tripPartsDicForStopTime);
                }
            }

            keys = tripPartsDicForStopTime.Keys.ToList();
            dictionaryCount = keys.Count;
            
            for (i = 0; i < dictionaryCount; i++)
            {
                // tripが2つ以上あるか
                if (tripPartsDicForStopTime[keys[i]].Count > 1)
                {
                    // Only keys holding more than one segment reach here, because a key with a
                    // single segment has nothing to collide with.
                    tripIdList.Clear();
                    rates.Clear();
                    foreach(TripParts tripPart in tripPartsDicForStopTime[keys[i]])
                    {
                        tripIdList.Add(tripPart.TripId);
                        rates.Add(tripPart.Rate);
                    }
                    // Joins the trip ids in list order with "###", for example "T1###T2". The same
                    // trips sharing several segments produce the same key, so at most one warning
                    // is made per trip set.
                    removeKey = string.Join("###", tripIdList);
                    // For a trip set already seen, a group with a strictly higher average Rate
                    // replaces the stored one; on a tie the earlier group stays. Suppose T1 and T2
                    // share one segment with rates 40 and 50 (average 45) and another with 100 and
                    // 100 (average 100). The second group is kept and later leads to the W07
                    // branch.
                    if (averageDic.ContainsKey(removeKey))
                    {
                        if (averageDic[removeKey] < rates.Average())
                        {
                            averageDic[removeKey] = rates.Average();
                            excludedTripPartsDic[removeKey] = tripPartsDicForStopTime[keys[i]];
                        }
                    }
                    else
                    {
                        averageDic.Add(removeKey, rates.Average()); 
                        excludedTripPartsDic.Add(removeKey, tripPartsDicForStopTime[keys[i]]);
                    }
                }
            }

            keys = excludedTripPartsDic.Keys.ToList();
            dictionaryCount = keys.Count;

            for (i = 0; i < dictionaryCount; i++)
            {
                tripList.Clear();
                tripRateList.Clear();
                routes.Clear();
                services.Clear();

                // isAll is reset for each group and becomes false as soon as any part has a Rate
                // other than 100.
                isAll = true;

                foreach(TripParts excludedTrip in excludedTripPartsDic[keys[i]])
                {
                    if(excludedTrip.Rate != 100)
                    {
                        isAll = false;
                    }

                    tripList.Add("便ID:" + excludedTrip.TripId);
                    tripRateList.Add("便ID:" + excludedTrip.TripId + "(便全体の" + excludedTrip.Rate + "%)");
                    // A trip missing from tripRouteDic adds no route but still adds its service
                    // id. The count comparison below then skips the whole group.
                    if (tripRouteDic.ContainsKey(excludedTrip.TripId))
                    {
                        routes.Add(tripRouteDic[excludedTrip.TripId]);
                    }
                    services.Add(excludedTrip.ServiceId);
                }
                
                if (!(routes.Count == services.Count))
                {
                    continue;
                }

                // 重複区間が便全体と一致している
                if (isAll)
                {
                    // A full overlap is reported unless ArrayUtil.IsAllEqual holds for the route
                    // ids and fails for the service ids. So a group whose routes pass that test
                    // and whose service ids do not produces no W07.
                    if (!ArrayUtil.IsAllEqual(routes) || ArrayUtil.IsAllEqual(services))
                    {
                        message = string.Format("停車時刻の重複している便が存在します。{0}", string.Join("、", tripList));
                        DataErrorPlace error = new DataErrorPlace(CategoryType.ダイヤ重複, ErrorType.警告, "W07", "stop_times.txt", "", -1, message);
                        _outputDataCheck.AddDataError(error);
                        _outputDataCheck.WriteErrorFile(CategoryType.ダイヤ重複, error);
                    }
                }
                else
                {
                    // The reported section comes from the first trip in the group. Its StartIndex
                    // and EndIndex are used to fetch the stop ids of the shared segment.
                    tmpTrip = tripDicForStopTime[excludedTripPartsDic[keys[i]][0].TripId];
                    shortIds = tmpTrip.GetStopPatternParts(excludedTripPartsDic[keys[i]][0].StartIndex, excludedTripPartsDic[keys[i]][0].EndIndex);

                    // W08 is written only when both the first and last stop of that segment have a
                    // name in stopDic. Otherwise the group produces no warning.
                    if (stopDic.ContainsKey(shortIds[0]) && stopDic.ContainsKey(shortIds[shortIds.Count - 1]))
                    {
                        startStopName = stopDic[shortIds[0]];
                        lastStopName = stopDic[shortIds[shortIds.Count - 1]];
                        message = string.Format("停車時刻の一部重複している便が存在します。区間：{0}～{1}、{2}", startStopName, lastStopName, string.Join("、",tripRateList));
                        DataErrorPlace error = new DataErrorPlace(CategoryType.ダイヤ重複, ErrorType.警告, "W08", "stop_times.txt", "", -1, message);
                        _outputDataCheck.AddDataError(error);
                        _outputDataCheck.WriteErrorFile(CategoryType.ダイヤ重複, error);
                    }
                }
            }

        }

        /// <summary>
        /// 停車時刻に関しての便の区間を取得し、Dictionaryに格納します。
        /// </summary>
        /// <param name="trip">便</param>
        /// <param name="stopShortIdDic">停留所IDを短くしたDictionary</param>
        /// <param name="tripPartsDic">取得した便の区間を格納するDictionary</param>
        public void GetTripPartsList(Trip trip, Dictionary<string, string> stopShortIdDic, ref Dictionary<string, List<TripParts>> tripPartsDic)
        {
            // byte.Parse throws an OverflowException when the stop pattern has more than 255
            // entries, so the indexes below fit in a byte.
            byte n = byte.Parse(trip.StopPattern.Count.ToString());
            TripParts tripParts = new TripParts();
            string key = "";
            string partsTimeKey = "";
            List<string> partsStopIdList = new List<string>();
            List<string> partsShortIdList = new List<string>();

            // The outer index is the start stop and the inner index walks the end stop down from
            // the last one, longest segment first. With n = 4 the order is (0,3), (0,2), (0,1),
            // (1,3), (1,2), (2,3), at most six segments. With n below 2 neither loop runs.
            for (byte i = 0; i < n - 1; i++)
            {
                for (byte j = byte.Parse((n-1).ToString()); j > i; j--)
                {
                    // 区間取得
                    tripParts = new TripParts(i, j, trip);
                    // 停留所ID / 短縮ID / 時刻取得
                    partsStopIdList = trip.GetStopPatternParts(i, j);
                    // The list is reused for each segment. The key is a new string built from it,
                    // so clearing the list does not change stored keys.
                    partsShortIdList.Clear();

                    foreach( string stopId in partsStopIdList)
                    {
                        // Stop ids without a short id are left out of the key, so two segments
                        // that differ only in such stops share a key.
                        if(stopShortIdDic.ContainsKey(stopId))
                        {
                            partsShortIdList.Add(stopShortIdDic[stopId]);
                        }
                    }
                    partsTimeKey = trip.GetStopTimeParts(i, j);

                    // キーを格納
                    key = string.Join("###", partsShortIdList) + "@@@" + partsTimeKey;
                    // 下限未満なら終了
                    if (!(trip.GetRideTime(i, j) < RIDE_TIME_LOWER_LIMIT))
                    {
                        // Segments from different trips with the same key collect in one list, and
                        // CheckDuplicationDia treats that list as a collision.
                        if (tripPartsDic.ContainsKey(key))
                        {
                            tripPartsDic[key].Add(tripParts);
                        } else
                        {
                            tripPartsDic.Add(key, new List<TripParts>() { tripParts });
                        }
                    }
                    else
                    {
                        // Leaving the inner loop skips every shorter segment from this start i;
                        // the outer loop then moves on to the next start.
                        break;
                    }
                }
            }
        }
        #endregion
    } // DuplicationDia
} // GTFSCommon.Logic.DataCheck

//EOF
