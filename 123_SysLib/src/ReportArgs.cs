/*
 * Carries the inputs of one report request: a DataSet and named string parameters. Every write
 * path, whether SetValue, the indexer setter or Add, ends in SetValue, which replaces the value of
 * an existing name or adds a new one, so repeating a name never throws. Reads return an empty
 * string for a name that was never set.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SysLib
{
    public partial class ReportArgs
    {
        public ReportArgs()
        {

        }

        /// <summary>
        /// No DataSet is created here; DataSource stays null until a caller assigns one.
        /// </summary>
        DataSet _data;
        public DataSet DataSource
        {
            get => _data;
            set => _data = value;
        }

        /// <summary>
        /// Names are compared case-sensitively, so "Title" and "title" are separate parameters.
        /// </summary>
        Dictionary<string, string> _params = new Dictionary<string, string>();
        public string GetValue(string name)
        {
            GetValueMatcher a = new GetValueMatcher();
            a.KeyName = name;
            // Example: after SetValue("a", "1"), GetValue("a") gives "1" and GetValue("b") gives
            // "".
            if (_params.Any(a.MatchesKey)) return _params[a.KeyName];
            else return "";
        }
        public void SetValue(string name, string value)
        {
            SetValueMatcher a = new SetValueMatcher();
            a.KeyName = name;
            if (_params.Any(a.MatchesKey))  _params[a.KeyName]=value; else _params.Add( a.KeyName, value);
        }

        public string this[string name]
        {
            get
            {
                return GetValue(name);
            }
            set
            {
                SetValue(name, value);
            }
        }
        /// <summary>
        /// Behaves like the indexer setter, so a second Add for the same name overwrites the first
        /// value.
        /// </summary>
        public void Add(string name, string value)
        {
            SetValue(name, value);
        }

        internal sealed class GetValueMatcher
        {
            public string KeyName;
            public GetValueMatcher()
            {
            }
            internal bool MatchesKey(KeyValuePair<string, string> entry) => entry.Key == KeyName;
        }

        internal sealed class SetValueMatcher
        {
            public string KeyName;
            public SetValueMatcher()
            {
            }
            internal bool MatchesKey(KeyValuePair<string, string> entry) => entry.Key == KeyName;
        }
    }
}
