/*
 * Button and icon choices for MsgWnd, a build date with a minor number, and FTP site login
 * details.
 */
using System;

public enum BtnType
{
    BTN_OK,
    BTN_OK_CANCEL
}

public struct BuildDate
{
    public DateTime BDate;
    public int Minor;
}

public struct FtpSite
{
    public string Address;
    public string Username;
    public string Password;
}

public enum IconType
{
    INFO,
    ERR,
    WARNING
}
