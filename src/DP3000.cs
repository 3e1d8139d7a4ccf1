/*
 * Drives a race timing device over a serial port. The public methods turn settings, dial-ins and
 * race commands into short text lines, and a DataReceived handler parses the device's replies one
 * character at a time. Start must run before a race result can arrive, because it stores the two
 * run models, resets the shared parser state (comString, dataList, packetEndChar) and sends the
 * start command. Incoming characters build up in comString, and each newline pushes a field into
 * dataList. A '!' that follows enough fields fills both run models with times, computes the
 * winner, flashes the winner's light and raises RaceCompletedEvent. TestSensors briefly switches
 * packetType so that the same handler routes bytes to the sensor-status parser, which decodes two
 * bit fields into g.mySensorModel.
 */
using System;
using System.Threading;
using System.Globalization;
using System.IO.Ports;
using System.Windows.Forms;
using System.Collections.Generic;
using DP900Library;

namespace MideLin
{
    /// <summary>
    /// Implements IHardware. Every command goes through sendToPortLn, so when no port is open every
    /// public setter does nothing and raises no error.
    /// </summary>
    class DP3000 : IHardware
    {
        #region Variables
        /// <summary>
        /// The run models passed to Start. responseHandler writes the race results into these same
        /// objects when the closing '!' arrives.
        /// </summary>
        RunModel run1, run2;
        /// <summary>
        /// Upper bound on the text held in comString. Once it grows past 100 characters the buffer
        /// is emptied, so a stream with no separators cannot grow it without limit.
        /// </summary>
        const int packetMaxLength = 100;

        /// <summary>
        /// In normal mode a newline closes a field only while this is '!'. It starts as '\n', and
        /// only Start and TestSensors set it to '!', so before either runs, incoming newlines add
        /// nothing to dataList.
        /// </summary>
        char packetEndChar = '\n';
        SerialPort serialPort;
        /// <summary>
        /// Fields received since the last Start or TestSensors, in arrival order. The race parser
        /// reads them at the sensorL and sensorR positions, and the sensor test reads positions 0
        /// and 1.
        /// </summary>
        List<string> dataList = new List<string>();
        /// <summary>
        /// Characters of the field now being received. Because it is static, it is shared by every
        /// DP3000 instance.
        /// </summary>
        static string comString = "";
        /// <summary>
        /// Set by responseHandler whenever a 'D' arrives in normal mode. AutoSetComPort clears it
        /// and polls it to decide whether a port answered.
        /// </summary>
        bool TrackmateFound;
        /// <summary>
        /// Routes incoming bytes: 'T' sends each character to GetTestSensorData, and 'N' sends it
        /// to the race parser in responseHandler.
        /// </summary>
        char packetType = 'N';
        structSyncResult SyncResult;
        #endregion
        #region Events


        public event EventHandler<FirmwareVersionEventArgs> FirmwareVersionEvent;
        public event EventHandler<RaceCompletedEventArgs> RaceCompletedEvent;
        public event Action RaceStartedEvent;
        public event Action CarsStaggedEvent;
        public event EventHandler<EventArgs> TickEvent;
        public event EventHandler<StageSensorsstatusEventArgs> StageStatusEvent;
        public event EventHandler<RaceCompletedEventArgs> RaceDataEvent;
        #endregion
        #region Structures
        public struct StageStatusResult
        {
            public byte a;
            public byte b;
        }
        #endregion
        #region enums
        /// <summary>
        /// Index in dataList of each right-lane time field, read by saveSensorTimeToRunModel. TT at
        /// 13 is also the count that dataList must exceed before the race parser accepts '!'.
        /// </summary>
        enum sensorR
        {
            RT = 3,
            IT1 = 5,
            IT2 = 7,
            IT3 = 9,
            ITspeed = 11,
            TT = 13

        }

        /// <summary>
        /// Index in dataList of each left-lane time field; each one sits one position before its
        /// right-lane partner.
        /// </summary>
        enum sensorL
        {
            RT = 2,
            IT1 = 4,
            IT2 = 6,
            IT3 = 8,
            ITspeed = 10,
            TT = 12
        }
        #endregion
        public void SendAllConfigSettingsToHardware()
        {
            // Fills the field first, so StrToDecimal here and below does not get empty text.
            if (g.FrmSettings.txtFullTreeOnTimeSeconds.Text == "")
                g.FrmSettings.txtFullTreeOnTimeSeconds.Text = ".500";
            // The invariant culture keeps a point rather than a comma in the number.
            // SetProTreeTime later sends B again, this time with the pro tree value.
            string strFullTreeTimeOnMicro = (h.StrToDecimal(g.FrmSettings.txtFullTreeOnTimeSeconds.Text, 3) * 10000).ToString(CultureInfo.InvariantCulture);
            sendToPortLn("B" + strFullTreeTimeOnMicro);

            // The timeout is also scaled by 10000, so a combo value that converts to 10 is sent as
            // C100000.
            int tOut = h.StrToInt(g.FrmSettings.cmbTimeOut.Text) * 10000;
            SetTimout(tOut);
            SetTreeSignal(1);
            if (g.FrmSettings.optPlaceCarInStageBeam.Checked)
                SetRealStage();
            else
                SetFakeStage();

            TurnTreeOff();

            if (g.FrmSettings.chkInvertSensorSignal.Checked)
                sendToPortLn("Y");
            else
                sendToPortLn("X");

            // The cast to int truncates any fraction left after scaling.
            int treeOnTimeProStock = (int)(h.StrToDecimal(g.FrmSettings.txtProTreeOnTime.Text, 3) * 10000);
            SetProTreeTime(treeOnTimeProStock);

            // The full tree time is sent a second time, now as an int with the K command.
            int treeOnTimeFullTree = (int)(h.StrToDecimal(g.FrmSettings.txtFullTreeOnTimeSeconds.Text, 3) * 10000);

            SetFullTreeTime(treeOnTimeFullTree);

            if (g.FrmSettings.chkTrueStart.Checked)
            {
                SetTrueStartOn();
            }
            else
            {
                SetTrueStartOff();
            }
            sendToPortLn("I");


        }
        /// <summary>
        /// Sends the dial-in handicap as an A command followed by two lines, one per lane: the tick
        /// difference goes on one lane and 0 on the other. For dial-ins 10.000 and 10.500 the ticks
        /// are 100000 and 105000; lane1 is smaller, so 5000 and then 0 are sent. Equal dial-ins
        /// take the else branch and send 0 twice.
        /// </summary>
        public void SendDialin(string strDialin1 = "0", string strDialin2 = "0")
        {

            int lane1, lane2, diff;
            lane1 = (int)(h.StrToDecimal(strDialin1, 3) * 10000);

            lane2 = (int)(h.StrToDecimal(strDialin2, 3) * 10000);
            sendToPortLn("A");
            diff = Math.Abs(lane1 - lane2);
            if (lane1 < lane2)      //lane 2 is quicker dial  
            {
                sendToPortLn(diff.ToString());
                sendToPortLn("0");

            }
            else                  //lane 1 is quicker dial  
            {
                sendToPortLn("0");
                sendToPortLn(diff.ToString());

            }

        }




        /// <summary>
        /// Arms a race. The run models are stored first so that the result parser has them when '!'
        /// arrives, and RaceStartedEvent fires before the port is touched.
        /// </summary>
        public void Start(RunModel runL, RunModel runR)
        {

            run1 = runL;
            run2 = runR;

            packetType = 'N';
            RaceStartedEvent?.Invoke();

            try
            {
                // Resetting the parser here makes the dataList indices used by
                // saveSensorTimeToRunModel count from this start. Any exception in this block is
                // caught and ignored, so Start does not throw.
                packetEndChar = '!';
                comString = "";
                dataList.Clear();

                // Tree type indices 3, 4 and 5 send P. Every other index, including -1 when
                // nothing is selected, sends N.
                if (g.FrmMain.cmbTreeType.SelectedIndex == 4 ||
                        (g.FrmMain.cmbTreeType.SelectedIndex == 3) ||
                         (g.FrmMain.cmbTreeType.SelectedIndex == 5))
                { sendToPortLn("P"); }
                else
                { sendToPortLn("N"); }

            }
            catch
            {

            }
        }
        public void TurnTreeOff()
        {

            sendToPortLn("O");

        }
        /// <summary>
        /// The reply to V is not awaited here; it reaches responseHandler, where a 'D' sets
        /// TrackmateFound.
        /// </summary>
        public string GetVersion()
        {
            if (serialPort == null)
                return "Serial Port Not Open";

            sendToPortLn("V");
            return "TODO";
        }
        public void SetRealStage()
        {
            sendToPortLn("R");
        }
        public void SetFakeStage()
        {
            sendToPortLn("S");
        }
        public void TurnOnWinLightsLeft()
        {
            sendToPortLn("1");

        }
        public void TurnOnWinLightsRight()
        {
            sendToPortLn("2");

        }
        public void TurnOnLeftTopYellow()
        {
            sendToPortLn("GL31");
        }
        public void TurnOnRightTopYellow()
        {
            sendToPortLn("GR31");
        }
        public void FlashGreenLight(string lane)
        {
            sendToPortLn(lane);
        }

        public void RunLightShow()
        {
            sendToPortLn("J");
        }
        /// <summary>
        /// timeOut is in ticks of 1/10000 s, as built by SendAllConfigSettingsToHardware.
        /// </summary>
        public void SetTimout(int timeOut)
        {
            sendToPortLn("C" + timeOut);
        }
        public void SetDeglitch(int ticks)
        {
            sendToPortLn("C" + ticks);
        }
        public void SetTrueStartOn()
        {

            sendToPortLn("t1");
        }
        public void SetTrueStartOff()
        {

            sendToPortLn("t0");
        }
        /// <summary>
        /// ticks are 1/10000 s, so 0.400 s would be sent as B4000.
        /// </summary>
        public void SetProTreeTime(int ticks)
        {
            sendToPortLn("B" + ticks);
        }
        public void SetFullTreeTime(int ticks)
        {
            sendToPortLn("K" + ticks);
        }
        public void SetTreeSignal(int value)
        {
            if (g.FrmSettings.chkInvertTreeSignal.Checked)
                sendToPortLn("U0");
            else
                sendToPortLn("U1");

        }
        /// <summary>
        /// Asks the device for sensor status. For the next 300 ms packetType is 'T', so
        /// responseHandler hands each byte to GetTestSensorData; after that, normal parsing
        /// resumes. The calling thread blocks for that time, and bytes arriving later go to the
        /// race parser.
        /// </summary>
        public string TestSensors()
        {
            packetEndChar = '!';
            // Clears the old fields so GetTestSensorData reads this test's two status fields.
            comString = "";
            dataList.Clear();
            packetType = 'T';
            
            // WriteLine adds the port's NewLine after the carriage return.
            sendToPortLn("T\r");
            Thread.Sleep(300);
            packetType = 'N';   
            return "testSensors-todo";
        }
        /// <summary>
        /// Probes each port in turn: opens it, waits 2 s, writes V directly, then checks
        /// TrackmateFound twice at 1 s intervals. The first port that produces a 'D' stays open and
        /// ends the search. Otherwise each later OpenComPort closes the previous port, and the last
        /// port tried stays assigned. Each probed port blocks the caller for up to 4 s.
        /// </summary>
        public void AutoSetComPort()
        {
            // Cleared first because responseHandler only ever sets it; a stale true would end the
            // search at the first open port.
            TrackmateFound = false;
            string[] ComPortNames = SerialPort.GetPortNames();
            if (ComPortNames.Length == 0)
            {
                h.MessageOnTop("No ports...Trackmate not found on system");
                return;
            }

            for (int i = 0; i < ComPortNames.Length; i++)
            {
                OpenComPort(ComPortNames[i]);
                Thread.Sleep(2000);
                // A port whose Open failed is left closed by OpenComPort, so it is skipped here
                // without writing.
                if (serialPort.IsOpen)
                {
                    serialPort.Write("V\n");
                    for (int j = 0; j < 2; j++)
                    {
                        Thread.Sleep(1000);
                        if (TrackmateFound)
                        {
                            h.MessageOnTop("Trackmate Found ");
                            return;
                        }
                    }
                }
            }
             
            if (!TrackmateFound)
                MessageBox.Show("Trackmate Interface Not found");
        }
        /// <summary>
        /// Replaces the current port: the old one is closed, and a new one is set to 9600 baud, 8
        /// data bits, no parity and one stop bit, then opened. On failure a message is shown and
        /// serialPort stays an unopened object, so sendToPortLn then drops every command.
        /// </summary>
        public void OpenComPort(string portName)
        {
            if (portName == "")
            {
                MessageBox.Show("Port not Selected or no Ports Found");
                return;
            }
            serialPort?.Close();
            serialPort = new SerialPort();
            if (serialPort != null)
            {
                serialPort.PortName = portName;
                serialPort.DataBits = 8;
                serialPort.Parity = Parity.None;
                serialPort.StopBits = StopBits.One;
                serialPort.BaudRate = 9600;
                
                try
                {
                    if (!serialPort.IsOpen)
                    {
                        serialPort.Open();
                    }
                    // Both buffers are emptied so that stale bytes from before this open do not
                    // reach the parser.
                    serialPort.DiscardOutBuffer();
                    serialPort.DiscardInBuffer();
                    // Removing the handler before adding it keeps it attached only once, even if
                    // this code runs again on the same object.
                    serialPort.DataReceived -= responseHandler;
                    serialPort.DataReceived += responseHandler;
                }
                catch (Exception)
                {
                    MessageBox.Show("Hey! I don't think your Trackmate interface is plugged in \r\n  or this computer has no internet access so you may need to manually install USB driver." +
                            "\r\nYou can go to settings and put it in Demo mode if you want to try the software with no hardware");

                }
            }
        }
        /// <summary>
        /// Runs on the thread SerialPort uses for DataReceived, not the UI thread, so
        /// RaceCompletedEvent and the green-light command are raised from there. It reads one
        /// character per pass while bytes are waiting and checks packetType on every pass, so a
        /// mode switch by TestSensors takes effect mid-stream.
        /// </summary>
        private void responseHandler(object sender, SerialDataReceivedEventArgs args)
        {   
            if (serialPort.IsOpen)
            {
                while (serialPort.BytesToRead > 0)
                {
                    if (packetType == 'T')
                    {
                        GetTestSensorData();
                    }
                    else if (packetType == 'N')
                    {
                        char inChar = (char)serialPort.ReadChar();
                        if (inChar == 'D')
                        {
                            TrackmateFound = true;

                        }

                        // Character code 1 or '@' empties the buffer, but the character itself is
                        // still appended below, so the next field begins with it.
                        if ((inChar == 1) || (inChar == '@'))
                            comString = "";

                        // The newline is then appended to the emptied buffer below, so every later
                        // field starts with '\n'; decimal.TryParse accepts that as leading white
                        // space.
                        if ((packetEndChar == '!') && (inChar == '\n'))      
                        {
                            dataList.Add(comString);
                            comString = "";
                        }
                        else
                        if (inChar == '!' && dataList.Count > (int)sensorR.TT)  //race sent back
                        {
                            RaceCompletedEventArgs race = new RaceCompletedEventArgs();
                            race.runL = run1;
                            race.runR = run2;
                            // Times arrive in ticks and become seconds here. ET is then derived
                            // from the converted TT and RT, and the winner is computed again with
                            // ET present.
                            saveSensorTimeToRunModel(race);  //data in ticks
                            subtractRTfromTimes(race);
                            g.Controller.ComputeRaceWinner(race.runL, race.runR);
                            
                            // Lane 1 flashes when the left run has Position 1; any other Position
                            // value flashes lane 2.
                            if (race.runL.Position == 1)
                                g.Hardware.FlashGreenLight("1");  
                            else
                                g.Hardware.FlashGreenLight("2");  
                            RaceCompletedEvent?.Invoke(this, race);

                        }

                        comString += inChar.ToString();

                        if (comString.Length > packetMaxLength)
                        {
                            comString = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses one character of the sensor-test reply. Unlike the race parser, it closes a field
        /// at every newline, and each stored field ends with a '\0'. A '!' decodes dataList[0] and
        /// dataList[1], so at least two fields must have arrived first, and it then shows a message
        /// box from the serial event thread.
        /// </summary>
        private void GetTestSensorData()
        {
            //  ! indicates end of the events

            char inChar = (char)serialPort.ReadChar();


            if ((inChar == 1) || (inChar == '@'))
                comString = "";

            if ((inChar == '\n'))
            {
                comString += "\0";
                dataList.Add(comString);
                comString = "";
            }

            if (inChar == '!')  //race sent back
            {
                SetMySensorModel(dataList[0],dataList[1]);
                MessageBox.Show("packetend");
                
            }
            comString += inChar.ToString();

            if (comString.Length > packetMaxLength)
            {
                comString = "";
            }
        }

        /// <summary>
        /// Decodes two status numbers bit by bit; the bits worth 1 and 2 are ignored. For a equal
        /// to 20 (4 + 16), LeftPrestage and LeftStage become 1 and the other four fields set from a
        /// become 0.
        /// </summary>
        void SetMySensorModel(string a,string b)
        {
            int status = h.StrToInt(a);
            int status2 = h.StrToInt(b);

            g.mySensorModel.LeftPrestage = ((status & 4) == 0) ? 0 : 1;
            g.mySensorModel.RightPrestage = ((status & 8) == 0) ? 0 : 1;
            g.mySensorModel.LeftStage = ((status & 16) == 0) ? 0 : 1;
            g.mySensorModel.RightStage = ((status & 32) == 0) ? 0 : 1;
            g.mySensorModel.LeftIt1 = ((status & 64) == 0) ? 0 : 1;
            g.mySensorModel.RightIt1 = ((status & 128) == 0) ? 0 : 1;


            // The second number uses the same bit positions for the later sensors: 4 and 8 for
            // IT2, 16 and 32 for speed, 64 and 128 for finish, left before right.
            g.mySensorModel.LeftIt2 = ((status2 & 4) == 0) ? 0 : 1;
            g.mySensorModel.RightIt2 = ((status2 & 8) == 0) ? 0 : 1;
            g.mySensorModel.LeftSpeed = ((status2 & 16) == 0) ? 0 : 1;
            g.mySensorModel.RightSpeed = ((status2 & 32) == 0) ? 0 : 1;
            g.mySensorModel.LeftFinish = ((status2 & 64) == 0) ? 0 : 1;
            g.mySensorModel.RightFinish = ((status2 & 128) == 0) ? 0 : 1;

        }


        /// <summary>
        /// Fills both run models from dataList, dividing each tick count by 10000, so a field of
        /// 123456 gives 12.3456 s. The left run gets LaneNum 1 and the right run 2. Speed comes
        /// from each lane's ITspeed and TT, and the winner is computed once here, before ET is set.
        /// </summary>
        private void saveSensorTimeToRunModel(RaceCompletedEventArgs race)
        {
            race.runL.LaneNum = 1;
            race.runL.Time = DateTime.Now;
            decimal ticks;
            // Start clears dataList, so these indices count newline-terminated fields since the
            // race began: left lane at even indices 2 to 12, right lane at odd 3 to 13. The '!'
            // ends a race only after at least 14 fields, so the indexing holds. A field that fails to
            // parse leaves ticks at 0, so that time becomes 0.
            decimal.TryParse(dataList[(int)sensorL.RT], out ticks); 
            race.runL.RT = ticks / 10000;

            decimal.TryParse(dataList[(int)sensorL.IT1], out ticks);
            race.runL.IT1 = ticks / 10000;

            decimal.TryParse(dataList[(int)sensorL.IT2], out ticks);
            race.runL.IT2 = ticks / 10000;

            decimal.TryParse(dataList[(int)sensorL.IT3], out ticks);
            race.runL.IT3 = ticks / 10000;

            decimal.TryParse(dataList[(int)sensorL.ITspeed], out ticks);
            race.runL.ITspeed = ticks / 10000;

            decimal.TryParse(dataList[(int)sensorL.TT], out ticks);
            race.runL.TT = ticks / 10000;


            race.runR.LaneNum = 2;
            race.runR.Time = DateTime.Now;

            decimal.TryParse(dataList[(int)sensorR.RT], out ticks);
            race.runR.RT = ticks / 10000;

            decimal.TryParse(dataList[(int)sensorR.IT1], out ticks);
            race.runR.IT1 = ticks / 10000;

            decimal.TryParse(dataList[(int)sensorR.IT2], out ticks);
            race.runR.IT2 = ticks / 10000;

            decimal.TryParse(dataList[(int)sensorR.IT3], out ticks);
            race.runR.IT3 = ticks / 10000;

            decimal.TryParse(dataList[(int)sensorR.ITspeed], out ticks);
            race.runR.ITspeed = ticks / 10000;

            decimal.TryParse(dataList[(int)sensorR.TT], out ticks);
            race.runR.TT = ticks / 10000;

            race.runL.Speed = g.Controller.CalculateSpeed(race.runL.ITspeed, race.runL.TT);
            race.runR.Speed = g.Controller.CalculateSpeed(race.runR.ITspeed, race.runR.TT);

            g.Controller.ComputeRaceWinner(race.runL, race.runR);
            // runR.Time is stamped again after the winner computation, so it is taken after
            // runL.Time.
            race.runR.Time = DateTime.Now;

        }



        /// <summary>
        /// Converts a tick count to seconds by dividing by 10000, flooring to three places only
        /// when the second argument is "3". A value of 123456 gives 12.3456, or 12.345 with "3".
        /// </summary>
        private decimal strMStoSecondsDecimal34(string str, string numberOfDecimalPlaces)
        {
            Decimal result = h.StrToDecimal(str, 3);
            result = result/10000;
            if (numberOfDecimalPlaces == "3")
                result = Math.Floor(result * 1000) / 1000;
            

            return result;
        }


        /// <summary>
        /// ET is TT minus RT for each lane, both already in seconds; for example, TT 10.5000 and RT
        /// 0.5000 give ET 10.0000.
        /// </summary>
        private void subtractRTfromTimes(RaceCompletedEventArgs race)
        {
            race.runL.ET = race.runL.TT - race.runL.RT;
            race.runR.ET = race.runR.TT - race.runR.RT;

        }

        /// <summary>
        /// Every command path ends here. With no port, or a closed one, the text is dropped
        /// silently. WriteLine adds the port's NewLine, which is a line feed by default.
        /// </summary>
        private void sendToPortLn(string data)
        {
            if (serialPort == null)
                return;
            if (!serialPort.IsOpen)
                return;
            serialPort.WriteLine(data);
        }
        public void CancelRace()
        {
        }
        public void GetMasterLeftGreenTime() { }
        public structSyncResult SyncMasterTime()
        {
            return SyncResult;
        }

        public void GetMasterTimeHold(string address)
        {
        }

    }
}
