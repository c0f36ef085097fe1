/*
 * Imports Win32 SendMessage from user32.dll to send messages to window handles.
 */
using System;
using System.Runtime.InteropServices;

namespace Canvas2D {
  public static class WinAPI {
    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    public static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

    /// <summary>
    /// Passing false as wParam suspends the window's redrawing, and passing true resumes it.
    /// </summary>
    public const int WM_SETREDRAW = 11;
  }
}
