/*
 * Static helpers that capture screen pixels with GDI and GDI+, crop them and hand them to WPF,
 * along with ARGB color packing and DPI-based scaling. Get_Desktop_Bitmap and Get_Window_Bitmap
 * produce System.Drawing bitmaps sized from a window's client area. Get_Mask_Bg_Bitmap cuts a
 * rectangle out of such a bitmap, and Bitmap_to_imagesource turns a bitmap into a WPF
 * BitmapSource. Get_DIP reads a DPI value, which Get_Copy_Size and Get_Copy_Point map to a scale
 * factor for sizes and points. The class holds no state, so the methods can be called in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace UIEffect
{
    /// <summary>
    /// Every member is static and no fields are kept, so each call works only from its arguments
    /// and live window handles.
    /// </summary>
    public class UI_Gdi
    {
        /// <summary>
        /// 傳回描述指定視窗的目前目標角落的座標
        /// </summary>
        /// <param name="hWnd">視窗控制代碼。</param>
        /// <param name="lpRect">指向RECT結構體的列舉，這裡將傳回目前目標的左上角與右下角座標</param>
        /// <returns>
        /// 如果函式成功的話，傳回值為不是零；如果函式失敗，傳回值為零
        /// </returns>
        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// 將指定視窗的 Device Context (DC) 複製到指定裝置的 Device Context (DC) 中
        /// </summary>
        /// <param name="hWnd">要被複製的「視窗控制代碼」</param>
        /// <param name="hdcBlt">目標裝置的「Device Context (DC)」控制代碼</param>
        /// <param name="nFlags">複製選項，請輸入「1」</param>
        /// <returns>
        /// 如果函式成功的話，傳回值為不是零；如果函式失敗，傳回值為零
        /// </returns>
        [DllImport("user32.dll", EntryPoint = "PrintWindow")]
        private static extern bool PrintWindow(IntPtr hWnd, IntPtr hdcBlt, int nFlags);

        /// <summary>
        /// Frees a GDI object handle; Bitmap_to_imagesource uses it to release the HBITMAP that
        /// GetHbitmap allocates.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObject(IntPtr hObject);


        /// <summary>
        /// 保存一個矩形的左上角和右下角的座標
        /// </summary>
        public struct RECT
        {
            /// <summary>
            /// The field order must stay Left, Top, Right, Bottom, because the struct is marshaled
            /// by layout into the Win32 RECT that GetWindowRect and GetClientRect fill. For a
            /// client rect, Left and Top are 0, so Right and Bottom are the width and height.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Builds a new seven-element array on every read, in the order red, orange, yellow, green,
        /// blue, indigo, violet. For example, index 0 is 0xFFFF0000 and index 1 is 0xFFFFA500.
        /// </summary>
        public static uint[] m_Color_int
        {
            get
            {
                List<uint> Colorlist = new List<uint>();
                Colorlist.Add(mColor_To_Int(System.Windows.Media.Colors.Red));
                Colorlist.Add(mColor_To_Int(System.Windows.Media.Colors.Orange));
                Colorlist.Add(mColor_To_Int(System.Windows.Media.Colors.Yellow));
                Colorlist.Add(mColor_To_Int(System.Windows.Media.Colors.Green));
                Colorlist.Add(mColor_To_Int(System.Windows.Media.Colors.Blue));
                Colorlist.Add(mColor_To_Int(System.Windows.Media.Colors.Indigo));
                Colorlist.Add(mColor_To_Int(System.Windows.Media.Colors.Violet));
                return Colorlist.ToArray();
            }
        }



        /// <summary>
        /// 將uint色碼轉換為System.Windows.Media.Color
        /// </summary>
        /// <param name="Argb"></param>
        /// <returns></returns>
        public static System.Windows.Media.Color Int_To_mColor(uint Argb)
        {
            // On a little-endian machine, byte 0 is the lowest byte, so 0xFF102030 splits into
            // B=0x30, G=0x20, R=0x10 and A=0xFF, which the next line reorders into FromArgb.
            byte[] Byte = BitConverter.GetBytes(Argb); /* Int to Byte */
            return System.Windows.Media.Color.FromArgb(Byte[3], Byte[2], Byte[1], Byte[0]);
        }
        /// <summary>
        /// 將System.Windows.Media.Color轉換為uint色碼
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static uint mColor_To_Int(System.Windows.Media.Color color)
        {
            // Packs the channels as 0xAARRGGBB, the inverse of Int_To_mColor; opaque red
            // (255,255,0,0) becomes 0xFFFF0000.
            return (((uint)color.A) << 24) | (((uint)color.R) << 16) | (((uint)color.G) << 8) | (color.B);
        }


        /// <summary>
        /// 將uint色碼轉換為System.Drawing.Color
        /// </summary>
        /// <param name="Argb"></param>
        /// <returns></returns>
        public static System.Drawing.Color Int_To_Color(uint Argb)
        {
            // Same byte split as Int_To_mColor, but it builds a System.Drawing.Color instead of a
            // WPF color.
            byte[] Byte = BitConverter.GetBytes(Argb); /* Int to Byte */
            return Color.FromArgb(Byte[3], Byte[2], Byte[1], Byte[0]);
        }
        /// <summary>
        /// 將System.Drawing.Color轉換為uint
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static uint Color_To_Int(System.Drawing.Color color)
        {
            return (((uint)color.A) << 24) | (((uint)color.R) << 16) | (((uint)color.G) << 8) | (color.B);
        }




        /// <summary>
        /// 回傳桌面的Bitmap
        /// </summary>
        /// <returns></returns>
        public static System.Drawing.Bitmap Get_Desktop_Bitmap()
        {
            /* 1.取得桌面視窗的控制代碼 */
            IntPtr DesktopPtr = FindWindowEx(GetDesktopWindow(), IntPtr.Zero, "Progman", "Program Manager");

            /* 2.取得桌面的大小 */
            RECT rect = new RECT();
            // Right and Bottom of the client rect are used as the bitmap size; if the call fails,
            // the rect stays zeroed and new Bitmap(0, 0) throws.
            GetClientRect(DesktopPtr, out rect);

            /* 3.建立全螢幕Bitmap (小畫家) */
            System.Drawing.Bitmap BackGroundBMP = new Bitmap(rect.Right, rect.Bottom);

            /* 4.取得小畫家的畫布 */
            System.Drawing.Graphics BrushGPH = System.Drawing.Graphics.FromImage(BackGroundBMP);
            // Copies the visible screen pixels from screen origin (0,0), whatever window is on top
            // there, into the bitmap at (0,0), for the Progman client size.
            BrushGPH.CopyFromScreen(0, 0, 0, 0, new System.Drawing.Size(rect.Right, rect.Bottom));
            BrushGPH.Dispose();

            // The caller owns the returned bitmap and must dispose it.
            return BackGroundBMP;
        }


        /// <summary>
        /// 取得並傳出視窗的Bitmap
        /// </summary>
        /// <param name="hwnd">要拍照的視窗</param>
        /// <returns></returns>
        public static System.Drawing.Bitmap Get_Window_Bitmap(IntPtr hwnd)
        {
            var rect = new RECT();
            // The client area's Right and Bottom give the bitmap size, matching PrintWindow flag 1
            // (PW_CLIENTONLY), which renders only the client area.
            GetClientRect(hwnd, out rect);
            Bitmap bmp = new Bitmap(rect.Right, rect.Bottom);

            Graphics bmpG = Graphics.FromImage(bmp);
            // PrintWindow needs a GDI device context, so one is borrowed from the GDI+ Graphics.
            // It must be released before the Graphics is disposed or used again.
            IntPtr hdc = bmpG.GetHdc();

            PrintWindow(hwnd, hdc, 1);
            bmpG.ReleaseHdc(hdc);
            bmpG.Dispose();

            return bmp;
        }
        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
        private static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll", EntryPoint = "FindWindowEx", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string lclassName, string windowTitle);
        [DllImport("user32.dll", EntryPoint = "GetClientRect")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);


        /// <summary>
        /// 回傳用於遮罩背景的Bitmap
        /// </summary>
        /// <param name="Window_BMP"></param>
        /// <param name="Source_Rectangle"></param>
        /// <param name="Dest_Rectangle"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap Get_Mask_Bg_Bitmap(System.Drawing.Bitmap Window_BMP, System.Drawing.Rectangle Source_Rectangle, System.Drawing.Rectangle Dest_Rectangle)
        {
            /* 2.最終的截圖result，開創一張新畫布，大小為與遮罩大小一致 */
            Bitmap result = new Bitmap(Dest_Rectangle.Width, Dest_Rectangle.Height);

            /* 3.使用GraphicsUnit物件創畫布，從大圖中擷取部分copy到小畫布上，完成遮罩截圖 */
            Graphics canvas = Graphics.FromImage(result);
            // Draws only the Source_Rectangle part of Window_BMP at the top-left of the result,
            // and anything past the result's size is clipped. For example, Source (100, 50, 200,
            // 80) with a 200x80 Dest copies that region exactly.
            canvas.DrawImage(Window_BMP, 0, 0, Source_Rectangle, GraphicsUnit.Pixel);
            canvas.Dispose();

            return result;
        }


        /// <summary>
        /// 傳出可以由WPF Binding的Iamge Source
        /// </summary>
        /// <param name="Source_BMP"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapSource Bitmap_to_imagesource(System.Drawing.Bitmap Source_BMP, int UI_width, int UI_height)
        {
            /* 轉碼過程:Bitmap to HBitmap HBitmap to BitmapSource */
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                // GetHbitmap allocates a separate GDI bitmap, which the finally block frees with
                // DeleteObject.
                hBitmap = Source_BMP.GetHbitmap();

                // The zero palette handle and a rectangle covering the whole source give a
                // full-size BitmapSource with no palette.
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
               hBitmap, new IntPtr(), new System.Windows.Int32Rect(0, 0, Source_BMP.Width, Source_BMP.Height), System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception)
            {
                // Any conversion failure comes back as null, so callers must check for null before
                // binding.
                return null;
            }
            finally
            {
                // The finally block runs after the BitmapSource is built, on both the success and
                // the failure path, so the HBITMAP is freed either way.
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteObject(hBitmap);
                }
            }
        }

        /// <summary>
        /// 傳回Windows縮放選項
        /// </summary>
        /// <returns></returns>
        public static int Get_DIP()
        {
            // 1.取得桌面句柄
            IntPtr desktopHwnd = FindWindowEx(GetDesktopWindow(), IntPtr.Zero, "Progman", "Program Manager");

            // 2.抓桌面
            Graphics graphics = Graphics.FromHwnd(desktopHwnd);

            // 3.使用繪圖解析度判斷
            int DIP = (int)graphics.DpiX;

            // 4.釋放繪圖物件
            graphics.Dispose();

            // DpiX is truncated to an int, giving values such as 96 or 144, which are keys in the
            // Get_Copy_Size and Get_Copy_Point tables.
            return DIP;
        }

        /// <summary>
        /// Same DPI read as the parameterless overload, but for the given window instead of the
        /// Progman desktop window.
        /// </summary>
        public static int Get_DIP(IntPtr hwnd)
        {
            // 2.抓視窗
            Graphics graphics = Graphics.FromHwnd(hwnd);

            // 3.使用繪圖解析度判斷
            int DIP = (int)graphics.DpiX;

            // 4.釋放繪圖物件
            graphics.Dispose();

            return DIP;
        }

        public static System.Drawing.Size Get_Copy_Size(System.Drawing.Size Org_Size, int DIP)
        {
            float Size_Width = Org_Size.Width;
            float Size_Height = Org_Size.Height;

            float Scale = 1;

            // Only 96, 120, 144, 192 and 240 are mapped. Any other DPI, such as 168, keeps Scale
            // at 1 and returns the size unchanged. For example, 800x600 at 144 gives 1200x900.
            switch (DIP)
            {
                case 96:
                    Scale = 1;
                    break;
                case 120:
                    Scale = 1.25f;
                    break;
                case 144:
                    Scale = 1.5f;
                    break;
                case 192:
                    Scale = 2;
                    break;
                case 240:
                    Scale = 2.5f;
                    break;

            }
            Size_Width = Size_Width * Scale;
            Size_Height = Size_Height * Scale;

            // The cast truncates toward zero, so fractional results such as 33 * 1.25 = 41.25
            // become 41.
            return new System.Drawing.Size((int)Size_Width, (int)Size_Height);

        }

        public static System.Drawing.Point Get_Copy_Point(System.Windows.Point Org_Point, int DIP)
        {
            float Point_X = (float)Org_Point.X;
            float Point_Y = (float)Org_Point.Y;

            float Scale = 1;

            // Unlisted DPI values fall through with Scale 1, leaving the point unchanged.
            switch (DIP)
            {
                case 96:
                    Scale = 1;
                    break;
                case 120:
                    // This uses the same table as Get_Copy_Size, so a size and a point scaled with
                    // one DPI stay consistent. For example, (10, 20) at 120 DPI gives (12, 25).
                    Scale = 1.25f;
                    break;
                case 144:
                    Scale = 1.5f;
                    break;
                case 192:
                    Scale = 2;
                    break;
                case 240:
                    Scale = 2.5f;
                    break;

            }
            Point_X = Point_X * Scale;
            Point_Y = Point_Y * Scale;

            // The casts truncate toward zero, so negative coordinates round up. For example, -3 at
            // 120 DPI gives -3.75, which becomes -3.
            return new System.Drawing.Point((int)Point_X, (int)Point_Y);

        }
    }
}
