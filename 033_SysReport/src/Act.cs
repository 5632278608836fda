/*
 * Keeps a static map from string ids to WinForms forms so that a form can later be found and
 * brought forward by its id. Register replaces any entry already held for an id, Post with state 1
 * activates and raises the matching form, and Activate and ActivateClear try to activate every
 * registered form. ActivateClear and Clear then empty the map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SysReport
{
    internal class Act
    {
        static Dictionary<string, Form> list = new Dictionary<string, Form>();

        /// <summary>
        /// The old entry is removed first because Dictionary.Add throws on a duplicate key; the
        /// earlier form is only dropped from the map, not closed.
        /// </summary>
        internal static void Register(string id, Form frm)
        {
            var findReport = (list.FirstOrDefault(x => x.Key == id));
            if (findReport.Key == id)
            {
                Form oldFrm = null;
                oldFrm = findReport.Value;
                list.Remove(id);
            }
            list.Add(id, frm);
        }

        public static void Post(string id, int state)
        {
            System.Windows.Forms.Form f = null;
            // Only state 1 does anything; every other value returns without touching any form.
            switch (state)
            {
                case 1:
                    var findReport = (list.FirstOrDefault(x => x.Key == id));
                    // When no key matches, FirstOrDefault returns a default pair with a null Key,
                    // so this comparison stops the lookup for an id that was never registered.
                    if (findReport.Key != id) break;
                    f = (findReport.Value);
                    f.Activate();
                    f.BringToFront();
                    break;
            }
        }
        public static void Activate()
        {
            foreach (var item in list)
            {
                try
                {
                    var wf = (item.Value);
                    // An exception from one form is swallowed so that the remaining forms still
                    // get activated.
                    wf.Activate();
                }
                catch (System.Exception) { continue; }
            }
        }

        public static void ActivateClear()
        {
            foreach (var item in list)
            {
                try
                {
                    var wf = (item.Value);
                    wf.Activate();
                }
                catch (System.Exception) { continue; }
            }
            // The map is cleared only after the loop, because changing a Dictionary while it is
            // being enumerated throws.
            list.Clear();
        }
        public static void Clear()
        { list.Clear(); }
    }
}
