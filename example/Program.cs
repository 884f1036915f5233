// GTFSCommon example: check a GTFS-JP feed folder for data errors and write its intermediate fare table.
// dotnet run --project example -- <feed folder> <output folder>
using System;
using System.Collections.Generic;
using System.IO;
using GTFSCommon.Common;
using GTFSCommon.Entity;
using GTFSCommon.IO;
using GTFSCommon.Logic;

// With no arguments, the feed is read from a feed folder beside the built program. Output then
// goes to a folder named output under the current directory.
string feed = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "feed");
string output = args.Length > 1 ? args[1] : "output";

// The same OutputDataCheck is handed to GTFSDataIO and to DataCheckLogic, and its DataErrorList is
// printed below.
var odc = new OutputDataCheck(output);
var root = new GTFSDataIO("", odc, true).GetGTFSData(feed, -1, false, StopIdMode.加工しない, false, false, false, new HashSet<string>(), CheckOutputTarget.CheckerExe);

// A feed without agencies gives an empty agency name instead of an index error.
string agencyName = root.AgencyList.Count > 0 ? root.AgencyList[0].Name : "";
var ifl = new IntermediateFareLogic(agencyName);
// Each call starts a fresh trip-id dictionary, so the Fare call's dictionary is kept apart from
// the pass calls'.
List<IntermediateFare> Fares(FareType type, out Dictionary<string, List<string>> tripIdDic)
{
    tripIdDic = new Dictionary<string, List<string>>();
    return ifl.CreateIntermediateFare(root, StopIdMode.加工しない, false, false, new Dictionary<string, CompactStopId>(), ref tripIdDic, type, CheckOutputTarget.CheckerExe);
}
var fares = Fares(FareType.Fare, out var fareTripIdDic);

var logic = new DataCheckLogic(CheckOutputTarget.CheckerExe, fares, fareTripIdDic, odc)
{
    InterPass1List = Fares(FareType.Pass1, out _),
    InterPass3List = Fares(FareType.Pass3, out _),
    InterPass6List = Fares(FareType.Pass6, out _),
};
logic.OnSetProgress += Console.WriteLine;
logic.CheckAllError(root, feed, output);

foreach (DataErrorPlace error in odc.DataErrorList)
{
    Console.WriteLine($"{error.ErrorCode} {error.FileName} line {error.LineNo}: {error.ErrorDetail}");
}
// Written after the checks, reusing the Fare list built above instead of creating it again.
ifl.WriteIntermediateFare(output, fares, StopIdMode.加工しない, new Dictionary<string, CompactStopId>());
Console.WriteLine($"{odc.DataErrorList.Count} errors; error files and the fare table are in {Path.GetFullPath(output)}");
