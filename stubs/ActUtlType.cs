// Stand-in for ActUtlTypeLib.ActUtlType, the Mitsubishi PLC link (a Windows COM library).
// There is no PLC here: the device words are kept in memory by device name, so what
// SetDevice or WriteDeviceBlock2 wrote is what GetDevice reads back. Results are 0 for success.
using System.Collections.Concurrent;

namespace ActUtlTypeLib
{
    public class ActUtlType
    {
        ConcurrentDictionary<string, int> devices = new ConcurrentDictionary<string, int>();

        public int ActLogicalStationNumber { get; set; }

        public int Open()
        {
            return 0;
        }
        public int Close()
        {
            return 0;
        }
        public int GetDevice(string szDevice, out int lData)
        {
            devices.TryGetValue(szDevice, out lData);
            return 0;
        }
        public int SetDevice(string szDevice, int lData)
        {
            devices[szDevice] = lData;
            return 0;
        }
        /// <summary>
        /// Writes iSize words, starting at iData, to consecutive D addresses from szDevice on.
        /// </summary>
        public unsafe int WriteDeviceBlock2(string szDevice, int iSize, ref short iData)
        {
            int iStartAddr = int.Parse(szDevice.Substring(1));
            fixed (short* words = &iData)
            {
                for (int i = 0; i < iSize; i++)
                {
                    devices["D" + (iStartAddr + i).ToString("D4")] = words[i];
                }
            }
            return 0;
        }
    }
}
