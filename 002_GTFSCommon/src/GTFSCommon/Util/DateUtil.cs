/*
 * Date and time helpers for GTFS data: month lengths, shape checks for yyyy/MM/dd dates and
 * H:mm:ss times, zero-padded GTFS time strings, an HHmm-style integer for a time, weekday names
 * for yyyyMMdd dates, and a downloaded holiday list. GetHolidayList and GetHolidayDic fetch the
 * same comma-separated text with a blocking HTTP GET. The source is a default URI, or the one in
 * the GTFS_HOLIDAY_URI environment variable. Both check each date with CheckStringIsDate and throw
 * when no holiday is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace GTFSCommon.Util
{
    public class DateUtil
    {
        private const int FIRST_DAY_OF_MONTH = 1;

        /// <summary>
        /// 祝日リストの取得先を指定する環境変数(未指定なら既定の取得先)
        /// </summary>
        public const string HOLIDAY_URI_SETTING = "GTFS_HOLIDAY_URI";
        /// <summary>
        /// 指定された年月の末日を取得
        /// </summary>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <exception cref="System.Exception">不正な年月が指定された時</exception>
        public static int GetLastDayOfMonth(int year, int month)
        {
            try
            {
                // DaysInMonth rejects a month outside 1 to 12 or a year outside 1 to 9999, and
                // that is rethrown with both values in the message; a leap-year February gives 29.
                return DateTime.DaysInMonth(year, month);
            }
            catch
            {
                throw new Exception("[月末日の取得] 不正な年(" + year + ")と月(" + month + ")が指定されています。");
            }
        }

        /// <summary>
        /// 日付形式文字列かどうか確認
        /// </summary>
        /// <param name="strDate">調査対象文字列</param>
        /// <return>
        /// True：日付形式
        /// False：日付形式ではない
        /// </return>
        public static bool CheckStringIsDate(string strDate)
        {
            string datePattern = "^[0-9]{4}/[0-9]{2}/[0-9]{2}$";
            // Only the shape is checked, so 1234/56/78 matches while dashes or one-digit months do
            // not.
            return Regex.IsMatch(strDate, datePattern);
        }

        /// <summary>
        /// 時刻形式文字列かどうか確認
        /// </summary>
        /// <param name="strTime">調査対象文字列</param>
        /// <return>
        /// True：時刻形式
        /// False：時刻形式ではない
        /// </return>
        public static bool CheckStringIsTime(string strTime)
        {
            // Hours take one or two digits, so times past midnight such as 25:10:00 pass; minute
            // and second ranges are not checked.
            string timePattern = "^[0-9]{1,2}:[0-9]{2}:[0-9]{2}$";
            return Regex.IsMatch(strTime, timePattern);
        }

        /// <summary>
        /// GTFSの時刻表記に合わせる
        /// 例：[2]:32:9 => [02:32:09]
        /// </summary>
        /// <param name="hour">時</param>
        /// <param name="minute">分</param>
        /// <param name="second">秒</param>
        /// <returns></returns>
        public static string GetTimeFormatString(int hour, int minute, int second)
        {
            string timeString = "";

            // The hour is padded but never range-checked, so 25, 5, 0 gives 25:05:00.
            if (hour < 10)
            {
                timeString = "0";
            }
            timeString = timeString + hour.ToString() + ":";

            // Out-of-range minutes or seconds throw instead of producing a malformed time.
            if (minute < 0 || minute > 59)
            {
                throw new Exception("分に指定できるのは0～59までです。");
            }
            else if (minute < 10)
            {
                timeString += "0";
            }
            timeString = timeString + minute.ToString() + ":";

            if (second < 0 || second > 59)
            {
                throw new Exception("秒に指定できるのは0～59までです。");
            }
            else if (second < 10)
            {
                timeString += "0";
            }
            timeString += second.ToString();

            return timeString;
        }

        /// <summary>
        /// 時刻を数値型(int)に変換
        /// </summary>
        /// <param name="targetTime"></param>
        /// <returns>数値型に変換が不可の時は-1を返却</returns>
        public static int ConvertTimeTextFormat(string targetTime)
        {
            if (!CheckStringIsTime(targetTime))
            {
                return -1;
            }
            else
            {
                string[] value = targetTime.Split(':');
                // Seconds are dropped and hour and minute concatenated, so 08:05:30 and 8:05:30
                // both give 805, and 25:10:00 gives 2510.
                string strTime = value[0] + value[1];

                if (strTime.Length == 4 && strTime.Substring(0, 1) == "0")
                {
                    strTime = strTime.Substring(1, 3);
                }

                return int.Parse(strTime);
            }
        }

        /// <summary>
        /// 祝日リストを取得
        /// </summary>
        /// <returns>年月日形式の日付(20190129)で返却</returns>
        public static List<string> GetHolidayList()
        {
            List<string> holidayList = new List<string>();
            string holiday = "";
            string[] lineSeparator = { "\n" };
            List<string> oneHolidayInfo = new List<string>();

            // Google Spreadsheetから祝日リストの取得
            string uri = "https://script.googleusercontent.com/a/macros/holiday-provider.example/echo?user_content_key=YOUR_USER_CONTENT_KEY&lib=YOUR_LIBRARY_ID";
            // A set environment variable replaces the default URI.
            uri = Environment.GetEnvironmentVariable(HOLIDAY_URI_SETTING) ?? uri;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // The async calls are awaited with .Result, so the call blocks and a network
                    // failure surfaces as an AggregateException; a non-OK status skips parsing and
                    // ends in the empty-list error below.
                    var response = httpClient.GetAsync(uri).Result;
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        string contents = response.Content.ReadAsStringAsync().Result;

                        // 改行コードで一行ずつに分ける
                        List<string> holidayListLines = contents.Split(lineSeparator, StringSplitOptions.None).ToList();

                        // Splitting on \n alone leaves any \r of CRLF text on the end of each
                        // line's last field.
                        foreach (string holidayListLine in holidayListLines)
                        {
                            oneHolidayInfo = holidayListLine.Split(',').ToList();

                            // 祝日リストは[日付、祝日名称]
                            holiday = oneHolidayInfo[0];

                            // 年月日形式の日付(2019/01/29)
                            if (!CheckStringIsDate(holiday))
                            {
                                // Every line, including an empty one after a final newline, must
                                // start with a valid date; unlike GetHolidayDic, no line is
                                // skipped.
                                throw new Exception(string.Format("祝日リストに誤った日付が指定されています。「{0}」", holiday));
                            }

                            holidayList.Add(holiday.Replace("/", ""));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            // Also reached after a non-OK response, so any run that loads no holiday ends here.
            if (holidayList.Count == 0)
            {
                throw new Exception("祝日の取得に失敗しました。\n開発者にお問い合わせください。");
            }

            return holidayList;
        }

        /// <summary>
        /// 祝日リストを辞書型で取得
        /// KEY：祝日日付
        /// VALUE：祝日名称
        /// </summary>
        /// <returns>Dictionary{string,string}：KEY＝祝日日付、VALUE＝祝日名称</returns>
        public static Dictionary<string, string> GetHolidayDic()
        {
            Dictionary<string, string> holidayList = new Dictionary<string, string>();
            string holiday = "";
            string[] lineSeparator = { "\n" };
            List<string> oneHolidayInfo = new List<string>();

            // Google Spreadsheetから祝日リストの取得
            string uri = "https://script.googleusercontent.com/a/macros/holiday-provider.example/echo?user_content_key=YOUR_USER_CONTENT_KEY&lib=YOUR_LIBRARY_ID";
            uri = Environment.GetEnvironmentVariable(HOLIDAY_URI_SETTING) ?? uri;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var response = httpClient.GetAsync(uri).Result;
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        string contents = response.Content.ReadAsStringAsync().Result;

                        // 改行コードで一行ずつに分ける
                        List<string> holidayListLines = contents.Split(lineSeparator, StringSplitOptions.None).ToList();

                        foreach (string holidayListLine in holidayListLines)
                        {
                            oneHolidayInfo = holidayListLine.Split(',').ToList();
                            // Only lines with exactly two fields are used; blank lines or names
                            // containing commas are skipped instead of failing.
                            if (oneHolidayInfo.Count() != 2)
                            {
                                continue;
                            }

                            // 祝日リストは[日付、祝日名称]
                            holiday = oneHolidayInfo[0];

                            // 年月日形式の日付(2019/01/29)
                            if (!CheckStringIsDate(oneHolidayInfo[0]))
                            {
                                throw new Exception(string.Format("祝日リストに誤った日付が指定されています。「{0}」", holiday));
                            }

                            // Keys keep the slashed yyyy/MM/dd form, unlike GetHolidayList, and a
                            // date listed twice makes Add throw.
                            holidayList.Add(oneHolidayInfo[0], oneHolidayInfo[1]);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            if (holidayList.Count == 0)
            {
                throw new Exception("祝日の取得に失敗しました。\n開発者にお問い合わせください。");
            }

            return holidayList;
        }

        /// <summary>
        /// 日付から曜日に変換
        /// </summary>
        /// <param name="date">8桁の数字</param>
        /// <returns>文字列(例：Mon,Tue,Wed)</returns>
        public static string DateToDay(string date)
        {

            int idate;
            // Non-numeric input gives an empty string; an impossible date in numeric form makes
            // the DateTime constructor throw.
            if (!Int32.TryParse(date, out idate))
            {
                return "";
            }
            int year = (idate / 10000);
            int month = ((idate / 100) % 100);
            // yyyyMMdd is split arithmetically: the year is the value divided by 10000, the month
            // the next two digits, the day the last two.
            int day = (idate % 100);

            DateTime dt = new DateTime(year, month, day);
            // With the ja-JP culture the abbreviated day name is one character, such as 火 for
            // Tuesday.
            return dt.ToString("ddd", new System.Globalization.CultureInfo("ja-JP"));
        }
    }
}
