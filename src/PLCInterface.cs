/*
 * Holds PLC device-name strings as plain public fields with no logic, including two fixed
 * eight-slot arrays.
 */
namespace BKARCMProgrammer
{
    /// <summary>
    /// 핸들러 PLC 한 채널의 디바이스 이름 (Config\PLCInterface[PCName].xml)
    /// </summary>
    public class PLCInterface
    {
        public string MODELID;
        public string START;
        public string DONE;
        public string BARCODE;
        public string READY;
        public string COMPLETE;
        public string OK;
        public string NG;
        /// <summary>
        /// Both arrays start with eight null entries until filled.
        /// </summary>
        public string[] SEL = new string[8];
        public string[] MODELINFO = new string[8];
    }
}
