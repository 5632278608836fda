/*
 * Routes report requests by string id to handlers kept in one static dictionary that every caller
 * shares. Register stores a handler only when its id is still free, so the first registration for
 * an id stays in force until UnRegister removes it. Post takes the same dictionary and calls the
 * handler whose key equals the id, passing the ReportArgs through.
 */
using System.Collections.Generic;
using System.Linq;

namespace SysLib
{
    public class ReportAdapter
    {
        public ReportAdapter()
        {
        }

        /// <summary>
        /// Dictionary keys are unique, so each id maps to at most one handler at a time.
        /// </summary>
        static Dictionary<string, ReportHandler> _handlerlist = new Dictionary<string, ReportHandler>();
        public static void Register(string id, ReportHandler action)
        {
            RegisterMatcher a = new RegisterMatcher();
            a.TargetId = id;
            // A second Register for an id already present is ignored rather than replacing the
            // stored handler.
            if (_handlerlist.Any(a.MatchesId)) return;
            _handlerlist.Add(a.TargetId, action);
        }
        public static void UnRegister(string id)
        {
            UnregisterMatcher a = new UnregisterMatcher();
            a.TargetId = id;
            if (_handlerlist.Any(a.MatchesId)) _handlerlist.Remove(a.TargetId);
        }
        public static void Post(string id, ReportArgs args)
        {
            var e = _handlerlist.GetEnumerator();
            try
            {
                // Post scans every entry instead of looking the id up, but it still calls at most
                // one handler; an id with no registration calls nothing.
                while (e.MoveNext())
                {
                    var a = e.Current;
                    if (a.Key == id)
                    {
                        a.Value(args);
                    }
                }
            }
            finally
            {
                e.Dispose();
            }
        }
        /// <summary>
        /// Supplies the id as a predicate for Any; both matcher types compare keys with string
        /// equality.
        /// </summary>
        internal sealed class RegisterMatcher
        {
            public string TargetId;
            public RegisterMatcher()
            {
            }
            internal bool MatchesId(KeyValuePair<string, ReportHandler> entry) => entry.Key == TargetId;
        }

        internal sealed class UnregisterMatcher
        {
            public string TargetId;
            public UnregisterMatcher()
            {
            }
            internal bool MatchesId(KeyValuePair<string, ReportHandler> entry) => entry.Key == TargetId;
        }
    }
}
