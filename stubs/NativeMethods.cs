// Stand-in for the Windows API host (user32, gdi32, kernel32), which does not exist under Mono on Linux.
// It gives the grid's calls the answers of a host with no update regions, no mailslots and no files to open:
// GetKeyState reads Control.ModifierKeys; the region and update-rectangle calls report no region, so their
// callers paint the whole clip; the window class reports itself registered; CreateFile and CreateMailslot
// return an invalid handle, so the licence code takes its not-open path.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Cysavan.Net.Internal
{
	internal static class SafeNativeMethods
	{
		private const int VK_SHIFT = 0x10;
		private const int VK_CONTROL = 0x11;
		private const int VK_MENU = 0x12;
		private const int NULLREGION = 1;

		[StructLayout(LayoutKind.Sequential)]
		internal struct NativeRect
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct RegionDataHeader
		{
			public int dwSize;
			public int iType;
			public int nCount;
			public int nRgnSize;
			public NativeRect rcBound;
		}

		/// <summary>
		/// A region's header and its rectangles, four ints (left, top, right, bottom) each.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct RegionData
		{
			private const int BufferLength = 4 * 256;

			public RegionDataHeader rdh;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = BufferLength)]
			public int[] Buffer;

			public static int GetSize()
			{
				return Marshal.SizeOf(typeof(RegionDataHeader)) + BufferLength * sizeof(int);
			}
		}

		/// <summary>
		/// The state of the Shift, Ctrl and Alt keys: the high bit (a negative value) while the key is down.
		/// </summary>
		public static int GetKeyState(int virtualKey)
		{
			Keys modifiers = Control.ModifierKeys;
			bool down = (virtualKey == VK_SHIFT && (modifiers & Keys.Shift) != 0) ||
				(virtualKey == VK_CONTROL && (modifiers & Keys.Control) != 0) ||
				(virtualKey == VK_MENU && (modifiers & Keys.Alt) != 0);
			return down ? short.MinValue : 0;
		}

		/// <summary>
		/// No GDI region can be made: returns a null handle.
		/// </summary>
		public static IntPtr CreateRectRgn(int left, int top, int right, int bottom)
		{
			return IntPtr.Zero;
		}

		public static bool DeleteObject(IntPtr handle)
		{
			return false;
		}

		/// <summary>
		/// Reports a null region (NULLREGION).
		/// </summary>
		public static int GetUpdateRgn(IntPtr hWnd, IntPtr rgn, int erase)
		{
			return NULLREGION;
		}

		/// <summary>
		/// A region with no data: returns 0, the size or result of a failed call.
		/// </summary>
		public static int GetRegionData(IntPtr rgn, int count, int data)
		{
			return 0;
		}

		public static int GetRegionData(IntPtr rgn, int count, ref RegionData data)
		{
			data.rdh.nCount = 0;
			return 0;
		}

		/// <summary>
		/// Reports no update rectangle: returns 0 with an empty rectangle.
		/// </summary>
		public static int GetUpdateRect(IntPtr hWnd, ref NativeRect rect, int erase)
		{
			rect = new NativeRect();
			return 0;
		}
	}

	internal static class NativeUnsafeMethods
	{
		private static readonly IntPtr InvalidHandle = new IntPtr(-1);

		internal delegate IntPtr WindowProcedure(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		internal struct WindowClassEx
		{
			public int cbSize;
			public int style;
			public WindowProcedure lpfnWndProc;
			public int cbClsExtra;
			public int cbWndExtra;
			public IntPtr hInstance;
			public IntPtr hIcon;
			public IntPtr hCursor;
			public IntPtr hbrBackground;
			public string lpszMenuName;
			public string lpszClassName;
			public IntPtr hIconSm;
		}

		/// <summary>
		/// Every window class counts as registered.
		/// </summary>
		public static bool GetClassInfoEx(IntPtr instance, string className, ref WindowClassEx windowClass)
		{
			return true;
		}

		/// <summary>
		/// Registers nothing: returns 0, the atom of a failed call.
		/// </summary>
		public static ushort RegisterClassEx(ref WindowClassEx windowClass)
		{
			return 0;
		}

		/// <summary>
		/// No message is handled: returns 0.
		/// </summary>
		public static IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			return IntPtr.Zero;
		}

		/// <summary>
		/// No file or mailslot can be opened: returns an invalid handle.
		/// </summary>
		public static IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
			uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile)
		{
			return InvalidHandle;
		}

		/// <summary>
		/// No mailslot can be made: returns an invalid handle.
		/// </summary>
		public static IntPtr CreateMailslot(string name, uint maxMessageSize, uint readTimeout, IntPtr securityAttributes)
		{
			return InvalidHandle;
		}

		public static bool GetMailslotInfo(IntPtr mailslot, IntPtr maxMessageSize, out uint nextSize, IntPtr messageCount, IntPtr readTimeout)
		{
			nextSize = 0;
			return false;
		}

		public static bool ReadFile(IntPtr file, byte[] buffer, uint numberOfBytesToRead, out uint numberOfBytesRead, IntPtr overlapped)
		{
			numberOfBytesRead = 0;
			return false;
		}

		public static bool WriteFile(IntPtr file, byte[] buffer, int numberOfBytesToWrite, out int numberOfBytesWritten, ref NativeOverlapped overlapped)
		{
			numberOfBytesWritten = 0;
			return false;
		}

		public static bool CloseHandle(IntPtr handle)
		{
			return false;
		}
	}
}
