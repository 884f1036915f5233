/*
 * Checks DateUtil's holiday lookup against a local HolidayServer, whose URI reaches DateUtil
 * through an environment variable. It also checks how GTFSDataRoot splits calendar_dates entries
 * into holidays and other exception dates. The provider test starts a new server for each case and
 * clears the variable in finally, so no setting leaks into later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Util;
using Xunit;

namespace GTFSCommon.Tests
{
    public class HolidayTests
    {
        [Fact]
        public void HolidaysFromTheProvider()
        {
            try
            {
                // Each served entry is "date,name". GetHolidayList returns 2026/05/04 as 20260504,
                // while GetHolidayDic keeps the slash form as its key.
                using (var server = new HolidayServer.HolidayServer(0, new[] { "2026/05/04,みどりの日", "2026/05/05,こどもの日" }))
                {
                    Environment.SetEnvironmentVariable(DateUtil.HOLIDAY_URI_SETTING, server.Uri);
                    Assert.Equal(new[] { "20260504", "20260505" }, DateUtil.GetHolidayList());
                    Assert.Equal("こどもの日", DateUtil.GetHolidayDic()["2026/05/05"]);
                }
                // When the server serves no entries, GetHolidayList throws a plain Exception whose
                // message begins with the failure text.
                using (var server = new HolidayServer.HolidayServer(0, new string[0]))
                {
                    Environment.SetEnvironmentVariable(DateUtil.HOLIDAY_URI_SETTING, server.Uri);
                    Assert.StartsWith("祝日の取得に失敗しました。", Assert.Throws<Exception>(() => DateUtil.GetHolidayList()).Message);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable(DateUtil.HOLIDAY_URI_SETTING, null);
            }
        }

        [Fact]
        public void HolidaysAndExceptionDatesByWeekday()
        {
            var files = TestFeed.Files();
            // 2026/05/04 is a Monday holiday, 05/12 a Tuesday, 05/13 a Wednesday, 05/16 a Saturday
            files["calendar_dates.txt"] = "service_id,date,exception_type\nWD,20260504,2\nWD,20260512,2\nWD,20260516,2\nWE,20260504,1\nWE,20260513,1\n";
            GTFSDataRoot root = TestFeed.Load(TestFeed.Write(files));
            var holidays = new List<string> { "20260504", "20260505" };

            // WD removes 05/04, which is in the holiday list, so 05/04 comes back as a holiday. WD
            // also removes 05/12 and 05/16, but only the Tuesday 05/12 comes back from
            // GetExceptionDate, so the Saturday removal appears in neither list.
            Assert.Equal(new[] { "20260504" }, root.GetHoliday(holidays, "WD", 2).Select(d => d.Date));
            Assert.Equal(new[] { "20260504" }, root.GetHoliday(holidays, "WE", 1).Select(d => d.Date));
            Assert.Equal(new[] { "20260512" }, root.GetExceptionDate(holidays, "WD", 2).Select(d => d.Date));
            // The WE service adds the Wednesday 05/13 with type 1, and that date is not a holiday,
            // so it is reported as an exception date.
            Assert.Equal(new[] { "20260513" }, root.GetExceptionDate(holidays, "WE", 1).Select(d => d.Date));
            Assert.Equal("火", DateUtil.DateToDay("20260512"));
        }
    }
}
