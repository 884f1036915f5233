/*
 * Builds per-route fare intermediate data from a loaded GTFS feed, writes it to a CSV file, and
 * reads such a CSV back into a minimal GTFSDataRoot. CreateIntermediateFare drives the build: it
 * walks each stop pattern, expands every ordered stop pair into IntermediateFare groups keyed by
 * origin and destination zone, then runs a fixed cascade of setters that fill each pair's FareList
 * and NoteType from lookups that get looser at each step. Most setters skip pairs that already
 * hold a fare or have left 未確定 and 乗車または降車禁止, so the call order largely decides which source wins.
 * The rowNo counter passed by reference through the build becomes the key WriteIntermediateFare
 * sorts on, which keeps rows in the order they were generated. ReadInterFareCSV reads the column
 * layout that WriteIntermediateFare writes and builds stops, routes, trips, stop times and fare
 * rules from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Logic;
using GTFSCommon.Util;

namespace GTFSCommon.Logic
{
    /// <summary>
    /// Keeps only the agency name as state; all fare data travels through method arguments, so one
    /// instance can run several builds and writes.
    /// </summary>
    public class IntermediateFareLogic
    {
        /// <summary>
        /// Written as it is into the first column of every output row; the parameterless
        /// constructor leaves it empty, so that column is blank.
        /// </summary>
        private string agencyName;
        /// <summary>
        /// Encoding name used both when writing and when reading the CSV, so a file written by
        /// WriteIntermediateFare is read back with the same encoding.
        /// </summary>
        private const string FILE_ENCODE = "UTF-8";

        public IntermediateFareLogic()
        {
            agencyName = "";
        }

        public IntermediateFareLogic(string agencyName)
        {
            this.agencyName = agencyName;
        }

        /// <summary>
        /// 運賃中間データを生成する
        /// </summary>
        public List<IntermediateFare> CreateIntermediateFare(GTFSDataRoot gtfsRoot, StopIdMode stopIdMode, bool isTurn, bool isRemovePoleCode, Dictionary<string, CompactStopId> compactStopIdDic, ref Dictionary<string, List<string>> tripIdDic, FareType type, CheckOutputTarget toolMode)
        {
            // Each pattern's groups are added here only after the whole setter cascade has run on
            // them, so the returned list holds final fares and notes.
            var interFareList = new List<IntermediateFare>();
            // Shared row counter passed by reference into GetIntermediateFareList, so every kept
            // stop pair across all patterns gets a distinct, increasing number.
            // WriteIntermediateFare depends on this because it uses the number as a dictionary
            // key, and Add throws on a duplicate.
            int rowNo = 1;

            #region パターン抽出
            var keyList = new List<string>();
            var tripDic = new Dictionary<string, Trip>();
            var patternCount = new Dictionary<string, int>();
            // GetStopPattern fills all four collections through ref; the loop below expects
            // tripDic to hold an entry for key###0 through key###patternCount[key] for every key
            // in keyList, and tripIdDic goes back to the caller.
            gtfsRoot.GetStopPattern(ref keyList, ref tripDic, ref patternCount, ref tripIdDic);
            #endregion

            #region 運賃取得
            // Three lookup tables, each looser than the one before: route plus origin/destination,
            // origin/destination alone, and route alone. For any FareType not handled below they
            // stay empty, so every pair ends up as a missing fare.
            var fareRouteFromToDic = new Dictionary<string, List<int>>();
            var fareFromToDic = new Dictionary<string, List<int>>();
            var fareRouteDic = new Dictionary<string, List<int>>();
            // -1 means no flat fare. Only FareType.Fare asks for one, so the pass types never
            // reach SetFlatFare.
            var flatFare = -1;
            if (type == FareType.Fare)
            {
                fareRouteFromToDic = gtfsRoot.GetFareDictionary(FareConditionType.路線IDと発着, false);
                fareFromToDic = gtfsRoot.GetFareDictionary(FareConditionType.発着, false);
                fareRouteDic = gtfsRoot.GetFareDictionary(FareConditionType.路線ID, false);
                flatFare = gtfsRoot.GetFlatFare();
            }
            else if (type == FareType.Pass1)
            {
                // The pass types build the same three tables through GetPassDictionary and differ
                // only in the numeric argument 1, 3 or 6.
                fareRouteFromToDic = gtfsRoot.GetPassDictionary(FareConditionType.路線IDと発着, false, 1);
                fareFromToDic = gtfsRoot.GetPassDictionary(FareConditionType.発着, false, 1);
                fareRouteDic = gtfsRoot.GetPassDictionary(FareConditionType.路線ID, false, 1);
            }
            else if (type == FareType.Pass3)
            {
                fareRouteFromToDic = gtfsRoot.GetPassDictionary(FareConditionType.路線IDと発着, false, 3);
                fareFromToDic = gtfsRoot.GetPassDictionary(FareConditionType.発着, false, 3);
                fareRouteDic = gtfsRoot.GetPassDictionary(FareConditionType.路線ID, false, 3);
            }
            else if (type == FareType.Pass6)
            {
                fareRouteFromToDic = gtfsRoot.GetPassDictionary(FareConditionType.路線IDと発着, false, 6);
                fareFromToDic = gtfsRoot.GetPassDictionary(FareConditionType.発着, false, 6);
                fareRouteDic = gtfsRoot.GetPassDictionary(FareConditionType.路線ID, false, 6);
            }
            
            // The same lookups built with the separated flag set to true. They are used only when
            // isRemovePoleCode is set, and no route-only separated table is built.
            var fareRouteFromToSeparatedDic = new Dictionary<string, List<int>>();
            var fareFromToSeparatedDic = new Dictionary<string, List<int>>();
            if (type == FareType.Fare)
            {
                fareRouteFromToSeparatedDic = gtfsRoot.GetFareDictionary(FareConditionType.路線IDと発着, true);
                fareFromToSeparatedDic = gtfsRoot.GetFareDictionary(FareConditionType.発着, true);
            }
            else if (type == FareType.Pass1)
            {
                fareRouteFromToSeparatedDic = gtfsRoot.GetPassDictionary(FareConditionType.路線IDと発着, true, 1);
                fareFromToSeparatedDic = gtfsRoot.GetPassDictionary(FareConditionType.発着, true, 1);
            }
            else if (type == FareType.Pass3)
            {
                fareRouteFromToSeparatedDic = gtfsRoot.GetPassDictionary(FareConditionType.路線IDと発着, true, 3);
                fareFromToSeparatedDic = gtfsRoot.GetPassDictionary(FareConditionType.発着, true, 3);
            }
            else if (type == FareType.Pass6)
            {
                fareRouteFromToSeparatedDic = gtfsRoot.GetPassDictionary(FareConditionType.路線IDと発着, true, 6);
                fareFromToSeparatedDic = gtfsRoot.GetPassDictionary(FareConditionType.発着, true, 6);
            }            
            #endregion

            var patternNum = -1;
            var targetTrip = new Trip();
            foreach (string key in keyList)
            {
                // patternCount holds the last suffix used for this key, which is why the inner
                // loop bound is inclusive.
                patternNum = patternCount[key];

                for (int i = 0; i <= patternNum; i++)
                {
                    // A missing key###i entry means the pattern tables disagree. The whole build
                    // stops with an exception instead of skipping that pattern.
                    if (tripDic.ContainsKey(key + "###" + i))
                    {
                        targetTrip = tripDic[key + "###" + i];
                    }
                    else
                    {
                        throw new Exception(string.Format("不正なキーが指定されました。「{0}」\n開発者にお問い合わせください。", (key + "###" + i)));
                    }

                    // The suffix i becomes the PatternId of every group built from this trip, and
                    // rowNo keeps counting on from the previous pattern.
                    var interFareTempList = GetIntermediateFareList(gtfsRoot, targetTrip, i, stopIdMode, compactStopIdDic, ref rowNo, toolMode);
                    // No stop pair resolved to stops known in StopIdDic, for example when fewer
                    // than two of the pattern's stops are present, so there is nothing to price.
                    if (interFareTempList.Count == 0)
                    {
                        continue;
                    }
                    //乗降不可の場合は運賃なしにする
                    SetPickupDropOff(targetTrip, ref interFareTempList);

                    //運賃対応
                    SetFareRouteFromTo(fareRouteFromToDic, ref interFareTempList, false);
                    // The route+origin/destination pass runs just before this one, and later
                    // passes mostly skip pairs it has filled, so the more specific table usually
                    // wins for a given pair.
                    SetFareFromTo(fareFromToDic, ref interFareTempList, false);
                    // The route-only pass runs after both origin/destination passes but before the
                    // reversed lookups, so a route-wide fare is normally chosen over a fare found
                    // in the opposite direction.
                    SetFareRoute(fareRouteDic, ref interFareTempList);
                    // The reversed passes build their key with origin and destination swapped,
                    // which gives a fallback fare taken from the opposite direction.
                    if (isTurn == true)
                    {
                        //反転設定
                        SetFareRouteFromTo(fareRouteFromToDic, ref interFareTempList, true);
                        SetFareFromTo(fareFromToDic, ref interFareTempList, true);
                    }
                    if(isRemovePoleCode)
                    {
                        //ポールコードを除去する
                        SetFareRouteFromToSeparated(fareRouteFromToSeparatedDic, ref interFareTempList);
                        // The pole-code-free lookups run only after every exact-ID lookup, so they
                        // fill only what those lookups left unpriced.
                        SetFareFromToSeparated(fareFromToSeparatedDic, ref interFareTempList);
                        if(isTurn == true)
                        {
                            //反転設定
                            SetFareRouteFromToSeparatedReturn(fareRouteFromToSeparatedDic, ref interFareTempList);
                            SetFareFromToSeparatedReturn(fareFromToSeparatedDic, ref interFareTempList);
                        }
                    }
                    // SetFlatFare fills only pairs still 未確定, so any earlier match, and any pair
                    // still marked 乗車または降車禁止, keeps its state.
                    if(flatFare != -1)
                    {
                        //均一運賃を設定
                        SetFlatFare(ref interFareTempList, flatFare);
                    }

                    //まだ運賃が入っていないものは欠落とする(同一発着か否かで内容を変える)
                    SetLackFare(ref interFareTempList);

                    // Every stop pair of this pattern is added with its final FareList and
                    // NoteType.
                    interFareList.AddRange(interFareTempList);
                }
            }

            return interFareList;
        }

        /// <summary>
        /// 運賃中間データ用のリストを取得する
        /// </summary>
        public List<IntermediateFare> GetIntermediateFareList(GTFSDataRoot gtfsRoot, Trip trip, int fareNo, StopIdMode stopIdMode, Dictionary<string, CompactStopId> compactStopIdDic, ref int rowNo, CheckOutputTarget toolMode)
        {
            // Walks every ordered pair (i, j) in the trip's stop pattern where i comes before j,
            // and groups the pairs into one IntermediateFare per origin/destination zone pair. A
            // pattern of 4 stops gives 6 pairs and at most 6 groups.
            var tempFrom = new Stop(toolMode);
            var tempTo = new Stop(toolMode);
            var interFareList = new List<IntermediateFare>();

            for (int i = 0; i < trip.StopPattern.Count; i++)
            {
                for (int j = i + 1; j < trip.StopPattern.Count; j++)
                {
                    // A pair that touches a stop missing from StopIdDic is dropped. Because
                    // continue skips the rowNo increment, no row number is used up for it.
                    if (gtfsRoot.StopIdDic.ContainsKey(trip.StopPattern[i]) == false
                        || gtfsRoot.StopIdDic.ContainsKey(trip.StopPattern[j]) == false)
                    {
                        continue;
                    }
                    tempFrom = gtfsRoot.StopIdDic[trip.StopPattern[i]];
                    tempTo = gtfsRoot.StopIdDic[trip.StopPattern[j]];

                    int getIdx = -1;

                    // Linear search for an existing group with the same origin and destination
                    // zone, so stop pairs that map to the same zones are collected into one
                    // group's StopList.
                    for (int k = 0; k < interFareList.Count; k++)
                    {
                        if (interFareList[k].FromZoneId == tempFrom.ZoneId && interFareList[k].ToZoneId == tempTo.ZoneId)
                        {
                            getIdx = k;
                            break;
                        }
                    }

                    IntermediateFare interFare = new IntermediateFare();
                    if (getIdx > -1)
                    {
                        interFare = interFareList[getIdx];

                        // Adds this pair to the existing group. FromIndex and ToIndex are stored
                        // 1-based, and SetPickupDropOff subtracts 1 from them.
                        interFare.AddStop(rowNo, tempFrom, tempTo, compactStopIdDic, stopIdMode, (i + 1), (j + 1));

                        interFareList[getIdx] = interFare;
                    }
                    else
                    {
                        // The group takes its route, pattern number and both zone forms from the
                        // first pair that creates it; later pairs only add entries to its
                        // StopList.
                        interFare = new IntermediateFare()
                        {
                            RouteId = trip.RouteId,
                            RouteName = gtfsRoot.GetRouteFullName(trip.RouteId),
                            PatternId = fareNo,
                            FromZoneId = tempFrom.ZoneId,
                            ToZoneId = tempTo.ZoneId,
                            SeparatedFromZoneId = tempFrom.SeparatedZoneId,
                            SeparatedToZoneId = tempTo.SeparatedZoneId
                        };

                        interFare.AddStop(rowNo, tempFrom, tempTo, compactStopIdDic, stopIdMode, (i + 1), (j + 1));

                        interFareList.Add(interFare);
                    }

                    // Increases once per kept pair, so row numbers follow stop order. Example:
                    // with 3 stops and rowNo starting at 1, pairs (1,2), (1,3) and (2,3) get 1, 2
                    // and 3, and the caller's counter ends at 4.
                    rowNo++;
                }
            }

            return interFareList;
        }

        /// <summary>
        /// 乗降不可の場合、運賃を設定しない
        /// </summary>
        public void SetPickupDropOff(Trip trip, ref List<IntermediateFare> interFareList)
        {
            // Marks a pair when the trip's pattern arrays hold the value 1 for boarding at its
            // origin or for alighting at its destination. The fare setters later combine this mark
            // with the fare they find instead of replacing it, which is why this must run before
            // them.
            int fromIdx = -1;
            int toIdx = -1;
            for (int i = 0; i < interFareList.Count; i++)
            {
                for (int j = 0; j < interFareList[i].StopList.Count; j++)
                {
                    fromIdx = interFareList[i].StopList[j].FromIndex;
                    toIdx = interFareList[i].StopList[j].ToIndex;
                    // The pattern arrays are 0-based and the stored indices are 1-based. Example:
                    // FromIndex 2 checks PickupTypePattern[1], and ToIndex 4 checks
                    // DropOffTypePattern[3].
                    if (trip.PickupTypePattern[fromIdx - 1] == 1 || trip.DropOffTypePattern[toIdx - 1] == 1)
                    {
                        interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止;
                    }
                }
            }

        }
        
        /// <summary>
        /// 路線×発着ごとの運賃を設定する
        /// </summary>
        public void SetFareRouteFromTo(Dictionary<string, List<int>> fareDic, ref List<IntermediateFare> interFareList, bool isTurn)
        {
            // Looks up each group in the route+origin/destination table and hands out fares to its
            // pairs in steps: pairs sorted by ViaCount receive the sorted fares, and the next fare
            // is taken whenever ViaCount rises. The dictionary's lists are sorted in place, so the
            // shared table stays sorted for every later pattern.
            var key = "";
            List<int> getFareTempList = null;
            for (int i = 0; i < interFareList.Count; i++)
            {
                // The group builds its own key. isTurn asks for origin and destination swapped;
                // the last argument is false here and true in the separated variants.
                key = interFareList[i].GetFareKey(FareConditionType.路線IDと発着, isTurn, false);
                if(fareDic.ContainsKey(key) == false)
                {
                    continue;
                }

                //重複を取り除く
                getFareTempList = new List<int>(fareDic[key].Distinct().ToList());
                getFareTempList.Sort();

                // More fare entries than pairs, with more than one distinct value, leaves no
                // one-to-one match, so every pair gets the whole candidate list and 複数運賃あり判別不能,
                // replacing any earlier state. Example: 2 pairs against 180, 220, 260 land here; 2
                // pairs against 180, 180, 180 do not. All pairs in the group share one list
                // instance.
                if (interFareList[i].StopList.Count < fareDic[key].Count && getFareTempList.Count > 1)
                {
                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        interFareList[i].StopList[j].FareList = getFareTempList;
                        interFareList[i].StopList[j].NoteType = FareCommentType.複数運賃あり判別不能;
                    }
                }
                else
                {
                    var getIdx = -1;
                    var lastViaNum = -1;
                    
                    // Sorting by ViaCount puts the pair with the lowest ViaCount next to the
                    // lowest fare. List.Sort is not stable, so pairs with equal ViaCount may
                    // change places.
                    interFareList[i].StopList.Sort(CompareStopInterFare);
                    fareDic[key].Sort();
                    
                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        // An already priced pair is skipped without updating lastViaNum, so it
                        // uses up no fare and does not affect when the next step happens.
                        if (interFareList[i].StopList[j].FareList.Count > 0)
                        {
                            continue;
                        }

                        // getIdx starts at -1, and the first unpriced pair moves it to 0. After
                        // that it moves only when ViaCount is strictly larger, so pairs with equal
                        // ViaCount share a fare. Example: ViaCounts 1, 1, 2, 4 against fares 180,
                        // 220, 260 give 180, 180, 220, 260.
                        if (lastViaNum == -1)
                        {
                            getIdx++;
                        }
                        else if (interFareList[i].StopList[j].ViaCount > lastViaNum)
                        {
                            getIdx++;
                        }

                        //1区間分の運賃がない場合は最後の運賃を設定する
                        if (getIdx < fareDic[key].Count)
                        {
                            // Within range, the fare at getIdx is used and the note records
                            // whether it came from the reversed key. Only pairs still 未確定 or
                            // 乗車または降車禁止 are written; a pair in any other state keeps its empty
                            // FareList.
                            if (isTurn == true)
                            {
                                if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                                {
                                    interFareList[i].StopList[j].FareList.Add(fareDic[key][getIdx]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.発着反転し運賃を採用;
                                }
                                else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                                {
                                    interFareList[i].StopList[j].FareList.Add(fareDic[key][getIdx]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_発着反転し運賃を採用;
                                }
                            }
                            else
                            {
                                if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                                {
                                    interFareList[i].StopList[j].FareList.Add(fareDic[key][getIdx]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.正常;
                                }
                                else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                                {
                                    interFareList[i].StopList[j].FareList.Add(fareDic[key][getIdx]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_運賃あり;
                                }
                            }
                        }
                        else
                        {
                            // Past the end of the fare list, the highest fare is reused and the
                            // note says so. Example: ViaCounts 0, 1, 2 against fares 180, 220 give
                            // 180, 220, then 220 with 同じ発着の運賃を採用 or its reversed or 乗車または降車禁止
                            // form.
                            if (isTurn == true)
                            {
                                if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                                {
                                    interFareList[i].StopList[j].FareList.Add(fareDic[key][fareDic[key].Count - 1]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.発着反転し同じ発着の運賃を採用;
                                }
                                else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                                {
                                    interFareList[i].StopList[j].FareList.Add(fareDic[key][fareDic[key].Count - 1]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_発着反転し同じ発着の運賃を採用;
                                }
                            }
                            else
                            {
                                if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                                {
                                    interFareList[i].StopList[j].FareList.Add(fareDic[key][fareDic[key].Count - 1]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.同じ発着の運賃を採用;
                                }
                                else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                                {
                                    interFareList[i].StopList[j].FareList.Add(fareDic[key][fareDic[key].Count - 1]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_同じ発着の運賃を採用;
                                }
                            }

                        }

                        // Updated after every pair that reaches this point, including a pair whose
                        // NoteType matched neither branch, so its ViaCount still affects the next
                        // step.
                        lastViaNum = interFareList[i].StopList[j].ViaCount;

                    }
                }
            }


        }

        /// <summary>
        /// 発着から運賃を設定する
        /// </summary>
        public void SetFareFromTo(Dictionary<string, List<int>> dic, ref List<IntermediateFare> interFareList, bool isTurn)
        {
            // Uses the same ambiguity test and fallback as SetFareRouteFromTo, but the key is
            // origin/destination only and fares are handed out by position: the j-th pair in
            // ViaCount order takes the j-th sorted fare, even when ViaCounts are equal. Example:
            // three pairs against fares 180, 220 get 180, 220, 220.
            var key = "";
            List<int> getFareTempList = null;
            for (int i = 0; i < interFareList.Count; i++)
            {
                key = interFareList[i].GetFareKey(FareConditionType.発着, isTurn, false);
                if (dic.ContainsKey(key) == false)
                {
                    continue;
                }

                //重複を取り除く
                getFareTempList = new List<int>(dic[key].Distinct().ToList());
                getFareTempList.Sort();

                // In the ambiguous case every pair in the group is overwritten with the candidate
                // list, including pairs the route+origin/destination pass had already priced.
                if (interFareList[i].StopList.Count < dic[key].Count && getFareTempList.Count > 1)
                {
                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        interFareList[i].StopList[j].FareList = getFareTempList;
                        interFareList[i].StopList[j].NoteType = FareCommentType.複数運賃あり判別不能;
                    }
                }
                else
                {
                    // Sorts both sides so positions line up. The dictionary list is sorted in
                    // place and stays sorted for later patterns and for the reversed call.
                    interFareList[i].StopList.Sort(CompareStopInterFare);
                    dic[key].Sort();

                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        // j counts skipped pairs too, so a pair that is already priced still uses
                        // up its fare position.
                        if (interFareList[i].StopList[j].FareList.Count > 0)
                        {
                            continue;
                        }
                        else if (j < dic[key].Count)
                        {
                            if (isTurn == true)
                            {
                                if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                                {
                                    interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.発着反転し運賃を採用;
                                }else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                                {
                                    interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_発着反転し運賃を採用;
                                }
                            }
                            else
                            {
                                if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                                {
                                    interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.正常;
                                }
                                else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                                {
                                    interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_運賃あり;
                                }
                            }
                        }
                        else
                        {
                            // Every pair beyond the number of fares takes the last entry, which is
                            // the highest fare after the sort.
                            if (isTurn == true)
                            {
                                if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                                {
                                    interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.発着反転し同じ発着の運賃を採用;
                                }else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                                {
                                    interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_発着反転し同じ発着の運賃を採用;
                                }
                            }
                            else
                            {
                                if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                                {
                                    interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.同じ発着の運賃を採用;
                                }
                                else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                                {
                                    interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                    interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_同じ発着の運賃を採用;
                                }
                            }

                        }
                    }
                }
            }

        }

        /// <summary>
        /// 路線から運賃を設定する
        /// </summary>
        public void SetFareRoute(Dictionary<string, List<int>> dic, ref List<IntermediateFare> interFareList)
        {
            // Route-only lookup. Unlike the origin/destination passes it ignores the number of
            // pairs: a route with more than one distinct fare marks every unpriced pair as
            // ambiguous, and otherwise each unpriced pair gets the first listed fare.
            var key = "";
            List<int> getFareTempList = null;
            for (int i = 0; i < interFareList.Count; i++)
            {
                key = interFareList[i].GetFareKey(FareConditionType.路線ID, false, false);
                if (dic.ContainsKey(key) == false)
                {
                    continue;
                }

                //重複を取り除く
                getFareTempList = new List<int>(dic[key].Distinct().ToList());
                getFareTempList.Sort();

                // Example: fares 200, 200 give every pair 200; fares 200, 240 give every unpriced
                // pair the shared list 200, 240 marked 複数運賃あり判別不能.
                if (dic[key].Count > 1 && getFareTempList.Count > 1)
                {
                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        if (interFareList[i].StopList[j].FareList.Count > 0)
                        {
                            continue;
                        }
                        interFareList[i].StopList[j].FareList = getFareTempList;
                        interFareList[i].StopList[j].NoteType = FareCommentType.複数運賃あり判別不能;
                    }
                }
                else
                {
                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        if (interFareList[i].StopList[j].FareList.Count > 0)
                        {
                            continue;
                        }
                        interFareList[i].StopList[j].FareList.Add(dic[key][0]);
                        // Only an empty FareList is checked here, so this writes 正常 for any
                        // NoteType other than 乗車または降車禁止, including states that other setters would
                        // leave alone.
                        interFareList[i].StopList[j].NoteType = interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止 ? FareCommentType.乗車または降車禁止_運賃あり : FareCommentType.正常;
                    }
                }
            }
        }

        /// <summary>
        /// 路線ID×発着から運賃を設定する(ポールコード抜き)
        /// </summary>
        public void SetFareRouteFromToSeparated(Dictionary<string, List<int>> dic, ref List<IntermediateFare> interFareList)
        {
            // Pole-code-free version of the route+origin/destination pass. It acts only when the
            // group has at least as many pairs as fares, or when all fares are equal; otherwise it
            // leaves the group for later passes instead of marking it ambiguous. Fares are handed
            // out by position after sorting, and the highest fare is reused past the end.
            var key = "";
            for (int i = 0; i < interFareList.Count; i++)
            {
                key = interFareList[i].GetFareKey(FareConditionType.路線IDと発着, false, true);
                if (dic.ContainsKey(key) == false)
                {
                    continue;
                }
                // Example: 2 pairs against 180, 220, 260 are skipped; 3 pairs against the same
                // list get 180, 220, 260; 4 pairs against 300, 300, 300, 300, 300 pass through the
                // all-equal test.
                if (interFareList[i].StopList.Count >= dic[key].Count || dic[key].Distinct().ToList().Count == 1)
                {
                    interFareList[i].StopList.Sort(CompareStopInterFare);
                    dic[key].Sort();

                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        if (interFareList[i].StopList[j].FareList.Count > 0)
                        {
                            continue;
                        }
                        else if (j < dic[key].Count)
                        {
                            if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                // The in-range branch and the fallback branch write the same note,
                                // so the output cannot tell a positional match from a reused last
                                // fare.
                                interFareList[i].StopList[j].NoteType = FareCommentType.ポールコードを除去し一致した運賃を採用;
                            }
                            else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_ポールコードを除去し一致した運賃を採用;
                            }
                        }
                        else
                        {
                            if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.ポールコードを除去し一致した運賃を採用;
                            }
                            else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_ポールコードを除去し一致した運賃を採用;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 発着から運賃を設定する(ポールコード無し)
        /// </summary>
        public void SetFareFromToSeparated(Dictionary<string, List<int>> dic, ref List<IntermediateFare> interFareList)
        {
            // Follows the same rule as SetFareRouteFromToSeparated, keyed on origin/destination
            // without pole code. It does not check FareList first and relies only on the NoteType
            // test, so only pairs still 未確定 or 乗車または降車禁止 are written.
            var key = "";
            for (int i = 0; i < interFareList.Count; i++)
            {
                key = interFareList[i].GetFareKey(FareConditionType.発着, false, true);
                if (dic.ContainsKey(key) == false)
                {
                    continue;
                }
                if (interFareList[i].StopList.Count >= dic[key].Count || dic[key].Distinct().ToList().Count == 1)
                {
                    interFareList[i].StopList.Sort(CompareStopInterFare);
                    dic[key].Sort();

                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        // j counts every pair in the group, priced or not, so an earlier priced
                        // pair still takes up its fare position.
                        if (j < dic[key].Count)
                        {
                            if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.ポールコードを除去し一致した運賃を採用;
                            }
                            else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_ポールコードを除去し一致した運賃を採用;
                            }
                        }
                        else
                        {
                            if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.ポールコードを除去し一致した運賃を採用;
                            }
                            else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_ポールコードを除去し一致した運賃を採用;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 路線ID×発着から運賃を設定する(ポールコード抜き、反転)
        /// </summary>
        public void SetFareRouteFromToSeparatedReturn(Dictionary<string, List<int>> dic, ref List<IntermediateFare> interFareList)
        {
            // Reversed-key form of SetFareRouteFromToSeparated: both key flags are true, and pairs
            // filled here get the note that combines pole code removal with reversal.
            var key = "";
            for (int i = 0; i < interFareList.Count; i++)
            {
                key = interFareList[i].GetFareKey(FareConditionType.路線IDと発着, true, true);
                if (dic.ContainsKey(key) == false)
                {
                    continue;
                }
                // Same gate as the forward version: enough pairs for the fares, or a single
                // distinct fare; otherwise the group stays as it is.
                if (interFareList[i].StopList.Count >= dic[key].Count || dic[key].Distinct().ToList().Count == 1)
                {
                    interFareList[i].StopList.Sort(CompareStopInterFare);
                    dic[key].Sort();

                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        if (interFareList[i].StopList[j].FareList.Count > 0)
                        {
                            continue;
                        }
                        else if (j < dic[key].Count)
                        {
                            if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.ポールコードを除去し発着反転し一致した運賃を採用;
                            }
                            else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_ポールコードを除去し発着反転し一致した運賃を採用;
                            }
                        }
                        else
                        {
                            if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.ポールコードを除去し発着反転し一致した運賃を採用;
                            }
                            else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_ポールコードを除去し発着反転し一致した運賃を採用;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 発着から運賃を設定する(ポールコード無し、反転)
        /// </summary>
        public void SetFareFromToSeparatedReturn(Dictionary<string, List<int>> dic, ref List<IntermediateFare> interFareList)
        {
            // Reversed-key form of SetFareFromToSeparated. Unlike that method it skips pairs that
            // already hold a fare before checking NoteType.
            var key = "";
            for (int i = 0; i < interFareList.Count; i++)
            {
                key = interFareList[i].GetFareKey(FareConditionType.発着, true, true);
                if (dic.ContainsKey(key) == false)
                {
                    continue;
                }
                if (interFareList[i].StopList.Count >= dic[key].Count || dic[key].Distinct().ToList().Count == 1)
                {
                    interFareList[i].StopList.Sort(CompareStopInterFare);
                    dic[key].Sort();

                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        if (interFareList[i].StopList[j].FareList.Count > 0)
                        {
                            continue;
                        }
                        else if (j < dic[key].Count)
                        {
                            if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.ポールコードを除去し発着反転し一致した運賃を採用;
                            }
                            else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][j]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_ポールコードを除去し発着反転し一致した運賃を採用;
                            }
                        }
                        else
                        {
                            if (interFareList[i].StopList[j].NoteType == FareCommentType.未確定)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.ポールコードを除去し発着反転し一致した運賃を採用;
                            }
                            else if (interFareList[i].StopList[j].NoteType == FareCommentType.乗車または降車禁止)
                            {
                                interFareList[i].StopList[j].FareList.Add(dic[key][dic[key].Count - 1]);
                                interFareList[i].StopList[j].NoteType = FareCommentType.乗車または降車禁止_ポールコードを除去し発着反転し一致した運賃を採用;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 均一運賃を設定する
        /// </summary>
        public void SetFlatFare(ref List<IntermediateFare> interFareList, int flatFare)
        {
            // Replaces the FareList with a new single-element list instead of adding to it, and
            // marks the pair 正常. A pair still carrying 乗車または降車禁止 is left as it is and stays
            // unpriced.
            for (int i = 0; i < interFareList.Count; i++)
            {
                for (int j = 0; j < interFareList[i].StopList.Count; j++)
                {
                    if(interFareList[i].StopList[j].NoteType != FareCommentType.未確定)
                    {
                        continue;
                    }

                    interFareList[i].StopList[j].FareList = new List<int>() { flatFare };
                    interFareList[i].StopList[j].NoteType = FareCommentType.正常;

                }
            }

        }

        /// <summary>
        /// 欠落運賃を設定する
        /// </summary>
        public void SetLackFare(ref List<IntermediateFare> interFareList)
        {
            // Last pass of the cascade: anything still 未確定 found no fare source. A pair whose
            // origin and destination stop IDs are equal gets 運賃欠落_同一発着, and any other pair gets
            // 運賃欠落. Pairs left as 乗車または降車禁止 are not changed.
            for (int i = 0; i < interFareList.Count; i++)
            {
                for (int j = 0; j < interFareList[i].StopList.Count; j++)
                {
                    if (interFareList[i].StopList[j].NoteType != FareCommentType.未確定)
                    {
                        continue;
                    }
                    else if (interFareList[i].StopList[j].FromStopId == interFareList[i].StopList[j].ToStopId)
                    {
                        interFareList[i].StopList[j].NoteType = FareCommentType.運賃欠落_同一発着;
                    }
                    else
                    {
                        interFareList[i].StopList[j].NoteType = FareCommentType.運賃欠落;
                    }

                }
            }

        }

        /// <summary>
        /// Sorts pairs by ascending ViaCount. Every positional setter uses it, so fare positions
        /// line up with ViaCount.
        /// </summary>
        private static int CompareStopInterFare(StopForInterFare x, StopForInterFare y)
        {
            return x.ViaCount.CompareTo(y.ViaCount);
        }

        /// <summary>
        /// カンマを含む値をダブルクォーテーションで囲む
        /// </summary>
        private static string QuoteComma(string value)
        {
            // Example: A,B becomes "A,B", while a value with no comma is returned unchanged.
            return value.Contains(",") ? "\"" + value + "\"" : value;
        }

        /// <summary>
        /// 運賃中間データを出力する
        /// </summary>
        public void WriteIntermediateFare(string outputPath, List<IntermediateFare> interFareList, StopIdMode stopIdMode, Dictionary<string, CompactStopId> compactStopIdDic)
        {
            #region ファイル作成
            // The file name carries the current time to the second, and the writer below opens
            // that file in append mode.
            var nowTime = DateTime.Now.ToString("yyyyMMddHHmmss");

            var fileName = "運賃中間データ_" + nowTime + ".csv";

            StreamWriter sw = null;

            StringBuilder sb = null;

            // Rows are collected by RowNo first and written afterwards in ascending RowNo, so the
            // file follows generation order even though each group bundles pairs from different
            // places in the pattern. A repeated RowNo makes Add throw.
            Dictionary<int, string> outputDic = new Dictionary<int, string>();

            try
            {
                for (int i = 0; i < interFareList.Count; i++)
                {
                    for (int j = 0; j < interFareList[i].StopList.Count; j++)
                    {
                        sb = new StringBuilder();

                        sb.Append(agencyName).Append(",");
                        // RouteId fills both the second and the third column under the header
                        // below, and PatternId is the pattern suffix from CreateIntermediateFare.
                        sb.Append(interFareList[i].RouteId).Append(",");
                        sb.Append(interFareList[i].RouteId).Append(",");
                        sb.Append(interFareList[i].PatternId).Append(",");
                        sb.Append(QuoteComma(interFareList[i].RouteName)).Append(",");
                        // These are the 1-based positions in the stop pattern; ReadInterFareCSV
                        // uses them to rebuild the stop order.
                        sb.Append(interFareList[i].StopList[j].FromIndex).Append(",");
                        sb.Append(interFareList[i].StopList[j].ToIndex).Append(",");
                        // The form of the stop code depends on stopIdMode, and any mode not listed
                        // uses the raw stop IDs. ReadInterFareCSV treats whatever is written here
                        // as the stop ID.
                        if (stopIdMode == StopIdMode.標柱IDと分割)
                        {
                            sb.Append(interFareList[i].StopList[j].FromStopIdSeparated).Append(",");
                            sb.Append(interFareList[i].StopList[j].ToStopIdSeparated).Append(",");
                        }
                        else if (stopIdMode == StopIdMode.短縮IDに置換)
                        {
                            sb.Append(interFareList[i].StopList[j].FromStopIdCompact).Append(",");
                            sb.Append(interFareList[i].StopList[j].ToStopIdCompact).Append(",");
                        }
                        else if (stopIdMode == StopIdMode.特定文字を置換)
                        {
                            sb.Append(interFareList[i].StopList[j].FromStopIdReplaced).Append(",");
                            sb.Append(interFareList[i].StopList[j].ToStopIdReplaced).Append(",");
                        }
                        else
                        {
                            sb.Append(interFareList[i].StopList[j].FromStopId).Append(",");
                            sb.Append(interFareList[i].StopList[j].ToStopId).Append(",");
                        }
                        sb.Append(QuoteComma(interFareList[i].StopList[j].FromStopName)).Append(",");
                        sb.Append(QuoteComma(interFareList[i].StopList[j].ToStopName)).Append(",");
                        // Duplicate fares are merged and joined with slashes, for example 180,
                        // 180, 220 becomes 180/220. An unpriced pair leaves the fare column empty.
                        if (interFareList[i].StopList[j].FareList.Count > 0)
                        {
                            var tempFareList = interFareList[i].StopList[j].FareList.Distinct().ToList();
                            sb.Append(string.Join("/", tempFareList));
                        }
                        sb.Append(",");
                        sb.Append(interFareList[i].StopList[j].ViaCount).Append(",");
                        sb.Append("0,"); //距離(空)
                        sb.Append("0,"); //作成日(空)
                        // A 正常 pair gets an empty note column; every other pair carries the enum
                        // name after a fixed prefix.
                        if(interFareList[i].StopList[j].NoteType != FareCommentType.正常)
                        {
                            sb.Append(string.Format("GTFS補足:{0}", interFareList[i].StopList[j].NoteType.ToString()));
                        }
                        // The trailing comma produces an empty 17th field, which matches the 17
                        // header columns.
                        sb.Append(",");
                        

                        outputDic.Add(interFareList[i].StopList[j].RowNo, sb.ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            try
            {

                var keyList = outputDic.Keys.ToList();
                // Sorting the keys restores generation order, because Dictionary enumeration order
                // is not defined as sorted.
                keyList.Sort();

                // The second argument true appends to an existing file, and the header is written
                // again on every call.
                sw = new StreamWriter(Path.Combine(outputPath, fileName), true, Encoding.GetEncoding(FILE_ENCODE));

                //ヘッダ
                sw.WriteLine("ファイル名,シート名,系統番号,料金番号,路線名,発IDX,着IDX,発コード,着コード,発駅名,着駅名,運賃,経由駅数,距離,作成日,作業1,作業2");

                foreach (var key in keyList)
                {
                    sw.WriteLine(outputDic[key]);
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

                // Runs in finally, so the writer is closed even when a write fails.
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }
            }

            #endregion
        }
         

        /// <summary>
        /// 運賃中間データからGTFSDataRootを取得する
        /// </summary>
        public GTFSDataRoot ReadInterFareCSV(string filePath, CheckOutputTarget toolMode)
        {
            // Builds a minimal GTFSDataRoot from a CSV in WriteIntermediateFare's layout. With
            // zero-based columns, 2 is the route, 4 the route name, 5 and 6 the stop indices, 7
            // and 8 the stop codes, 9 and 10 the stop names, and 11 the fare. Stops, routes, stop
            // order per route and fare rules are first collected into collections that drop
            // duplicates, then turned into GTFS entities.
            var line = "";
            var items = new List<string>();
            var preRouteId = "";

            // The first name seen for a stop code is kept; later rows with another name for the
            // same code are ignored.
            var dummyStopDic = new Dictionary<string, string>();
            var dummyRouteDic = new Dictionary<string, string>();
            // One set of index|stopCode strings per route. Each stop appears in many pairs, and
            // the set keeps it only once.
            var dummyPattern = new Dictionary<string, HashSet<string>>();
            // dummyFareDic keeps one entry per route, origin, destination and fare;
            // dummyAllFareDic keeps each distinct fare value for the FareAttribute list.
            var dummyAllFareDic = new HashSet<string>();
            var dummyFareDic = new HashSet<string>();

            try
            {
                using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.GetEncoding(FILE_ENCODE)))
                {
                    try
                    {
                        // Skips the header line.
                        sr.ReadLine();
                        // line starts as an empty string so the loop is entered. It ends when
                        // ReadLine returns null, because continue sends control back to this
                        // condition.
                        while (line != null)
                        {
                            line = sr.ReadLine();
                            if (line == null)
                            {
                                continue;
                            }
                            else if(line.IndexOf(',') == -1)
                            {
                                // Lines with no comma, such as blank lines, are skipped. A row
                                // with fewer than 12 fields makes the indexing below throw, and
                                // the outer catch turns that into a plain Exception.
                                continue;
                            }
                            items = StringUtil.ChangeStringToArray(line, ',', false).ToList();

                            //標柱追加
                            if (!dummyStopDic.ContainsKey(items[7]))
                            {
                                dummyStopDic.Add(items[7], items[9]);
                            }

                            if (!dummyStopDic.ContainsKey(items[8]))
                            {
                                dummyStopDic.Add(items[8], items[10]);
                            }

                            //路線追加
                            preRouteId = items[2];
                            // A route's name comes from the first row seen for it.
                            if (!dummyRouteDic.ContainsKey(preRouteId))
                            {
                                dummyRouteDic.Add(preRouteId, items[4]);
                            }

                            //系統ごとの標柱追加
                            if (dummyPattern.ContainsKey(items[2]))
                            {
                                dummyPattern[items[2]].Add(items[5] + "|" + items[7]);
                                dummyPattern[items[2]].Add(items[6] + "|" + items[8]);
                            }
                            else
                            {
                                dummyPattern.Add(items[2], new HashSet<string>
                                {
                                    items[5] + "|" + items[7],
                                    items[6] + "|" + items[8],
                                });
                            }

                            //運賃情報作成
                            if (items[11] != "")
                            {
                                // Empty and 0 fares produce no fare rule. The value is kept as
                                // text, so a slash-joined list written by WriteIntermediateFare
                                // stays whole.
                                if (items[11] != "" && items[11] != "0")
                                {
                                    dummyFareDic.Add(items[2] + "|" + items[7] + "|" + items[8] + "|" + items[11]);
                                    dummyAllFareDic.Add(items[11]);
                                }
                            }

                        }
                    }
                    catch (OutOfMemoryException ex)
                    {
                        // Inner handlers add the file path to read and memory failures.
                        throw new Exception(string.Format("ファイルのサイズが大きすぎるため読込に失敗しました。{0}\n{1}", filePath, ex.Message));
                    }
                    catch (IOException ex)
                    {
                        throw new Exception(string.Format("ファイルの読込中にエラーが発生しました。{0}\n{1}", filePath, ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the messages built above, is thrown again as a plain
                // Exception that carries only the message text.
                throw new Exception(ex.Message);
            }

            var gtfsRoot = new GTFSDataRoot();

            foreach (var stop in dummyStopDic.Keys.ToList())
            {
                var s = new Stop(toolMode);
                s.Id = stop;
                s.Name = dummyStopDic[stop];
                // Each stop's zone is its own code, so the fare rules below, which are built from
                // stop codes, match by zone. Every stop gets the same fixed coordinate.
                s.ZoneId = stop;
                s.SetLatLon("36.7203018", "139.69740968");

                gtfsRoot.StopList.Add(s);
            }

            foreach (var route in dummyRouteDic.Keys.ToList())
            {
                var r = new Route();

                r.Id = route;
                r.LongName = dummyRouteDic[route];

                gtfsRoot.RouteList.Add(r);
            }

            var temp = new List<string>();
            var tempStopDic = new Dictionary<int, string>();
            var tempOrderList = new List<int>();

            var dateNow = DateTime.Now;
            // Stop times start at 07:00 today and move forward one minute per stop. They continue
            // across routes instead of restarting, so each trip ID, which includes its start time,
            // is different. Example: a first route with 3 stops uses 07:00 to 07:02, and the next
            // trip ID carries 07時03分00秒.
            var startDate = new DateTime(dateNow.Year, dateNow.Month, dateNow.Day, 7, 0, 0);

            var stopSequence = 1;
            var tripId = "";

            foreach (var pattern in dummyPattern.Keys.ToList())
            {

                // Reused for every route, so it is cleared first.
                tempStopDic.Clear();

                foreach (var item in dummyPattern[pattern])
                {
                    temp = item.Split('|').ToList();
                    // Entries that don't split into exactly an index and a code are ignored, as
                    // are indices that are not numbers. The first code seen for an index is kept.
                    if(temp.Count() != 2)
                    {
                        continue;
                    }
                    int order;
                    if(int.TryParse(temp[0], out order))
                    {
                        if (!tempStopDic.ContainsKey(order))
                        {
                            tempStopDic.Add(order, temp[1]);
                        }
                    }
                }

                // Stop times follow the key order of tempStopDic, and stop_sequence starts again
                // at 1 for each route.
                tempOrderList = tempStopDic.Keys.ToList();
                tripId = pattern + "_" + startDate.ToString("HH時mm分ss秒");
                stopSequence = 1;
                foreach (var item in tempOrderList)
                {

                    var st = new StopTime();
                    st.TripId = tripId;
                    st.DepartureTime = startDate.ToString("HH:mm:ss");
                    st.ArrivalTime = startDate.ToString("HH:mm:ss");
                    st.StopSequence = stopSequence;
                    st.StopId = tempStopDic[item];
                    gtfsRoot.StopTimeList.Add(st);


                    startDate = startDate.AddMinutes(1);
                    stopSequence++;
                }

                // One trip per route, with RouteId set to the route key and a fixed service ID.
                var t = new Trip
                {
                    RouteId = pattern,
                    Id = tripId,
                    ServiceId = "平" //固定
                };

                gtfsRoot.TripList.Add(t);

            }

            foreach (var pattern in dummyFareDic)
            {
                items = pattern.Split('|').ToList();

                // FareId comes from the fare value, so rules with the same price share the
                // FareAttribute created below. Example: fare 220 gives ID_220 with Price 220, for
                // every route and stop pair that costs 220.
                var fr = new FareRule()
                {
                    FareId = "ID_" + items[3],
                    RouteId = items[0],
                    OriginId = items[1],
                    DestinationId = items[2],
                    Fare = items[3],

                };

                gtfsRoot.FareRuleList.Add(fr);
            }

            foreach (var pattern in dummyAllFareDic)
            {
                // One attribute per distinct fare value, with the same ID scheme as the rules
                // above so each rule's FareId finds its price.
                var fa = new FareAttribute()
                {
                    FareId = "ID_" + pattern,
                    Price = pattern,
                };

                gtfsRoot.FareAttributeList.Add(fa);
            }

            return gtfsRoot;
        }

    }
}
