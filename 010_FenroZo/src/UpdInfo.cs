/// <summary>
/// Holds one application's update record: identity, current and new versions, size, description and
/// status flags. The two constructors differ only in how size is given, numeric or as readable
/// text, and both clear every flag and set UpdType to UNKNOWN.
/// </summary>
public struct UpdInfo
{
    public UpdInfo(int apNum, string apName, string folderName, string ico_path, string curVer, string newVer, long fsize)
    {
        ApNum = apNum;
        name = apName;
        folder = folderName;
        _icon = ico_path;
        cur_ver = curVer;
        new_ver = newVer;
        readable_size = "";
        size = fsize;
        Desc = new string[] { "unknown", "unknown" };
        bUpdate = false;
        bReboot = false;
        bDwnSuc = false;
        bUpdSuc = false;
        bNotInst = false;
        UpdType = UPDTYPE.UNKNOWN;
    }

    /// <summary>
    /// Keeps rdsize as given and sets size to 0.
    /// </summary>
    public UpdInfo(int apNum, string apName, string folderName, string ico_path, string curVer, string newVer, string rdsize)
    {
        ApNum = apNum;
        name = apName;
        folder = folderName;
        _icon = ico_path;
        cur_ver = curVer;
        new_ver = newVer;
        readable_size = rdsize;
        size = 0;
        Desc = new string[] { "unknown", "unknown" };
        bUpdate = false;
        bReboot = false;
        bDwnSuc = false;
        bUpdSuc = false;
        bNotInst = false;
        UpdType = UPDTYPE.UNKNOWN;
    }

    /// <summary>
    /// Prefers the second entry unless it is still "unknown"; for { "a", "unknown" } it returns
    /// "a", and the first entry may itself be "unknown".
    /// </summary>
    public string getDesc()
    {
        if (Desc[1] == "unknown")
            return (Desc[0]);
        else
            return (Desc[1]);
    }

    public int ApNum;
    public string name;
    public string folder;
    public string _icon;
    public string cur_ver;
    public string new_ver;
    public string readable_size;
    public long size;
    /// <summary>
    /// Copies of this struct share one array, so writing an element through one copy shows in all.
    /// </summary>
    public string[] Desc;
    public bool bUpdate;
    public bool bReboot;
    public bool bDwnSuc;
    public bool bUpdSuc;
    public bool bNotInst;
    public UPDTYPE UpdType;

}
