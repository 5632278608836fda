/*
 * Keeps a single process-wide list of drill-down handlers. DrillDown passes the grid and the
 * arguments to each handler in registration order and stops after the first one that sets Handle.
 */
using System;
using Infragistics.Windows.DataPresenter;
using System.Collections.Generic;
using System.Linq;

namespace LorlaNor
{
    public sealed class DrillDownFunc
    {
        /// <summary>
        /// Static and shared by every caller. Registry skips a delegate already equal to one in the
        /// list, so each handler runs at most once per drill-down.
        /// </summary>
        private static List<DrillDownHandler> list = new List<DrillDownHandler>();

        public static void Registry(DrillDownHandler action)
        {
            if (list.Any(x => x == action)) return;

            list.Add(action);
        }

        public static void UnRegistry(DrillDownHandler action)
        {
            if (!list.Any(x => x == action)) return;

            list.Remove(action);
        }

        internal static void DrillDown(XamDataGrid grd, DrillDownArgs e)
        {
            if (list.Count == 0) return;

            // A handler that registers a new handler or removes a registered one from inside this
            // loop changes the list during enumeration, which List rejects with an exception.
            foreach (var action in list)
            {
                action.Invoke(grd, e);
                // Checked after each call: with handlers A, B and C, if B sets Handle then C is
                // never called.
                if (e.Handle) break;
            }
        }
    }

    public sealed class DrillDownArgs : EventArgs
    {
        bool handle;
        public bool Handle
        {
            get { return handle; }
            set { handle = value; }
        }

        DataRecord record;
        public DataRecord Record
        {
            get { return record; }
            set { record = value; }
        }
        Field field;
        public Field Field
        {
            get { return field; }
            set { field = value; }
        }

        public DrillDownArgs(DataRecord rec, Field field)
        {
            this.Record = rec;
            this.Field = field;
        }
    }
}
