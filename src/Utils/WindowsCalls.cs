using System;
using System.Runtime.InteropServices;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    /// <summary>
    /// Wrapper class for windows user32 and kernel32 calls
    /// </summary>
    internal static class WindowsCalls
    {
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        //Call to hide the console window
        internal static void HideWindow()
        {
            // The handle is zero when the process has no console.
            var handle = GetConsoleWindow();
            ShowWindow(handle, SW_HIDE);
        }
    }
}
