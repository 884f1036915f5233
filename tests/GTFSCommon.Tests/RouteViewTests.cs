/*
 * Checks RouteViewLogic. It builds one RouteView for each route and stop pattern, carrying its
 * trips, weekday labels, stop list, colour and joined description, and then names a sheet for each
 * view. It also checks that a trip whose route is missing from routes.txt stops the build with an
 * exception naming that route id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTFSCommon.Entity.RouteView;
using GTFSCommon.Logic;
using Xunit;

namespace GTFSCommon.Tests
{
    public class RouteViewTests
    {
        [Fact]
        public void OneViewPerRouteAndStopPattern()
        {
            var files = TestFeed.Files();
            files["routes.txt"] = "route_id,agency_id,route_short_name,route_long_name,route_type,route_color,route_desc\nR1,A1,1,駅前線,3,FF0000,駅前経由\nR2,A1,2,病院線,3,00FF00,\n";
            // T4 reverses R1, and T2's jp_trip_desc is the only non-empty trip description.
            files["trips.txt"] = "route_id,service_id,trip_id,direction_id,jp_trip_desc\nR1,WD,T1,0,\nR1,WD,T4,1,\nR1,WE,T2,0,土日運行\nR2,WD,T3,0,\n";
            files["stop_times.txt"] += "T4,11:00:00,11:00:00,S003_1,1\nT4,11:10:00,11:10:00,S002_1,2\nT4,11:20:00,11:20:00,S001_1,3\n";
            var logic = new RouteViewLogic();
            List<RouteView> views = logic.GetRouteView(TestFeed.Load(TestFeed.Write(files)), false);
            // SetSheetName takes the list by ref. A second view of the same route gets the suffix
            // "_1", as R1's reverse view shows.
            logic.SetSheetName(ref views);

            Assert.Equal(new[] { "R1", "R1_1", "R2" }, views.Select(v => v.SheetName));
            Assert.Equal(new[] { "T1", "T2" }, views[0].RouteViewTripList.Select(t => t.TripId));
            Assert.Equal(new[] { "平", "土日" }, views[0].RouteViewTripList.Select(t => t.Week));
            Assert.Equal(new[] { "S001_1", "S002_1", "S003_1" }, views[0].RouteViewTripList[0].RouteStopList.Select(s => s.StopId));
            Assert.Equal("FF0000", views[0].RouteColor);
            // R1's route_desc and its trips' non-empty jp_trip_desc are joined into one labelled
            // text.
            Assert.Equal("路線情報：駅前経由、便情報：土日運行", views[0].RouteDesc);
            Assert.Equal(new[] { "T4" }, views[1].RouteViewTripList.Select(t => t.TripId));
        }

        [Fact]
        public void TripOnUnknownRoute()
        {
            var files = TestFeed.Files();
            files["trips.txt"] = files["trips.txt"].Replace("R2,WD,T3", "R9,WD,T3");
            var ex = Assert.Throws<Exception>(() => new RouteViewLogic().GetRouteView(TestFeed.Load(TestFeed.Write(files)), false));
            // The message is compared exactly and includes the unknown route id.
            Assert.Equal("route_id：R9がroutes.txtに見つかりませんでした。", ex.Message);
        }
    }
}
