/*
 * Payloads for IHardware's events; a finished race carries lane 1's run in runL and lane 2's in
 * runR.
 */
using System;

namespace DP900Library
{
    public class RaceCompletedEventArgs : EventArgs
    {
        public RunModel runL;
        public RunModel runR;
    }

    public class FirmwareVersionEventArgs : EventArgs
    {
    }

    public class StageSensorsstatusEventArgs : EventArgs
    {
    }

    public struct structSyncResult
    {
    }
}
