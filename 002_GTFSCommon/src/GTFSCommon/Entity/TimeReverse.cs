/*
 * Pairs a trip ID with a list of stop sequence numbers. The constructor keeps the caller's list
 * reference, so later changes to that list show through.
 */
using System.Collections.Generic;
using GTFSCommon.Common;

namespace GTFSCommon.Entity
{
    public class TimeReverse
    {
        public string TripId { get; set; }
        public List<int> StopSequence { get; set; }

        public TimeReverse(string tripId, List<int> stopSequence)
        {
            this.TripId = tripId;
            this.StopSequence = stopSequence;
        }
    }
}
