/*
 * Runs the native scan once and copies its driver table into the managed Software_array list.
 * Search_Driver_List calls BDR_Fun(0, zero pointer, 0) and reads a _Scan_Info at the returned
 * address. It then copies Driver_Counter records, one struct size apart, and returns how many it
 * copied or -1 on any exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Driver_Lib
{
    public class Search_Driver_Lib
    {
        public List<InvokeBDRinfo._Driver_Info> Software_array = new List<InvokeBDRinfo._Driver_Info>();

        public Search_Driver_Lib()
        {

        }

        public int Search_Driver_List()
        {
            int ret = 0;
            try
            {
                // The list is cleared first, so records copied before an exception stay in it even
                // though -1 is returned.
                this.Software_array.Clear();
                IntPtr Write_addr = new IntPtr();

                int FunSel = 0;
                int Byte_Size = 0;

                IntPtr Scan_Info_Ptr = InvokeBDRinfo.BDR_Fun(FunSel, Write_addr, Byte_Size);

                InvokeBDRinfo._Scan_Info Scan_Info = (InvokeBDRinfo._Scan_Info)Marshal.PtrToStructure(Scan_Info_Ptr, typeof(InvokeBDRinfo._Scan_Info));

                for (int i = 0; i < Scan_Info.Driver_Counter; i++)
                {
                    // With a record size of S bytes, record i starts i*S bytes past
                    // Driver_Table_Ptr; for example, record 2 starts at 2*S.
                    int SubnodeOffset = Marshal.SizeOf(typeof(InvokeBDRinfo._Driver_Info)) * i;
                    InvokeBDRinfo._Driver_Info Driver_Info = (InvokeBDRinfo._Driver_Info)Marshal.PtrToStructure(Scan_Info.Driver_Table_Ptr + SubnodeOffset, typeof(InvokeBDRinfo._Driver_Info));
                    Software_array.Add(Driver_Info);
                }

                ret = this.Software_array.Count;
            }
            catch (Exception)
            {
                // -1 separates failure from a scan that found zero drivers; Update_Lib checks for
                // exactly this value.
                ret = -1;
            }
            return ret;
        }
    }
}
