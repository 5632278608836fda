/*
 * Groups field names by format string in a static registry shared by all callers, so each format
 * maps to the distinct fields that use it. GetAll exports the registry as pairs of format and
 * comma-joined field list, and Clear empties it. Formats in the right-alignment list also register
 * the field under "HR" and "I0".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorlaNor {
    public class FieldFormatString {
        #region Static Functions
        static Dictionary<string, FieldFormatString> Formats = new Dictionary<string, FieldFormatString>();
        static string[] FormatAligRights = new string[] { "Q", "R", "P0", "P1", "N0", "N1" };
        public static void Add(string field, string format) {
            // For example, Add("Price", "N0") records Price under "HR", then "I0", then "N0".
            if (FormatAligRights.Contains(format)) { Add(field, "HR"); Add(field, "I0"); }
            // A known format reuses its entry, and AddField ignores a repeated field, so
            // duplicates never reach GetAll.
            if (Formats.Any(x => x.Key == format)) { Formats[format].AddField(field); return; }
            Formats.Add(format, new FieldFormatString(field, format));
        }
        public static System.Collections.Generic.Dictionary<string, string> GetAll() {
            System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
            foreach (var item in Formats) {
                // For example, a format "N0" holding fields A and B yields the entry "N0" to
                // "A,B".
                result.Add(item.Key, item.Value.GetAllField());
            }
            return result;
        }
        public static void Clear() {
            Formats.Clear();
        }
        #endregion
        List<string> Fields = new List<string>();
        public string Format = "";
        public FieldFormatString(string field, string format) {
            Fields.Add(field);
            Format = format;
        }
        public FieldFormatString(string[] fields, string format) {
            Fields.AddRange(fields);
            Format = format;
        }
        private void AddField(string field) {
            // Keeps each field at most once per format.
            if (Fields.Any(a => a == field)) return;
            Fields.Add(field);
        }
        public bool Contains(string field) {
            return Fields.Any(x => x == field);
        }
        public string GetAllField() {
            return string.Join(",", Fields.ToArray());
        }
    }
}
