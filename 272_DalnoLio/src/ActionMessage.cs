using System.Collections.Generic;

namespace DalnoLio
{
    /// <summary>
    /// Process-wide map from an action id to one answering handler (the v4 twin of
    /// JalroTra.ActionMessage, for handlers that return a value: 135 FrmEdit/FrmKH/FrmVT answer
    /// "Ma_kh_Def_Val"/"Ma_vt_Def_Val" with the default values of a new customer or item while
    /// they are open). Registering an existing id replaces its handler.
    /// </summary>
    public sealed class ActionMessage
    {
        public delegate object GetIt(string id, params object[] args);
        private static readonly Dictionary<string, GetIt> list = new Dictionary<string, GetIt>();

        public static void Registry(string actionid, GetIt work)
        {
            list[actionid] = work;
        }

        public static void UnRegistry(string actionid)
        {
            list.Remove(actionid);
        }

        /// <summary>The answer of the handler registered for the id; null when there is none.</summary>
        public static object Get(string actionid, params object[] args)
        {
            GetIt func;
            if (!list.TryGetValue(actionid, out func)) return null;
            return func(actionid, args);
        }
    }
}
