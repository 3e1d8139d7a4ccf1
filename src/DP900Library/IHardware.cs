/*
 * Declares the calls and events through which the program drives a timing box over a serial port.
 * The forms and tests call its methods directly, and a race result comes back through
 * RaceCompletedEvent. SendDialin and then Start begin a race; the result arrives as an event.
 */
using System;

namespace DP900Library
{
    /// <summary>
    /// What the program asks of a timing box. DP3000 is the box this program drives.
    /// </summary>
    public interface IHardware
    {
        event EventHandler<FirmwareVersionEventArgs> FirmwareVersionEvent;
        event EventHandler<RaceCompletedEventArgs> RaceCompletedEvent;
        event Action RaceStartedEvent;
        event Action CarsStaggedEvent;
        event EventHandler<EventArgs> TickEvent;
        event EventHandler<StageSensorsstatusEventArgs> StageStatusEvent;
        event EventHandler<RaceCompletedEventArgs> RaceDataEvent;

        void SendAllConfigSettingsToHardware();
        /// <summary>
        /// Each dial-in is seconds text as typed in the main window, sent just before Start; either
        /// one left out is "0".
        /// </summary>
        void SendDialin(string strDialin1 = "0", string strDialin2 = "0");
        /// <summary>
        /// Every shown caller passes two new RunModels and reads the results from
        /// RaceCompletedEvent's arguments.
        /// </summary>
        void Start(RunModel runL, RunModel runR);
        void TurnTreeOff();
        string GetVersion();
        void SetRealStage();
        void SetFakeStage();
        void TurnOnWinLightsLeft();
        void TurnOnWinLightsRight();
        void TurnOnLeftTopYellow();
        void TurnOnRightTopYellow();
        void FlashGreenLight(string lane);
        void RunLightShow();
        void SetTimout(int timeOut);
        void SetDeglitch(int ticks);
        void SetTrueStartOn();
        void SetTrueStartOff();
        void SetProTreeTime(int ticks);
        void SetFullTreeTime(int ticks);
        void SetTreeSignal(int value);
        string TestSensors();
        void AutoSetComPort();
        void OpenComPort(string portName);
        void CancelRace();
        void GetMasterLeftGreenTime();
        structSyncResult SyncMasterTime();
        void GetMasterTimeHold(string address);
    }
}
