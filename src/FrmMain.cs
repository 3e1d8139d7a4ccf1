/*
 * Lets the user pick a tree type, type each lane's dial-in and start a race, then shows each
 * lane's reaction time, elapsed time, speed and win mark when the race ends. Start sends the
 * dial-ins and then starts the race. The result reaches the labels through the hardware's
 * completion event, marshalled onto the UI thread.
 */
using System;
using System.Windows.Forms;
using DP900Library;

namespace MideLin
{
    /// <summary>
    /// The main window: tree type, dial-ins, Start, and each lane's result.
    /// </summary>
    class FrmMain : Form
    {
        internal ComboBox cmbTreeType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
        internal TextBox txtDialin1 = new TextBox();
        internal TextBox txtDialin2 = new TextBox();
        internal Label lblLane1 = new Label { AutoSize = true };
        internal Label lblLane2 = new Label { AutoSize = true };

        public FrmMain()
        {
            Text = "MideLin";
            Width = 420;
            Height = 260;
            cmbTreeType.Items.AddRange(new object[] { "Full", "Full Dial-in", "Full Index", "Pro", "Pro Dial-in", "Pro Index" });
            // JobTests select tree types by index (3 for Pro, 0 for Full), so they depend on this
            // list's order.
            cmbTreeType.SelectedIndex = 0;
            Button btnStart = FrmSettings.Button("Start", () =>
            {
                g.Hardware.SendDialin(txtDialin1.Text, txtDialin2.Text);
                g.Hardware.Start(new RunModel(), new RunModel());
            });
            Button btnSettings = FrmSettings.Button("Settings", () => g.FrmSettings.ShowDialog(this));
            // The event comes on the serial thread, so the labels are set on the UI thread.
            Load += (s, e) => g.Hardware.RaceCompletedEvent += (o, race) => BeginInvoke(new Action(() =>
            {
                lblLane1.Text = LaneResult(race.runL);
                lblLane2.Text = LaneResult(race.runR);
            }));
            Controls.Add(FrmSettings.Grid(new object[] { "Tree type", cmbTreeType, "Lane 1 dial-in", txtDialin1,
                "Lane 2 dial-in", txtDialin2, btnStart, btnSettings, "Lane 1", lblLane1, "Lane 2", lblLane2 }));
        }

        static string LaneResult(RunModel run)
        {
            // Only Position 1 adds WIN, so a loser (2) and a tie (0) look alike. For example, RT
            // 0.4567, ET 10.7778 and 53.92 mph give "RT 0.4567   ET 10.7778   53.92 mph   WIN".
            return "RT " + run.RT + "   ET " + run.ET + "   " + run.Speed + " mph" + (run.Position == 1 ? "   WIN" : "");
        }
    }
}
