/*
 * Checks LineTableLogic in two ways: the line table it builds from the plain and the Mieruka
 * feeds, and the added, updated and deleted lines it finds when a table made from one feed is
 * compared with another feed. Table builds a fresh list on every call, so each of the three diff
 * methods gets its own table. Diff turns each result into "code pattern" or "code name" text so
 * the asserts compare plain strings.
 */
using System.Collections.Generic;
using System.Linq;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.Logic;
using Xunit;

namespace GTFSCommon.Tests
{
    public class LineTableTests
    {
        private static readonly Dictionary<string, CompactStopId> NoCompact = new Dictionary<string, CompactStopId>();

        private static List<LineTable> Table(GTFSDataRoot root, bool isMieruka)
        {
            var serviceIdDic = new Dictionary<string, List<string>>();
            // serviceIdDic is passed by ref and filled by the call; these tests never read it.
            return new LineTableLogic("Code", new StatusBar()).GetLineTableList(root, NoCompact, StopIdMode.加工しない, false, isMieruka, ref serviceIdDic, null);
        }

        /// <summary>
        /// Added, updated and deleted lines of a table written from one feed, against another feed.
        /// </summary>
        private static (List<string>, List<string>, List<string>) Diff(string keyType, bool isMieruka, GTFSDataRoot tableFeed, GTFSDataRoot feed)
        {
            var logic = new LineTableLogic(keyType, new StatusBar());
            var added = logic.GetAddRouteList(feed, Table(tableFeed, isMieruka), NoCompact, StopIdMode.加工しない, false, isMieruka, null);
            var updated = logic.GetUpdateRouteList(feed, Table(tableFeed, isMieruka), NoCompact, StopIdMode.加工しない, false, isMieruka, null);
            var deleted = logic.GetDeleteRouteList(feed, Table(tableFeed, isMieruka), NoCompact, StopIdMode.加工しない, false, isMieruka);
            // Updated lines come back as a dictionary and are shown with their line name, because
            // a rename is the change these tests make. Added and deleted lines are shown with
            // their stop pattern name.
            return (added.Select(l => l.corpLineCode + " " + l.stopPatternName).ToList(),
                updated.Values.Select(l => l.corpLineCode + " " + l.corpLineName).ToList(),
                deleted.Values.Select(l => l.corpLineCode + " " + l.stopPatternName).ToList());
        }

        [Fact]
        public void PlainAndMierukaTables()
        {
            List<LineTable> plain = Table(TestFeed.Load(TestFeed.Write()), false);
            Assert.Equal(new[] { "R1", "R2" }, plain.Select(l => l.corpLineCode));
            Assert.Equal("1_駅前線", plain[0].corpLineName);
            Assert.Equal("駅前_市役所_病院", plain[0].stopPatternName);
            // LineColor holds the colour as decimal "R:G:B" text; setting it to an empty string
            // makes each component read as 0.
            Assert.Equal("255:0:0", plain[0].LineColor);
            plain[0].LineColor = "";
            Assert.Equal((0, 0, 0), (plain[0].LineColorR, plain[0].LineColorG, plain[0].LineColorB));
            Assert.Equal(new[] { "T1", "T2" }, plain[0].TripIDList);

            GTFSDataRoot mieruka = TestFeed.Load(TestFeed.Write(TestFeed.MierukaFiles()));
            List<LineTable> lines = Table(mieruka, true);
            Assert.Equal(new[] { "R1", "R2" }, lines.Select(l => l.corpLineCode));
            Assert.Equal(new[] { "T1系統101", "T2系統101" }, lines[0].TripIDList);
            Assert.Equal(new[] { "T3系統201" }, lines[1].TripIDList);

            // The two-argument overload produces lines keyed by the Mieruka system code, here 101,
            // with the agency code and name kept as received.
            LineTable shortLine = new LineTableLogic("Code", new StatusBar()).GetLineTableList(mieruka, true)[0];
            Assert.Equal(("101", "A1", "テストバス"), (shortLine.corpLineCode, shortLine.CorpCodeReceived, shortLine.CorpNameReceived));
        }

        [Theory]
        [InlineData("Code", false)]
        [InlineData("Code", true)]
        [InlineData("Name", false)]
        [InlineData("Name", true)]
        public void TableAgainstItsOwnFeedHasNoChanges(string keyType, bool isMieruka)
        {
            GTFSDataRoot root = TestFeed.Load(TestFeed.Write(isMieruka ? TestFeed.MierukaFiles() : TestFeed.Files()));
            // Comparing a table with the feed it was built from must give no changes under either
            // key type, with or without Mieruka.
            var (added, updated, deleted) = Diff(keyType, isMieruka, root, root);
            Assert.Empty(added);
            Assert.Empty(updated);
            Assert.Empty(deleted);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TableAgainstAChangedFeed(bool isMieruka)
        {
            var files = isMieruka ? TestFeed.MierukaFiles() : TestFeed.Files();
            GTFSDataRoot before = TestFeed.Load(TestFeed.Write(files));
            files["routes.txt"] = files["routes.txt"].Replace("駅前線", "駅前本線");
            // Dropping every stop_times line for S005_1 shortens R2's pattern. The asserts show
            // the old pattern comes back as deleted and the shorter one as added, not as an
            // update. Renaming R1's long name makes R1 the only update.
            files["stop_times.txt"] = string.Join("\n", files["stop_times.txt"].Split('\n').Where(l => !l.Contains("S005_1")));
            var (added, updated, deleted) = Diff("Code", isMieruka, before, TestFeed.Load(TestFeed.Write(files)));

            Assert.Equal(new[] { "R2 病院_学校" }, added);
            Assert.Equal(new[] { "R1 1_駅前本線" }, updated);
            Assert.Equal(new[] { "R2 病院_学校_団地" }, deleted);
        }
    }
}
