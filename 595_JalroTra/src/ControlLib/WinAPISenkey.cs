/*
 * Simulates a key press, optionally with one modifier, through the Win32 keybd_event function. The
 * order is modifier down, key down, modifier up, key up. The WPF Key is turned into a virtual-key
 * code with KeyInterop.
 */
using System.Runtime.InteropServices;
using System;
using System.Windows.Input;
using System.Windows;

namespace JalroTra.ControlLib
{
    public class WinAPISenkey
    {
        [DllImport("user32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);
        const byte VK_LWIN = 0x5B;     // Left-hand Windows logo key 
        const byte KEYEVENTF_KEYUP = 0x2;
        const byte VK_APPS = 0x5D;      // Context Menu key

        public static void SenKey(ModifierKeys keyModify, Key key)
        {
            // 18, 17 and 16 are the codes the switch pairs with Alt, Control and Shift. With
            // ModifierKeys.None the value stays 18, but no modifier event is sent.
            byte keyModifyByte = 18;
            switch (keyModify)
            {
                case ModifierKeys.Alt:
                    keyModifyByte = 18;
                    break;
                case ModifierKeys.Control:
                    keyModifyByte = 17;
                    break;
                case ModifierKeys.Shift:
                    keyModifyByte = 16;
                    break;
                case ModifierKeys.Windows:
                    keyModifyByte = VK_LWIN;
                    break;
                default:
                    break;
            }
            byte keyByte = (byte)KeyInterop.VirtualKeyFromKey(key);
            //Nhấn phím
            if (keyModify != ModifierKeys.None)
                keybd_event(keyModifyByte, 0, 0, UIntPtr.Zero);
            // keybd_event feeds the system input stream, so the keys reach whichever window has
            // input focus.
            keybd_event(keyByte, 0, 0, UIntPtr.Zero);
            //nhả phím
            if (keyModify != ModifierKeys.None)
                keybd_event(keyModifyByte, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            keybd_event(keyByte, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);


        }
    }
}
