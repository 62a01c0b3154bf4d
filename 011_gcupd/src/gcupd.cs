/*
 * Defines two value types: AvaApInfo pairs a name with a number, and UpdInfo holds one entry's
 * versions, size, description dictionary and status flags. The two UpdInfo constructors differ
 * only in how size is given, either as a byte count with an empty readable size or as a readable
 * string with size zero. Both start every flag false and the type UNKNOWN.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;


namespace gcupd
{
	public struct AvaApInfo
	{
		public AvaApInfo(string ap_name, int ap_num)
		{
			this.Name = ap_name;
			this.Num = ap_num;
		}
		
		public string Name;
		public int Num;
	}

	public struct UpdInfo

	{
		public UpdInfo(int apNum, string apName, string folderName, string ico_path, string curVer, string newVer, long fsize)
		{
			this.ApNum = apNum;
			this.name = apName;
			this.folder = folderName;
			this._icon = ico_path;
			this.cur_ver = curVer;
			this.new_ver = newVer;
			this.readable_size = "";
			this.size = fsize;
			this.dicMDesc = new Dictionary<string, string>();
			this.bUpdate = false;
			this.bReboot = false;
			this.bDwnSuc = false;
			this.bUpdSuc = false;
			this.bNotInst = false;
			this.UpdType = UPDTYPE.UNKNOWN;
		}

		public UpdInfo(int apNum, string apName, string folderName, string ico_path, string curVer, string newVer, string rdsize)
		{
			this.ApNum = apNum;
			this.name = apName;
			this.folder = folderName;
			this._icon = ico_path;
			this.cur_ver = curVer;
			this.new_ver = newVer;
			this.readable_size = rdsize;
			this.size = 0L;
			this.dicMDesc = new Dictionary<string, string>();
			this.bUpdate = false;
			this.bReboot = false;
			this.bDwnSuc = false;
			this.bUpdSuc = false;
			this.bNotInst = false;
			this.UpdType = UPDTYPE.UNKNOWN;
		}

		/// <summary>
		/// Replaces dicMDesc with a new dictionary holding the same entries. On a struct copy, such
		/// as an indexed list element, only that copy changes.
		/// </summary>
		public void CopyDictionary(Dictionary<string, string> dic) {
			this.dicMDesc = new Dictionary<string, string>(dic);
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
		/// Copying an UpdInfo copies this reference, so copies share one dictionary until
		/// CopyDictionary runs.
		/// </summary>
		public Dictionary<string, string> dicMDesc;
		public bool bUpdate;
		public bool bReboot;
		public bool bDwnSuc;
		public bool bUpdSuc;
		public bool bNotInst;
		public UPDTYPE UpdType;
	}


}
