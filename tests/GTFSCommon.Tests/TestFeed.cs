using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using GTFSCommon.Common;
using GTFSCommon.Entity.GTFSData;
using GTFSCommon.IO;

namespace GTFSCommon.Tests
{
    /// <summary>
    /// The caller's status bar: any object with a public string Text.
    /// </summary>
    public class StatusBar
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// A tiny GTFS-JP feed written by the tests: 2 routes, 5 stops, 3 trips.
    /// </summary>
    public static class TestFeed
    {
        /// <summary>
        /// Builds a new dictionary on each call, so a test can edit its copy without touching other
        /// tests.
        /// </summary>
        public static Dictionary<string, string> Files() => new Dictionary<string, string>
        {
            ["agency.txt"] = "agency_id,agency_name,agency_url,agency_timezone\nA1,テストバス,http://example.com,Asia/Tokyo\n",
            ["stops.txt"] = "stop_id,stop_name,stop_lat,stop_lon,zone_id\nS001_1,駅前,35.001,135.001,S001_1\nS002_1,市役所,35.011,135.001,S002_1\nS003_1,病院,35.021,135.001,S003_1\nS004_1,学校,35.031,135.001,S004_1\nS005_1,団地,35.041,135.001,S005_1\n",
            ["routes.txt"] = "route_id,agency_id,route_short_name,route_long_name,route_type,route_color\nR1,A1,1,駅前線,3,FF0000\nR2,A1,2,病院線,3,00FF00\n",
            ["trips.txt"] = "route_id,service_id,trip_id,direction_id\nR1,WD,T1,0\nR1,WE,T2,0\nR2,WD,T3,0\n",
            ["stop_times.txt"] = "trip_id,arrival_time,departure_time,stop_id,stop_sequence\n"
                + "T1,08:00:00,08:00:00,S001_1,1\nT1,08:10:00,08:10:00,S002_1,2\nT1,08:20:00,08:20:00,S003_1,3\n"
                + "T2,09:00:00,09:00:00,S001_1,1\nT2,09:10:00,09:10:00,S002_1,2\nT2,09:20:00,09:20:00,S003_1,3\n"
                + "T3,10:00:00,10:00:00,S003_1,1\nT3,10:10:00,10:10:00,S004_1,2\nT3,10:20:00,10:20:00,S005_1,3\n",
            ["calendar.txt"] = "service_id,monday,tuesday,wednesday,thursday,friday,saturday,sunday,start_date,end_date\nWD,1,1,1,1,1,0,0,20260101,20261231\nWE,0,0,0,0,0,1,1,20260101,20261231\n",
            ["fare_attributes.txt"] = "fare_id,price,currency_type,payment_method,transfers\nF1,200,JPY,0,0\nF2,300,JPY,0,0\n",
            ["fare_rules.txt"] = "fare_id,route_id,origin_id,destination_id\nF1,R1,S001_1,S002_1\nF1,R1,S002_1,S003_1\nF2,R1,S001_1,S003_1\nF1,R2,S003_1,S004_1\nF1,R2,S004_1,S005_1\nF2,R2,S003_1,S005_1\n",
            ["translations.txt"] = "trans_id,lang,translation\n駅前,ja-Hrkt,えきまえ\n市役所,ja-Hrkt,しやくしょ\n病院,ja-Hrkt,びょういん\n学校,ja-Hrkt,がっこう\n団地,ja-Hrkt,だんち\n",
        };

        /// <summary>
        /// The feed with trip ids that carry their 系統 (見える化): 101 on R1, 201 on R2.
        /// </summary>
        public static Dictionary<string, string> MierukaFiles()
        {
            var files = Files();
            foreach (var name in new[] { "trips.txt", "stop_times.txt" })
            {
                // The same replacement runs on both files so trip ids in stop_times.txt still
                // match trips.txt. The trailing comma keeps T1 from also matching a longer id.
                files[name] = files[name].Replace("T1,", "T1系統101,").Replace("T2,", "T2系統101,").Replace("T3,", "T3系統201,");
            }
            return files;
        }

        /// <summary>
        /// The feed with every stop at 0,0 (the workbook takes its own way around the datum conversion).
        /// </summary>
        public static Dictionary<string, string> ZeroCoordinateFiles(Dictionary<string, string> files = null)
        {
            files = files ?? Files();
            // Matches only the five lat,lon pairs of the form 35.0x1,135.001, e.g. 35.021,135.001
            // becomes 0,0. zone_id is left alone.
            files["stops.txt"] = System.Text.RegularExpressions.Regex.Replace(files["stops.txt"], @"35\.0\d1,135\.001", "0,0");
            return files;
        }

        /// <summary>
        /// A new empty folder under the temp folder.
        /// </summary>
        public static string NewFolder()
        {
            // A GUID in N format gives 32 hex digits with no dashes, so every call gets its own
            // folder. These folders are never removed here.
            string path = Path.Combine(Path.GetTempPath(), "gtfscommon-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Writes the feed as UTF-8 text files into a new folder; a null value leaves that file out.
        /// </summary>
        public static string Write(Dictionary<string, string> files = null)
        {
            string folder = NewFolder();
            foreach (var file in files ?? Files())
            {
                if (file.Value != null)
                {
                    // UTF8Encoding(false) writes no byte-order mark, so the first header name of
                    // each file starts the file.
                    File.WriteAllText(Path.Combine(folder, file.Key), file.Value, new UTF8Encoding(false));
                }
            }
            return folder;
        }

        public static string Zip(string folder)
        {
            // The zip goes into a separate new folder so it is not written inside the folder being
            // zipped.
            string zipPath = Path.Combine(NewFolder(), "feed.zip");
            ZipFile.CreateFromDirectory(folder, zipPath);
            return zipPath;
        }

        /// <summary>
        /// Loads a feed as a caller does, in CheckerExe mode with no stop-id processing.
        /// </summary>
        public static GTFSDataRoot Load(string path, StopIdMode mode = StopIdMode.加工しない, string separate = "")
        {
            var io = new GTFSDataIO("", null, false) { SeparateString = separate };
            // The splitting flag is true for any mode other than 加工しない.
            return io.GetGTFSData(path, -1, mode != StopIdMode.加工しない, mode, false, false, false, new HashSet<string>(), CheckOutputTarget.CheckerExe);
        }
    }
}
