/*
 * Declares five plain value structs whose constructors copy each argument straight into the
 * matching public field, with no other behavior; a default-constructed instance leaves its strings
 * and list null and its numbers zero or false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace ApCent
{
    public struct NotifyData
    {
        public int level;
        public int Ap_Num;
        public string Ap_Name;
        public List<string> ModelList;
        public string ver_start;
        public string ver_end;
        public string msg_idx;
        public NotifyData(int lv, int apnum, string apname, List<string> model_list, string verStart, string verEnd, string msgIdx)
        {
            level = lv;
            Ap_Num = apnum;
            Ap_Name = apname;
            // ToList builds a new list, so later edits to the caller's list do not reach this
            // struct, though copies of the struct still share this new list; a null model_list
            // throws here.
            ModelList = model_list.ToList();
            ver_start = verStart;
            ver_end = verEnd;
            msg_idx = msgIdx;
        }
    }
    public struct UAPInfo
    {
        public int uApNum;
        public string Folder;
        public string Build;
        public long fSize;
        public UAPInfo(int apNum, string fName, string build, long fsize)
        {
            uApNum = apNum;
            Folder = fName;
            Build = build;
            fSize = fsize;
        }
    }

    public struct WSetting
    {
        public string Name;
        public string Langid;
        public string Png;
        public string Cmd;
        public string Use_rundll;

        /// <summary>
        /// Every argument is stored as given, including Use_rundll, which stays a string and is
        /// never parsed.
        /// </summary>
        public WSetting(string _name, string _langid, string _png, string _cmd, string _use_rundll)
        { Name = _name; Langid = _langid; Png = _png; Cmd = _cmd; Use_rundll = _use_rundll; }
    };

    public struct FUParam
    {
        public bool bDisBtn;
        public int iApNum;
        public string sTip;
        
        public FUParam(bool bDis, int apNum, string tip)
        { bDisBtn = bDis; iApNum = apNum; sTip = tip; }
    }

    public struct AvaApInfo
    {
        public string Name;
        public int Num;
        public AvaApInfo(string ap_name, int ap_num)
        {
            Name = ap_name;
            Num = ap_num;
        }
    }


}
