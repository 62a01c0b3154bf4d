using System;

namespace ApCent
{
    /// <summary>
    /// Update check schedule, stored as the "Schedule" DWORD of the AppCenter key. 0 (no choice
    /// made yet) checks on the first run after each boot.
    /// </summary>
    public enum UpdateSchedule
    {
        US_Disable = 1,
        US_Manual,
        US_Daily,
        US_Weekly,
        US_Monthly,
        US_Quarterly,
    }

    /// <summary>
    /// Which settings the Preferences dialog changed (App.setting).
    /// </summary>
    [Flags]
    public enum Gsetting
    {
        GSET_Lang = 0x01,
        GSET_Clr = 0x02,
        GSET_Sch = 0x04,
        GSET_ARun = 0x08,
        GSET_Time = 0x10,
        GSET_BLang = 0x20,
    }

    /// <summary>
    /// Items of the tray icon's context menu.
    /// </summary>
    public enum CtxMenuIdx
    {
        CM_Exit = 0,
    }

    /// <summary>
    /// Text ids of Lang\xxx\data.xml.
    /// </summary>
    public enum StrIdx
    {
        STR_1 = 1,
        STR_58 = 58,
        STR_69 = 69,
        STR_108 = 108,
        STR_109 = 109,
        STR_110 = 110,
        STR_111 = 111,
        STR_113 = 113,
        STR_114 = 114,
        STR_115 = 115,
        STR_135 = 135,
    }

    /// <summary>
    /// Utility numbers (ApNum) the code treats specially.
    /// </summary>
    public enum APP_NUM
    {
        OC_GENIE = 8,
    }

    /// <summary>
    /// Bits of the selection flag ucExpander.GetSeletcedItem builds: the driver lists of the
    /// Update tab (4) and of the Not-installed tab (32).
    /// </summary>
    [Flags]
    public enum UPDATE_OPT
    {
        OPT_UPD_DRV_PLUGIN = 4,
        OPT_UPD_DRV_UTILITY = 32,
    }

    /// <summary>
    /// FBIOS.dll DownloadStatusForUpdateManager() results.
    /// </summary>
    public enum BIOSDL_STATE : byte
    {
        STATE_UNKNOWN = 0,
        STATE_DL_START,
        STATE_DL_SUCC,
    }

    /// <summary>
    /// FBIOS.dll GetProgressStatusForAppCenter() steps.
    /// </summary>
    public enum BIOSUPD_STATE
    {
        UPD_BIOS_UNKNOWN = 0,
        UPD_BIOS_FLASH,
    }

    /// <summary>
    /// Buffer size for the BIOS version FBIOS.dll BiosUpdateCheck() returns.
    /// </summary>
    public enum APP_MSG_BUFSIZE : uint
    {
        BUFSIZE_64 = 64,
    }
}
