/*
 * Declares enums, each numbered from zero, for update kinds, list filters, dialog buttons and
 * dialog icons.
 */
using System.Windows;
using System.Windows.Controls;


public enum UPDTYPE:int { UNKNOWN=0, AP, DRIVER, BIOS, THIRD_PARTY };
public enum UPD_FILTER:int { F_UPATE=0, F_NOT_INST, F_ALL};
public enum BtnType:int { BTN_OK=0, BTN_OK_CANCEL };
public enum IconType:int { INFO=0, ERR, WARNING };
