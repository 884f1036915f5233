/*
 * Loads a GTFS feed from a zip archive or a folder into a GTFSDataRoot. GetGTFSData reads each
 * known .txt file as a list of text lines, header first, and passes each list to a parser for that
 * file, which turns rows into entity objects, records row-level findings in the OutputDataCheck
 * and fills lookup dictionaries. When an agency ID is given, the parsers narrow the data in a
 * chain through shared instance lists, so they must run in that order: kept routes give route IDs,
 * those give trip and service IDs, the kept trips' stop times give stop IDs, and the kept stops
 * give zone IDs that filter fare and pass rules. With _isCheck false, missing columns, duplicate
 * IDs, bad stop ID splits and malformed times raise exceptions; with it true, those rows are kept
 * or skipped and the run goes on. IsCancel is polled between stages and inside the stop time and
 * fare rule loops, and a cancelled call returns the partly filled root.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Util;
using GTFSCommon.Common;
using System.Data;
using System.IO;
using System.IO.Compression;
using GTFSCommon.Entity;

namespace GTFSCommon.IO
{
    public class GTFSDataIO
    {
        /// <summary>
        /// Agency filter for every parser; the empty string, which the parameterless constructor
        /// sets, switches off all agency-based filtering.
        /// </summary>
        private string targetAgencyID;
        /// <summary>
        /// Route IDs of the target agency, added by GetRouteList and read by GetTripList,
        /// GetFareRuleList and GetPassRuleList. Like the trip, stop and service lists, it is
        /// created only in the constructor and not cleared by GetGTFSData, so a second call on the
        /// same instance starts with the IDs gathered by the first.
        /// </summary>
        private List<string> routeIdList;
        /// <summary>
        /// Trip IDs whose route is in routeIdList, gathered by GetTripList; GetStopTimeList keeps
        /// only stop times of these trips.
        /// </summary>
        private List<string> tripIdList;
        /// <summary>
        /// Stop IDs used by the kept stop times; GetStopList keeps only these stops and GetGTFSData
        /// maps them to zone IDs. Entries are only added while an agency filter is set.
        /// </summary>
        private List<string> stopIdList;
        /// <summary>
        /// Zone IDs of the stops in stopIdList, rebuilt by GetGTFSData after stops are parsed;
        /// under the agency filter, fare and pass rules whose origin or destination is not in it
        /// are dropped. Entries can repeat or be empty.
        /// </summary>
        private List<string> zoneIdList;
        /// <summary>
        /// Service IDs used by the kept trips; under the agency filter, calendar and calendar_dates
        /// rows outside this list are dropped.
        /// </summary>
        private List<string> serviceIdList;
        /// <summary>
        /// Sink for row-level findings: each error or warning is both added to it and written to
        /// its error file. Only the three-argument constructor assigns it.
        /// </summary>
        private OutputDataCheck _outputDataCheck;
        /// <summary>
        /// When false, hard problems throw and stop the load; when true, the affected row is
        /// skipped or kept and parsing continues so that every finding can be reported.
        /// </summary>
        private bool _isCheck;
        /// <summary>
        /// Separator used to split stop, zone, origin and destination IDs into a first part and a
        /// second part; when it is empty, GetStopList does no splitting.
        /// </summary>
        private string _separateString;
        /// <summary>
        /// Text replaced in stop IDs when the mode is StopIdMode.特定文字を置換, paired with _afterString.
        /// </summary>
        private string _beforeString;
        private string _afterString;
        /// <summary>
        /// When true, GetStopList turns each '_' in a stop name into '-'.
        /// </summary>
        public bool IsReplaceUnderScore;
        /// <summary>
        /// Set by GetStopList when at least one stop name had an underscore replaced; reset at the
        /// start of every GetStopList call.
        /// </summary>
        private bool _isUseUnderScoreStopName;

        /// <summary>
        /// Polled between stages and inside long loops; it is only set to false by the
        /// constructors, so once set, later calls on the same instance also return early.
        /// </summary>
        public bool IsCancel { get; set; }

        #region プロパティ

        /// <summary>
        /// Read access to the findings sink given to the constructor.
        /// </summary>
        public OutputDataCheck OutputDataCheck
        {
            get { return _outputDataCheck; }
        }


        /// <summary>
        /// Write-only; read by GetStopList, GetFareRuleList and GetPassRuleList, so it has to be
        /// set before GetGTFSData runs.
        /// </summary>
        public string SeparateString { set { _separateString = value; } }

        /// <summary>
        /// Search text passed with AfterString to Stop.ReplaceStopId in StopIdMode.特定文字を置換.
        /// </summary>
        public string BeforeString { set { _beforeString = value; } }

        /// <summary>
        /// Replacement text paired with BeforeString.
        /// </summary>
        public string AfterString { set { _afterString = value; } }

        /// <summary>
        /// Meaningful after GetStopList has run: true when IsReplaceUnderScore changed at least one
        /// stop name in that call.
        /// </summary>
        public bool IsUseUnderScoreStopName { get { return _isUseUnderScoreStopName; } }

        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GTFSDataIO()
        {
            // An empty agency ID disables all agency filtering. This constructor leaves
            // _outputDataCheck null and _isCheck false.
            targetAgencyID = "";
            IsCancel = false;
            GTFSDataIO_Initialize();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="agencyId">事業者ID</param>
        public GTFSDataIO(string agencyId, OutputDataCheck outputDataCheck, bool isCheck)
        {
            // A non-empty agencyId turns on the filter chain held in the ID lists.
            targetAgencyID = agencyId;
            _outputDataCheck = outputDataCheck;
            _isCheck = isCheck;

            IsCancel = false;
            GTFSDataIO_Initialize();
        }

        /// <summary>
        /// コンストラクタ共通処理
        /// </summary>
        private void GTFSDataIO_Initialize()
        {
            // Gives every filter list and string option a non-null starting value, so the parsers
            // can call Contains and Split on them without null checks; the separator and
            // replacement strings start empty and both underscore options start off.
            this.routeIdList = new List<string>();
            this.tripIdList = new List<string>();
            this.stopIdList = new List<string>();
            this.zoneIdList = new List<string>();
            this.serviceIdList = new List<string>();
            this._separateString = "";
            this._beforeString = "";
            this._afterString = "";
            this.IsReplaceUnderScore = false;
            this._isUseUnderScoreStopName = false;
        }
        
        #region GTFSデータの取込処理

        /// <summary>
        /// GTFSデータを取り込みGTFSDataRootで返す
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="isProcessStopId">停留所IDの加工を行うかどうか</param>
        /// <param name="stopIdMode">停留所IDにアンダーバーが有った場合はその前後を分割(停留所ID、標柱ID)</param>
        /// <param name="isCompactStop">小型車の停車情報を除外する</param>
        /// <param name="isSkipDemand">デマンド運行を除外する</param>
        /// <param name="isCutStop">不要な停留所情報を除外する</param>
        /// <returns></returns>
        public GTFSDataRoot GetGTFSData(string path, int roundUpTime, bool isProcessStopId, StopIdMode stopIdMode, bool isCompactStop, bool isSkipDemand, bool isCutStop, HashSet<string> deleteStopIdHash, CheckOutputTarget toolMode)
        {
            // FileManage does the actual text reading, from zip entries or from files on disk.
            FileManage fileManage = new FileManage();
            GTFSDataRoot gtfsDataRoot = new GTFSDataRoot();

            // Collects whole-file problems such as missing required columns; at the end it decides
            // whether the call throws or returns the root without stop patterns.
            List<string> errList = new List<string>();
            // These dictionaries are filled by the parsers through ref and attached to the root
            // only after all stages succeed: stop times grouped by trip, stops, routes, fares and
            // passes by ID, and translations by key.
            Dictionary<string, List<StopTime>> tripIdDic = new Dictionary<string, List<StopTime>>();
            Dictionary<string, Stop> stopIdDic = new Dictionary<string, Stop>();
            Dictionary<string, Route> routeIdDic = new Dictionary<string, Route>();
            Dictionary<string, FareAttribute> fareIdDic = new Dictionary<string, FareAttribute>();
            Dictionary<string, PassAttribute> passIdDic = new Dictionary<string, PassAttribute>();
            Dictionary<string, string> translationDic = new Dictionary<string, string>();

            // Stop ID processing applies only when isProcessStopId is true; otherwise every parser
            // sees StopIdMode.加工しない and skips splitting and replacing.
            StopIdMode sm = StopIdMode.加工しない;
            if (isProcessStopId)
            {
                sm = stopIdMode;
            }

            string kindName = "";

            //ファイルの読み込み
            gtfsDataRoot.ExistFiles.Clear();
            // Any existing file is opened as a zip archive, and ZipFile.OpenRead throws if it is
            // not one; a directory is scanned instead; a path that is neither leaves the text
            // lists as GTFSDataRoot created them.
            if (File.Exists(path))
            {
                //ファイルをZipで圧縮している場合はZipを解凍（メモリ）してから読み込み
                using (ZipArchive archive = ZipFile.OpenRead(path))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // entry.Name is already the last path segment, so files inside folders of
                        // the archive are matched by bare name; if two entries share a name, the
                        // later one wins. Every entry name, known or not, is recorded in
                        // ExistFiles.
                        kindName = System.IO.Path.GetFileName(entry.Name);
                        gtfsDataRoot.ExistFiles.Add(kindName);
                        if (kindName== "agency.txt")
                        {
                            // Each known file is read into a list of text lines with the header
                            // first; unknown names are only recorded.
                            gtfsDataRoot.AgencyTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "stops.txt")
                        {
                            gtfsDataRoot.StopsTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "routes.txt")
                        {
                            gtfsDataRoot.RoutesTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "trips.txt")
                        {
                            gtfsDataRoot.TripsTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "stop_times.txt")
                        {
                            gtfsDataRoot.StopTimesTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "calendar.txt")
                        {
                            gtfsDataRoot.CalendarTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "calendar_dates.txt")
                        {
                            gtfsDataRoot.CalendarDatesTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "fare_attributes.txt")
                        {
                            gtfsDataRoot.FareAttributesTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "fare_rules.txt")
                        {
                            gtfsDataRoot.FareRulesTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "feed_info.txt")
                        {
                            gtfsDataRoot.FeedInfoTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "translations.txt")
                        {
                            gtfsDataRoot.TranslationsTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "pass_attributes.txt")
                        {
                            gtfsDataRoot.PassAttributesTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "pass_rules.txt")
                        {
                            gtfsDataRoot.PassRulesTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                        else if (kindName == "shapes.txt")
                        {
                            gtfsDataRoot.ShapesTxt = fileManage.ReadCsvFileInZip(entry);
                        }
                    }
                }
            }
            else if (Directory.Exists(path))
            {
                // Same dispatch as the zip branch, but each file is read from disk; which files
                // are listed is decided by FileManage.GetFileList.
                List<string> filePathStrArray = fileManage.GetFileList(path);
                foreach (string pathStr in filePathStrArray)
                {
                    kindName = System.IO.Path.GetFileName(pathStr);
                    gtfsDataRoot.ExistFiles.Add(kindName);
                    if (kindName == "agency.txt")
                    {
                        gtfsDataRoot.AgencyTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "stops.txt")
                    {
                        gtfsDataRoot.StopsTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "routes.txt")
                    {
                        gtfsDataRoot.RoutesTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "trips.txt")
                    {
                        gtfsDataRoot.TripsTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "stop_times.txt")
                    {
                        gtfsDataRoot.StopTimesTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "calendar.txt")
                    {
                        gtfsDataRoot.CalendarTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "calendar_dates.txt")
                    {
                        gtfsDataRoot.CalendarDatesTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "fare_attributes.txt")
                    {
                        gtfsDataRoot.FareAttributesTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "fare_rules.txt")
                    {
                        gtfsDataRoot.FareRulesTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "feed_info.txt")
                    {
                        gtfsDataRoot.FeedInfoTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "translations.txt")
                    {
                        gtfsDataRoot.TranslationsTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "pass_attributes.txt")
                    {
                        gtfsDataRoot.PassAttributesTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "pass_rules.txt")
                    {
                        gtfsDataRoot.PassRulesTxt = fileManage.ReadCsvFile(pathStr);
                    }
                    else if (kindName == "shapes.txt")
                    {
                        gtfsDataRoot.ShapesTxt = fileManage.ReadCsvFile(pathStr);
                    }
                }
            }

            // Cancellation is checked between stages; the returned root holds whatever was read or
            // parsed so far.
            if (IsCancel)
            {
                return gtfsDataRoot;
            }

            //データを展開
            gtfsDataRoot.AgencyList = GetAgencyList(gtfsDataRoot.AgencyTxt, ref errList);
            // Order matters under an agency filter: routes fill routeIdList, trips read it and
            // fill tripIdList and serviceIdList, stop times read tripIdList and fill stopIdList,
            // and stops read stopIdList.
            gtfsDataRoot.RouteList = GetRouteList(gtfsDataRoot.RoutesTxt, ref routeIdDic, ref errList);
            gtfsDataRoot.TripList = GetTripList(gtfsDataRoot.TripsTxt, ref errList);
            // Stop times are parsed before stops; tripIdDic is filled here with each trip's stop
            // times for the demand filter below and for SetStopPattern.
            gtfsDataRoot.StopTimeList = GetStopTimeList(gtfsDataRoot.StopTimesTxt, ref tripIdDic, ref errList, roundUpTime, isSkipDemand, isCutStop, deleteStopIdHash);
            // Stops are parsed after stop times so that, under an agency filter, only stops used
            // by the kept stop times are kept; stopIdDic receives each kept stop by ID.
            gtfsDataRoot.StopList = GetStopList(gtfsDataRoot.StopsTxt, sm, ref stopIdDic, ref errList, toolMode);

            if (IsCancel)
            {
                return gtfsDataRoot;
            }

            //デマンド運行を除外する場合：tripListの内、strinTimeListにないtripIDで作られているTripを除外する
            if (isSkipDemand)
            {
                // Trips with no entry in tripIdDic are dropped, including those whose stop times
                // were all removed by DeleteDemandSection. Indexes are gathered first and removed
                // from the highest down so the earlier ones stay valid: with removeList [1, 4],
                // index 4 is removed before index 1.
                List<int> removeList = new List<int>();
                for (int i = 0; i < gtfsDataRoot.TripList.Count; i++)
                {
                    if (!tripIdDic.ContainsKey(gtfsDataRoot.TripList[i].Id))
                    {
                        removeList.Add(i);
                    }
                }
                for (int i = removeList.Count - 1; i >= 0; i--)
                {
                    gtfsDataRoot.TripList.RemoveAt(removeList[i]);
                }
            }

            //不要な停留所を除外する場合
            if (isCutStop)
            {
                // Removal of unused stops is left to GTFSDataRoot and runs after the trip list is
                // final.
                gtfsDataRoot.DeleteNotUseStop();
            }

            // stopIdList only gains entries under an agency filter, so this block only runs then.
            // Each used stop ID is mapped to the zone of the first stop with that ID, in list
            // order; a stop ID with no parsed stop adds nothing, and repeated or empty zones are
            // kept.
            if (stopIdList.Count > 0)
            {
                zoneIdList.Clear();
                foreach (string stopId in stopIdList)
                {
                    foreach (Stop stop in gtfsDataRoot.StopList)
                    {
                        if (stop.Id == stopId)
                        {
                            zoneIdList.Add(stop.ZoneId);
                            break;
                        }
                    }
                }
            }

            // Calendar files are parsed after trips because their agency filter reads
            // serviceIdList.
            gtfsDataRoot.CalendarList = GetCalendarList(gtfsDataRoot.CalendarTxt, ref errList);
            gtfsDataRoot.CalendarDateList = GetCalendarDateList(gtfsDataRoot.CalendarDatesTxt, ref errList);

            // Fare attributes must come before fare rules: fareIdDic supplies each rule's price,
            // and zoneIdList, built above, filters rules by origin and destination.
            gtfsDataRoot.FareAttributeList = GetFareAttributeList(gtfsDataRoot.FareAttributesTxt, ref fareIdDic, ref errList);
            gtfsDataRoot.FareRuleList = GetFareRuleList(gtfsDataRoot.FareRulesTxt, fareIdDic, sm, ref errList);
            
            if (IsCancel)
            {
                return gtfsDataRoot;
            }

            // translations.txt comes in two layouts; GetFormatType looks at the header row, and
            // Format_2 selects the trans_id/lang reader while any other result selects the
            // record_id/field_value/language reader. With no lines, TranslationList is not
            // assigned here.
            if (gtfsDataRoot.TranslationsTxt.Count > 0)
            {
                if (Translation.GetFormatType(gtfsDataRoot.TranslationsTxt[0]) == GTFSFormat.Format_2)
                {
                    gtfsDataRoot.TranslationList = GetTranslationList(gtfsDataRoot.TranslationsTxt, ref translationDic, ref errList);
                }
                else
                {
                    gtfsDataRoot.TranslationList = GetTranslationList2(gtfsDataRoot.TranslationsTxt, ref translationDic, ref errList);
                }
            }

            // Only the feed end date is taken from feed_info.txt.
            gtfsDataRoot.EndDate = ReadFeedInfoText(gtfsDataRoot.FeedInfoTxt);

            // Pass attributes come before pass rules for the same reason as fares: passIdDic
            // supplies the prices.
            gtfsDataRoot.PassAttributeList = GetPassAttributeList(gtfsDataRoot.PassAttributesTxt, ref passIdDic, ref errList);
            gtfsDataRoot.PassRuleList = GetPassRuleList(gtfsDataRoot.PassRulesTxt, passIdDic, sm, ref errList);

            gtfsDataRoot.ShapeList = GetShapeList(gtfsDataRoot.ShapesTxt, ref errList);

            if (IsCancel)
            {
                return gtfsDataRoot;
            }

            // The lookup dictionaries are attached only once every stage has finished without
            // cancellation.
            gtfsDataRoot.StopIdDic = stopIdDic;
            gtfsDataRoot.RouteIdDic = routeIdDic;
            gtfsDataRoot.TripIdDic = tripIdDic;
            gtfsDataRoot.FareIdDic = fareIdDic;
            gtfsDataRoot.TranslationDic = translationDic;
            gtfsDataRoot.FareIdDic2.Clear();

            // FareIdDic2 maps route, origin and destination to a price: a rule with RouteId "R1",
            // OriginId "Z1" and DestinationId "Z2" gives the key "R1###Z1###Z2". The first rule
            // for a key whose fare ID exists in fareIdDic wins; later rules with the same key, and
            // rules with an unknown fare ID, add nothing.
            foreach (FareRule fareRule in gtfsDataRoot.FareRuleList)
            {
                string key2 = fareRule.RouteId + "###" + fareRule.OriginId + "###" + fareRule.DestinationId;
                if (!gtfsDataRoot.FareIdDic2.ContainsKey(key2))
                {
                    if (fareIdDic.ContainsKey(fareRule.FareId))
                    {
                        gtfsDataRoot.FareIdDic2.Add(key2, fareIdDic[fareRule.FareId].Price);
                    }
                }
            }

            // Whole-file errors stop the build: without _isCheck they become one exception with
            // one message per line; with _isCheck the root is returned as it is, without stop
            // patterns and without CreateRouteId.
            if (errList.Count > 0)
            {
                if (!_isCheck)
                {
                    throw new Exception(string.Join("\n", errList));
                }
                return gtfsDataRoot;
            }

            // Stop patterns are set only when no whole-file errors occurred, and CreateRouteId
            // then works on the completed trips.
            this.SetStopPattern(tripIdDic, ref gtfsDataRoot);
            gtfsDataRoot.CreateRouteId();

            return gtfsDataRoot;
        }

        #region Agencyデータの取込処理
        /// <summary>
        /// 事業者リストを取得
        /// </summary>
        /// <param name="text">agency.txtの内容</param>
        /// <returns></returns>
        public List<Agency> GetAgencyList(List<string> text, ref List<string> errList)
        {
            List<Agency> agencyList = new List<Agency>();
            // A file with no lines yields an empty list without any error; a file with only a
            // header also yields an empty list.
            if (text.Count == 0)
            {
                return agencyList;
            }

            string[] strDatas = null;
            Agency agency = null;

            //ヘッダー取得
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);
            // A missing required column aborts this file: the message goes to errList and no rows
            // are parsed.
            string resultHeaders = CheckRequiredHeaders("agency.txt", Agency.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return agencyList;
            }
                

            //ヘッダーのインデックスを取得
            int idIndex = Array.IndexOf(header, "agency_id");
            int nameIndex = Array.IndexOf(header, "agency_name");

            //データ部分を取得
            for (int i = 1; i < text.Count; i++)
            {
                // Item i of the list is line i + 1 of the file, which is the row number passed to
                // CheckSpace.
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                agency = new Agency();

                // A row whose field count differs from the header is skipped without a finding, so
                // one stray or missing comma drops the whole row.
                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                if (idIndex > -1)
                {
                    // CheckSpace receives the raw value so it can warn about surrounding spaces;
                    // the stored value is trimmed.
                    CheckSpace("agency.txt", "agency_id", strDatas[idIndex], i + 1);
                    agency.Id = strDatas[idIndex].Trim();
                }

                if (nameIndex > -1)
                {
                    CheckSpace("agency.txt", "agency_name", strDatas[nameIndex], i + 1);
                    agency.Name = strDatas[nameIndex].Trim();
                }

                // Under an agency filter only the target agency's rows are kept; with an empty
                // targetAgencyID all rows are kept.
                if (targetAgencyID != "" && agency.Id != targetAgencyID)
                {
                    //対象事業者以外はスキップする
                    continue;
                }

                agencyList.Add(agency);

            }

            return agencyList;
        }
        #endregion

        #region Stopデータの取込処理
        /// <summary>
        /// 停留所リストを取得
        /// </summary>
        /// <param name="text">stops.txtの内容</param>
        /// <param name="stopIdMode">停留所IDにアンダーバーが有った場合はその前後を分割(停留所ID、標柱ID)</param>
        /// <returns></returns>
        public List<Stop> GetStopList(List<string> text, StopIdMode stopIdMode, ref Dictionary<string, Stop> stopDic, ref List<string> errList, CheckOutputTarget toolMode)
        {
            // Builds Stop objects from stops.txt, applying the stop ID mode, the agency filter and
            // the name underscore option, and fills stopDic by ID.
            List<Stop> stopList = new List<Stop>();
            if (text.Count == 0)
            {
                return stopList;
            }

            string[] strDatas = null;
            string[] arStrs;
            // Separator array for stop and zone ID splitting, built once per call from
            // _separateString.
            string[] seps = new string[] { _separateString };
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);

            // Reset per call so the flag only reflects this file.
            _isUseUnderScoreStopName = false;

            string resultHeaders = CheckRequiredHeaders("stops.txt", Stop.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return stopList;
            }

            int idIndex = Array.IndexOf(header, "stop_id");
            int nameIndex = Array.IndexOf(header, "stop_name");
            int latIndex = Array.IndexOf(header, "stop_lat");
            int lonIndex = Array.IndexOf(header, "stop_lon");
            int zoneIdIndex = Array.IndexOf(header, "zone_id");
            int typeIndex = Array.IndexOf(header, "location_type");
            int parentIndex = Array.IndexOf(header, "parent_station");
            int platformCodeIndex = Array.IndexOf(header, "platform_code");

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                // Each Stop is built with the tool mode; what it does with it is decided inside
                // Stop.
                Stop tmp = new Stop(toolMode);

                if (idIndex > -1)
                {
                    CheckSpace("stops.txt", "stop_id", strDatas[idIndex], i + 1);
                    tmp.Id = strDatas[idIndex].Trim();
                    // In replace mode the ID is rewritten right after reading, so splitting, the
                    // agency filter and the duplicate check all see the new ID.
                    if (stopIdMode == StopIdMode.特定文字を置換)
                    {
                        tmp.ReplaceStopId(_beforeString, _afterString);
                    }
                }

                if (stopIdMode == StopIdMode.標柱IDと分割)
                {
                    // Split mode allows '_' inside an ID only when the separator is '_' itself;
                    // otherwise the row throws, or is skipped with _isCheck.
                    if (tmp.Id.IndexOf("_") > -1 && _separateString != "_")
                    {
                        if (!_isCheck)
                        {
                            throw new Exception(string.Format("アンダースコア（_）が含まれている駅が存在します。「{0}」\n設定を変更して再実行してください。", tmp.Id));
                        }
                        continue;
                    }

                    //　特殊文字（区切り文字）で停留所IDで区切られていたら、前半を親、後半を標柱とする
                    if (_separateString != "")
                    {
                        // With separator "_": "S100_2" gives stop "S100" and pole "2", "S100"
                        // gives stop "S100" and an empty pole, and "S100_2_3" has three parts and
                        // throws, or is skipped with _isCheck.
                        arStrs = tmp.Id.Split(seps, StringSplitOptions.None);
                        if (arStrs.Length == 1)
                        {
                            tmp.SeparatedStopId = arStrs[0];
                            tmp.SeparatedPoleId = "";
                        }
                        else if (arStrs.Length == 2)
                        {
                            tmp.SeparatedStopId = arStrs[0];
                            tmp.SeparatedPoleId = arStrs[1];
                        }
                        else
                        {
                            if (!_isCheck)
                            {
                                throw new Exception(string.Format("区切り文字が複数含まれている停留所IDがありました。「{0}」\n処理を中断します。", tmp.Id));
                            }
                            continue;
                        }
                    }
                }

                //対象事業者がある場合は、
                //・事業者の路線IDが対象事業者に絞る
                //・路線Trip運賃対象データから、対象停留所限定
                //・対象Tripに対する停車情報
                //このさき、対象のTripを使用している停留所情報、対象の停留所情報
                //を絞る予定なので、対象以外はとりあえず読まない
                if (targetAgencyID != "") {
                    // Under an agency filter only stops referenced by the kept stop times are read
                    // further; the comparison uses the ID as it stands after any replacement
                    // above.
                    if (!stopIdList.Contains(tmp.Id))
                    {
                        continue;
                    }
                }

                if (nameIndex > -1)
                {
                    CheckSpace("stops.txt", "stop_name", strDatas[nameIndex], i + 1);
                    tmp.Name = strDatas[nameIndex].Trim();
                    //停留所の名称にアンダーバー"_"がある場合は、"-"に変換する
                    if (IsReplaceUnderScore)
                    {
                        // Example: "A_B" is stored as "A-B" and the instance flag is set; names
                        // without '_' are left unchanged.
                        if (tmp.Name.IndexOf("_") > -1)
                        {
                            _isUseUnderScoreStopName = true;
                            tmp.Name = tmp.Name.Replace('_', '-');
                        }
                    }
                }

                if (latIndex > -1)
                {
                    // Coordinates are only checked for spaces here; they are stored, through
                    // SetLatLon, only when both columns exist.
                    CheckSpace("stops.txt", "stop_lat", strDatas[latIndex], i + 1);
                }

                if (lonIndex > -1)
                {
                    CheckSpace("stops.txt", "stop_lon", strDatas[lonIndex], i + 1);
                }

                if (latIndex > -1 && lonIndex > -1)
                {
                    tmp.SetLatLon(strDatas[latIndex].Trim(), strDatas[lonIndex].Trim());
                }

                if (zoneIdIndex > -1)
                {
                    CheckSpace("stops.txt", "zone_id", strDatas[zoneIdIndex], i + 1);
                    tmp.ZoneId = strDatas[zoneIdIndex].Trim();
                }

                if (typeIndex > -1)
                {
                    CheckSpace("stops.txt", "location_type", strDatas[typeIndex], i + 1);
                    tmp.LocationType = strDatas[typeIndex].Trim();
                }

                if (parentIndex > -1)
                {
                    CheckSpace("stops.txt", "parent_station", strDatas[parentIndex], i + 1);
                    tmp.ParentStation = strDatas[parentIndex].Trim();
                }

                if (platformCodeIndex > -1)
                {
                    CheckSpace("stops.txt", "platform_code", strDatas[platformCodeIndex], i + 1);
                    tmp.PlatformCode = strDatas[platformCodeIndex].Trim();
                }

                //ゾーンIDに区切り文字に指定されているものが含まれていたら分割したものをセットする
                if (_separateString != "")
                {
                    // Runs in every mode whenever a separator is set: only an exact two-part split
                    // gives a parent zone, so with "_", "Z1_a" gives "Z1" while "Z1" and "Z1_a_b"
                    // give an empty SeparatedZoneId.
                    arStrs = tmp.ZoneId.Split(seps, StringSplitOptions.None);
                    if (arStrs.Length == 2)
                    {
                        tmp.SeparatedZoneId = arStrs[0];
                    }
                    else
                    {
                        tmp.SeparatedZoneId = "";
                    }

                }

                // The stop is listed before the duplicate check, so with _isCheck a duplicate ID
                // appears twice in the list while stopDic keeps the first one.
                stopList.Add(tmp);

                //stop_id重複チェック
                if (!stopDic.ContainsKey(tmp.Id))
                {
                    stopDic.Add(tmp.Id, tmp);
                }
                else
                {
                    if (!_isCheck)
                    {
                        throw new Exception(string.Format("stops.txtに停留所IDの重複がありました。停留所ID:{0}", tmp.Id));
                    }
                }

            }

            return stopList;
        }
        #endregion

        #region Routeデータの取込処理
        /// <summary>
        /// 路線リスト取得
        /// </summary>
        /// <param name="text">routes.txtの内容</param>
        /// <returns></returns>
        public List<Route> GetRouteList(List<string> text, ref Dictionary<string, Route> routeIdDic, ref List<string> errList)
        {
            // Builds Route objects from routes.txt, records kept route IDs for the later filters
            // and fills routeIdDic by ID.
            List<Route> routeList = new List<Route>();
            if (text.Count == 0)
            {
                return routeList;
            }

            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);
            string[] strDatas = null;

            string resultHeaders = CheckRequiredHeaders("routes.txt", Route.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return routeList;
            }

            //ヘッダーのインデックスを取得
            int routeIdIndex = Array.IndexOf(header, "route_id");
            int agencyIdIndex = Array.IndexOf(header, "agency_id");
            int shortNameIndex = Array.IndexOf(header, "route_short_name");
            int longNameIndex = Array.IndexOf(header, "route_long_name");
            int descIndex = Array.IndexOf(header, "route_desc");
            int colorIndex = Array.IndexOf(header, "route_color");

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                Route route = new Route();

                if (routeIdIndex > -1)
                {
                    CheckSpace("routes.txt", "route_id", strDatas[routeIdIndex], i + 1);
                    route.Id = strDatas[routeIdIndex].Trim();
                }

                if (agencyIdIndex > -1)
                {
                    CheckSpace("routes.txt", "agency_id", strDatas[agencyIdIndex], i + 1);
                    route.AgencyId = strDatas[agencyIdIndex].Trim();
                }

                // Under an agency filter, routes of other agencies are skipped and each kept route
                // ID is recorded once in routeIdList for the trip, fare and pass rule filters.
                if (targetAgencyID != "")
                {
                    if (route.AgencyId != targetAgencyID)
                    {
                        //対象事業者でない場合はここまで
                        continue;
                    }
                    else
                    {
                        if (!routeIdList.Contains(route.Id))
                        {
                            routeIdList.Add(route.Id);
                        }
                    }
                }

                if (shortNameIndex > -1)
                {
                    CheckSpace("routes.txt", "route_short_name", strDatas[shortNameIndex], i + 1);
                    route.ShortName = strDatas[shortNameIndex].Trim();
                }

                if (longNameIndex > -1)
                {
                    CheckSpace("routes.txt", "route_long_name", strDatas[longNameIndex], i + 1);
                    route.LongName = strDatas[longNameIndex].Trim();
                }

                if (descIndex > -1)
                {
                    CheckSpace("routes.txt", "route_desc", strDatas[descIndex], i + 1);
                    route.Desc = strDatas[descIndex].Trim();
                }

                if (colorIndex > -1)
                {
                    CheckSpace("routes.txt", "route_color", strDatas[colorIndex], i + 1);
                    route.Color = strDatas[colorIndex].Trim();
                }

                // As with stops, the route is listed before its ID is checked; a duplicate throws
                // without _isCheck, and with it is listed twice while routeIdDic keeps the first.
                routeList.Add(route);

                //route_id重複チェック
                if (!routeIdDic.ContainsKey(route.Id))
                {
                    routeIdDic.Add(route.Id, route);
                }
                else
                {
                    if (!_isCheck)
                    {
                        throw new Exception(string.Format("routes.txtに路線IDの重複がありました。路線ID:{0}", route.Id));
                    }
                }
            }

            return routeList;
        }
        #endregion

        #region Tripデータの取込処理
        /// <summary>
        /// 列車リスト取得
        /// </summary>
        /// <param name="text">trips.txtの内容</param>
        /// <returns></returns>
        public List<Trip> GetTripList(List<string> text, ref List<string> errList)
        {
            // Builds Trip objects from trips.txt; trip IDs are not checked for duplicates.
            List<Trip> tripList = new List<Trip>();
            if (text.Count == 0)
            {
                return tripList;
            }

            string[] strDatas = null;
            Trip trip = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);
            string resultHeaders = CheckRequiredHeaders("trips.txt", Trip.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return tripList;
            }

            //ヘッダーのインデックスを取得
            int routeIdIndex = Array.IndexOf(header, "route_id");
            int serviceIdIndex = Array.IndexOf(header, "service_id");
            int idIndex = Array.IndexOf(header, "trip_id");
            int tripHeadSignIndex = Array.IndexOf(header, "trip_headsign");
            int directionIdIndex = Array.IndexOf(header, "direction_id");
            int blockIdIndex = Array.IndexOf(header, "block_id");
            int jpTripDescSignIndex = Array.IndexOf(header, "jp_trip_desc");
            int jpTripDescSymbolIndex = Array.IndexOf(header, "jp_trip_desc_symbol");
            int shapeIdIndex = Array.IndexOf(header, "shape_id");

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                trip = new Trip();

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                if (routeIdIndex > -1)
                {
                    CheckSpace("trips.txt", "route_id", strDatas[routeIdIndex], i + 1);
                    trip.RouteId = strDatas[routeIdIndex].Trim();
                }

                if (serviceIdIndex > -1)
                {
                    CheckSpace("trips.txt", "service_id", strDatas[serviceIdIndex], i + 1);
                    trip.ServiceId = strDatas[serviceIdIndex].Trim();
                }

                if (idIndex > -1)
                {
                    CheckSpace("trips.txt", "trip_id", strDatas[idIndex], i + 1);
                    trip.Id = strDatas[idIndex].Trim();
                }

                // Under an agency filter a trip is kept only if GetRouteList kept its route, so
                // routes must have been parsed first on this instance; its trip and service IDs
                // are each recorded once.
                if (targetAgencyID != "")
                {
                    if (!routeIdList.Contains(trip.RouteId))
                    {
                        continue;
                    }
                    else
                    {
                        if (!tripIdList.Contains(trip.Id)) {
                            tripIdList.Add(trip.Id);
                        }
                        if (!serviceIdList.Contains(trip.ServiceId)) {
                            serviceIdList.Add(trip.ServiceId);
                        }
                    }
                }

                if (tripHeadSignIndex > -1)
                {
                    CheckSpace("trips.txt", "trip_headsign", strDatas[tripHeadSignIndex], i + 1);
                    trip.Headsign = strDatas[tripHeadSignIndex].Trim();
                }

                if (directionIdIndex > -1)
                {
                    CheckSpace("trips.txt", "direction_id", strDatas[directionIdIndex], i + 1);
                    trip.DirectionId = strDatas[directionIdIndex].Trim();
                }

                if (blockIdIndex > -1)
                {
                    CheckSpace("trips.txt", "block_id", strDatas[blockIdIndex], i + 1);
                    trip.BlockId = strDatas[blockIdIndex].Trim();
                }

                if (jpTripDescSignIndex > -1)
                {
                    CheckSpace("trips.txt", "jp_trip_desc", strDatas[jpTripDescSignIndex], i + 1);
                    trip.JpTripDesc = strDatas[jpTripDescSignIndex].Trim();
                }

                if (jpTripDescSymbolIndex > -1)
                {
                    CheckSpace("trips.txt", "jp_trip_desc_symbol", strDatas[jpTripDescSymbolIndex], i + 1);
                    trip.JpTripDescSymbol = strDatas[jpTripDescSymbolIndex].Trim();
                }

                if (shapeIdIndex > -1)
                {
                    CheckSpace("trips.txt", "shape_id", strDatas[shapeIdIndex], i + 1);
                    trip.ShapeId = strDatas[shapeIdIndex].Trim();
                }

                tripList.Add(trip);
            }
            return tripList;
        }
        #endregion

        #region Stop Timeデータの取込処理
        /// <summary>
        /// 列車停車情報リストを取得
        /// </summary>
        /// <param name="text">stop_times.txtの内容</param>
        /// <returns></returns>
        public List<StopTime> GetStopTimeList(List<string> text, ref Dictionary<string, List<StopTime>> tripDic, ref List<string> errList, int roundUpTime, bool isSkipDemand, bool isCutStop, HashSet<string> deleteStopIdHash)
        {
            // Returns the kept stop times sorted by trip and sequence and fills tripDic through
            // ref; cancellation is polled in both the read loop and the grouping loop, and each
            // returns the partial list.
            List<StopTime> stopTimeList = new List<StopTime>();
            if (text.Count == 0)
            {
                return stopTimeList;
            }

            StopTime stopTime = null;
            string[] strDatas = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);

            // Parse targets for pickup_type, drop_off_type and stop_sequence.
            int pickupTypeNo = -1;
            int dropOffTypeNo = -1;
            int stopSequence = -1;

            string msg = "";

            string resultHeaders = CheckRequiredHeaders("stop_times.txt", StopTime.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return stopTimeList;
            }

            //ヘッダーのインデックスを取得
            int tripIdIndex = Array.IndexOf(header, "trip_id");
            int arrivalTimeIndex = Array.IndexOf(header, "arrival_time");
            int departureTimeIndex = Array.IndexOf(header, "departure_time");
            int stopIdIndex = Array.IndexOf(header, "stop_id");
            int stopSequenceIndex = Array.IndexOf(header, "stop_sequence");
            int pickupTypeIndex = Array.IndexOf(header, "pickup_type");
            int dropOffTypeIndex = Array.IndexOf(header, "drop_off_type");
            int shapeDistTravelIndex = Array.IndexOf(header, "shape_dist_traveled");
            int stopHeadsignIndex = Array.IndexOf(header, "stop_headsign");

            for (int i = 1; i < text.Count; i++)
            {
                if (IsCancel)
                {
                    return stopTimeList;
                }

                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                stopTime = new StopTime();
                stopTime.RowNo = i + 1;

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                if (tripIdIndex > -1)
                {
                    CheckSpace("stop_times.txt", "trip_id", strDatas[tripIdIndex], i + 1);
                    stopTime.TripId = strDatas[tripIdIndex].Trim();
                }

                if (stopIdIndex > -1)
                {
                    CheckSpace("stop_times.txt", "stop_id", strDatas[stopIdIndex], i + 1);
                    stopTime.StopId = strDatas[stopIdIndex].Trim();
                }

                //削除停留所情報に対象停留所が含まれていたら削除
                if (deleteStopIdHash.Contains(stopTime.StopId))
                {
                    // Stop times at stops in deleteStopIdHash are dropped before the agency
                    // filter, so those stops never enter stopIdList; the set must not be null, as
                    // Contains is called on it for every row.
                    continue;
                }

                if (targetAgencyID != "")
                {
                    // Under an agency filter only stop times of kept trips stay, and each stop
                    // they use is recorded once in stopIdList for GetStopList.
                    if (!tripIdList.Contains(stopTime.TripId)) {
                        continue;
                    }
                    //対象停留所IDリスト
                    if (!stopIdList.Contains(stopTime.StopId))
                    {
                        stopIdList.Add(stopTime.StopId);
                    }

                }

                msg = "時刻表記の書式に誤りがあります。";
                if (arrivalTimeIndex > -1)
                {
                    CheckSpace("stop_times.txt", "arrival_time", strDatas[arrivalTimeIndex], i + 1);
                    // A negative roundUpTime keeps the time text as written; zero or more sends it
                    // through RoundUpTime, which can return the empty string for a malformed time
                    // under _isCheck.
                    if (roundUpTime > -1)
                    {
                        stopTime.ArrivalTime = RoundUpTime(strDatas[arrivalTimeIndex].Trim(), roundUpTime);
                    }
                    else
                    {
                        stopTime.ArrivalTime = strDatas[arrivalTimeIndex].Trim();
                    }
                }

                if (departureTimeIndex > -1)
                {
                    CheckSpace("stop_times.txt", "departure_time", strDatas[departureTimeIndex], i + 1);
                    if (roundUpTime > -1)
                    {
                        stopTime.DepartureTime = RoundUpTime(strDatas[departureTimeIndex].Trim(), roundUpTime);
                    }
                    else
                    {
                        stopTime.DepartureTime = strDatas[departureTimeIndex].Trim();
                    }
                }


                if (stopSequenceIndex > -1)
                {
                    CheckSpace("stop_times.txt", "stop_sequence", strDatas[stopSequenceIndex], i + 1);
                    // stop_sequence: blank gives -1 with no finding; a negative number gives -1
                    // and error E29; text that is not an integer gives -1 and error E28. Rows
                    // holding -1 sort ahead of the trip's other stops.
                    if (strDatas[stopSequenceIndex].Trim() == "")
                    {
                        stopTime.StopSequence = -1;
                    }
                    else if (Int32.TryParse(strDatas[stopSequenceIndex].Trim(), out stopSequence))
                    {
                        //E29	値が不正	数値異常		必須列「stop_sequence」で負数が検出された。		
                        if (stopSequence >= 0)
                        {
                            stopTime.StopSequence = stopSequence;
                        }
                        else
                        {
                            stopTime.StopSequence = -1;
                            msg = "負数が記述されています。";
                            DataErrorPlace de = new DataErrorPlace(CategoryType.値不正, ErrorType.エラー, "E29", "stop_times.txt", "stop_sequence", i + 1, msg);
                            _outputDataCheck.AddDataError(de);
                            _outputDataCheck.WriteErrorFile(CategoryType.値不正, de);
                        }
                    }
                    else
                    {
                        //E28	値が不正	異常な文字		必須列「stop_sequence」の値に、半角数字（0-9）以外の文字列が検出された
                        stopTime.StopSequence = -1;
                        msg = "数字以外の値が記述されています。";
                        DataErrorPlace de = new DataErrorPlace(CategoryType.値不正, ErrorType.エラー, "E28", "stop_times.txt", "stop_sequence", i + 1, msg);
                        _outputDataCheck.AddDataError(de);
                        _outputDataCheck.WriteErrorFile(CategoryType.値不正, de);
                    }
                }

                if (stopHeadsignIndex > -1)
                {
                    CheckSpace("stop_times.txt", "stop_headsign", strDatas[stopHeadsignIndex], i + 1);
                    stopTime.StopHeadsign = strDatas[stopHeadsignIndex].Trim();
                }

                //pickup_type チェック（0,1,2,3以外はエラー。空白は0設定）
                if (pickupTypeIndex > -1)
                {
                    CheckSpace("stop_times.txt", "pickup_type", strDatas[pickupTypeIndex], i + 1);
                    // pickup_type: blank means 0 and only 0 to 3 are stored; anything else records
                    // error E13 and leaves PickupType as StopTime sets it.
                    if (strDatas[pickupTypeIndex].Trim() == "")
                    {
                        stopTime.PickupType = 0;
                    }
                    else if (Int32.TryParse(strDatas[pickupTypeIndex].Trim(), out pickupTypeNo))
                    {
                        if ((pickupTypeNo==0) || (pickupTypeNo == 1) || (pickupTypeNo == 2) || (pickupTypeNo == 3))
                        {
                            stopTime.PickupType = pickupTypeNo;
                        }
                        else
                        {
                            //エラー
                            msg = "「0/1/2/3」以外の値が記述されています。";
                            DataErrorPlace de = new DataErrorPlace(CategoryType.値不正, ErrorType.エラー, "E13", "stop_times.txt", "pickup_type", i + 1, msg);
                            _outputDataCheck.AddDataError(de);
                            _outputDataCheck.WriteErrorFile(CategoryType.値不正, de);
                        }
                    }
                    else
                    {
                        //エラー
                        msg = "「0/1/2/3」以外の値が記述されています。";
                        DataErrorPlace de = new DataErrorPlace(CategoryType.値不正, ErrorType.エラー, "E13", "stop_times.txt", "pickup_type", i + 1, msg);
                        _outputDataCheck.AddDataError(de);
                        _outputDataCheck.WriteErrorFile(CategoryType.値不正, de);
                    }
                }

                //drop_off_type チェック（0,1,2,3以外はエラー。空白は0設定）
                if (dropOffTypeIndex > -1)
                {
                    CheckSpace("stop_times.txt", "drop_off_type", strDatas[dropOffTypeIndex], i + 1);
                    // drop_off_type follows the same rules as pickup_type, with error E14.
                    if (strDatas[dropOffTypeIndex].Trim() == "")
                    {
                        stopTime.DropOffType = 0;
                    }
                    else if (Int32.TryParse(strDatas[dropOffTypeIndex].Trim(), out dropOffTypeNo))
                    {
                        if ((dropOffTypeNo == 0) || (dropOffTypeNo == 1) || (dropOffTypeNo == 2) || (dropOffTypeNo == 3))
                        {
                            stopTime.DropOffType = dropOffTypeNo;
                        }
                        else
                        {
                            //エラー
                            msg = "「0/1/2/3」以外の値が記述されています。";
                            DataErrorPlace de = new DataErrorPlace(CategoryType.値不正, ErrorType.エラー, "E14", "stop_times.txt", "drop_off_type", i + 1, msg);
                            _outputDataCheck.AddDataError(de);
                            _outputDataCheck.WriteErrorFile(CategoryType.値不正, de);
                        }
                    }
                    else
                    {
                        //エラー
                        msg = "「0/1/2/3」以外の値が記述されています。";
                        DataErrorPlace de = new DataErrorPlace(CategoryType.値不正, ErrorType.エラー, "E14", "stop_times.txt", "drop_off_type", i + 1, msg);
                        _outputDataCheck.AddDataError(de);
                        _outputDataCheck.WriteErrorFile(CategoryType.値不正, de);
                    }

                }

                if (shapeDistTravelIndex > -1)
                {
                    CheckSpace("stop_times.txt", "shape_dist_traveled", strDatas[shapeDistTravelIndex], i + 1);
                    int nkyori;
                    // An integer is stored as is, while a decimal is multiplied by 1000 and
                    // truncated, so "2.5" becomes 2500, "3" stays 3 and "3.0" becomes 3000. Blank
                    // gives -1; other text records error E30 and leaves ShapeDistTravel as
                    // StopTime sets it.
                    if (Int32.TryParse(strDatas[shapeDistTravelIndex].Trim(), out nkyori))
                    {
                        stopTime.ShapeDistTravel = nkyori;
                    }
                    else
                    {
                        double kyori;
                        if (double.TryParse(strDatas[shapeDistTravelIndex].Trim(), out kyori))
                        {
                            stopTime.ShapeDistTravel = (int)(kyori * 1000);
                        }
                        else
                        {
                            if (strDatas[shapeDistTravelIndex].Trim() == "")
                            {
                                stopTime.ShapeDistTravel = -1;
                            }
                            else
                            {
                                msg = "数値以外の文字が指定されています。";
                                DataErrorPlace de = new DataErrorPlace(CategoryType.値不正, ErrorType.エラー, "E30", "stop_times.txt", "shape_dist_traveled", i + 1, msg);
                                _outputDataCheck.AddDataError(de);
                                _outputDataCheck.WriteErrorFile(CategoryType.値不正, de);
                            }
                        }
                    }
                }


                //運行している停車情報のみ取り込む
                if (isCutStop  && stopTime.GetDepartureTime() == "" && stopTime.GetArrivalTime() == "")
                {
                    // With isCutStop a stop time is dropped when both its arrival and departure,
                    // as returned by StopTime, are empty.
                    continue;
                }

                stopTimeList.Add(stopTime);
            }

            //本来は不要だが、テストパターンに無いケースがあった場合、ソートは実施
            stopTimeList.Sort(CompareStopTime);

            //デマンド運行にかかる情報は除外する
            if (isSkipDemand)
            {
                // DeleteDemandSection needs the list sorted by trip and sequence, which the sort
                // above gives, and it returns its result in reverse order.
                stopTimeList = DeleteDemandSection(stopTimeList);
            }

            //ソートすると除外できないため、先に
            for (int i = 0; i < stopTimeList.Count; i++)
            {
                if (IsCancel)
                {
                    return stopTimeList;
                }
                // Stop times are grouped by trip ID in list order, and each trip's list holds the
                // same StopTime objects as stopTimeList. After DeleteDemandSection these lists run
                // in descending sequence until SetStopPattern sorts them.
                if (tripDic.ContainsKey(stopTimeList[i].TripId))
                {
                    List<StopTime> tmpStopTimeList = tripDic[stopTimeList[i].TripId];
                    tmpStopTimeList.Add(stopTimeList[i]);
                    tripDic[stopTimeList[i].TripId] = tmpStopTimeList;
                }
                else
                {
                    List<StopTime> tmpStopTimeList = new List<StopTime>() { stopTimeList[i] };
                    tripDic.Add(stopTimeList[i].TripId, tmpStopTimeList);
                }

            }

            // Sorting again restores ascending trip and sequence order for the returned list after
            // DeleteDemandSection reversed it.
            stopTimeList.Sort(CompareStopTime);

            return stopTimeList;
        }

        private static int CompareStopTime(StopTime x, StopTime y)
        {
            // Orders by trip ID through string.CompareTo, a culture-aware comparison, then by
            // StopSequence ascending; List.Sort is not stable, so rows that compare equal may
            // change places.
            int tripIdCompare = x.TripId.CompareTo(y.TripId);
            if (tripIdCompare > 0)
            {
                return 1;
            }
            else if (tripIdCompare < 0)
            {
                return -1;
            }
            else
            {
                if (x.StopSequence > y.StopSequence)
                {
                    return 1;
                }
                else if (x.StopSequence < y.StopSequence)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// デマンド運行にかかる情報を削除する
        /// </summary>
        /// <param name="stopTimes"></param>
        /// <returns></returns>
        private List<StopTime> DeleteDemandSection(List<StopTime> stopTimes)
        {

            // Works in four passes. With trip T1 having pickup types 0, 2, 0 and drop-off types 0,
            // 0, 1, and trip T2 having pickup types 0, 3 and drop-off types 1, 0, the first two
            // passes keep T1's first and third rows and only T2's first row, the third counts two
            // rows for T1 and one for T2, and the last keeps T1's two rows and drops T2.
            string beforeTripId = "";
            bool isBeforeFlg = false;
            bool waitflg = false;
            List<StopTime> rBeforeStopTime = new List<StopTime>() { };

            //PickupTypeの調査
            //変数に基本情報を持たせる
            for (int i = 0; i < stopTimes.Count; i++)
            {
                // First pass, forward: at the start of each trip, rows are skipped until the first
                // one whose pickup type is 0 or 1, and from there every later row of that trip is
                // kept. A first trip whose ID is empty matches the starting beforeTripId and so is
                // kept whole.
                if (beforeTripId == stopTimes[i].TripId)
                {
                    isBeforeFlg = false;
                }
                else
                {
                    isBeforeFlg = true;
                    waitflg = true;
                }
                beforeTripId = stopTimes[i].TripId;

                //デマンド解除
                if (isBeforeFlg || waitflg)
                {
                    //PickupTypeが0か1の直近のデータの場合や
                    //0か1の個数を持たせて、
                    //その個数内だったら削除フラグを立てない
                    //push
                    if (stopTimes[i].PickupType == 0 || stopTimes[i].PickupType == 1)
                    {
                        rBeforeStopTime.Add(stopTimes[i]);
                        waitflg = false;
                    }
                }
                else
                {   //リストに値がpushされている状態で且つ、２回目以降のfor文はここ
                    rBeforeStopTime.Add(stopTimes[i]);
                }
            }

            //乗車・降車とも0か1の停車情報のみに絞る
            List<StopTime> rBothStopTime = new List<StopTime>();
            // Second pass: only rows whose pickup and drop-off types are both 0 or 1 stay, which
            // also removes rows the first pass kept after a trip's first pickup.
            for (int i = 0; i < rBeforeStopTime.Count; i++)
            {
                if ((rBeforeStopTime[i].PickupType == 0 || rBeforeStopTime[i].PickupType == 1) && (rBeforeStopTime[i].DropOffType == 0 || rBeforeStopTime[i].DropOffType == 1))
                {
                    rBothStopTime.Add(rBeforeStopTime[i]);
                }
            }
            rBeforeStopTime = rBothStopTime;

            //PickupTypeの個数配列作成
            Dictionary<string, int> PickupTypeCnt = new Dictionary<string, int> { };

            string afterTripId = "";
            bool isAfterFlg = false;
            // Third pass, backward: per trip, trailing rows are skipped until one with drop-off
            // type 0 or 1, and each row taken is counted in PickupTypeCnt under its trip ID. Since
            // the second pass left only drop-off types 0 and 1, every row is taken and the count
            // is the trip's remaining row count. Rows are appended in reverse order.
            bool waitflg2 = waitflg;
            List<StopTime> rAfterStopTime = new List<StopTime>() { };

            //次にドロップオフの調査
            //ドロップオフが最後に出てきた場合、又は連続していない場合、ドロップオフが0か1の場合は、その時点で削除フラグをおとす
            //一回目のfor文と逆（ドロップオフを逆順に見ていけばよい）
            for (int i = rBeforeStopTime.Count - 1; i >= 0; i--)
            {
                if (afterTripId == rBeforeStopTime[i].TripId)
                {
                    isAfterFlg = false;
                }
                else
                {
                    isAfterFlg = true;
                    waitflg2 = true;
                }
                afterTripId = rBeforeStopTime[i].TripId;

                //デマンド解除
                if (isAfterFlg || waitflg2)
                {
                    //PickupTypeが0か1の直近のデータの場合や
                    //0か1の個数を持たせて、
                    //その個数内だったら削除フラグを立てない
                    //push
                    if (rBeforeStopTime[i].DropOffType == 0 || rBeforeStopTime[i].DropOffType == 1)
                    {
                        rAfterStopTime.Add(rBeforeStopTime[i]);
                        waitflg2 = false;

                        //PickupTypeでフラグがたっている数を計算する
                        if (PickupTypeCnt.ContainsKey(rBeforeStopTime[i].TripId))
                        {
                            PickupTypeCnt[rBeforeStopTime[i].TripId] += 1;
                        }
                        else
                        {
                            PickupTypeCnt.Add(rBeforeStopTime[i].TripId, 1);
                        }

                    }
                }
                else
                {   //リストに値がpushされている状態で且つ、２回目以降のfor文はここ
                    //ドロップオフが１と０出ない場合は削除対象
                    if (rBeforeStopTime[i].DropOffType == 0 || rBeforeStopTime[i].DropOffType == 1)
                    {
                        rAfterStopTime.Add(rBeforeStopTime[i]);
                        //PikupでフラグがたっているTripを聞いてカウント
                        if (PickupTypeCnt.ContainsKey(rBeforeStopTime[i].TripId))
                        {
                            PickupTypeCnt[rBeforeStopTime[i].TripId] += 1;
                        }
                        else
                        {
                            PickupTypeCnt.Add(rBeforeStopTime[i].TripId, 1);
                        }
                    }

                }
            }

            //最後に、ドロップが0か１のものが１個だった場合は削除対象
            List<StopTime> rResult = new List<StopTime>();
            // Last pass: only trips with more than one remaining row survive, so a trip left with
            // a single stop is dropped whole; the reversed order of rAfterStopTime carries over.
            for (int i = 0; i < rAfterStopTime.Count; i++)
            {
                if (!PickupTypeCnt.ContainsKey(rAfterStopTime[i].TripId))
                {
                    continue;
                }
                if (PickupTypeCnt[rAfterStopTime[i].TripId] > 1)
                {
                    rResult.Add(rAfterStopTime[i]);
                }
            }

            return rResult;
        }

        /// <summary>
        /// 列車到着・出発時刻を四捨五入
        /// </summary>
        /// <param name="text">stop_times.txtの内容</param>
        /// <returns></returns>
        public string RoundUpTime(string stopTime, int roundUpTime)
        {
            //書式チェック
            if (!DateUtil.CheckStringIsTime(stopTime))
            {
                // A string that DateUtil.CheckStringIsTime rejects throws without _isCheck; with
                // it, the empty string is returned and the caller stores that.
                if (!_isCheck) 
                {
                    throw new Exception(string.Format("指定された時刻文字列の書式に誤りがあります。「{0}」", stopTime));
                }
                else
                {
                    return "";
                }
            }

            // The time is split on ':' and its first three parts are read as hour, minute and
            // second.
            string[] strTimes = stopTime.Split(new char[] { ':' });
            int hour = StringUtil.ParseInt(strTimes[0]);
            int minute = StringUtil.ParseInt(strTimes[1]);
            int second = StringUtil.ParseInt(strTimes[2]);

            // A second at or above roundUpTime adds a minute, and the seconds are always dropped.
            // With roundUpTime 30, "08:15:29" gives hour 8, minute 15; "08:15:30" gives minute 16;
            // "08:59:45" carries to hour 9, minute 0. The hour is not wrapped, so "23:59:50" gives
            // hour 24, and roundUpTime 0 moves every time up by a minute.
            if (second >= roundUpTime)
            {
                //繰り上げ
                if (minute < 59)
                {
                    minute++;
                }
                else
                {
                    minute = 0;
                    hour++;
                }
            }
            second = 0;

            // The text layout of the result is decided by DateUtil.GetTimeFormatString.
            return DateUtil.GetTimeFormatString(hour, minute, second);
        }

        #endregion

        #region Calendarデータの取込処理

        /// <summary>
        /// 運転日リストを取得
        /// </summary>
        /// <param name="text">calendar.txtの内容</param>
        /// <returns></returns>
        public List<Calendar> GetCalendarList(List<string> text, ref List<string> errList)
        {
            // Builds Calendar objects from calendar.txt, keeping each field both as text and,
            // where it parses, as a number.
            List<Calendar> calendarList = new List<Calendar>();
            if (text.Count == 0)
            {
                return calendarList;
            }

            Calendar calendar = null;
            string[] strDatas = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);
            string resultHeaders = CheckRequiredHeaders("calendar.txt", Calendar.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return calendarList;
            }

            //ヘッダーのインデックスを取得
            int idIndex = Array.IndexOf(header, "service_id");
            int mondayIndex = Array.IndexOf(header, "monday");
            int tuesdayIndex = Array.IndexOf(header, "tuesday");
            int wednesdayIndex = Array.IndexOf(header, "wednesday");
            int thursdayIndex = Array.IndexOf(header, "thursday");
            int fridayIndex = Array.IndexOf(header, "friday");
            int saturdayIndex = Array.IndexOf(header, "saturday");
            int sundayIndex = Array.IndexOf(header, "sunday");
            int startDateIndex = Array.IndexOf(header, "start_date");
            int endDateIndex = Array.IndexOf(header, "end_date");

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                calendar = new Calendar();

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                if (idIndex > -1)
                {
                    CheckSpace("calendar.txt", "service_id", strDatas[idIndex], i + 1);
                    calendar.ServiceId = strDatas[idIndex].Trim();
                }

                // Under an agency filter only services used by kept trips stay, so GetTripList
                // must have run first.
                if (targetAgencyID != "") {
                    if (!serviceIdList.Contains(calendar.ServiceId))
                    {
                        continue;
                    }
                }

                if (mondayIndex > -1)
                {
                    CheckSpace("calendar.txt", "monday", strDatas[mondayIndex], i + 1);
                    calendar.MondayString = strDatas[mondayIndex].Trim();
                }

                if (tuesdayIndex > -1)
                {
                    CheckSpace("calendar.txt", "tuesday", strDatas[tuesdayIndex], i + 1);
                    calendar.TuesdayString = strDatas[tuesdayIndex].Trim();
                }

                if (wednesdayIndex > -1)
                {
                    CheckSpace("calendar.txt", "wednesday", strDatas[wednesdayIndex], i + 1);
                    calendar.WednesdayString = strDatas[wednesdayIndex].Trim();
                }

                if (thursdayIndex > -1)
                {
                    CheckSpace("calendar.txt", "thursday", strDatas[thursdayIndex], i + 1);
                    calendar.ThursdayString = strDatas[thursdayIndex].Trim();
                }

                if (fridayIndex > -1)
                {
                    CheckSpace("calendar.txt", "friday", strDatas[fridayIndex], i + 1);
                    calendar.FridayString = strDatas[fridayIndex].Trim();
                }

                if (saturdayIndex > -1)
                {
                    CheckSpace("calendar.txt", "saturday", strDatas[saturdayIndex], i + 1);
                    calendar.SaturdayString = strDatas[saturdayIndex].Trim();
                }

                if (sundayIndex > -1)
                {
                    CheckSpace("calendar.txt", "sunday", strDatas[sundayIndex], i + 1);
                    calendar.SundayString = strDatas[sundayIndex].Trim();
                }

                if (startDateIndex > -1)
                {
                    CheckSpace("calendar.txt", "start_date", strDatas[startDateIndex], i + 1);
                    calendar.StartDateString = strDatas[startDateIndex].Trim();
                }

                if (endDateIndex > -1)
                {
                    CheckSpace("calendar.txt", "end_date", strDatas[endDateIndex], i + 1);
                    calendar.EndDateString = strDatas[endDateIndex].Trim();
                }

                // A value that does not parse as an integer leaves the numeric field as Calendar
                // sets it, while the text field still holds the original; an eight-digit yyyyMMdd
                // date fits in an int.
                int value;
                if (int.TryParse(calendar.MondayString, out value))
                {
                    calendar.Monday = value;
                }
                if (int.TryParse(calendar.TuesdayString, out value))
                {
                    calendar.Tuesday = value;
                }
                if (int.TryParse(calendar.WednesdayString, out value))
                {
                    calendar.Wednesday = value;
                }
                if (int.TryParse(calendar.ThursdayString, out value))
                {
                    calendar.Thursday = value;
                }
                if (int.TryParse(calendar.FridayString, out value))
                {
                    calendar.Friday = value;
                }
                if (int.TryParse(calendar.SaturdayString, out value))
                {
                    calendar.Saturday = value;
                }
                if (int.TryParse(calendar.SundayString, out value))
                {
                    calendar.Sunday = value;
                }
                if (int.TryParse(calendar.StartDateString, out value))
                {
                    calendar.StartDate = value;
                }
                if (int.TryParse(calendar.EndDateString, out value))
                {
                    calendar.EndDate = value;
                }

                calendarList.Add(calendar);
            }

            return calendarList;
        }

        /// <summary>
        /// 運転日リストを取得
        /// </summary>
        /// <param name="text">calendar_dates.txtの内容</param>
        /// <returns></returns>
        public List<CalendarDate> GetCalendarDateList(List<string> text, ref List<string> errList)
        {
            List<CalendarDate> calendarDateList = new List<CalendarDate>();
            if (text.Count == 0)
            {
                return calendarDateList;
            }

            CalendarDate calendarDate = null;
            string[] strDatas = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);
            string resultHeaders = CheckRequiredHeaders("calendar_dates.txt", CalendarDate.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return calendarDateList;
            }

            //ヘッダーのインデックスを取得
            int idIndex = Array.IndexOf(header, "service_id");
            int dateIndex = Array.IndexOf(header, "date");
            int typeIndex = Array.IndexOf(header, "exception_type");
            

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                calendarDate = new CalendarDate();

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                if (idIndex > -1)
                {
                    CheckSpace("calendar_dates.txt", "service_id", strDatas[idIndex], i + 1);
                    calendarDate.ServiceId = strDatas[idIndex].Trim();
                }

                // Same service filter as calendar.txt, using serviceIdList from GetTripList.
                if (targetAgencyID != "") {
                    if (!serviceIdList.Contains(calendarDate.ServiceId))
                    {
                        continue;
                    }
                }

                if (dateIndex > -1)
                {
                    CheckSpace("calendar_dates.txt", "date", strDatas[dateIndex], i + 1);
                    calendarDate.Date = strDatas[dateIndex].Trim();
                }

                if (typeIndex > -1)
                {
                    CheckSpace("calendar_dates.txt", "exception_type", strDatas[typeIndex], i + 1);
                    calendarDate.ExceptionTypeString = strDatas[typeIndex].Trim();
                }

                // exception_type is parsed the same way, while the date stays text.
                int value;
                if (int.TryParse(calendarDate.ExceptionTypeString, out value))
                {
                    calendarDate.ExceptionType = value;
                }

                calendarDateList.Add(calendarDate);
            }

            return calendarDateList;
        }
        #endregion


        #region FareRuleデータの取込処理

        /// <summary>
        /// 必須列がそろっているかをチェックする
        /// </summary>
        /// <param name="masterName">ファイル名</param>
        /// <returns>不足している場合はエラーメッセージ、そろっている場合は空文字</returns>
        public string CheckRequiredHeaders(string masterName, ReadOnlyCollection<string> requiredHeaders, string[] headers)
        {
            // Starts from every required column and removes each one found among the trimmed
            // headers, so what remains is missing. Example: required trip_id and stop_id with a
            // header of only trip_id leaves stop_id, and the message names the file and lists
            // stop_id, separated by commas when several are missing.
            List<string> errList = new List<string>(requiredHeaders);

            foreach (string requiredHeader in requiredHeaders)
            {
                foreach (string header in headers)
                {
                    if (requiredHeader == header.Trim())
                    {
                        errList.Remove(requiredHeader);
                        break;
                    }
                }
            }

            if (errList.Count != 0)
            {
                return string.Format("{0}に不足している列が有ります。\n{1}",
                      masterName,
                      string.Join(", ", errList));
            }
            return "";
        }

        /// <summary>
        /// 列車停車パターンをセットする
        /// </summary>
        /// <param name="tripIdDic"></param>
        /// <param name="tripList"></param>
        /// <returns></returns>
        public void SetStopPattern(Dictionary<string, List<StopTime>> tripIdDic, ref GTFSDataRoot gtfsDataRoot)
        {

            //各トリップの停車情報、、運賃ルールを設定する
            for (int i = 0; i < gtfsDataRoot.TripList.Count; i++)
            {
                // For each trip that has stop times, its list in tripIdDic is sorted in place and
                // copied into three parallel lists, so index k of StopPattern, PickupTypePattern
                // and DropOffTypePattern describes the same stop; trips without stop times are
                // left as they are.
                Trip tmpTrip = gtfsDataRoot.TripList[i];

                if (!tripIdDic.ContainsKey(tmpTrip.Id))
                {
                }
                else
                {
                    List<StopTime> OneTripStopTimeLt = tripIdDic[tmpTrip.Id];
                    OneTripStopTimeLt.Sort(CompareStopTime);

                    tmpTrip.StopPattern = new List<string>();
                    tmpTrip.PickupTypePattern = new List<int>();
                    tmpTrip.DropOffTypePattern = new List<int>();

                    foreach (StopTime stoptime in OneTripStopTimeLt)
                    {
                        tmpTrip.StopPattern.Add(stoptime.StopId);
                        tmpTrip.PickupTypePattern.Add(stoptime.PickupType);
                        tmpTrip.DropOffTypePattern.Add(stoptime.DropOffType);
                    }

                    // The trip is written back into the list after its patterns are set.
                    gtfsDataRoot.TripList[i] = tmpTrip;

                }
            }

        }

        /// <summary>
        /// 運賃ルールリストを取得　
        /// </summary>
        /// <param name="text">fare_rules.txtの内容</param>
        /// <returns></returns>
        public List<FareRule> GetFareRuleList(List<string> text, Dictionary<string, FareAttribute> fareAttrDic, StopIdMode stopIdMode, ref List<string> errList)
        {
            List<FareRule> fareRuleList = new List<FareRule>();
            if (text.Count == 0)
            {
                return fareRuleList;
            }

            FareRule fareRule = null;
            string[] strDatas = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);
            // Only used in split mode below; it is built even when _separateString is empty.
            string[] seps = new string[] { _separateString };

            string resultHeaders = CheckRequiredHeaders("fare_rules.txt", FareRule.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return fareRuleList;
            }

            //ヘッダーのインデックスを取得
            int fareIdIndex = Array.IndexOf(header, "fare_id");
            int routeIdIndex = Array.IndexOf(header, "route_id");
            int originIdIndex = Array.IndexOf(header, "origin_id");
            int destinationIdIndex = Array.IndexOf(header, "destination_id");
            int containsIdIndex = Array.IndexOf(header, "contains_id");

            for (int i = 1; i < text.Count; i++)
            {
                // Cancellation is polled per row, and a cancelled call returns the rules read so
                // far.
                if (IsCancel)
                {
                    return fareRuleList;
                }

                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                fareRule = new FareRule();

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                if (fareIdIndex > -1)
                {
                    CheckSpace("fare_rules.txt", "fare_id", strDatas[fareIdIndex], i + 1);
                    fareRule.FareId = strDatas[fareIdIndex].Trim();
                }

                if (routeIdIndex > -1)
                {
                    CheckSpace("fare_rules.txt", "route_id", strDatas[routeIdIndex], i + 1);
                    fareRule.RouteId = strDatas[routeIdIndex].Trim();
                }

                if (originIdIndex > -1)
                {
                    CheckSpace("fare_rules.txt", "origin_id", strDatas[originIdIndex], i + 1);
                    fareRule.OriginId = strDatas[originIdIndex].Trim();
                }

                if (destinationIdIndex > -1)
                {
                    CheckSpace("fare_rules.txt", "destination_id", strDatas[destinationIdIndex], i + 1);
                    fareRule.DestinationId = strDatas[destinationIdIndex].Trim();
                }

                // Under an agency filter a rule is kept only if its route, when given, is a kept
                // route, and its origin and destination, when given, are zones of kept stops; an
                // empty field passes. zoneIdList must be built before this runs.
                if (targetAgencyID != "")
                {
                    if (fareRule.RouteId != "" && !routeIdList.Contains(fareRule.RouteId))
                    {
                        continue;
                    }
                    if ((fareRule.OriginId != "" && !zoneIdList.Contains(fareRule.OriginId)) || (fareRule.DestinationId != "" && !zoneIdList.Contains(fareRule.DestinationId)))
                    {
                        continue;
                    }
                }

                // contains_id is read only for rules that passed the filter.
                if (containsIdIndex > -1)
                {
                    CheckSpace("fare_rules.txt", "contains_id", strDatas[containsIdIndex], i + 1);
                    fareRule.ContainsId = strDatas[containsIdIndex].Trim();
                }


                // In split mode origin and destination are split with the stop separator, and only
                // a two-part result gives a parent ID: with "_", "Z1_a" gives "Z1" and "Z1" gives
                // an empty value.
                if (stopIdMode == StopIdMode.標柱IDと分割)
                {

                    // 特殊文字（区切り文字）で停留所IDで区切られていたら、前半を親、後半を標柱とする
                    strDatas = fareRule.OriginId.Split(seps, StringSplitOptions.None);
                    if (strDatas.Length == 2)
                    {
                        fareRule.SeparatedOriginId = strDatas[0];
                    }
                    else
                    {
                        fareRule.SeparatedOriginId = "";
                    }

                    strDatas = fareRule.DestinationId.Split(seps, StringSplitOptions.None);
                    if (strDatas.Length == 2)
                    {
                        fareRule.SeparatedDestinationId = strDatas[0];
                    }
                    else
                    {
                        fareRule.SeparatedDestinationId = "";
                    }
                }

                // The price comes from fare_attributes.txt by fare ID; a rule whose fare ID is
                // unknown keeps Fare as FareRule sets it.
                if (fareAttrDic.ContainsKey(fareRule.FareId))
                {
                    fareRule.Fare = fareAttrDic[fareRule.FareId].Price;
                }

                fareRuleList.Add(fareRule);
            }

            return fareRuleList;
        }

        /// <summary>
        /// 料金リストを取得　ここでは、fare_RuleっｔtrｔうID分だけあるFareAttributeを格納すること
        /// </summary>
        /// <param name="text">fare_attributes.txtの内容</param>
        /// <returns></returns>
        public List<FareAttribute> GetFareAttributeList(List<string> text, ref Dictionary<string, FareAttribute> fareIdDic, ref List<string> errList)
        {
            List<FareAttribute> fareAttributeList = new List<FareAttribute>();
            if (text.Count == 0)
            {
                return fareAttributeList;
            }

            FareAttribute fareAttribute = null;
            string[] strDatas = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);
            
            //重複がないはずだが、処理速度向上のためにクリア
            fareIdDic.Clear();

            // fareIdDic was cleared just before, so it holds only this file's fares even when the
            // caller passes a filled dictionary, and a missing column leaves it empty.
            string resultHeaders = CheckRequiredHeaders("fare_attributes.txt", FareAttribute.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return fareAttributeList;
            }

            //ヘッダーのインデックスを取得
            int fareIdIndex = Array.IndexOf(header, "fare_id");
            int priceIndex = Array.IndexOf(header, "price");

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                fareAttribute = new FareAttribute();

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                if (fareIdIndex > -1)
                {
                    CheckSpace("fare_attributes.txt", "fare_id", strDatas[fareIdIndex], i + 1);
                    fareAttribute.FareId = strDatas[fareIdIndex].Trim();
                }

                if (priceIndex > -1)
                {
                    CheckSpace("fare_attributes.txt", "price", strDatas[priceIndex], i + 1);
                    fareAttribute.Price = strDatas[priceIndex].Trim();
                }


                // A duplicate fare ID throws without _isCheck; with it the duplicate is still
                // listed and fareIdDic keeps the first.
                fareAttributeList.Add(fareAttribute);
                if (fareIdDic.ContainsKey(fareAttribute.FareId))
                {
                    if (!_isCheck)
                    {
                        throw new Exception(string.Format("料金IDが重複しています。GTFSデータを確認してください。\n料金ID:{0}", fareAttribute.FareId));
                    }
                }
                else
                {
                    fareIdDic.Add(fareAttribute.FareId, fareAttribute);
                }
            }

            return fareAttributeList;
        }
        #endregion

        #region PassRuleデータの取込処理

        /// <summary>
        /// 運賃ルールリストを取得　
        /// </summary>
        /// <param name="text">fare_rules.txtの内容</param>
        /// <returns></returns>
        public List<PassRule> GetPassRuleList(List<string> text, Dictionary<string, PassAttribute> passAttrDic, StopIdMode stopIdMode, ref List<string> errList)
        {
            // Builds PassRule objects from pass_rules.txt and attaches prices from passAttrDic by
            // term.
            List<PassRule> fareRuleList = new List<PassRule>();
            if (text.Count == 0)
            {
                return fareRuleList;
            }

            PassRule passRule = null;
            string[] strDatas = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);
            string[] seps = new string[] { _separateString };

            string resultHeaders = CheckRequiredHeaders("pass_rules.txt", PassRule.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return fareRuleList;
            }

            //ヘッダーのインデックスを取得
            int fareIdIndex = Array.IndexOf(header, "pass_id");
            int routeIdIndex = Array.IndexOf(header, "route_id");
            int originIdIndex = Array.IndexOf(header, "origin_id");
            int destinationIdIndex = Array.IndexOf(header, "destination_id");

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                passRule = new PassRule();

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                if (fareIdIndex > -1)
                {
                    CheckSpace("pass_rules.txt", "pass_id", strDatas[fareIdIndex], i + 1);
                    passRule.PassId = strDatas[fareIdIndex].Trim();
                }

                if (routeIdIndex > -1)
                {
                    CheckSpace("pass_rules.txt", "route_id", strDatas[routeIdIndex], i + 1);
                    passRule.RouteId = strDatas[routeIdIndex].Trim();
                }

                if (originIdIndex > -1)
                {
                    CheckSpace("pass_rules.txt", "origin_id", strDatas[originIdIndex], i + 1);
                    passRule.OriginId = strDatas[originIdIndex].Trim();
                }

                if (destinationIdIndex > -1)
                {
                    CheckSpace("pass_rules.txt", "destination_id", strDatas[destinationIdIndex], i + 1);
                    passRule.DestinationId = strDatas[destinationIdIndex].Trim();
                }


                // Same agency filter as fare rules, on the same route and zone lists; this loop
                // does not poll IsCancel.
                if (targetAgencyID != "")
                {
                    if (passRule.RouteId != "" && !routeIdList.Contains(passRule.RouteId))
                    {
                        continue;
                    }
                    if ((passRule.OriginId != "" && !zoneIdList.Contains(passRule.OriginId)) || (passRule.DestinationId != "" && !zoneIdList.Contains(passRule.DestinationId)))
                    {
                        continue;
                    }
                }

                // Same split rule as fare rules: only a two-part origin or destination gives a
                // parent ID.
                if (stopIdMode == StopIdMode.標柱IDと分割)
                {
                    // 特殊文字（区切り文字）で停留所IDで区切られていたら、前半を親、後半を標柱とする
                    strDatas = passRule.OriginId.Split(seps, StringSplitOptions.None);
                    if (strDatas.Length == 2)
                    {
                        passRule.SeparatedOriginId = strDatas[0];
                    }
                    else
                    {
                        passRule.SeparatedOriginId = "";
                    }

                    strDatas = passRule.DestinationId.Split(seps, StringSplitOptions.None);
                    if (strDatas.Length == 2)
                    {
                        passRule.SeparatedDestinationId = strDatas[0];
                    }
                    else
                    {
                        passRule.SeparatedDestinationId = "";
                    }
                }


                // Prices are looked up by pass ID plus a term suffix, matching the keys
                // GetPassAttributeList builds: pass "P1" with a pass_attributes row whose
                // pass_term is "3" fills Fare3. Only terms 1, 3 and 6 are looked up.
                if (passAttrDic.ContainsKey(passRule.PassId + "_1"))
                {
                    passRule.Fare1 = passAttrDic[passRule.PassId + "_1"].Price;
                }
                if (passAttrDic.ContainsKey(passRule.PassId + "_3"))
                {
                    passRule.Fare3 = passAttrDic[passRule.PassId + "_3"].Price;
                }
                if (passAttrDic.ContainsKey(passRule.PassId + "_6"))
                {
                    passRule.Fare6 = passAttrDic[passRule.PassId + "_6"].Price;
                }


                fareRuleList.Add(passRule);
            }

            return fareRuleList;
        }

        /// <summary>
        /// 料金リストを取得　ここでは、fare_RuleっｔtrｔうID分だけあるPassAttributeを格納すること
        /// </summary>
        /// <param name="text">fare_attributes.txtの内容</param>
        /// <returns></returns>
        public List<PassAttribute> GetPassAttributeList(List<string> text, ref Dictionary<string, PassAttribute> passIdDic, ref List<string> errList)
        {
            List<PassAttribute> fareAttributeList = new List<PassAttribute>();
            if (text.Count == 0)
            {
                return fareAttributeList;
            }

            PassAttribute fareAttribute = null;
            string[] strDatas = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);

            //重複がないはずだが、処理速度向上のためにクリア
            passIdDic.Clear();

            string resultHeaders = CheckRequiredHeaders("pass_attributes.txt", PassAttribute.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return fareAttributeList;
            }

            //ヘッダーのインデックスを取得
            int fareIdIndex = Array.IndexOf(header, "pass_id");
            int priceIndex = Array.IndexOf(header, "price");
            int passTermIndex = Array.IndexOf(header, "pass_term");

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                fareAttribute = new PassAttribute();

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                if (fareIdIndex > -1)
                {
                    CheckSpace("pass_attributes.txt", "pass_id", strDatas[fareIdIndex], i + 1);
                    fareAttribute.PassId = strDatas[fareIdIndex].Trim();
                }

                if (priceIndex > -1)
                {
                    CheckSpace("pass_attributes.txt", "price", strDatas[priceIndex], i + 1);
                    fareAttribute.Price = strDatas[priceIndex].Trim();
                }

                if (passTermIndex > -1)
                {
                    CheckSpace("pass_attributes.txt", "pass_term", strDatas[passTermIndex], i + 1);
                    fareAttribute.PassTerm = strDatas[passTermIndex].Trim();
                }

                fareAttributeList.Add(fareAttribute);
                //重複になるパターンが無い筈なので比較は不要
                if (passIdDic.ContainsKey(fareAttribute.PassId + "_" + fareAttribute.PassTerm))
                {
                    if (!_isCheck)
                    {
                        throw new Exception(string.Format("料金IDが重複しています。GTFSデータを確認してください。\n料金ID:{0}、有効期間：{1}ヵ月", fareAttribute.PassId, fareAttribute.PassTerm));
                    }
                }
                else
                {
                    passIdDic.Add(fareAttribute.PassId + "_" + fareAttribute.PassTerm, fareAttribute);
                }
            }

            return fareAttributeList;
        }
        #endregion

        #region Translationデータの取込処理
        /// <summary>
        /// 翻訳情報リストを取得　
        /// </summary>
        /// <param name="text">translation.txtの内容</param>
        /// <returns></returns>
        public List<Translation> GetTranslationList(List<string> text, ref Dictionary<string, string> translationDic, ref List<string> errList)
        {
            // Reader for the trans_id/lang layout of translations.txt.
            List<Translation> translationList = new List<Translation>();
            if (text.Count == 0)
            {
                return translationList;
            }

            Translation translation = null;
            string[] strDatas = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);

            string resultHeaders = CheckRequiredHeaders("translations.txt", Translation.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return translationList;
            }

            //ヘッダーのインデックスを取得
            int transIdIndex = Array.IndexOf(header, "trans_id");
            int transLangIndex = Array.IndexOf(header, "lang");
            int translationIndex = Array.IndexOf(header, "translation");

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }
                translation = new Translation();

                if (transIdIndex > -1)
                {
                    CheckSpace("translations.txt", "trans_id", strDatas[transIdIndex], i + 1);
                    translation.TransId = strDatas[transIdIndex].Trim();
                }

                if (transLangIndex > -1)
                {
                    CheckSpace("translations.txt", "lang", strDatas[transLangIndex], i + 1);
                    translation.Lang = strDatas[transLangIndex].Trim();
                }

                if (translationIndex > -1)
                {
                    CheckSpace("translations.txt", "translation", strDatas[translationIndex], i + 1);
                    translation.TranslationWord = strDatas[translationIndex].Trim();
                }

                // Only rows whose lang value, lowercased, equals "ja-hrkt" are kept, so "ja-Hrkt"
                // matches and every other language is dropped.
                if (strDatas[Array.IndexOf(header, "lang")].ToLower() == "ja-hrkt")
                {
                    translationList.Add(translation);
                }
            }

            // translationDic is replaced with a new dictionary keyed by TransId; with several rows
            // for one TransId, the first wins.
            translationDic = GetTranslationDic(translationList);

            return translationList;
        }

        /// <summary>
        /// Groups translations that share a TransId: each ID with two or more rows maps to all of
        /// its rows and is added once. Each item scans the whole list, so the work grows with the
        /// square of the row count.
        /// </summary>
        public Dictionary<string, List<Translation>> CheckTransId(List<Translation> translationList)
        {
            List<Translation> tmptranslations = new List<Translation>();
            Dictionary<string, List<Translation>> duplicationDic = new Dictionary<string, List<Translation>>();

            foreach (var trans in translationList)
            {

                tmptranslations = translationList.FindAll(item => item.TransId == trans.TransId);

                if (tmptranslations.Count > 1)
                {
                    if (!duplicationDic.ContainsKey(trans.TransId))
                    {
                        duplicationDic.Add(trans.TransId, tmptranslations);
                    }
                }

            }

            return duplicationDic;
        }

        /// <summary>
        /// 翻訳情報を停留所ID等でDicに格納し
        /// </summary>
        /// <param name="translationsList"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetTranslationDic(List<Translation> translationList)
        {
            // The first translation for each TransId wins.
            Dictionary<string, string> translationDic = new Dictionary<string, string>();

            foreach (var item in translationList)
            {
                if (!translationDic.ContainsKey(item.TransId))
                {
                    translationDic.Add(item.TransId, item.TranslationWord);
                }
            }
            return translationDic;
        }

        /// <summary>
        /// 翻訳情報リストを取得　
        /// </summary>
        /// <param name="text">translation.txtの内容</param>
        /// <returns></returns>
        public List<Translation> GetTranslationList2(List<string> text, ref Dictionary<string, string> translationDic, ref List<string> errList)
        {
            List<Translation> translationList = new List<Translation>();
            if (text.Count == 0)
            {
                return translationList;
            }

            Translation translation = null;
            string[] strDatas = null;
            // The header is kept as a list so IndexOf can find the columns.
            List<string> header = StringUtil.ChangeStringToArray(text[0], ',', true).ToList();

            //record_idかfield_valueどちらかに値が入っていたらOKとする
            if (!(header.IndexOf("record_id") != -1 || header.IndexOf("field_value") != -1))
            {
                // This layout needs at least one of record_id and field_value; with neither, the
                // file is reported and nothing is read.
                errList.Add("translations.txtのrecord_id、field_valueのどちらかは必須となります。");
                return translationList;
            }

            //ヘッダーのインデックスを取得
            int transRecordIdIndex = header.IndexOf("record_id");
            // field_value is stored in TransId, and the language column is named language here
            // rather than lang.
            int transIdIndex = header.IndexOf("field_value");
            int transLangIndex = header.IndexOf("language");
            int translationIndex = header.IndexOf("translation");

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);

                if (header.Count != strDatas.Length)
                {
                    //エラー
                    continue;
                }
                translation = new Translation();

                if (transRecordIdIndex > -1)
                {
                    CheckSpace("translations.txt", "record_id", strDatas[transRecordIdIndex], i + 1);
                    translation.RecordId = strDatas[transRecordIdIndex].Trim();
                }

                if (transIdIndex > -1)
                {
                    CheckSpace("translations.txt", "field_value", strDatas[transIdIndex], i + 1);
                    translation.TransId = strDatas[transIdIndex].Trim();
                }

                if (transLangIndex > -1)
                {
                    CheckSpace("translations.txt", "language", strDatas[transLangIndex], i + 1);
                    translation.Lang = strDatas[transLangIndex].Trim();
                }

                if (translationIndex > -1)
                {
                    CheckSpace("translations.txt", "translation", strDatas[translationIndex], i + 1);
                    translation.TranslationWord = strDatas[translationIndex].Trim();
                }

                // Only ja-hrkt rows are kept, compared in lower case as in the other layout.
                if (strDatas[header.IndexOf("language")].ToLower() == "ja-hrkt")
                {
                    translationList.Add(translation);
                }
            }

            // The lookup is keyed by both field value and record ID.
            translationDic = GetTranslationDic2(translationList);

            return translationList;
        }

        /// <summary>
        /// Like CheckTransId, but also groups rows sharing a RecordId into the same dictionary;
        /// when a RecordId equals a TransId that is already a key, that group is not added.
        /// </summary>
        public Dictionary<string, List<Translation>> CheckTransId2(List<Translation> translationList)
        {
            List<Translation> tmptranslations = new List<Translation>();
            Dictionary<string, List<Translation>> duplicationDic = new Dictionary<string, List<Translation>>();

            foreach (var trans in translationList)
            {

                tmptranslations = translationList.FindAll(item => item.TransId == trans.TransId);

                if (tmptranslations.Count > 1)
                {
                    if (!duplicationDic.ContainsKey(trans.TransId))
                    {
                        duplicationDic.Add(trans.TransId, tmptranslations);
                    }
                }


                tmptranslations = translationList.FindAll(item => item.RecordId == trans.RecordId);

                if (tmptranslations.Count > 1)
                {
                    if (!duplicationDic.ContainsKey(trans.RecordId))
                    {
                        duplicationDic.Add(trans.RecordId, tmptranslations);
                    }
                }

            }

            return duplicationDic;
        }

        /// <summary>
        /// 翻訳情報を停留所ID等でDicに格納し
        /// </summary>
        /// <param name="translationsList"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetTranslationDic2(List<Translation> translationList)
        {
            // Each translation adds its TransId and its RecordId as keys to the same word, first
            // one wins, so a record ID equal to another row's field value resolves to whichever
            // row came first.
            Dictionary<string, string> translationDic = new Dictionary<string, string>();

            foreach (var item in translationList)
            {
                if (!translationDic.ContainsKey(item.TransId))
                {
                    translationDic.Add(item.TransId, item.TranslationWord);
                }
                if (!translationDic.ContainsKey(item.RecordId))
                {
                    translationDic.Add(item.RecordId, item.TranslationWord);
                }
            }
            return translationDic;
        }

        /// <summary>
        /// feed_info.txtから提供期限を取得
        /// </summary>
        /// <param name="text">feed_info.txtの内容</param>
        /// <returns>提供期限（yyyyMMdd）</returns>
        public string ReadFeedInfoText(List<string> text)
        {
            // Needs a header and at least one data row; only the first data row is read, and it is
            // reported to CheckSpace as row 2.
            if (text.Count <= 1)
            {
                return "";
            }
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);

            int endDateIndex = Array.IndexOf(header, "feed_end_date");

            //データ部分を取得
            string[] strDatas = StringUtil.ChangeStringToArray(text[1], ',', false);

            // A row whose field count differs from the header, or a header without feed_end_date,
            // gives the empty string.
            if (header.Length != strDatas.Length)
            {
                return "";
            }

            if (endDateIndex > -1)
            {
                CheckSpace("feed_info.txt", "feed_end_date", strDatas[endDateIndex], 2);
                return strDatas[endDateIndex].Trim();
            }
            return "";
        }
        #endregion

        /// <summary>
        /// 指定したファイルで指定した項目の値に、前後に半角スペースがあるかのチェックをします。
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        /// <param name="rowNo"></param>
        public void CheckSpace(string fileName, string columnName, string value, int rowNo)
        {
            string msg = "";
            // The value is checked before any trimming; when StringUtil.IsSpaceBackOrForth reports
            // a leading or trailing space, warning W09 is recorded for that file, column and row,
            // both in the findings list and in the error file.
            if (StringUtil.IsSpaceBackOrForth(value))
            {
                msg = "項目の前後に半角スペースが記述されています。";
                DataErrorPlace de = new DataErrorPlace(CategoryType.値不正, ErrorType.警告, "W09", fileName, columnName, rowNo, msg);
                _outputDataCheck.AddDataError(de);
                _outputDataCheck.WriteErrorFile(CategoryType.値不正, de);
            }
        }

        /// <summary>
        /// stops.txtにおける、アンダーバーの最大個数をチェック
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public int CheckStopUnderScore(List<string> text)
        {
            // Returns -1 for an empty list or a header without stop_id, otherwise the largest
            // number of '_' in any stop ID: "A_B_C" splits into three parts, so it counts 2. Rows
            // with a wrong field count are skipped, and a header-only file gives 0.
            if (text.Count == 0)
            {
                return -1;
            }

            string[] strDatas = null;
            string[] strDatas2 = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);
            int retUnderScoreMax = 0;
            int idIndex = Array.IndexOf(header, "stop_id");

            if (idIndex < 0)
            {
                return -1;
            }

            string stopId = "";

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                if (header.Length != strDatas.Length)
                {
                    continue;
                }

                stopId = strDatas[idIndex].Trim();
                //アンダーバー数をチェック
                strDatas2 = stopId.Split('_');
                if (retUnderScoreMax < strDatas2.Length - 1)
                {
                    retUnderScoreMax = strDatas2.Length - 1;
                }
            }
            return retUnderScoreMax;
        }

        /// <summary>
        /// Parses shapes.txt into points; numeric fields that do not parse are left as Shape sets
        /// them, without any finding.
        /// </summary>
        public List<Shape> GetShapeList(List<string> text, ref List<string> errList)
        {
            List<Shape> shapeList = new List<Shape>();
            if (text.Count == 0)
            {
                return shapeList;
            }

            string[] strDatas = null;
            Shape shape = null;
            string[] header = StringUtil.ChangeStringToArray(text[0], ',', true);
            string resultHeaders = CheckRequiredHeaders("shapes.txt", Shape.REQUIRED_COLUMNS, header);
            if (resultHeaders != "")
            {
                errList.Add(resultHeaders);
                return shapeList;
            }

            //ヘッダーのインデックスを取得
            int idIndex = Array.IndexOf(header, "shape_id");
            int shapePtLatIndex = Array.IndexOf(header, "shape_pt_lat");
            int shapePtLonIndex = Array.IndexOf(header, "shape_pt_lon");
            int shapePtSequenceIndex = Array.IndexOf(header, "shape_pt_sequence");
            int shapeDistTraveledIndex = Array.IndexOf(header, "shape_dist_traveled");

            for (int i = 1; i < text.Count; i++)
            {
                strDatas = StringUtil.ChangeStringToArray(text[i], ',', false);
                shape = new Shape();

                if (header.Length != strDatas.Length)
                {
                    //エラー
                    continue;
                }

                if (idIndex > -1)
                {
                    CheckSpace("shapes.txt", "shape_id", strDatas[idIndex], i + 1);
                    shape.Id = strDatas[idIndex].Trim();
                }

                if (shapePtLatIndex > -1)
                {
                    CheckSpace("shapes.txt", "shape_pt_lat", strDatas[shapePtLatIndex], i + 1);
                    double lat;
                    if (double.TryParse(strDatas[shapePtLatIndex].Trim(), out lat))
                    {
                        shape.Lat = lat;
                    }
                }

                if (shapePtLonIndex > -1)
                {
                    CheckSpace("shapes.txt", "shape_pt_lon", strDatas[shapePtLonIndex], i + 1);
                    double lon;
                    if (double.TryParse(strDatas[shapePtLonIndex].Trim(), out lon))
                    {
                        shape.Lon = lon;
                    }
                }

                if (shapePtSequenceIndex > -1)
                {
                    CheckSpace("shapes.txt", "shape_pt_sequence", strDatas[shapePtSequenceIndex], i + 1);
                    int seq;
                    if (int.TryParse(strDatas[shapePtSequenceIndex].Trim(), out seq))
                    {
                        shape.Sequence = seq;
                    }
                }

                if (shapeDistTraveledIndex > -1)
                {
                    CheckSpace("shapes.txt", "shape_dist_traveled", strDatas[shapeDistTraveledIndex], i + 1);
                    double dist;
                    if (double.TryParse(strDatas[shapeDistTraveledIndex].Trim(), out dist))
                    {
                        shape.ShapeDistTraveled = dist;
                    }
                }

                shapeList.Add(shape);
            }

            // OrderBy and ThenBy are stable, so points with the same shape ID and sequence keep
            // their file order.
            shapeList = shapeList.OrderBy(sh => sh.Id).ThenBy(sh => sh.Sequence).ToList();

            return shapeList;
        }

        #endregion
    }
}
