/*
 * End-to-end tests that drive the real program against a separate box process. The process is
 * given a port path and a file of replies, and prints each line it receives as "got ...". The
 * fixture writes the replies, starts the process, waits for the port, sets up the program with
 * Program.Init, opens the port and starts SerialPump so data events fire. All tests share one
 * fixture and one queue of received lines, so each test must take, through Got, exactly the lines
 * its own calls sent.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using DP900Library;
using MideLin;
using Xunit;

/// <summary>
/// The program set up as Program.Main does, its port open on the box stand-in (stubs/box.py).
/// </summary>
public class BoxFixture : IDisposable
{
    /// <summary>
    /// A new temp folder per fixture keeps each run's port and replies files apart; Dispose deletes
    /// it.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "midelin-" + Guid.NewGuid().ToString("N"));
    readonly Process box;
    readonly BlockingCollection<string> got = new BlockingCollection<string>();

    public BoxFixture()
    {
        Directory.CreateDirectory(folder);
        string replies = Path.Combine(folder, "replies.txt"), port = Path.Combine(folder, "port");
        // Race lines hold 14 numbers in ten-thousandths of a second. The third race line is cut
        // short on purpose, and the two sensors lines serve the two sensor tests.
        File.WriteAllLines(replies, new[] {
            "race 0 0 4567 5012 20000 21000 50000 52000 80000 83000 104000 110000 112345 118000",
            "race 0 0 5100 3900 20500 19800 51000 50500 81000 80200 105000 103500 114000 111900", "race 0 0 4567",
            "sensors 20 40", "sensors 8 136" });
        // The script path is relative to the test output folder. Redirecting output lets the
        // fixture read the box's "got" lines.
        box = Process.Start(new ProcessStartInfo("python3", string.Join(" ",
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/box.py"), port, replies))
        { UseShellExecute = false, RedirectStandardOutput = true });
        // Only lines starting with "got " are queued, with the prefix cut, so any other output
        // from the box is ignored.
        box.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("got ")) got.Add(e.Data.Substring(4)); };
        box.BeginOutputReadLine();
        // Waits up to 5 s (50 × 100 ms) for the box to create its port.
        for (int i = 0; i < 50 && !File.Exists(port); i++)
            Thread.Sleep(100);
        // Builds both forms and the DP3000 as Program.Main does, but no message loop runs, so
        // neither form is ever shown.
        Program.Init();
        g.Hardware.OpenComPort(port);
        // Started after the port is open; SerialPump reads the port from g.Hardware each time it
        // polls.
        SerialPump.Watch(typeof(Program).Assembly);
    }

    /// <summary>
    /// The next lines the box got, waiting up to 5 s for them.
    /// </summary>
    public string[] Got(int count)
    {
        // TryTake leaves null after 5 s with no line, so a missing line fails the Equal assert
        // instead of hanging.
        return Enumerable.Range(0, count).Select(i => { string line; got.TryTake(out line, 5000); return line; }).ToArray();
    }

    public void Dispose()
    {
        // The box is stopped before its folder is deleted.
        box.Kill();
        Directory.Delete(folder, true);
    }
}

public class JobTests : IClassFixture<BoxFixture>
{
    readonly BoxFixture box;

    public JobTests(BoxFixture box)
    {
        this.box = box;
    }

    /// <summary>
    /// Selects the tree type by index, subscribes for one race, sends the dial-ins and starts.
    /// Returns null if no race completes within 5 s.
    /// </summary>
    static RaceCompletedEventArgs Race(int treeType, string dialin1, string dialin2)
    {
        g.FrmMain.cmbTreeType.SelectedIndex = treeType;
        RaceCompletedEventArgs result = null;
        ManualResetEvent done = new ManualResetEvent(false);
        EventHandler<RaceCompletedEventArgs> handler = (s, race) => { result = race; done.Set(); };
        g.Hardware.RaceCompletedEvent += handler;
        g.Hardware.SendDialin(dialin1, dialin2);
        g.Hardware.Start(new RunModel(), new RunModel());
        done.WaitOne(5000);
        // Unsubscribing keeps a late event from this race from setting a later call's result.
        g.Hardware.RaceCompletedEvent -= handler;
        return result;
    }

    static int[] Sensors()
    {
        // The return value is ignored; the values come from g.mySensorModel, which must be updated
        // by the time this call returns.
        g.Hardware.TestSensors();
        SensorModel m = g.mySensorModel;
        return new[] { m.LeftPrestage, m.RightPrestage, m.LeftStage, m.RightStage, m.LeftIt1, m.RightIt1,
            m.LeftIt2, m.RightIt2, m.LeftSpeed, m.RightSpeed, m.LeftFinish, m.RightFinish };
    }

    [Fact]
    public void RaceSendsDialinsStartsAndReportsTheWinner()
    {
        RaceCompletedEventArgs race = Race(3, "10.500", "11.200");
        Assert.Equal(new[] { "A", "7000", "0", "P", "1" }, box.Got(5));
        // From the first race line: left RT is 4567 → 0.4567. ET is finish 112345 minus 4567 →
        // 10.7778. Speed is 45 / (11.2345 − 10.4000) = 53.92. Right ET is 118000 − 5012 → 11.2988,
        // so left gets Position 1.
        Assert.Equal(new object[] { 0.4567m, 10.7778m, 53.92m, 1 }, new object[] { race.runL.RT, race.runL.ET, race.runL.Speed, race.runL.Position });
        Assert.Equal(2, race.runR.Position);

        race = Race(0, "11.2", "10.5");
        Assert.Equal(new[] { "A", "0", "7000", "N", "2" }, box.Got(5));
        // Right RT is 3900 → 0.39, ET is 111900 − 3900 → 10.80, and speed is 45 / (11.19 − 10.35)
        // = 53.57. Left ET is 114000 − 5100 → 10.89, so right wins.
        Assert.Equal(new object[] { 0.39m, 10.80m, 53.57m, 1 }, new object[] { race.runR.RT, race.runR.ET, race.runR.Speed, race.runR.Position });
        Assert.Equal(2, race.runL.Position);

        // A reply that ends before its 14 fields is no race.
        Assert.Null(Race(0, "11.2", "10.5"));
        // SerialPump records here anything the driver's data handler throws, so this checks the
        // short reply raised no exception.
        Assert.Null(SerialPump.Thrown);
        Assert.Equal(new[] { "A", "0", "7000", "N" }, box.Got(4));
    }

    [Fact]
    public void OpenAgainClosesThePortBefore()
    {
        // Reflection reads DP3000's private serialPort field to keep hold of the port object from
        // before the reopen.
        SerialPort before = (SerialPort)typeof(DP3000).GetField("serialPort", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g.Hardware);
        g.Hardware.OpenComPort(before.PortName);
        Assert.False(before.IsOpen);
        // A light command reaching the box shows that the newly opened port works.
        g.Hardware.TurnTreeOff();
        Assert.Equal(new[] { "O" }, box.Got(1));
    }

    [Fact]
    public void SendSettingsSendsEachControl()
    {
        FrmSettings form = g.FrmSettings;
        form.txtFullTreeOnTimeSeconds.Text = "";
        form.txtProTreeOnTime.Text = ".300";
        form.cmbTimeOut.SelectedItem = "15";
        form.optFakeStage.Checked = true;
        // An empty full tree time, a Pro time of .300, a 15 s time-out, fake stage and all three
        // checkboxes on produce the first expected list.
        form.chkInvertSensorSignal.Checked = form.chkTrueStart.Checked = form.chkInvertTreeSignal.Checked = true;
        // On a system whose decimal point is a comma, the fields still read as the program writes them.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            g.Hardware.SendAllConfigSettingsToHardware();
        }
        finally
        {
            // Restoring in finally keeps the German culture from reaching later code on this
            // thread if the send throws.
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(new[] { "B5000.000", "C150000", "U0", "S", "O", "Y", "B3000", "K5000", "t1", "I" }, box.Got(10));

        // A tree time that is not a number sends 0 and the rest of the settings.
        form.txtFullTreeOnTimeSeconds.Text = "0.5 s";
        g.Hardware.SendAllConfigSettingsToHardware();
        // Only the full tree text changed, and only B5000.000 → B0 and K5000 → K0 differ, so those
        // two lines follow that box.
        Assert.Equal(new[] { "B0", "C150000", "U0", "S", "O", "Y", "B3000", "K0", "t1", "I" }, box.Got(10));
    }

    [Fact]
    public void TestSensorsShowsEachReply()
    {
        // Two calls in a row take the two sensors replies in order, so the two results differ.
        int[] first = Sensors(), second = Sensors();
        Assert.Equal(new[] { "T", "T" }, box.Got(2));
        Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 0, 1, 0, 1, 0, 0 }, first);
        Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 1 }, second);
    }

    [Fact]
    public void LightsSendTheirLines()
    {
        g.Hardware.RunLightShow();
        g.Hardware.TurnTreeOff();
        g.Hardware.TurnOnWinLightsLeft();
        g.Hardware.TurnOnWinLightsRight();
        g.Hardware.TurnOnLeftTopYellow();
        g.Hardware.TurnOnRightTopYellow();
        // Each light call sends one line, in the order of the calls above.
        Assert.Equal(new[] { "J", "O", "1", "2", "GL31", "GR31" }, box.Got(6));
    }
}
