// Stand-in for cyclone_control_api, the control SDK of the P&E Cyclone programmer. There is
// no Cyclone here: a connection to an enumerated port gives a handle, and an image that is
// started has run by the next status check; a handle with no started image reports one error.
using System;
using System.Collections.Generic;

namespace BKARCMProgrammer
{
    public static class cyclone_control_api
    {
        static List<string> ports = new List<string>();
        static Dictionary<UInt32, byte> startedImages = new Dictionary<UInt32, byte>();

        public static void enumerateAllPorts()
        {
            ports.Clear();
            ports.Add("USB1");
        }
        public static string version()
        {
            return "stand-in";
        }
        /// <summary>
        /// Returns a handle for a known port, 0 when it fails.
        /// </summary>
        public static UInt32 connectToCyclone(string port)
        {
            int index = ports.IndexOf(port);
            return (UInt32)(index + 1);
        }
        public static bool startImageExecution(UInt32 handle, byte image)
        {
            if (handle == 0 || handle > ports.Count)
                return false;
            startedImages[handle] = image;
            return true;
        }
        /// <summary>
        /// 0 once the started image has run, which here is at once.
        /// </summary>
        public static UInt32 checkCycloneExecutionStatus(UInt32 handle)
        {
            return 0;
        }
        public static UInt32 getNumberOfErrors(UInt32 handle)
        {
            return startedImages.ContainsKey(handle) ? 0u : 1u;
        }
        /// <summary>
        /// Error codes are numbered from 1; 0 means there is no such error.
        /// </summary>
        public static UInt32 getErrorCode(UInt32 handle, int errorIndex)
        {
            return (errorIndex >= 1 && errorIndex <= getNumberOfErrors(handle)) ? 1u : 0u;
        }
        public static void disconnectFromAllCyclones()
        {
            startedImages.Clear();
        }
    }
}
