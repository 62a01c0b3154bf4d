/*
 * Fetches shell icons for files and folders through SHGetFileInfo and turns them into WPF image
 * sources. The two getters build a flag word and ask the shell with the file-attributes flag, so
 * the path need not exist. They then clone the returned icon handle into a managed Icon and
 * destroy the shell's handle. ToImageSource copies an Icon through a GDI bitmap into a
 * BitmapSource and deletes that bitmap; User32, Shell32 and Gdi32 hold the native signatures and
 * constants these steps use.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ApCent.myUserCtrl;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows;

namespace ApCent.myUserCtrl
{
    public class IconReader
    {
        public enum IconSize
        {
            Large = 0x0,
            Small = 0x1
        }

        public enum FolderType
        {
            Open = 0x0,
            Closed = 0x1
        }

        /// <summary>
        /// Returns an icon for a given file - indicated by the name parameter.
        /// </summary>
        /// <param name="name">Pathname for file.</param>
        /// <param name="size">Large or small</param>
        /// <param name="linkOverlay">Whether to include the link icon</param>
        /// <returns>System.Drawing.Icon</returns>
        public static System.Drawing.Icon GetFileIcon(string name, IconSize size, bool linkOverlay = false)
        {
            Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();

            // With SHGFI_USEFILEATTRIBUTES the shell picks the icon from the name's extension and
            // the FILE_ATTRIBUTE_NORMAL passed below, not from a file on disk.
            uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

            // The flags are distinct single bits, so adding each one once gives the same result as
            // a bitwise OR.
            if (true == linkOverlay) flags += Shell32.SHGFI_LINKOVERLAY;

            // Check the size specified for return.
            if (IconSize.Small == size)
            {
                flags += Shell32.SHGFI_SMALLICON;
            }
            else
            {
                // SHGFI_LARGEICON is zero, so this addition leaves the flags unchanged; large is
                // the result whenever small is not asked for.
                flags += Shell32.SHGFI_LARGEICON;
            }

            // Marshal.SizeOf gives the native size of the struct, including both fixed-length
            // strings, which the call takes as cbFileInfo.
            Shell32.SHGetFileInfo(name, Shell32.FILE_ATTRIBUTE_NORMAL, ref shfi,
                (uint)Marshal.SizeOf(shfi), flags);

            // Copy (clone) the returned icon to a new object, thus allowing us
            // to clean-up properly
            Icon icon = (Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();
            // The clone owns its own handle, so destroying the shell's handle here does not affect
            // the returned Icon.
            User32.DestroyIcon(shfi.hIcon); // Cleanup
            return icon;
        }

        /// <summary>
        /// Used to access system folder icons.
        /// </summary>
        /// <param name="size">Specify large or small icons.</param>
        /// <param name="folderType">Specify open or closed FolderType.</param>
        /// <returns>System.Drawing.Icon</returns>
        public static System.Drawing.Icon GetFolderIcon(string fPath, IconSize size, FolderType folderType)
        {
            uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

            // Only Open adds SHGFI_OPENICON; Closed adds nothing and yields the normal folder
            // picture.
            if (FolderType.Open == folderType)
            {
                flags += Shell32.SHGFI_OPENICON;
            }
            if (IconSize.Small == size)
            {
                flags += Shell32.SHGFI_SMALLICON;
            }
            else
            {
                flags += Shell32.SHGFI_LARGEICON;
            }

            // Get the folder icon
            Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();

            // Passing FILE_ATTRIBUTE_DIRECTORY together with the file-attributes flag makes the
            // shell answer as for a folder, whether or not fPath exists.
            Shell32.SHGetFileInfo(fPath,
                Shell32.FILE_ATTRIBUTE_DIRECTORY,
                ref shfi,
                (uint)Marshal.SizeOf(shfi),
                flags);

            System.Drawing.Icon.FromHandle(shfi.hIcon);
            // Now clone the icon, so that it can be successfully stored in an ImageList
            Icon icon = (Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();
            User32.DestroyIcon(shfi.hIcon); // Cleanup
            return icon;
        }


        public static System.Windows.Media.ImageSource ToImageSource(Icon icon)
        {
            // GetHbitmap creates a separate GDI bitmap, so the managed Bitmap can be disposed
            // before that handle is used.
            Bitmap bmp = icon.ToBitmap();
            IntPtr handle = bmp.GetHbitmap();
            bmp.Dispose();
            System.Windows.Media.ImageSource ico = Imaging.CreateBitmapSourceFromHBitmap(
                handle,
                IntPtr.Zero,
                Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // CreateBitmapSourceFromHBitmap copies the pixels, so the GDI handle can be deleted
            // right after. If deletion fails, Win32Exception picks up the last error, which is
            // kept because of SetLastError.
            if (!Gdi32.DeleteObject(handle))
            {
                throw new Win32Exception();
            }

            return ico;
        }
    }

    public class User32
    {
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);
    }

    public class Shell32
    {
        public const uint SHGFI_ICON = 0x000000100;
        public const uint SHGFI_LINKOVERLAY = 0x000008000;
        public const uint SHGFI_LARGEICON = 0x000000000;
        public const uint SHGFI_SMALLICON = 0x000000001;
        public const uint SHGFI_OPENICON = 0x000000002;
        public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        public const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        /// <summary>
        /// Sequential layout with CharSet.Auto and the fixed lengths 260 and 80 lets the marshaller
        /// place both strings inline, as the native SHFILEINFO expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);
    }

    public class Gdi32
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
