namespace GardaTia
{
    /// <summary>
    /// Reader identity read from the GUID response (ZALNORIA_Device.processSpectrumGUID).
    /// </summary>
    public class SpectrumInfo
    {
        public string firmwareVersion;
        public string applicationVersion;
        public string msrHead;
        public string hardwareVersion;
        public string serialNumber;
        public byte keyType;
    }
}
