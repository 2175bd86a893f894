/*
 * Declares the user32 and gdi32 functions, constants and struct needed to draw a per-pixel-alpha
 * layered window. In the usual Win32 sequence, a screen DC comes from GetDC and a memory DC from
 * CreateCompatibleDC. A bitmap is selected into the memory DC and UpdateLayeredWindow blends it
 * onto the window. Then the old object is reselected, and the DCs and bitmap are released or
 * deleted.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace MelnoNo.DesktopViewer.UI.General
{
	internal class API
	{
		/// <summary>
		/// The only blend operation UpdateLayeredWindow accepts; it goes in BlendOp.
		/// </summary>
		public const byte AC_SRC_OVER = 0;
		/// <summary>
		/// Set in AlphaFormat when the source bitmap carries its own per-pixel alpha, which must be
		/// premultiplied.
		/// </summary>
		public const byte AC_SRC_ALPHA = 1;
		/// <summary>
		/// Passed as dwFlags so pblend is used for blending; crKey is then ignored.
		/// </summary>
		public const int ULW_ALPHA = 2;

		[DllImport("user32.dll", EntryPoint = "UpdateLayeredWindow", ExactSpelling = true, SetLastError = true)]
		public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pprSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags);

		[DllImport("user32.dll", EntryPoint = "GetDC", ExactSpelling = true, SetLastError = true)]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC", ExactSpelling = true, SetLastError = true)]
		public static extern IntPtr CreateCompatibleDC(IntPtr hDc);

		/// <summary>
		/// Pairs with GetDC; DCs from CreateCompatibleDC are freed with DeleteDC instead.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "ReleaseDC", ExactSpelling = true)]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);

		[DllImport("gdi32.dll", EntryPoint = "DeleteDC", ExactSpelling = true, SetLastError = true)]
		public static extern bool DeleteDC(IntPtr hdc);

		[DllImport("gdi32.dll", EntryPoint = "SelectObject", ExactSpelling = true)]
		public static extern IntPtr SelectObject(IntPtr hDc, IntPtr hObject);

		[DllImport("gdi32.dll", EntryPoint = "DeleteObject", ExactSpelling = true, SetLastError = true)]
		public static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Pack = 1 keeps the four bytes contiguous, matching the native 4-byte BLENDFUNCTION
		/// layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct BLENDFUNCTION
		{
			public byte BlendOp;
			public byte BlendFlags;
			/// <summary>
			/// 255 leaves per-pixel alpha as is; lower values fade the whole window uniformly.
			/// </summary>
			public byte SourceConstantAlpha;
			public byte AlphaFormat;
		}
	}
}
