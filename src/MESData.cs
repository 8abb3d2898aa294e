namespace BKARCMProgrammer
{
    /// <summary>
    /// MES 업로드 정보 (Config\MESData.xml)
    /// </summary>
    public class MESData
    {
        public string PlantCode;
        public string workCenterCode;
        public string machineCode;
        public string PartNo;
        public string LotNo;
    }
}
