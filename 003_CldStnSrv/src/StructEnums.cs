namespace CldStnSrv
{
    /// <summary>
    /// The page shown in the panel; each ucApBtn names its page through ApType.
    /// </summary>
    public enum ACTPage
    {
        P_AG,
        P_HC,
        P_HS,
        P_RC,
        P_RO
    }

    /// <summary>
    /// One bit each: the DWORD APType of a program's registry entry and the bits of the Service mask.
    /// </summary>
    public enum APType
    {
        HomeCloud = 0x01,
        RC = 0x02,
        RO = 0x04,
        HotSpot = 0x08,
        AutoGreen = 0x10
    }

    /// <summary>
    /// Text ids in Lang\xxx\data.xml.
    /// </summary>
    public enum AppMainText_ID
    {
        OK = 5,
        Cancel = 61
    }

    public enum BtnType { BTN_OK = 0, BTN_OK_CANCEL };
    public enum IconType { INFO = 0, ERR, WARNING };
}
