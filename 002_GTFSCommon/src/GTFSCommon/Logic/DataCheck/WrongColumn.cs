/*
 * Checks the raw text lines of a GTFS file, before parsing, for column problems. It finds lines
 * whose column count differs from the header, required header columns that are missing, and the
 * conditional column rules for agency, fare_rules and translations. Each method treats the first
 * line as the header and splits it on commas with StringUtil.ChangeStringToArray. Each returns at
 * once when given no lines. Findings are added to the shared OutputDataCheck and written to the
 * error file, under either the column-count or the missing-required-column category.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.IO;
using GTFSCommon.Util;

namespace GTFSCommon.Logic.DataCheck
{
    /// <summary>
    /// 列・順序不正チェック
    /// </summary>
    public class WrongColumn
    {
        /// <summary>
        /// Every check reports into this object, which is set only by the constructor.
        /// </summary>
        private OutputDataCheck _outputDataCheck;

        /// <summary>
        /// データエラー出力処理
        /// </summary>
        public OutputDataCheck OutputDataCheck
        {
            get { return _outputDataCheck; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="outputDataCheck">データエラー出力処理</param>
        public WrongColumn(OutputDataCheck outputDataCheck)
        {
            _outputDataCheck = outputDataCheck;
        }

        /// <summary>
        /// 全行で列数が揃っているかのチェック
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="text">ファイルの中身</param>
        public void CheckColumnCount(string fileName, List<string> text)
        {
            // An empty file yields no findings here.
            if (text.Count == 0) return;
            // Every later line is compared with this header count, never with the line before it,
            // so only lines that differ from the header are reported.
            int prevColumnCount = StringUtil.ChangeStringToArray(text[0], ',', true).Count();
            for (int i = 1; i < text.Count(); i++)
            {
                // Example: a 5-column header and a 4-column line at index 3 give one finding on
                // row 4; the next line is still compared with 5.
                if (prevColumnCount != StringUtil.ChangeStringToArray(text[i], ',', true).Count())
                {
                    // The row is the index plus 1, the line's 1-based position in the file.
                    DataErrorPlace dataError = new DataErrorPlace(
                        CategoryType.列数不正,
                        ErrorType.エラー,
                        "E46",
                        fileName,
                        "",
                        i + 1,
                        fileName + "に列数の異なる行が含まれています。"
                        );
                    _outputDataCheck.AddDataError(dataError);
                    _outputDataCheck.WriteErrorFile(CategoryType.列数不正, dataError);
                }
            }
        }

        /// <summary>
        /// 必須列の存在チェック
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="requiredColumns">必須列のList</param>
        /// <param name="text">ファイルの中身</param>
        public void CheckRequiredColumn(string fileName, ReadOnlyCollection<string> requiredColumns, List<string> text)
        {
            if (text.Count == 0) return;
            string[] column = StringUtil.ChangeStringToArray(text[0], ',', true);
            // Except returns the required names that are absent from the header, matched by exact,
            // case-sensitive string. A name listed twice in requiredColumns is reported once, and
            // extra header columns are ignored.
            List<string> lackedColumns = requiredColumns.Except(column).ToList();

            List<DataErrorPlace> errorDatas = new List<DataErrorPlace>();
            foreach (string lackedColumn in lackedColumns)
            {
                // One finding per missing column, with the column name as the field and no row.
                DataErrorPlace dataError = new DataErrorPlace(
                        CategoryType.必須列不足,
                        ErrorType.エラー,
                        "E03",
                        fileName,
                        lackedColumn,
                        -1,
                        "必須列欠落"
                        );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.必須列不足, dataError);
            }
        }

        /// <summary>
        /// agency更新プロセス用のチェック
        /// </summary>
        /// <param name="agencyText">agencyファイルの中身</param>
        public void CheckAgencyId(List<string> agencyText)
        {
            if (agencyText.Count == 0) return;
            bool existAgencyId = false;
            List<string> agencyColumns = StringUtil.ChangeStringToArray(agencyText[0], ',', true).ToList();
            // Only the header line is examined; the data rows are only counted below.
            if (agencyColumns.IndexOf("agency_id") > -1)
            {
                existAgencyId = true;
            }
            // Count above 2 means a header plus at least two data lines. A header with one agency
            // row (Count 2) passes without agency_id; a header with two rows (Count 3) is
            // reported.
            if (!existAgencyId && agencyText.Count > 2)
            {
                DataErrorPlace dataError = new DataErrorPlace(
                        CategoryType.必須列不足,
                        ErrorType.エラー,
                        "E04",
                        "agency.txt",
                        "agency_id",
                        -1,
                        "複数の事業者が含まれている場合はagency_idは必須です。"
                        );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.必須列不足, dataError);
            }
        }

        /// <summary>
        /// fare_rulesの必須列（origin_id, destination_idどちらか必須）存在チェック
        /// </summary>
        /// <param name="fareRulesText">fare_rulesファイルの中身</param>
        public void CheckFareRule(List<string> fareRulesText)
        {
            if (fareRulesText.Count == 0) return;
            List<string> column = StringUtil.ChangeStringToArray(fareRulesText[0], ',', true).ToList();
            // Exactly one of the pair being present is an error; having both or neither passes.
            if (column.IndexOf("origin_id") > -1
                    && column.IndexOf("destination_id") == -1)
            {
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.必須列不足,
                    ErrorType.エラー,
                    "E06",
                    "fare_rules.txt",
                    "destination_id",
                    -1,
                    "fare_rules.txtにorigin_idが含まれている場合はdestination_idは必須です。"
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.必須列不足, dataError);
            }
            else if (column.IndexOf("origin_id") == -1
                && column.IndexOf("destination_id") > -1)
            {
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.必須列不足,
                    ErrorType.エラー,
                    "E07",
                    "fare_rules.txt",
                    "origin_id",
                    -1,
                    "fare_rules.txtにdestination_idが含まれている場合はorigin_idは必須です。"
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.必須列不足, dataError);
            }
        }

        /// <summary>
        /// translation_idの必須列存在・field_value形式読み取りチェック
        /// </summary>
        /// <param name="translationText">translationファイルの中身</param>
        public void CheckTranslation(List<string> translationText)
        {
            if (translationText.Count == 0) return;
            List<string> column = StringUtil.ChangeStringToArray(translationText[0], ',', true).ToList();

            // Checked on its own, so a file can get both this finding and E54 below.
            if (column.IndexOf("translation") == -1)
            {
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.必須列不足,
                    ErrorType.エラー,
                    "E03",
                    "translations.txt",
                    "translation",
                    -1,
                    "必須列欠落"
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.必須列不足, dataError);
            }

            // Only headers that include language are tested; they must also carry record_id or
            // field_value, and having either one is enough.
            if (column.IndexOf("language") > -1
                    && column.IndexOf("record_id") == -1
                    && column.IndexOf("field_value") == -1)
            {
                DataErrorPlace dataError = new DataErrorPlace(
                    CategoryType.必須列不足,
                    ErrorType.エラー,
                    "E54",
                    "translations.txt",
                    "record_id" + "／" + "field_value",
                    -1,
                    "フォーマットが変更されたtranslations.txtでは、record_idかfield_valueのどちらかは必須です。"
                    );
                _outputDataCheck.AddDataError(dataError);
                _outputDataCheck.WriteErrorFile(CategoryType.必須列不足, dataError);
            }
        }
    }
}
