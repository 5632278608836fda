/*
 * Simulates one key press, optionally with a single modifier, through the user32 keybd_event call:
 * the modifier goes down, then the key, and the modifier comes up before the key.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace AttachDatabase
{
    public class WinAPISenkey
    {
        private const byte VK_LWIN = 0x5B; // Left Windows key
        private const byte KEYEVENTF_KEYUP = 0x2; // Key up
        private const byte VK_APPS = 0x5D;
        [DllImport("user32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern void keybd_event(
            byte bVk,
            byte bScan,
            uint dwFlags,
            UIntPtr dwExtraInfo
        );

        public static void SenKey(ModifierKeys keyModify, Key key)
        {
            // Alt is the fallback, so a combined value such as Control plus Shift matches no case
            // and still presses Alt.
            byte keyModifyValue = 18; // ALT

            switch (keyModify)
            {
                case ModifierKeys.Alt:
                    keyModifyValue = 18;
                    break;
                case ModifierKeys.Control:
                    keyModifyValue = 17;
                    break;
                case ModifierKeys.Shift:
                    keyModifyValue = 16;
                    break;
                case ModifierKeys.Windows:
                    keyModifyValue = VK_LWIN;
                    break;

                default:
                    break;
            }

            // The WPF Key is mapped to its Win32 virtual-key code and cast to a byte.
            byte keyValue = (byte)KeyInterop.VirtualKeyFromKey(key);

            if (keyModify != ModifierKeys.None)
                keybd_event(keyModifyValue, 0, 0, UIntPtr.Zero);

            keybd_event(keyValue, 0, 0, UIntPtr.Zero);

            if (keyModify != ModifierKeys.None)
                keybd_event(keyModifyValue, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);

            keybd_event(keyValue, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }
    }
}
