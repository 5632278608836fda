using System.Runtime.InteropServices;//API



using System.Windows.Input;
namespace LorlaNor
{
    public class WinAPISenkey
    {
        [DllImport("user32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void keybd_event(byte bVk, byte bScan, long dwFlags, long dwExtraInfo);

        public const byte VK_LWIN = 0x5B;//Cua so


        public const byte KEYEVENTF_KEYUP = 0x2;


        //Nhan phim lai Shortcut trong windown
        public const byte VK_APPS = 0x5D;//Phim Apps trong windows(Menu chuot phai)

        public static void SenKey(ModifierKeys keyModify,Key key)
        {

            // Virtual-key codes: 0x12 is Alt, 0x11 is Control and 0x10 is Shift. Alt is also used
            // for any other combination, but it is pressed only when the modifier is not None.
            byte modifier = 0x12;//Alt
            byte keyCode = 0x0;
            switch (keyModify)
            { 
                case ModifierKeys.Alt:
                    modifier = 0x12;
                    break;
                case ModifierKeys.Control:
                    modifier = 0x11;
                    break;
                case ModifierKeys.Shift:
                    modifier = 0x10;
                    break;
                case ModifierKeys.Windows:
                    modifier = VK_LWIN;
                    break;
                default:
                    break;
            }
            // Converts the WPF Key to a Win32 virtual-key code so it can be passed to keybd_event.
            keyCode = (byte)KeyInterop.VirtualKeyFromKey(key);


            // Presses in the order modifier then key, and releases the modifier before the key.
            // Target windows usually see the combination on the key-down.
            if (keyModify != System.Windows.Input.ModifierKeys.None)
            {
                keybd_event(modifier, 0, 0, 0);//Nhấn phím bổ trợ
            }
            keybd_event(keyCode, 0, 0, 0);//Nhấn phím

            if (keyModify != System.Windows.Input.ModifierKeys.None)
            {
                keybd_event(modifier, 0, KEYEVENTF_KEYUP, 0);//Nhả phím bổ trợ

            }
            keybd_event(keyCode, 0, KEYEVENTF_KEYUP, 0);//Nhả phím
        }


    }
}
