/*
 * Declares shared data types: a BIOS record laid out for native marshaling, power-action codes,
 * and a per-item version record.
 */
using System;
using System.Runtime.InteropServices;


/// <summary>
/// With ANSI marshaling the char field takes one byte, so 4 + 9 + 80 + 1 gives the fixed 94 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 94, CharSet = CharSet.Ansi)]
public struct BIOSInfo
{
    public uint BiosVendorType;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
    public string BiosPartNumber;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
    public string BiosModalName;
    public char BiosSmiFlag;
}

public enum POWERACT
{
    EWX_LOGOFF = 0,
    EWX_SHUTDOWN = 1,
    EWX_REBOOT = 2,
    EWX_FORCE = 4,
    EWX_POWEROFF = 8,
    EWX_FORCEIFHUNG = 0x0010
}

public struct VerInfo
{
    public string Name;
    public string folder;
    public string icon_path;
    public string ver;
    public string[] Desc;
    public long size;
    public DateTime dt;
    public int minor;
    public int ApNum;
};
