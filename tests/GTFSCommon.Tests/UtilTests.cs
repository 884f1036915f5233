/*
 * Checks the string, time, date, distance, list, path and coordinate helpers with fixed inputs,
 * including the -1 results and exceptions given for rejected input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GTFSCommon.Util;
using Xunit;

namespace GTFSCommon.Tests
{
    public class UtilTests
    {
        [Fact]
        public void StringRules()
        {
            // With the flag on, the comma inside quotes stays in its field, the quotes drop and
            // surrounding spaces go; with it off, "S1 " keeps its space.
            Assert.Equal(new[] { "S1", "駅前, 北口", "35.1" }, "S1 ,\"駅前, 北口\", 35.1".ChangeStringToArray(',', true));
            Assert.Equal(new[] { "S1 ", "a" }, "S1 ,a".ChangeStringToArray(',', false));

            // Hours past 24 keep counting, so 25:10:00 is 1510; other formats give -1.
            Assert.Equal(25 * 60 + 10, StringUtil.ChangeTimeToMinute("25:10:00"));
            Assert.Equal(-1, StringUtil.ChangeTimeToMinute("8時5分"));

            // Shift_JIS bytes: full-width 2, half-width katakana 1
            Assert.False(StringUtil.OverStringCount(new string('長', 22), 44));
            // 44 bytes is not over a limit of 44, but 45 is.
            Assert.True(StringUtil.OverStringCount(new string('ｱ', 45), 44));
        }

        [Fact]
        public void DateAndTimeRules()
        {
            // Hours times 100 plus minutes, so 25:30:00 is 2530.
            Assert.Equal(805, DateUtil.ConvertTimeTextFormat("08:05:00"));
            Assert.Equal(2530, DateUtil.ConvertTimeTextFormat("25:30:00"));
            Assert.Equal(-1, DateUtil.ConvertTimeTextFormat("8:5"));

            // Zero-padded; minutes or seconds outside 0 to 59 throw.
            Assert.Equal("02:32:09", DateUtil.GetTimeFormatString(2, 32, 9));
            Assert.Equal("分に指定できるのは0～59までです。", Assert.Throws<Exception>(() => DateUtil.GetTimeFormatString(2, 60, 0)).Message);
            Assert.Equal("秒に指定できるのは0～59までです。", Assert.Throws<Exception>(() => DateUtil.GetTimeFormatString(2, 0, -1)).Message);

            // Dates need slashes; times may have a one-digit hour but need seconds.
            Assert.True(DateUtil.CheckStringIsDate("2026/12/10"));
            Assert.False(DateUtil.CheckStringIsDate("20261210"));
            Assert.True(DateUtil.CheckStringIsTime("8:05:00"));
            Assert.False(DateUtil.CheckStringIsTime("08:05"));
        }

        [Fact]
        public void DistanceAndListRules()
        {
            // Arguments run longitude, latitude, longitude, latitude, and the result is in metres:
            // 0.01 degree of latitude is about 1110 m, and of longitude at 35 degrees about 912 m.
            Assert.InRange(CoordinateUtil.GetDistance(135.0, 35.0, 135.0, 35.01), 1108, 1111);
            Assert.InRange(CoordinateUtil.GetDistance(135.0, 35.0, 135.01, 35.0), 911, 914);

            var values = new List<int> { 300, 100, 200 };
            Assert.Equal((100, 300, 200), (ArrayUtil.GetMin(values), ArrayUtil.GetMax(values), ArrayUtil.GetAverage(values)));
            Assert.True(ArrayUtil.IsAllEqual(new List<string> { "a", "a" }));
            Assert.False(ArrayUtil.IsAllEqual(new List<string> { "a", "b", "a" }));
        }

        [Fact]
        public void DirectoryOfAPath()
        {
            string folder = TestFeed.NewFolder();
            // An existing folder returns itself, a file path returns its folder, and empty input
            // returns empty; a path under a missing folder throws with the path in the message.
            Assert.Equal(folder, IOUtil.GetDirectoryName(folder));
            Assert.Equal(folder, IOUtil.GetDirectoryName(Path.Combine(folder, "対応表.xlsx")));
            Assert.Equal("", IOUtil.GetDirectoryName(""));
            string bad = Path.Combine(folder, "none", "対応表.xlsx");
            Assert.Equal("不正なパスが指定されました。：" + bad, Assert.Throws<Exception>(() => IOUtil.GetDirectoryName(bad)).Message);
        }
        [Fact]
        public void TokyoDatumNeedsTheLicence()
        {
            // 0,0 comes back as 0,0, while real coordinates throw the message below.
            Assert.Equal(new System.Drawing.Point(0, 0), CoordinateUtil.ToJapanGeodesy(0, 0));
            var ex = Assert.Throws<Exception>(() => CoordinateUtil.ToJapanGeodesy(CoordinateUtil.DegreeToMillisecond(139.76), CoordinateUtil.DegreeToMillisecond(35.68)));
            Assert.Equal("シリアル番号が不正です。Mpg.licが本ツールと同じ場所に配置されている事を確認してください。", ex.Message);

            // Degrees, minutes, seconds and hundredths: 0.5127083 degree is 30.762 minutes and
            // then 45.75 seconds, giving 30, 45, 75; zero gives an empty array.
            Assert.Equal(new[] { 35, 30, 45, 75 }, CoordinateUtil.DegreeToDms(35.5127083));
            Assert.Equal(new[] { 34, 41, 24, 0 }, CoordinateUtil.DegreeToDms(34.69));
            Assert.Equal(new[] { 130, 6, 0, 0 }, CoordinateUtil.DegreeToDms(130.1));
            Assert.Empty(CoordinateUtil.DegreeToDms(0));
        }
    }
}
