namespace BKARCMProgrammer
{
    /// <summary>
    /// 스테이션 설정 (Config\Config.xml, MainWindow.SaveConfig 가 저장)
    /// </summary>
    public class Config
    {
        public string PCName;
        public string PSPort;
        public int PSBaudrate;
        public string RelayPort;
        public bool UseDB;
        public int T32Timeout;
        public bool UsePLC;
    }
}
