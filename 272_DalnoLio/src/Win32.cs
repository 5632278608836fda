using System;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace DalnoLio
{
    /// <summary>
    /// Windows calls used by DalnoLio and its modules: the taskbar identity of the process and a
    /// synthesized key press (for example Tab, to move focus on as the user would).
    /// </summary>
    public sealed class Win32
    {
        private Win32() { }

        [DllImport("shell32.dll", SetLastError = true)]
        private static extern int SetCurrentProcessExplicitAppUserModelIDNative([MarshalAs(UnmanagedType.LPWStr)] string appId);

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        private const uint KEYEVENTF_KEYUP = 0x0002;

        /// <summary>
        /// Gives the process its own taskbar group. Failures (older Windows) are ignored.
        /// </summary>
        public static void SetCurrentProcessExplicitAppUserModelID(string appId)
        {
            try { SetCurrentProcessExplicitAppUserModelIDNative(appId); }
            catch (Exception) { }
        }

        /// <summary>
        /// Presses the modifier keys, then the key, and releases them in reverse order.
        /// </summary>
        public static void SendKey(ModifierKeys modifiers, Key key)
        {
            byte[] mods = GetModifierKeys(modifiers);
            foreach (byte m in mods) keybd_event(m, 0, 0, UIntPtr.Zero);
            byte vk = (byte)KeyInterop.VirtualKeyFromKey(key);
            keybd_event(vk, 0, 0, UIntPtr.Zero);
            keybd_event(vk, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            for (int i = mods.Length - 1; i >= 0; i--) keybd_event(mods[i], 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }

        private static byte[] GetModifierKeys(ModifierKeys modifiers)
        {
            var list = new System.Collections.Generic.List<byte>();
            if ((modifiers & ModifierKeys.Control) != 0) list.Add((byte)KeyInterop.VirtualKeyFromKey(Key.LeftCtrl));
            if ((modifiers & ModifierKeys.Shift) != 0) list.Add((byte)KeyInterop.VirtualKeyFromKey(Key.LeftShift));
            if ((modifiers & ModifierKeys.Alt) != 0) list.Add((byte)KeyInterop.VirtualKeyFromKey(Key.LeftAlt));
            if ((modifiers & ModifierKeys.Windows) != 0) list.Add((byte)KeyInterop.VirtualKeyFromKey(Key.LWin));
            return list.ToArray();
        }
    }
}
