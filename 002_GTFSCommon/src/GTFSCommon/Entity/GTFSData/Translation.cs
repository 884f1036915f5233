/*
 * Holds one translation row (ID, record ID, language and text) and declares trans_id, lang and
 * translation as both required and non-empty columns. GetFormatType inspects a raw header line to
 * pick a format number.
 */
using GTFSCommon.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GTFSCommon.Entity.GTFSData
{
    public class Translation
    {
        public string TransId { get; set; }
        public string RecordId { get; set; }
        public string Lang { get; set; }
        public string TranslationWord { get; set; }

        public Translation()
        {
            TransId = "";
            RecordId = "";
            Lang = "";
            TranslationWord = "";
        }

        /// <summary>
        /// フォーマットタイプ取得
        /// </summary>
        /// <param name="headerLine">ヘッダー行</param>
        /// <returns>type1:Lang、type2:=Language</returns>
        public static int GetFormatType(string headerLine)
        {
            // The header is split on commas only, with no trimming or quote removal, and matching
            // is exact and case-sensitive, so " lang" or "Lang" matches neither name.
            var headerItems = headerLine.Split(',').ToList();

            // lang is tested before language, so a header with both takes the first branch; a
            // header with neither also returns GTFSFormat.Format_2.
            if (headerItems.IndexOf("lang") > -1)
                return GTFSFormat.Format_2;
            else if (headerItems.IndexOf("language") > -1)
                return 2;
            else
                return GTFSFormat.Format_2;

        }


        /// <summary>
        /// 必須ヘッダーリスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> REQUIRED_COLUMNS
            = Array.AsReadOnly(new string[] { "trans_id", "lang", "translation" });

        /// <summary>
        /// 空欄不可列リスト
        /// </summary>
        public static readonly ReadOnlyCollection<string> NOEMPTY_COLUMNS
            = Array.AsReadOnly(new string[] { "trans_id", "lang", "translation" });
    }
}
