/*
 * Holds the serial port choice, tree times, time-out, stage mode and signal options, plus buttons
 * that call the hardware directly. Those buttons open or find the port, send every setting, test
 * the sensors and drive the lights. The controls are internal: the tests set them, and the lines
 * the Send button sends follow their values. Both forms build their layout with this class's
 * static Button and Grid helpers.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace MideLin
{
    /// <summary>
    /// The port, the settings the driver sends, the sensor test and the lights.
    /// </summary>
    class FrmSettings : Form
    {
        internal ComboBox cmbPort = new ComboBox { Width = 150 };
        internal TextBox txtFullTreeOnTimeSeconds = new TextBox();
        /// <summary>
        /// Seconds text; the settings test shows it is read with '.' as the decimal point even
        /// under a comma culture.
        /// </summary>
        internal TextBox txtProTreeOnTime = new TextBox { Text = ".400" };
        /// <summary>
        /// A drop-down list, so only the four offered values in seconds can be chosen; 10 is the
        /// default.
        /// </summary>
        internal ComboBox cmbTimeOut = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal RadioButton optPlaceCarInStageBeam = new RadioButton { Text = "Place car in stage beam", Checked = true, AutoSize = true };
        internal RadioButton optFakeStage = new RadioButton { Text = "Fake stage", AutoSize = true };
        internal CheckBox chkInvertSensorSignal = new CheckBox { AutoSize = true };
        internal CheckBox chkTrueStart = new CheckBox { AutoSize = true };
        internal CheckBox chkInvertTreeSignal = new CheckBox { AutoSize = true };
        internal Label lblSensors = new Label { AutoSize = true };

        public FrmSettings()
        {
            Text = "Settings";
            Width = 360;
            Height = 500;
            // Lists only the ports present when the form is built. The combo is editable, so a
            // name not listed can still be typed.
            cmbPort.Items.AddRange(SerialPort.GetPortNames());
            cmbTimeOut.Items.AddRange(new object[] { "5", "10", "15", "20" });
            cmbTimeOut.SelectedItem = "10";
            FlowLayoutPanel stage = new FlowLayoutPanel { AutoSize = true };
            // Both radio buttons share this panel as their parent, so WinForms treats them as one
            // group, and checking Fake stage unchecks the other.
            stage.Controls.AddRange(new Control[] { optPlaceCarInStageBeam, optFakeStage });
            // Method groups such as g.Hardware.AutoSetComPort bind to the object in g.Hardware
            // when the form is built, so Program.Init must set g.Hardware before creating this
            // form.
            Controls.Add(Grid(new object[] { "Port", cmbPort,
                Button("Open", () => g.Hardware.OpenComPort(cmbPort.Text)), Button("Find", g.Hardware.AutoSetComPort),
                "Full tree on time (s)", txtFullTreeOnTimeSeconds, "Pro tree on time (s)", txtProTreeOnTime,
                "Time out (s)", cmbTimeOut, "Stage", stage, "Invert sensor signal", chkInvertSensorSignal,
                "True start", chkTrueStart, "Invert tree signal", chkInvertTreeSignal,
                Button("Send", g.Hardware.SendAllConfigSettingsToHardware), Button("Test Sensors", TestSensors),
                "Sensors", lblSensors,
                Button("Light show", g.Hardware.RunLightShow), Button("Tree off", g.Hardware.TurnTreeOff),
                Button("Win light left", g.Hardware.TurnOnWinLightsLeft), Button("Win light right", g.Hardware.TurnOnWinLightsRight),
                Button("Left top yellow", g.Hardware.TurnOnLeftTopYellow), Button("Right top yellow", g.Hardware.TurnOnRightTopYellow) }));
        }

        void TestSensors()
        {
            // The returned string is ignored. The label is built from g.mySensorModel, which the
            // tests show this call updates.
            g.Hardware.TestSensors();
            SensorModel m = g.mySensorModel;
            // Each pair is left then right, and the newline splits the twelve values over two
            // lines.
            lblSensors.Text = string.Format("Prestage {0} {1}, Stage {2} {3}, IT1 {4} {5}\nIT2 {6} {7}, Speed {8} {9}, Finish {10} {11}",
                m.LeftPrestage, m.RightPrestage, m.LeftStage, m.RightStage, m.LeftIt1, m.RightIt1,
                m.LeftIt2, m.RightIt2, m.LeftSpeed, m.RightSpeed, m.LeftFinish, m.RightFinish);
        }

        internal static Button Button(string text, Action click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            // Sender and event args are dropped, so any parameterless action can serve as a click
            // handler.
            button.Click += (s, e) => click();
            return button;
        }

        /// <summary>
        /// Lays the items out two to a row; a string becomes a label.
        /// </summary>
        internal static TableLayoutPanel Grid(object[] items)
        {
            // Two columns. A string and its control form one row; a lone button fills one cell, so
            // in the main window Start and Settings share a row.
            TableLayoutPanel grid = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            foreach (object item in items)
                grid.Controls.Add(item as Control ?? new Label { Text = (string)item, AutoSize = true });
            return grid;
        }
    }
}
