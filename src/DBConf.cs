namespace BKARCMProgrammer
{
    /// <summary>
    /// MES DB 접속 정보 (Config\db.xml)
    /// </summary>
    public struct DBConf
    {
        public string IP;
        public string UserID;
        public string Pwd;
        public string DBName;
    }
}
