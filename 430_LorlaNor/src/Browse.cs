/*
 * Keeps one waiting window per id in a static dictionary and drives it through Post, where the
 * state number picks the action: 1 creates, shows and stores a new window; 2 hides the stored
 * window; 3 shows the stored window, or creates and registers one if none is stored. Every call
 * does nothing while StartupBase.IsDoWaiting is false. Show and Close are shortcuts for states 1
 * and 2 under StartupBase.Menu_Id, so Close finds a window only after Show has stored one for that
 * id.
 */
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Linq;
using JalroTra;
using LorlaNor.SM.FormBrowse;

namespace LorlaNor
{
    public class Browse
    {
        #region ------- WaitCursor ----------

        public class Wait
        {
            #region ------ REGION DECLARATION ------

            /// <summary>
            /// Shared by all callers for the life of the process; entries are only added or
            /// replaced, never removed.
            /// </summary>
            private static Dictionary<string, FrmWaiting> list = new Dictionary<string, FrmWaiting>();
            
            #endregion
           
            private static void Register(string id, FrmWaiting frm)
            {
                // A repeated id is ignored, so the first window stored for it stays; without this
                // check Dictionary.Add would throw on the duplicate key.
                if (list.Any(x => x.Key == id)) return;
                list.Add(id, frm);
            }

            /// <summary>
            /// A state other than 1, 2 or 3 falls through the switch with no effect.
            /// </summary>
            public static void Post(string id, int state)
            {
                FrmWaiting frm = null;
                if (!StartupBase.IsDoWaiting) return;
                switch (state)
                {
                    case 1:                       
                        frm = new FrmWaiting(6.0);
                        frm.Topmost = false;                                               
                        frm.ShowAndRun();
                        
                        // The indexer replaces any window already stored under this id instead of
                        // throwing, so the older window drops out of the dictionary.
                        list[id] = frm;
                        break;
                    case 2:
                        var oldfrm = list.FirstOrDefault(x => x.Key == id);
                        // FirstOrDefault returns a default pair with a null key when nothing
                        // matches, so a key that differs from id means no window was stored.
                        if (oldfrm.Key != id) return;
                        frm = oldfrm.Value;
                        frm.Hide();
                        break;
                    case 3:
                        var oldfrm2 = list.FirstOrDefault(x => x.Key == id);
                        if (oldfrm2.Key == id) frm = oldfrm2.Value;
                        else
                        {
                            frm = new FrmWaiting(6.0);
                            frm.Topmost = false;
                            Register(id, frm);
                        }
                        frm.ShowAndRun();                      
                        break;
                }
            }
            public static void Show()
            {
                Post(StartupBase.Menu_Id, 1);
            }

            public static void Close()
            {
                Post(StartupBase.Menu_Id, 2);
            }
        }
        #endregion

    }
}   
