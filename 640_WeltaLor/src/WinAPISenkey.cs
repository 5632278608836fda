/*
 * A single static method that takes a modifier set and a key and returns null without sending
 * anything.
 */
using System.Windows.Input;

namespace WeltaLor ////SmLib
{
    #region ----- WINAPISENKEY -----
    public class WinAPISenkey
    {
        static public object SenKey(ModifierKeys keyModify, Key key) 
        { 
            return null; 
        } 
    }
    #endregion---------------------------
}
