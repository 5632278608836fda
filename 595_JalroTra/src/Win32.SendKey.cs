using System.Windows.Input;
using JalroTra.ControlLib;

namespace JalroTra
{
    public sealed partial class Win32
    {
        /// <summary>
        /// Presses and releases key, holding modifier (None for none) around it, as the user
        /// would; WinAPISenkey does the user32 work.
        /// </summary>
        public static void SendKey(ModifierKeys modifier, Key key)
        {
            WinAPISenkey.SenKey(modifier, key);
        }
    }
}
