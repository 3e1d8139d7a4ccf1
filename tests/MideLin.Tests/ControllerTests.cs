/*
 * Checks ComputeRaceWinner for both orders, a tie, and a lane with zero or negative ET. Also
 * checks that CalculateSpeed rounds to two places and returns 0 when the finish time is not after
 * the speed time.
 */
using DP900Library;
using MideLin;
using Xunit;

public class ControllerTests
{
    static int[] Positions(decimal etL, decimal etR)
    {
        RunModel runL = new RunModel { ET = etL }, runR = new RunModel { ET = etR };
        new Controller().ComputeRaceWinner(runL, runR);
        return new[] { runL.Position, runR.Position };
    }

    [Fact]
    public void WinnerAndSpeedRules()
    {
        Assert.Equal(new[] { 1, 2 }, Positions(10.7778m, 11.2988m));
        Assert.Equal(new[] { 2, 1 }, Positions(11.2988m, 10.7778m));
        Assert.Equal(new[] { 0, 0 }, Positions(10.5m, 10.5m));
        // An ET of 0 counts as no time, so the lane with 12 wins.
        Assert.Equal(new[] { 2, 1 }, Positions(0, 12m));
        Assert.Equal(new[] { 1, 2 }, Positions(12m, -0.3m));
        Assert.Equal(53.92m, new Controller().CalculateSpeed(10.4m, 11.2345m));
        Assert.Equal(0, new Controller().CalculateSpeed(11.2345m, 11.2345m));
    }
}
