// Stand-in for RelayWrapper.Relay8CH, the 8-channel relay board library. There is no board
// here: it keeps the parameter string it was opened with and the state of each channel.
using System;
using System.Runtime.InteropServices;

namespace RelayWrapper
{
    public class Relay8CH
    {
        string openParams;
        bool[] channels = new bool[8];

        /// <summary>
        /// pParams is the ANSI parameter string ("&&&&" + port) and nLength its length.
        /// </summary>
        public bool OpenDevice(IntPtr pParams, int nLength)
        {
            openParams = Marshal.PtrToStringAnsi(pParams, nLength);
            return true;
        }
        public bool CloseDevice(int nDevice)
        {
            RelayAllOff();
            openParams = null;
            return true;
        }
        public bool RelayOn(int nChannel)
        {
            return SetChannel(nChannel, true);
        }
        public bool RelayOff(int nChannel)
        {
            return SetChannel(nChannel, false);
        }
        public void RelayAllOff()
        {
            Array.Clear(channels, 0, channels.Length);
        }
        private bool SetChannel(int nChannel, bool bOn)
        {
            // Channels are numbered 1 to 8.
            if (openParams == null || nChannel < 1 || nChannel > channels.Length)
                return false;
            channels[nChannel - 1] = bOn;
            return true;
        }
    }
}
