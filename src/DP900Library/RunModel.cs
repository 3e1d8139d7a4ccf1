using System;

namespace DP900Library
{
    /// <summary>
    /// One lane's run: times in seconds, Speed in mph, Position 1 for the winner, 2 for the
    /// loser and 0 for a tie.
    /// </summary>
    public class RunModel
    {
        public int LaneNum { get; set; }
        public DateTime Time { get; set; }
        public decimal RT { get; set; }
        public decimal IT1 { get; set; }
        public decimal IT2 { get; set; }
        public decimal IT3 { get; set; }
        public decimal ITspeed { get; set; }
        public decimal TT { get; set; }
        public decimal ET { get; set; }
        public decimal Speed { get; set; }
        public int Position { get; set; }
    }
}
