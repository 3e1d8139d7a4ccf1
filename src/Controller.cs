using System;
using DP900Library;

namespace MideLin
{
    class Controller
    {
        /// <summary>
        /// The lane with the lower ET gets Position 1 and the other 2; equal ETs give both 0, a tie.
        /// A lane whose ET is 0 or below has no time and loses to a lane that has one.
        /// </summary>
        public void ComputeRaceWinner(RunModel runL, RunModel runR)
        {
            decimal l = runL.ET > 0 ? runL.ET : decimal.MaxValue;
            decimal r = runR.ET > 0 ? runR.ET : decimal.MaxValue;
            runL.Position = l < r ? 1 : l > r ? 2 : 0;
            runR.Position = r < l ? 1 : r > l ? 2 : 0;
        }

        /// <summary>
        /// Mph over the 66 ft from the speed beam to the finish, e.g. 0.8345 s gives 53.92.
        /// </summary>
        public decimal CalculateSpeed(decimal ITspeed, decimal TT)
        {
            if (TT <= ITspeed)
                return 0;
            return Math.Round(45 / (TT - ITspeed), 2);
        }
    }
}
