/*
 * Shared enums and plain data structs for the application: page selection, dialog buttons, update
 * categories and states, app and version records, power actions, and a fixed 94-byte BIOS record
 * laid out for native interop.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace ApCent
{
    public enum CurPage
    {
        APP_Page = 0,
        LvUpd_Page = 1
    }

    public enum BtnType
    {
        BTN_OK,
        BTN_OK_CANCEL
    }

    public enum UPDTYPE
    {
        UNKNOWN = 0,
        AP = 1,
        DRIVER = 2,
        BIOS = 3,
        THIRD_PARTY = 4,
    }

    public enum UPD_FILTER
    {
        F_UPATE = 0,
        F_NOT_INST,
    }

    public enum UPD_STATE
    {
        DONT_CARE = 0,
        DOWNLOAD_FAIL,
        UPDATE_FAIL,
        WAIT_TO_UPDATE,
        USER_SUSPEND,
        DONE
    }

    public struct ApInfo
    {
        public int ap_num;
        public string ap_name;
        public string exe_path;
        public string folder;
        public string btnOn;
        public string btnNor;
        public string tmp_btnOn;
        public string tmp_btnNor;
        public string resideAp;
        public string version;
        public string uninstall;
        public string unInstIss;
        public bool bIsReside;
        public bool bIsService;
        public bool bHide;
    }// end of structure ApInfo

    public struct VerInfo
    {
        public string Name;
        public string folder;
        public string icon_path;
        public string ver;
        public string[] Desc;
        public Dictionary<string, string> dicDesc;
        public long size;
        public DateTime dt;
        public int minor;
        public int ApNum;
    }// end of structure VerInfo

    /// <summary>
    /// Values are bit flags that can be combined with bitwise OR, for example EWX_REBOOT |
    /// EWX_FORCE gives 6; EWX_LOGOFF is zero, so it is what you get when no flag is set.
    /// </summary>
    public enum POWERACT : int
    {
        EWX_LOGOFF = 0x00000000,
        EWX_SHUTDOWN = 0x00000001,
        EWX_REBOOT = 0x00000002,
        EWX_FORCE = 0x00000004,
        EWX_POWEROFF = 0x00000008,
        EWX_FORCEIFHUNG = 0x00000010,
    }

    public struct BuildDate
    {
        public DateTime BDate;
        public Int32 Minor;
    }

    /// <summary>
    /// Pack = 1 removes padding, and Size = 94 fixes the marshaled size: 4 + 9 + 80 bytes of fields
    /// plus 1 byte for the Ansi char add up to 94.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 94, CharSet = CharSet.Ansi)]
    public struct BIOSInfo
    {
        public UInt32 BiosVendorType;
        /// <summary>
        /// ByValTStr embeds a fixed inline 9-byte buffer whose last byte is kept for the null
        /// terminator, so at most 8 characters fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string BiosPartNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string BiosModalName;
        public char BiosSmiFlag;
    }// end of structure BIOSInfo

    public enum IconType
    {
        INFO = 0,
        ERR,
        WARNING,
    }

    public enum PageTransitionType : int
    {
        Fade,
        RightSlide,
        LeftSlide,
        SlideAndFade,
        Grow,
        GrowAndFade,
        Flip,
        FlipAndFade,
        Spin,
        SpinAndFade,
    }

    namespace myUserCtrl
    {
        /// <summary>
        /// Separate type from UPD_STATE; its values count up from WaitForDownload = 0 in
        /// declaration order.
        /// </summary>
        public enum UpdateState
        {
            WaitForDownload = 0,
            DownloadStart,
            Downloading,
            Installing,
            UpdateDone,
            UpdateFail,
            DownloadFail,
            UserSuspend,
            FormCollapse
        }
    }
}
