using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    /// <summary>
    /// user32 calls used to tell a running AmiBroker that new data has arrived.
    /// </summary>
    internal static class NativeMethod
    {
        [DllImport("user32.dll")]
        internal static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    }
}
