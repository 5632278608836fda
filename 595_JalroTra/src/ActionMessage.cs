/*
 * A static table, shared by all callers, maps action ids to callbacks. Registering an id again
 * replaces its callback; Post runs the callback synchronously with the given arguments, and does
 * nothing for an id that is not registered.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalroTra
{
    public sealed class ActionMessage
    {
        public delegate void Work(params object[] args);
        static Dictionary<string, Work> list = new Dictionary<string, Work>();

        public static void Registry(string actionid, Work work)
        {
            if (list.Any(x => x.Key == actionid))
                list.Remove(actionid );
            list.Add(actionid, work);
        }
        public static void UnRegistry(string actionid)
        {
            if (list.Any(x => x.Key == actionid))
                list.Remove(actionid);
        }
        public static void Post(string actionid, params object[] args)
        {
            if (!list.Any(x => x.Key == actionid))
                return;
            Work wk = list[actionid];
            wk.Invoke(args);
        }
    }
}
