namespace Evdaren.Data.Software
{
    /// <summary>
    /// Image type of a debug info record. The image values match the image ids of the external
    /// image manifest (1 image loader, 2 uMac, 3 LMac, 4 VM).
    /// </summary>
    public enum FwTlvDebugImageType
    {
        None = 0,
        ImageLoader = 1,
        uMac = 2,
        LMac = 3,
        VM = 4,
        FwTlvDebugImageTypeUnknown = 0xFF,
    }
}
