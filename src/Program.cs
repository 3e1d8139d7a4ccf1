/*
 * Builds the shared objects in g and runs the main window. The hardware must exist before either
 * form, because the forms' buttons bind to it when they are built.
 */
using System;
using System.Windows.Forms;

namespace MideLin
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Init();
            Application.Run(g.FrmMain);
        }

        internal static void Init()
        {
            g.mySensorModel = new SensorModel();
            g.Controller = new Controller();
            g.Hardware = new DP3000();
            g.FrmSettings = new FrmSettings();
            g.FrmMain = new FrmMain();
        }
    }
}
