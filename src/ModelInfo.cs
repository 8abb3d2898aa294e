namespace BKARCMProgrammer
{
    /// <summary>
    /// 선택된 생산 모델 (Config\RCM_Models.xml 의 한 행)
    /// </summary>
    public class ModelInfo
    {
        public string NAME;
        public string Type;
        public string Class;
        public string SwVersion;
        public string HwVersion;
        public string Car;
        public string BinaryFile;
    }
}
