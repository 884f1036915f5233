/*
 * String helpers for GTFS and Excel work: lenient integer parsing, quote-aware field splitting,
 * time-to-minute conversion, regex and edge-space checks, kana conversion, Excel cell values and a
 * Shift_JIS byte-length check. Each method is an independent static call. ChangeKatanaka relies on
 * the NARROW_KANA table, built once when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GTFSCommon.Util
{
    public static class StringUtil
    {
        /// <summary>
        /// 正の整数を返します。マイナスは無効です。
        /// </summary>
        /// <param name="str"></param>
        public static int ParseInt(string str)
        {
            // Empty input and anything decimal.TryParse rejects give -1. Quotes are stripped
            // first, so a quoted 42 gives 42. Decimals are floored, so 7.9 gives 7 and -1.5 gives
            // -2, and that negative value is returned as is.
            if (str == "")
                return -1;

            // ダブルクォーテーションを消す
            str = str.Replace("\"", "");

            //数値だけ格納したい場合decimalで値判定してintで格納
            decimal intcheck = 0;
            if (decimal.TryParse(str, out intcheck))
            {
                return (int)Math.Floor(intcheck);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// 文字列を指定した記号IDで分割し、配列化する（エクセルにとり込む際などに使用する）
        /// </summary>
        /// <param name="str">文字列</param>
        /// <param name="separator">区切り文字</param>
        /// <returns></returns>
        public static string[] ChangeStringToArray(this string str, char separator, bool isTrim)
        {
            List<string> items = new List<string>();

            // The list starts with one empty field, so an empty string or a line without
            // separators still yields one element.
            items.Add("");
            int count = 0;
            bool isDQ = false;
            for (int i = 0; i < str.Length; i++)
            {
                // ダブルクォーテーションの検知
                if (str[i] == '"')
                {
                    // A quote toggles quoted mode, in which separators stay in the field; with a
                    // comma, a,"b,c",d splits into a, b,c and d once quotes are removed.
                    isDQ = !(isDQ);
                }

                // 区切り文字だったら、次の文字に格納してカウントを増やす
                if (isDQ == false && str[i] == separator)
                {
                    items.Add("");
                    count++;
                }
                else
                {
                    items[count] += str[i].ToString();
                }
            }

            string[] result = items.ToArray();

            // 要素の半角スペース削除
            for (int i = 0; i < result.Count(); i++)
            {
                if (isTrim) result[i] = result[i].Trim();
                // Quotes are removed from every field whether or not isTrim is set; trimming
                // happens first, so spaces inside quotes at a field edge survive.
                result[i] = result[i].Replace("\"", "");
            }

            return result;
        }

        /// <summary>
        /// HH:MM:SS形式の時刻を、分単位に換算した数字に変換する
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static int ChangeTimeToMinute(string time)
        {
            // The pattern is not anchored, so a quoted 08:05:00 still matches and is cleaned below
            // to give 485; seconds are ignored, so 25:10:59 gives 1510.
            if (!Regex.IsMatch(time, @"\d{1,2}:\d{2}:\d{2}"))
            {
                return -1;
            }

            // ダブルクォーテーションが混ざっていると数値変換できない
            time = time.Replace("\"", "");

            string[] separateTime = time.Split(':');
            int hour = int.Parse(separateTime[0]);
            int minute = int.Parse(separateTime[1]);

            return hour * 60 + minute;
        }

        /// <summary>
        /// 指定した文字列が、指定した正規表現と合致するかチェックする
        /// </summary>
        /// <param name="targetStr"></param>
        /// <param name="regexStr"></param>
        /// <returns></returns>
        public static bool IsMatch(string targetStr, string regexStr)
        {
            return Regex.IsMatch(targetStr, regexStr);
        }

        /// <summary>
        /// 文字列の両端の半角スペースチェック
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsSpaceBackOrForth(string str)
        {
            return str.StartsWith(" ") || str.EndsWith(" ");
        }

        /// <summary>
        /// 文字列の末尾１文字が\だった際に消す
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public static string CutYenMark(string txt)
        {
            if (txt.EndsWith("\\"))
            {
                // Only one trailing backslash is removed.
                return txt.Substring(0, txt.Length - 1);
            }
            else
            {
                return txt;
            }
        }

        /// <summary>
        /// 指定した区切り文字でListに変換する
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="split"></param>
        /// <returns></returns>
        public static List<string> SplitString(string txt, string split)
        {
            string[] sp = { split };
            // StringSplitOptions.None keeps empty entries, so a,,b split on a comma gives a, an
            // empty string and b.
            string[] arrText = txt.Split(sp, StringSplitOptions.None);
            return arrText.ToList();
        }

        /// <summary>
        /// 全角カタカナ・記号から半角への対応(半角カナの互換分解から作る)
        /// </summary>
        private static readonly Dictionary<char, char> NARROW_KANA = Enumerable.Range(0xFF61, 0x3F)
            .ToDictionary(h => ((char)h).ToString().Normalize(NormalizationForm.FormKC)[0], h => (char)h);

        /// <summary>
        /// 引数の文字をカタカナ化して半角に変換する
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ChangeKatanaka(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                // ひらがなをカタカナに変換
                char kana = (c >= '\u3041' && c <= '\u3096') || c == '\u309D' || c == '\u309E' ? (char)(c + 0x60) : c;

                // 全角を半角に変換(濁点・半濁点は分ける)
                string decomposed = kana.ToString().Normalize(NormalizationForm.FormD);
                // The checks run in order. Full-width ASCII U+FF01 to U+FF5E shifts down by
                // 0xFEE0, and the ideographic space becomes a space. A kana with a half-width form
                // maps through NARROW_KANA. A voiced kana such as ガ is decomposed under FormD into
                // base and mark, and becomes two half-width characters when the table holds both.
                if (kana >= '\uFF01' && kana <= '\uFF5E')
                    sb.Append((char)(kana - 0xFEE0));
                else if (kana == '\u3000')
                    sb.Append(' ');
                else if (NARROW_KANA.ContainsKey(kana))
                    sb.Append(NARROW_KANA[kana]);
                else if (decomposed.Length == 2 && NARROW_KANA.ContainsKey(decomposed[0]) && NARROW_KANA.ContainsKey(decomposed[1]))
                    sb.Append(NARROW_KANA[decomposed[0]]).Append(NARROW_KANA[decomposed[1]]);
                else
                    sb.Append(kana);
            }
            string tmpStr = sb.ToString();
            // This runs after conversion, so a full-width tilde, already turned into ~ above, also
            // becomes -.
            tmpStr = tmpStr.Replace("~", "-");
            return tmpStr;
        }

        /// <summary>
        /// 文字列がnullかブランクかを判定する
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsEmpty(string str)
        {
            return String.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Excelへの書き込み時に数値だけだと0埋めが失われるので編集する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object EditValueForExcel(string value)
        {
            if (value == "")
            {
                // Empty text gives null so the cell is left empty.
                return null;
            }

            int org;
            if (int.TryParse(value, out org))
            {
                // 数値として読み込みが可能な場合

                // 数値に変換したものとそのまま文字列にしたものを比較して違ったら
                // 「を付けて返却する
                if (org.ToString() != value)
                {
                    // When the integer's canonical form differs from the text, as with 007 or +5,
                    // a leading apostrophe keeps the text as written; 42 comes back as the int 42.
                    return "'" + value;
                }
                else
                {
                    return org;
                }
            }
            else
            {
                // 文字列の場合は特に処理しない
                return value;
            }
        }

        /// <summary>
        /// 文字列のバイト数が指定値を超過したかチェック
        /// </summary>
        /// <param name="name"></param>
        /// <param name="limit">文字数制限値</param>
        /// <returns>
        /// true：制限値オーバー
        /// false：オーバーしていない
        /// </returns>
        public static bool OverStringCount(string name, int limit)
        {
            //文字数をバイトで計算
            var sjisEnc = System.Text.Encoding.GetEncoding("Shift_JIS");

            // Full-width characters take two Shift_JIS bytes and ASCII one, so a limit of 4
            // accepts バス but rejects バス1.
            int byteCount = sjisEnc.GetByteCount(name);
            if (byteCount > limit)
                return true;
            else
                return false;
        }

    }
}
