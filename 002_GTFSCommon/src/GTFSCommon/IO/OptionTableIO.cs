using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using GTFSCommon.Util;
using OfficeOpenXml;

namespace GTFSCommon.IO
{

    /// <summary>
    /// オプション用テーブルの入出力処理
    /// </summary>
    public class OptionTableIO
    {
        /// <summary>
        /// 読み込み内容のjsonリストキャッシュ
        /// </summary>
        private Dictionary<string, string> _jsonDic;

        /// <summary>
        /// 読み込み禁止シート名
        /// </summary>
        private List<string> OutMasters;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OptionTableIO()
        {
            _jsonDic = new Dictionary<string, string>();

            // Sheets with these names are never cached, so ReadSheet(string) answers them with an
            // empty rows array.
            OutMasters = new List<string>() {
                "駅マスタ",
                "路線マスタ",
                "リンクデータ",
            };
        }

        /// <summary>
        /// Excelファイルを読み込みます
        /// </summary>
        /// <param name="path"></param>
        public void ReadWorkbook(string path)
        {
            var fileInfo = new FileInfo(path);
            // Cleared first so a second read starts fresh; otherwise Add would throw on sheet
            // names cached by the previous read.
            _jsonDic.Clear();

            using (var package = new ExcelPackage(fileInfo))
            {
                foreach (var sheet in package.Workbook.Worksheets)
                {
                    //追加禁止シート
                    if (OutMasters.IndexOf(sheet.Name) > -1)
                    {
                        continue;
                    }

                    if (sheet.Dimension == null)
                    {
                        //シートのデータが無い場合はスルー
                        continue;
                    }

                    // Only the header row is present. The company and date sheets must have body
                    // rows, so reading fails. The bus nearest-station sheet is kept with empty
                    // rows. Any other header-only sheet is skipped.
                    if (sheet.Dimension.End.Row == 1)
                    {
                        if (sheet.Name == "会社マスター")
                        {
                            throw new Exception("基本データ管理の「会社マスター」シートが空です。本文を記載してください。");
                        }
                        else if (sheet.Name == "日付(ＫＮＢ)")
                        {
                            throw new Exception("基本データ管理の「日付(ＫＮＢ)」シートが空です。本文を記載してください。");
                        }
                        else if (sheet.Name != "バス最寄り駅データ")
                        {
                            continue;
                        }
                    }

                    _jsonDic.Add(sheet.Name, this.ReadSheet(sheet));
                }
            }
        }

        /// <summary>
        /// シートの読み込み
        /// </summary>
        /// <param name="sheet"></param>
        /// <returns></returns>
        private string ReadSheet(ExcelWorksheet sheet)
        {
            //カラム名リストの作成
            List<string> mapProp = new List<string>();
            // Row 1 supplies the property names, and every later row becomes one object with all
            // values as JSON strings. Example: header a,b over cells x,y gives {"a":"x","b":"y"}.
            for (int col = 1; col <= sheet.Dimension.End.Column; col++)
            {
                mapProp.Add(ExcelUtil.GetValue(sheet.Cells[1, col]));
            }

            //行単位でjsonリストを作成
            List<string> jsonRows = new List<string>();
            List<string> jsonCols = new List<string>();
            string value = "";
            for (var row = 2; row <= sheet.Dimension.End.Row; row++)
            {
                jsonCols.Clear();
                // Relaxed escaping still escapes quotes and backslashes but leaves Japanese text
                // as it is.
                for (var col = 1; col <= sheet.Dimension.End.Column; col++)
                {
                    //カラム値の取得
                    value = ExcelUtil.GetValue(sheet.Cells[row, col]);
                    //カラム名を加えたjsonプロパティを作成
                    jsonCols.Add(string.Format("\"{0}\":\"{1}\"", JavaScriptEncoder.UnsafeRelaxedJsonEscaping.Encode(mapProp[col - 1]), JavaScriptEncoder.UnsafeRelaxedJsonEscaping.Encode(value)));
                }
                //jsonのプロパティをjoinしてjsonRowを作成
                jsonRows.Add("{" + string.Join(",", jsonCols) + "}");
            }

            //jsonRowの配列をjoinして、シート情報のオブジェクトを作成する
            var readData = "{\"sheet_name\":\""
                           + JavaScriptEncoder.UnsafeRelaxedJsonEscaping.Encode(sheet.Name)
                           + "\",\"rows\":["
                           + string.Join(",", jsonRows)
                           + "]}";

            return readData;
        }

        /// <summary>
        /// 読み込み済みシートの一覧を返します
        /// </summary>
        /// <returns></returns>
        public List<string> Sheets()
        {
            return _jsonDic.Keys.ToList();
        }

        /// <summary>
        /// 読み込んだシート情報を返します
        /// </summary>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public string ReadSheet(string sheetName)
        {
            // Unknown or skipped sheets get the same object shape with no rows, never null.
            if (_jsonDic.ContainsKey(sheetName))
            {
                return _jsonDic[sheetName];
            }
            else
            {
                return "{\"sheet_name\":\"" + JavaScriptEncoder.UnsafeRelaxedJsonEscaping.Encode(sheetName) + "\",\"rows\":[]}";
            }
        }
    }
}
