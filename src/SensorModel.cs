namespace MideLin
{
    /// <summary>
    /// The states of the last sensor test: 1 for a beam that is blocked, 0 for one that is clear.
    /// </summary>
    class SensorModel
    {
        public int LeftPrestage, RightPrestage, LeftStage, RightStage, LeftIt1, RightIt1;
        public int LeftIt2, RightIt2, LeftSpeed, RightSpeed, LeftFinish, RightFinish;
    }
}
