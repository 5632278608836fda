/*
 * Keeps a process-wide table of named callbacks: Registry stores or replaces one, UnRegistry drops
 * it, and Post calls the stored one with the given arguments, doing nothing for an id that was
 * never registered.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalroTra
{
    public sealed class ActionMessage
    {
        public delegate void Work(params object[] args);
        private static Dictionary<string, Work> list = new Dictionary<string, Work>();

        /// <summary>
        /// A second registration under the same id removes the first, so each id maps to exactly
        /// one delegate.
        /// </summary>
        public static void Registry(string actionid, Work work)
        {
            if (list.Any(x => x.Key == actionid))
            {
                list.Remove(actionid);
            }
            list.Add(actionid, work);
        }

        public static void UnRegistry(string actionid)
        {
            if (list.Any(x => x.Key == actionid))
            {
                list.Remove(actionid);
            }
        }

        public static void Post(string actionid, params object[] args)
        {
            if (!list.Any(x => x.Key == actionid))
            {
                return;
            }

            Work func = list[actionid];

            func(args);
        }
    }
}
