/*
 * Collects data-check errors in memory and writes them as CSV lines into one file per
 * CategoryType. The constructor creates the output folder and opens a writer for every category at
 * once, so each file exists from the start. Callers add errors, write lines per category, and
 * close each writer before DeleteErrorFile. Lines are buffered by the StreamWriter, so an open
 * file can still read as length 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GTFSCommon.Common;
using GTFSCommon.Entity;

namespace GTFSCommon.IO
{
    /// <summary>
    /// データチェック結果の出力処理
    /// </summary>
    public class OutputDataCheck
    {
        /// <summary>
        /// 追加されたエラーのリスト
        /// </summary>
        public List<DataErrorPlace> DataErrorList = new List<DataErrorPlace>();

        /// <summary>
        /// 分類ごとのエラーファイル
        /// </summary>
        private Dictionary<CategoryType, StreamWriter> _writerDic = new Dictionary<CategoryType, StreamWriter>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="outputPath">エラーファイルの出力フォルダ</param>
        public OutputDataCheck(string outputPath)
        {
            Directory.CreateDirectory(outputPath);
            foreach (CategoryType category in Enum.GetValues(typeof(CategoryType)))
            {
                // With append false, an earlier run's file is overwritten. UTF8Encoding(false)
                // writes no byte-order mark, so a category with no lines keeps length 0.
                _writerDic.Add(category, new StreamWriter(Path.Combine(outputPath, GetErrorFileName(category)), false, new UTF8Encoding(false)));
            }
        }

        /// <summary>
        /// 分類のエラーファイル名
        /// </summary>
        public static string GetErrorFileName(CategoryType category)
        {
            // This is the enum member's name plus .csv. The constructor and DeleteErrorFile both
            // build paths with it, so they always agree.
            return category + ".csv";
        }

        /// <summary>
        /// エラーを追加する
        /// </summary>
        public void AddDataError(DataErrorPlace errorPlace)
        {
            // The error is only recorded in memory; no file is touched.
            DataErrorList.Add(errorPlace);
        }

        /// <summary>
        /// 分類のエラーファイルに1行書き込む
        /// </summary>
        public void WriteErrorFile(CategoryType category, DataErrorPlace errorPlace)
        {
            // Six fields are joined by commas with no quoting. Writing to a category after
            // CloseErrorFile throws ObjectDisposedException.
            _writerDic[category].WriteLine(string.Join(",", errorPlace.ErrorType, errorPlace.ErrorCode, errorPlace.FileName,
                errorPlace.ColumnName, errorPlace.LineNo, errorPlace.ErrorDetail));
        }

        /// <summary>
        /// 分類のエラーファイルを閉じる
        /// </summary>
        public void CloseErrorFile(CategoryType category)
        {
            _writerDic[category].Close();
        }

        /// <summary>
        /// エラーが無い分類のエラーファイルを削除する
        /// </summary>
        public void DeleteErrorFile(string outputPath)
        {
            foreach (CategoryType category in Enum.GetValues(typeof(CategoryType)))
            {
                FileInfo file = new FileInfo(Path.Combine(outputPath, GetErrorFileName(category)));
                if (file.Exists && file.Length == 0)
                {
                    file.Delete();
                }
            }
        }
    }
}
