using DP900Library;

namespace MideLin
{
    /// <summary>
    /// The program's shared parts, set up once by Program.Init.
    /// </summary>
    static class g
    {
        public static FrmMain FrmMain;
        public static FrmSettings FrmSettings;
        public static Controller Controller;
        public static IHardware Hardware;
        public static SensorModel mySensorModel;
    }
}
