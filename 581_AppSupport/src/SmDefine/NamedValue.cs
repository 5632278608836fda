/*
 * Stores objects under case-insensitive string names by lowercasing each name before using a
 * private dictionary; reads of unknown, null or empty names return an empty string.
 */
using System.Collections.Generic;

namespace SmDefine
{
    public class NamedValue
    {
        public object this[string name]
        {
            get { return GetValue(name); }
            set{ SetValue(name,value); }
        }

        private void SetValue(string name, object value)
        {
            // Null or empty names are dropped without storing anything.
            if (string.IsNullOrEmpty(name)) return;

            name = name.ToLower();
            if (values.ContainsKey(name)) values[name] = value;
            else values.Add(name, value);
        }

        private object GetValue(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";

            name = name.ToLower();
            if (values.ContainsKey(name)) return values[name];
            else return "";
        }

        private Dictionary<string,object> values = new Dictionary<string, object>();
    }
}
