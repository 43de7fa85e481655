/*
 * Declares user32 entry points for building and destroying icons, sending and posting window
 * messages, simulating keyboard and mouse input, moving and reading the cursor, and reading key
 * state and translating keys to characters.
 */
namespace Torralia.Unmanaged
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Torralia.Unmanaged.Structures;

    internal static class User32
    {
        [DllImport("user32")]
        internal static extern IntPtr CreateIconIndirect(ref ICONINFO piconInfo);

        [DllImport("user32")]
        internal static extern int DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// SendMessage blocks until the target window has handled the message and returns the
        /// window's result; PostMessage only queues the message, and its nonzero return means it
        /// was queued.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto)]
        internal static extern int SendMessage(IntPtr handle, int msg, int wParam, IntPtr lParam);

        [DllImport("user32", CharSet = CharSet.Auto)]
        internal static extern int PostMessage(IntPtr handle, int msg, int wParam, IntPtr lParam);

        [DllImport("user32")]
        internal static extern void keybd_event(byte bVk, byte bScan, int dwFlags, IntPtr dwExtraInfo);

        [DllImport("user32")]
        internal static extern void mouse_event(
            int dwFlags,
            int dx,
            int dy,
            int dwData,
            IntPtr dwExtraInfo);

        [DllImport("user32")]
        internal static extern bool SetCursorPos(int x, int y);

        [DllImport("user32")]
        internal static extern bool GetCursorPos(
            out POINT lpPoint);

        /// <summary>
        /// The high bit of the result is set while the key is down; for toggle keys such as Caps
        /// Lock, the low bit holds the toggle state.
        /// </summary>
        [DllImport("user32")]
        internal static extern ushort GetKeyState(Keys nVirtKey);

        [DllImport("user32")]
        internal static extern ushort GetAsyncKeyState(Keys vKey);

        [DllImport("user32")]
        internal static extern int ToAscii(
            int uVirtKey,
            int uScanCode,
            byte[] lpbKeyState,
            byte[] lpwTransKey,
            int fuState);

        [DllImport("user32")]
        internal static extern int GetKeyboardState(byte[] pbKeyState);
    }
}
