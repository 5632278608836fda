/*
 * Collects, for each format code, the distinct field names that use it, in a static registry
 * shared by all callers until Clear empties it. Add files a field under its format, and formats in
 * the right-aligned set also file it under "HR" and "I0". GetAll then returns each format with its
 * fields joined by commas.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace LorlaNor
{
    public class FieldFormatString
    {
        private List<string> Fields = new List<string>();
        public string Format = "";

        public FieldFormatString(string field, string format)
        {
            Fields.Add(field);
            Format = format;
        }

        public FieldFormatString(string[] fields, string format)
        {
            Fields.AddRange(fields);
            Format = format;
        }

        private static Dictionary<string, FieldFormatString> Formats = new Dictionary<string, FieldFormatString>();
        /// <summary>
        /// A field added with any format in this list is also filed under two extra groups, so
        /// Add("Amount","N0") leaves "HR", "I0" and "N0" each mapping to "Amount".
        /// </summary>
        private static string[] FormatAligRights = { "Q", "R", "P0", "P1", "N0", "N1" };

        public static void Add(string field, string format)
        {
            if (FormatAligRights.Contains(format))
            {
                Add(field, "HR");
                Add(field, "I0");
            }

            if (Formats.Any(x => x.Key == format))
                Formats[format].AddField(field);
            else Formats.Add(format, new FieldFormatString(field, format));
        }

        public static Dictionary<string, string> GetAll()
        {
            var fs = new Dictionary<string, string>();
            foreach (var f in Formats)
                fs.Add(f.Key, f.Value.GetAllField());

            return fs;
        }

        private void AddField(string field)
        {
            // Adding the same field again is ignored, so the comma-joined list from GetAllField
            // has no duplicates.
            if (Fields.Any(a => a == field))
                return;

            Fields.Add(field);
        }

        public bool Contains(string field)
        {
            return Fields.Any(x => x == field);
        }

        public string GetAllField()
        {
            return string.Join(",", Fields.ToArray());
        }

        public static void Clear()
        {
            Formats.Clear();
        }
    }
}
