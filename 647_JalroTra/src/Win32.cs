using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace JalroTra
{
	/// <summary>
	/// These are direct user32 imports for reading and changing window styles. A style written with
	/// SetWindowLong does not change the drawn frame until SetWindowPos is called with
	/// SWP_FRAMECHANGED. SWP_NOMOVE, SWP_NOSIZE and SWP_NOZORDER keep the window where it is. The
	/// context-help bit goes under GWL_EXSTYLE, while the minimize and maximize bits go under
	/// GWL_STYLE, so the two kinds of bits are read and written separately.
	/// </summary>
	public sealed partial class Win32
	{
		// Gets information about the specified window. The function also retrieves 
		// the 32-bit (DWORD) value at the specified offset into the extra window memory.
		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		public static extern uint GetWindowLong(System.IntPtr hwnd, int index);

		// Changes an attribute of the specified window. The function also sets a 32-bit (long) 
		// value at the specified offset into the extra window memory. 
		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		public static extern int SetWindowLong(System.IntPtr hwnd, int index, uint newStyle);

		// Changes the size, position and Z order of the specified window.
		[DllImport("user32.dll", EntryPoint = "SetWindowPos")]
		public static extern bool SetWindowPos(IntPtr hwnd,
			  IntPtr hwndInsertAfter, int x, int y, int width,
			  int height, uint flags);

		// Extended window style: includes a question mark in the title bar. When the user clicks 
		// the question mark, the cursor changes to a question mark with a pointer. If the user then clicks 
		// a child window, the child receives a WM_HELP message. The child window should pass the 
		// message to the parent window procedure, which should call the WinHelp function using 
		// the HELP_WM_HELP command. The Help application displays a pop-up window that typically 
		// contains help for the child window. 
		// WS_EX_CONTEXTHELP cannot be used with the WS_MAXIMIZEBOX or WS_MINIMIZEBOX styles.
		public const uint WS_EX_CONTEXTHELP = 0x00000400;

		// A window that has a minimize button.
		public const uint WS_MINIMIZEBOX = 0x00020000;

		// A window that has a maximize button.
		public const uint WS_MAXIMIZEBOX = 0x00010000;

		// Retrieves the current window style.
		public const int GWL_STYLE = (-16);

		// Retrieves the extended window styles.
		public const int GWL_EXSTYLE = (-20);

		// Use current size.
		public const int SWP_NOSIZE = 0x0001;

		// Use current position
		public const int SWP_NOMOVE = 0x0002;

		// Use current Z Order.
		public const int SWP_NOZORDER = 0x0004;

		// Forces a WM_NCCALCSIZE message to be sent to the window, even if 
		// the window's size is not being changed.
		public const int SWP_FRAMECHANGED = 0x0020;

		// A window receives this message when the user chooses a command from 
		// the window menu or clicks a button in the title bar.
		public const int WM_SYSCOMMAND = 0x0112;

		// Message when context help is clicked.
		public const int SC_CONTEXTHELP = 0xF180;
	}
}
