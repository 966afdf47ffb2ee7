/*
 * Cancels the active Revit command from code by posting Escape key-down messages to the main Revit
 * window. It returns without posting anything when no window handle is available.
 */
using System;
using Autodesk.Windows;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Tools.Busway
{
    public static class RevitKeyboard
    {
        [DllImport("User32.dll")]
        static extern int PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        private const uint WM_KEYDOWN = 0x0100;

        public static void SendEscToRevit()
        {
            IntPtr handleToRevit = ComponentManager.ApplicationWindow;
            if (handleToRevit == IntPtr.Zero)
                return;
            // 27 is the Windows virtual-key code for Escape. PostMessage queues the message and
            // returns without waiting, and the key-down is posted twice in a row.
            PostMessage(handleToRevit, WM_KEYDOWN, (IntPtr)27, IntPtr.Zero);
            PostMessage(handleToRevit, WM_KEYDOWN, (IntPtr)27, IntPtr.Zero);
        }
    }
}
