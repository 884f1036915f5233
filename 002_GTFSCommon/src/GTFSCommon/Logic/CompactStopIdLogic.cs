/*
 * Keeps a CSV list that gives each GTFS stop ID a short stop ID and carries it between runs.
 * PublishCompactStopIdMain calls the steps in a fixed order. When a list file is given, it first
 * reads the highest short ID and the existing rows. UpdateCompactIdList then matches the current
 * stops against those rows and numbers new ones. CreateDeleteIdList and UpdateDeleteFlag flag rows
 * whose stop no longer appears, and WriteCompactIdList writes the whole dictionary back. Rows are
 * flagged but never removed from the dictionary, and the other methods read the file or the
 * dictionary for lookups in either direction.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Util;

namespace GTFSCommon.Logic
{
    public class CompactStopIdLogic
    {
        #region 定数
        /// <summary>
        /// Deletion column value for a stop missing from the latest stop list; an active row holds
        /// an empty string, which UpdateCompactIdList writes when it reactivates a stop.
        /// </summary>
        private const string DELETE_FLAG_ON = "1";
        private const string DELETE_FLAG_OFF = "";
        private const bool FLAG_ON = true;
        private const bool FLAG_OFF = false;
        /// <summary>
        /// File name used under outputPath when no list path is given, so the first run creates a
        /// new list there.
        /// </summary>
        private const string CONVERT_ID_LIST_NAME = "ID置換リスト.csv";
        /// <summary>
        /// Must equal the first line of any list that is read, and is written as the first line of
        /// every list saved, so the five column positions used by the readers stay in step.
        /// </summary>
        private const string HEADER = "停留所ID,停留所名,短縮停留所ID,削除,更新日";
        private const string FILE_ENCODE = "UTF-8";
        #endregion

        #region public
        /// <summary>
        /// （本体呼び出し用）
        /// ID置換リスト作成＆削除フラグ変更＆出力処理を呼び出す
        /// </summary>
        /// <param name="stopList"></param>
        /// <param name="compactIdPath"></param>
        /// <param name="outputPath"></param>
        /// <returns>ID置換Dictionary</returns>
        public Dictionary<string, CompactStopId> PublishCompactStopIdMain(
                                                List<Stop> stopList,
                                                string compactIdPath,
                                                string outputPath)
        {
            // Three cases for compactIdPath: an existing file is loaded, an empty string starts
            // from an empty dictionary with counter 0, and any other missing path throws before
            // anything is written.
            Dictionary<string, CompactStopId> csidDic = new Dictionary<string, CompactStopId>();
            int maxCompactId = 0;

            // 既存ファイルを開く
            if (File.Exists(compactIdPath))
            {
                // 最大の短縮停留所IDを取得
                maxCompactId = GetMaxCompactId(compactIdPath);

                // 短縮停留所IDリスト読み込み
                csidDic = ReadCompactIdList(compactIdPath);
            }
            else if (compactIdPath != "")
            {
                // 指定ファイルが存在しない場合はエラー
                throw new Exception("指定されたファイル：" + compactIdPath + "が存在しません。");
            }

            // ID置換リスト(Dictionary)を作成
            csidDic = UpdateCompactIdList(stopList, csidDic, maxCompactId);

            //削除対象IDリスト作成
            List<string> deleteIdList = CreateDeleteIdList(csidDic);

            //削除対象処理
            csidDic = UpdateDeleteFlag(csidDic, deleteIdList);

            //出力処理
            if (compactIdPath != "")
            {
                // 指定されている場合は上書き
                WriteCompactIdList(compactIdPath, csidDic);
            }
            else
            {
                // 未指定の場合は新規ファイル作成
                WriteCompactIdList(Path.Combine(outputPath, CONVERT_ID_LIST_NAME), csidDic);
            }

            // The returned dictionary is the one just written, keyed by original stop ID and
            // including rows flagged for deletion.
            return csidDic;
        }

        /// <summary>
        /// ID置換リストファイル読み込み用
        /// </summary>
        /// <param name="compactIdListPath"></param>
        /// <returns>stopId、変換データKVPの辞書</returns>
        public Dictionary<string, CompactStopId> ReadCompactIdList(string compactIdListPath)
        {
            Dictionary<string, CompactStopId> csidDic = new Dictionary<string, CompactStopId>();

            // ID置換リスト指定なしだったら、返却してスルー
            if (compactIdListPath == "")
            {
                // An empty path means no list is in use, so an empty dictionary comes back instead
                // of an error.
                return csidDic;
            }

            // 既存ファイルを開く
            StreamReader sr = null;
            // Zero-based column positions, in the order of HEADER.
            int STOPID = 0;
            int STOPNAME = 1;
            int CID = 2;
            int DELFLAG = 3;
            int UPDATEDATE = 4;

            try
            {
                // Uses the same encoding as WriteCompactIdList, so saved lists are read with the
                // encoding they were written in.
                sr = new StreamReader(compactIdListPath, Encoding.GetEncoding(FILE_ENCODE));

                // ヘッダー確認
                if (CheckCompactIdListHeader(sr.ReadLine()) == false)
                {
                    // A header that differs from HEADER stops the read before any row is loaded.
                    throw new Exception("ID置換リストのヘッダー項目が不適切です" + Environment.NewLine +
                                            "適切なヘッダー項目：停留所ID,停留所名,短縮停留所ID,削除,更新日");
                }

                //データ読込
                while (sr.EndOfStream == false)
                {
                    // Fields are split on every comma without quote handling; a row with fewer
                    // than five fields fails when a missing column is indexed.
                    string[] lines = sr.ReadLine().Split(',');

                    // ExistFlg starts false for every row read; UpdateCompactIdList sets it true
                    // only for stops still present, and rows left false are flagged for deletion
                    // later.
                    var cstopId = new CompactStopId(lines[STOPID], lines[STOPNAME], false, lines[CID], lines[DELFLAG], lines[UPDATEDATE]);
                    // A stop ID listed twice is rejected, since each original stop ID must map to
                    // exactly one row.
                    if (csidDic.ContainsKey(lines[STOPID]))
                    {
                        // 停留所IDが重複している場合の例外処理
                        throw new Exception("置換前の停留所IDが重複しています。短縮停留所IDリストを参照してください。");
                    }
                    csidDic.Add(lines[STOPID], cstopId);
                }
            }
            catch (Exception ex)
            {
                // Header, duplicate and parse errors all reach the caller; the finally block
                // closes the reader first.
                throw ex;
            }
            finally
            {
                // 確実にファイルを閉じる
                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
            }

            return csidDic;

        }

        /// <summary>
        /// 短縮停留所ID→停留所IDのDictionaryを作成
        /// </summary>
        /// <param name="compactIdListPath"></param>
        public Dictionary<string, string> ReadCompactIdListReverse(string compactIdListPath)
        {
            // Builds short ID to original stop ID straight from the file, using only columns 0 and
            // 2.
            Dictionary<string, string> reverseCompactStopIdDic = new Dictionary<string, string>();

            // ID置換リスト指定なしだったら、返却してスルー
            if (compactIdListPath == "")
            {
                return reverseCompactStopIdDic;
            }
            StreamReader sr = null;
            int STOPID = 0;
            int CID = 2;

            try
            {
                sr = new StreamReader(compactIdListPath, Encoding.GetEncoding(FILE_ENCODE));

                // ヘッダー確認
                if (CheckCompactIdListHeader(sr.ReadLine()) == false)
                {
                    throw new Exception("ID置換リストのヘッダー項目が不適切です" + Environment.NewLine +
                                            "適切なヘッダー項目：停留所ID,停留所名,短縮停留所ID,削除,更新日");
                }

                //データ読込
                while (sr.EndOfStream == false)
                {
                    string[] lines = sr.ReadLine().Split(',');
                    // When a short ID repeats, the first row wins and later ones are skipped
                    // silently, whereas GetCompactStopIdReverseDic throws on a repeat.
                    if (!reverseCompactStopIdDic.ContainsKey(lines[CID]))
                    {
                        reverseCompactStopIdDic.Add(lines[CID], lines[STOPID]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // 確実にファイルを閉じる
                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
            }

            return reverseCompactStopIdDic;
        }

        /// <summary>
        /// ID置換リストファイル（既存ファイル）内で最大のCompactIDを取得する
        /// </summary>
        /// <param name="compactIdListPath"></param>
        public int GetMaxCompactId(string compactIdListPath)
        {
            StreamReader sr = null;
            int CID = 2;
            // Starting at 0 means a list with only a header, or with no positive short ID, yields
            // 0.
            int maxCompactId = 0;
            try
            {
                sr = new StreamReader(compactIdListPath, Encoding.GetEncoding(FILE_ENCODE));

                // ヘッダー確認
                if (CheckCompactIdListHeader(sr.ReadLine()) == false)
                {
                    throw new Exception("ID置換リストのヘッダー項目が不適切です" + Environment.NewLine +
                                            "適切なヘッダー項目：停留所ID,停留所名,短縮停留所ID,削除,更新日");
                }

                //データ読込
                while (sr.EndOfStream == false)
                {
                    string[] lines = sr.ReadLine().Split(',');
                    // ParseInt gives -1 for empty or non-numeric cells, so they never raise the
                    // maximum, and it floors decimals; cells 3, 10, x and 12.7 give 12.
                    if (maxCompactId < StringUtil.ParseInt(lines[CID]))
                    {
                        maxCompactId = StringUtil.ParseInt(lines[CID]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // 確実にファイルを閉じる
                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
            }

            return maxCompactId;
        }

        /// <summary>
        /// ID置換リストヘッダー確認用
        /// </summary>
        /// <param name="header"></param>
        /// <returns>True or False</returns>
        public bool CheckCompactIdListHeader(string header)
        {
            bool flg = true;
            string[] correctheaders = HEADER.Split(',');
            // The field count is compared first, so a four-field header lacking 更新日 fails without
            // comparing names.
            string[] readheader = header.Split(',');

            if (correctheaders.Length != readheader.Length)
            {
                flg = false;
            }
            else
            {
                for (int i = 0; i < correctheaders.Length; i++)
                {
                    // Names must match exactly and in order, so a space after a comma or swapped
                    // columns also fail.
                    if (correctheaders[i] != readheader[i])
                    {
                        flg = false;
                    }
                }
            }
            return flg;
        }

        /// <summary>
        /// stops.txt内の停留所とID置換リストを比較して短縮停留所IDを振る
        /// </summary>
        /// <param name="stopList"></param>
        /// <param name="compactIdDictionary"></param>
        /// <param name="maxCompactId"></param>
        public Dictionary<string, CompactStopId> UpdateCompactIdList(
                                    List<GTFSCommon.Entity.GTFSData.Stop> stopList,
                                    Dictionary<string, GTFSCommon.Entity.CompactStopId> compactIdDictionary,
                                                                            int maxCompactId)
        {
            // Works on the dictionary it was given and returns that same instance. A stop ID
            // repeated in stopList is numbered once: the first occurrence adds it and later ones
            // take the existing-entry branch.
            foreach (GTFSCommon.Entity.GTFSData.Stop stop in stopList)
            {
                //ID置換リストに存在する場合、置換リスト内のIDを参照
                if (compactIdDictionary.ContainsKey(stop.Id))
                {
                    // 削除フラグがonの場合削除フラグを解除
                    if (compactIdDictionary[stop.Id].DeleteFlg == DELETE_FLAG_ON)
                    {
                        // A stop that reappears after being flagged is reactivated, and
                        // SetCurrentDateTime is called to record the change.
                        compactIdDictionary[stop.Id].DeleteFlg = "";
                        compactIdDictionary[stop.Id].SetCurrentDateTime();
                    }

                    //停留所名を同期する
                    if (compactIdDictionary[stop.Id].Name != stop.Name)
                    {
                        // The stored name follows the current stop name; SetCurrentDateTime is
                        // called only when the name actually differed.
                        compactIdDictionary[stop.Id].Name = stop.Name;
                        compactIdDictionary[stop.Id].SetCurrentDateTime();
                    }

                    //これは存在するという事で、trueにする。
                    compactIdDictionary[stop.Id].ExistFlg = FLAG_ON;
                }
                else    //置換リストに新たな停留所が記載されていた場合、短縮停留所IDを発行して追加
                { 
                    // A new stop is built with the current counter value and already marked
                    // present, then the counter rises by one; with maxCompactId 5 and new stops B
                    // then C, B is built with 5 and C with 6.
                    compactIdDictionary.Add(stop.Id, new CompactStopId(stop.Id, stop.Name, FLAG_ON, maxCompactId));
                    maxCompactId++;
                }
            }
            return compactIdDictionary;
        }

        /// <summary>
        /// 削除対象となる停留所IDのリストを作成
        /// </summary>
        /// <param name="compactIdDictionary"></param>
        public List<string> CreateDeleteIdList(Dictionary<string, GTFSCommon.Entity.CompactStopId> compactIdDictionary)
        {
            List<string> deleteIdList = new List<string>();
            // Only entries still marked absent are collected. Their Id must equal their dictionary
            // key, because UpdateDeleteFlag indexes the dictionary with these IDs;
            // ReadCompactIdList and UpdateCompactIdList both add entries that way.
            foreach (CompactStopId csid in compactIdDictionary.Values)
            {
                //ExistFlgがfalseとなっている、つまり削除された停留所情報を取得
                if(csid.ExistFlg == FLAG_OFF) 
                {
                    deleteIdList.Add(csid.Id);
                }
            }
            return deleteIdList;
        }

        /// <summary>
        /// ID置換リストの該当データの削除フラグをOnにする
        /// </summary>
        /// <param name="compactIdDictionary"></param>
        /// <param name="deleteIdList"></param>
        public Dictionary<string, GTFSCommon.Entity.CompactStopId> UpdateDeleteFlag(Dictionary<string, GTFSCommon.Entity.CompactStopId> compactIdDictionary, List<string> deleteIdList)
        {
            foreach (string deleteId in deleteIdList)
            {
                // An entry that was already flagged is flagged again, with SetCurrentDateTime
                // called, on every run in which its stop is still missing.
                compactIdDictionary[deleteId].DeleteFlg = DELETE_FLAG_ON;
                compactIdDictionary[deleteId].SetCurrentDateTime();
            }
            return compactIdDictionary;
        }

        /// <summary>
        /// 作成した Id置換リストを出力する
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="compactIdDictionary"></param>
        /// <exception cref="System.ArgumentNullException">必須のパラメータがnullの時</exception>
        /// <exception cref="System.IO.IOException">出力ファイルへの書き込みに失敗した時</exception>
        public void WriteCompactIdList(string filePath, Dictionary<string, GTFSCommon.Entity.CompactStopId> compactIdDictionary)
        {
            // 既存のファイルと同じものを作る
            StreamWriter sw = null;
            try
            {
                // Opening with append false truncates an existing file, so the list is rebuilt
                // from scratch rather than merged.
                sw = new StreamWriter(filePath, false, Encoding.GetEncoding(FILE_ENCODE));
                sw.WriteLine(HEADER);
            }
            catch (ArgumentException ale)
            {
                // Only ArgumentException and IOException are caught here and rethrown; other
                // exceptions such as UnauthorizedAccessException propagate as well, and the
                // finally block closes the writer in every case.
                throw ale;
            }
            catch (IOException ioe)
            {
                throw ioe;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }
            }

            // 〇で上書きする
            try
            {
                // The file is truncated again and given only the header, then closed, because the
                // appending writer below opens the same path.
                sw = new StreamWriter(filePath, false, Encoding.GetEncoding(FILE_ENCODE));
                sw.WriteLine(HEADER);
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }

                // Append mode places one ToCSV line per dictionary entry after the header, flagged
                // rows included.
                sw = new StreamWriter(filePath, true, Encoding.GetEncoding(FILE_ENCODE));
                // 追記
                foreach (CompactStopId cid in compactIdDictionary.Values)
                {
                    sw.WriteLine(cid.ToCSV());
                }
            }
            catch (ArgumentException ale)
            {
                throw ale;
            }
            catch (IOException ioe)
            {
                throw ioe;
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    sw = null;
                }
            }
        }

        /// <summary>
        /// 短縮IDリストから短縮IDを取得
        /// </summary>
        /// <param name="stopId"></param>
        /// <param name="compactStopIdDic"></param>
        public string GetCompactStopId(string stopId, Dictionary<string, CompactStopId> compactStopIdDic)
        {
            string compactStopId = "";
            try
            {
                if (compactStopIdDic.ContainsKey(stopId))
                {
                    compactStopId = compactStopIdDic[stopId].CompactId;
                }
                else
                {
                    // A stop not in the list passes through under its original ID rather than an
                    // empty value.
                    compactStopId = stopId;
                }
            }
            catch (Exception ex)
            {
                // Errors during lookup, such as a null stop ID rejected by the dictionary, are
                // wrapped with the original as inner exception.
                throw new Exception("短縮IDリストを参照中にエラーが発生しました。", ex);
            }

            return compactStopId;
        }

        /// <summary>
        /// Inverts the in-memory dictionary to short ID to original stop ID; a repeated short ID
        /// throws, because the reverse lookup would otherwise be ambiguous.
        /// </summary>
        public Dictionary<string, string> GetCompactStopIdReverseDic(Dictionary<string, CompactStopId> compactStopIdDic)
        {
            Dictionary<string, string> compactStopId = new Dictionary<string, string>();
            foreach (KeyValuePair<string, CompactStopId> pair in compactStopIdDic)
            {
                if (compactStopId.ContainsKey(pair.Value.CompactId))
                {
                    throw new Exception(string.Format("短縮停留所IDが重複しているためエラーとなりました。開発者にお問い合わせください。短縮停留所ID:{0}", pair.Value.CompactId));
                }

                compactStopId.Add(pair.Value.CompactId, pair.Key);
            }

            return compactStopId;
        }
        #endregion
    }
}
