/*
 * P/Invoke bindings to user32 for setting and reading the active window; SetLastError lets callers
 * read the Win32 error code afterward.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.Inventor.UiaIDE
{
	internal static class WIN32API
	{
		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr GetActiveWindow();
	}
}
