/*
 * Stand-in for the vendor's BDR_info.dll (driver and utility scanner), used by 004_DriverLib
 * (BDR_Fun) and by 010/011 (GetFunction). It has no hardware tables: it reports what a data file
 * lists. The file is $BDR_INFO_FILE, else BDR_info.txt in the current folder; one entry a line,
 * fields separated by '|', lines starting with '#' ignored:
 *   Status|Desp|Tip|Path|ExeFile|CurrentVer|InstalledVer|DriverNum|DriverItem
 *     Status 1 driver, 2 application (DriverItem = 1000 + AP number), 3 utility
 *   DEV|<vendor and device id, e.g. 8C4E8086>     a device present in the machine
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct {                      /* InvokeBDRinfo._Driver_Info */
    int Table_Num, Driver_Status;
    char *Driver_Desp, *Driver_Tip, *Driver_Path, *Driver_Exe_File;
    int Driver_Run;
    char *Driver_Ver;
    int Table_Check_Num, Driver_Option, Run_Flag;
    char *Current_Ver;
    int Num, Driver_Num, Driver_Item, DevID, SubID, Driver_Size;
    char *Installed_Ver;
} Driver_Info;

typedef struct {                      /* InvokeBDRinfo._Scan_Info */
    int Driver_Counter, AP_Counter;
    Driver_Info *Driver_Table_Ptr, *AP_Table_Ptr;
} Scan_Info;

static Scan_Info scan;
static char lines[256][512];
static int nlines;

static FILE *open_data(void)
{
    const char *path = getenv("BDR_INFO_FILE");
    return fopen(path && *path ? path : "BDR_info.txt", "r");
}

/* Splits s at '|' into at most max fields; returns the count. */
static int split(char *s, char **f, int max)
{
    int n = 0;
    s[strcspn(s, "\r\n")] = 0;
    while (n < max) {
        f[n++] = s;
        s = strchr(s, '|');
        if (!s) break;
        *s++ = 0;
    }
    return n;
}

/* FunSel 0: scans (reads the data file) and returns the _Scan_Info. */
void *BDR_Fun(int FunSel, void *Fun_str, int Byte_Size)
{
    FILE *fp;
    char *f[9];
    (void)Fun_str; (void)Byte_Size;
    if (FunSel != 0 || !(fp = open_data()))
        return NULL;

    free(scan.Driver_Table_Ptr);
    memset(&scan, 0, sizeof scan);
    scan.Driver_Table_Ptr = calloc(256, sizeof(Driver_Info));
    nlines = 0;
    while (nlines < 256 && fgets(lines[nlines], sizeof lines[0], fp)) {
        if (lines[nlines][0] == '#' || split(lines[nlines], f, 9) != 9)
            continue;
        Driver_Info *d = &scan.Driver_Table_Ptr[scan.Driver_Counter];
        d->Table_Num = d->Num = scan.Driver_Counter;
        d->Driver_Status = atoi(f[0]);
        d->Driver_Desp = f[1]; d->Driver_Tip = f[2]; d->Driver_Path = f[3]; d->Driver_Exe_File = f[4];
        d->Driver_Ver = d->Current_Ver = f[5];
        d->Installed_Ver = f[6];
        d->Driver_Num = atoi(f[7]);
        d->Driver_Item = atoi(f[8]);
        if (d->Driver_Status == 2) scan.AP_Counter++;
        scan.Driver_Counter++;
        nlines++;
    }
    fclose(fp);
    return &scan;
}

/* Function 3: "1" when the device id sVal is listed as present, else "0". */
const char *GetFunction(int x, const char *sVal)
{
    static char line[512];
    char *f[2];
    const char *ret = "0";
    FILE *fp = open_data();
    if (x != 3 || !fp)
        return fp ? (fclose(fp), ret) : ret;
    while (fgets(line, sizeof line, fp))
        if (split(line, f, 2) == 2 && strcmp(f[0], "DEV") == 0 && strcasecmp(f[1], sVal) == 0)
            ret = "1";
    fclose(fp);
    return ret;
}
