/*
 * Holds one application's update record: its number, name, folder, icon, current and new versions,
 * size, paths, state flags and descriptions keyed by language code. The two constructors differ
 * only in how the size arrives, as a byte count or as ready-made text. getDesc reads the
 * description map to pick text for the current language.
 */
using System;
using System.Collections.Generic;

namespace ApCent
{
    /// <summary>
    /// Being a struct, assigning or passing an UpdInfo copies its fields, but copies share one
    /// dicMDesc dictionary until CopyDictionary gives one of them its own.
    /// </summary>
    public struct UpdInfo
    {
        public int ApNum;
        public int ListIdx;
        public int iInstall;
        public string name;
        public string folder;
        public string _icon;
        public string cur_ver;
        public string new_ver;
        public string readable_size;
        public string run_path;
        public string web_address;
        public long size;
        public Dictionary<string, string> dicMDesc;
        public bool bUpdate;
        public bool bReboot;
        public bool bDwnSuc;
        public bool bUpdSuc;
        public bool bNotInst;
        public UPDTYPE UpdType;
        public UPD_STATE UpdState;

        // create using long fsize
        public UpdInfo(int apNum, string apName, string folderName, string ico_path, string curVer, string newVer, int install_flag, long fsize)
        {
            ApNum = apNum;
            ListIdx = -1;
            name = apName;
            folder = folderName;
            _icon = ico_path;
            cur_ver = curVer;
            new_ver = newVer;
            iInstall = install_flag;
            size = fsize;
            // The display text is derived from the byte count here, so both size fields agree from
            // the start.
            readable_size = App.expFunc.GetSizeReadable(size);
            dicMDesc = new Dictionary<string, string>();
            bUpdate = false;
            bReboot = false;
            bDwnSuc = false;
            bUpdSuc = false;
            bNotInst = false;
            UpdType = UPDTYPE.UNKNOWN;
            UpdState = UPD_STATE.DONT_CARE;
            run_path = "";
            web_address = "";
        }

        // create using readable size
        public UpdInfo(int apNum, string apName, string folderName, string ico_path, string curVer, string newVer, int install_flag, string rdsize)
        {
            ApNum = apNum;
            ListIdx = -1;
            name = apName;
            folder = folderName;
            _icon = ico_path;
            cur_ver = curVer;
            new_ver = newVer;
            iInstall = install_flag;
            readable_size = rdsize;
            // Only the text form is known on this path, so code reading the byte count gets 0.
            size = 0;
            dicMDesc = new Dictionary<string, string>();
            bUpdate = false;
            bReboot = false;
            bDwnSuc = false;
            bUpdSuc = false;
            bNotInst = false;
            UpdType = UPDTYPE.UNKNOWN;
            UpdState = UPD_STATE.DONT_CARE;
            run_path = "";
            web_address = "";
        }

        public void CopyDictionary(Dictionary<string, string> dic)
        {
            // A new dictionary is built from the entries of dic, so later changes to dic do not
            // reach this record.
            dicMDesc = new Dictionary<string, string>(dic);
        }

        public string getDesc()
        {
            string tmpDesc = "Unknown";
            // dicMDesc must be non-null, which holds after either constructor but not for
            // default(UpdInfo), where this line would throw.
            if (dicMDesc.Count < 1)
                return tmpDesc;
            // Tried in order: the current language code, then "eng". If only "eng" exists and the
            // current code differs, the English text is returned.
            if (dicMDesc.TryGetValue(App.CurLangId, out tmpDesc))
                return tmpDesc;
            else if (dicMDesc.TryGetValue("eng", out tmpDesc))
                return tmpDesc;
            // A failed TryGetValue leaves tmpDesc null, so the literal is returned instead of
            // tmpDesc.
            return "Unknown";
        }
    }


}
