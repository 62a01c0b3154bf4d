/*
 * Declares the native interface to BDR_info.dll: two structs that mirror its records, a callback
 * delegate type and two stdcall entry points. Search_Driver_Lib calls BDR_Fun with selector 0 and
 * reads the returned pointer as a _Scan_Info. That record's Driver_Table_Ptr points at
 * Driver_Counter consecutive _Driver_Info records. Their IntPtr fields are native ANSI strings,
 * which Update_Lib reads with Marshal.PtrToStringAnsi.
 */
using System;
using System.Runtime.InteropServices;

namespace Driver_Lib
{
    public class InvokeBDRinfo
    {
        /// <summary>
        /// PtrToStructure copies fields by position in the default sequential layout, so the order
        /// and types here must match the native record exactly.
        /// </summary>
        public struct _Driver_Info
        {
            public int Table_Num;
            /// <summary>
            /// Update_Lib sorts entries by this value: 1 goes to Update.xml, 2 to APUpdate.xml and
            /// 3 to Util.xml.
            /// </summary>
            public int Driver_Status;
            public IntPtr Driver_Desp;
            public IntPtr Driver_Tip;
            public IntPtr Driver_Path;
            public IntPtr Driver_Exe_File;
            /// <summary>
            /// A bool field marshals by default as a 4-byte Win32 BOOL, not as a single byte.
            /// </summary>
            public bool Driver_Run;
            public IntPtr Driver_Ver;
            public int Table_Check_Num;
            public int Driver_Option;
            public int Run_Flag;
            public IntPtr Current_Ver;
            public int Num;
            public int Driver_Num;
            public int Driver_Item;
            public int DevID;
            public int SubID;
            public int Driver_Size;
            public IntPtr Installed_Ver;
        }

        public struct _Scan_Info
        {
            public int Driver_Counter;
            public int AP_Counter;            
            /// <summary>
            /// Start of a contiguous array of _Driver_Info, walked with a stride of
            /// Marshal.SizeOf(_Driver_Info).
            /// </summary>
            public IntPtr Driver_Table_Ptr;
            public IntPtr AP_Table_Ptr;        
        }

        [DllImport("BDR_info.dll", EntryPoint = "Set_Call_back", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string Set_Call_back(
            [MarshalAs(UnmanagedType.FunctionPtr)] LP_Fun_CallBack Fun,
            [MarshalAs(UnmanagedType.SysInt)] int Fun_str
            );

        [DllImport("BDR_info.dll", EntryPoint = "BDR_Fun", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        public static extern IntPtr BDR_Fun(
            [MarshalAs(UnmanagedType.I4)] int FunSel,
            [MarshalAs(UnmanagedType.SysInt)] IntPtr Fun_str,
            [MarshalAs(UnmanagedType.I4)] int Byte_Size
        );

        /// <summary>
        /// The marshalled function pointer does not keep the delegate alive, so native code may
        /// call it only while managed code still references it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int LP_Fun_CallBack(int V1, int V2);
    }
}
