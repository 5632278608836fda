/*
 * Looks up a caption in a DataTable and returns the text from another column, so a default caption
 * can be turned into its English or Vietnamese form. The instance members only supply the table
 * and column names, and the static Translate does the lookup. Each column-name property returns
 * its constant until it is given a non-null value, and setting it back to null restores the
 * constant.
 */
using System;
using System.Data;

namespace TalraLix
{
    public class AutoTranslate
    {
        public const string DEFAULT_CAPTION_FIELD_NAME = "caption";
        public const string VIETNAMESE_FIELD_NAME = "vcaption";
        public const string ENGLISH_FIELD_NAME = "ecaption";

        private DataTable _data = null;
        private string _defFieldName = null;
        private string _vieFieldName = null;
        private string _engFieldName = null;

        public AutoTranslate()
        {
        }

        public AutoTranslate(DataTable data)
        {
            Data = data;
        }

        public DataTable Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        public string DefaultCaptionFieldName
        {
            get
            {
                return _defFieldName == null ? DEFAULT_CAPTION_FIELD_NAME : _defFieldName;
            }
            set
            {
                _defFieldName = value;
            }
        }

        public string VietnamseFieldName
        {
            get
            {
                return _vieFieldName == null ? VIETNAMESE_FIELD_NAME : _vieFieldName;
            }
            set
            {
                _vieFieldName = value;
            }
        }

        public string EnglishFieldName
        {
            get
            {
                return _engFieldName == null ? ENGLISH_FIELD_NAME : _engFieldName;
            }
            set
            {
                _engFieldName = value;
            }
        }

        public string ToEnglish(string caption)
        {
            return Translate(Data, caption, DefaultCaptionFieldName, EnglishFieldName);
        }

        public string ToVienamese(string caption)
        {
            return Translate(Data, caption, DefaultCaptionFieldName, VietnamseFieldName);
        }

        /// <summary>
        /// Scans the rows in order and returns the first match, comparing both sides trimmed and
        /// ignoring case. For example, caption " ok " matches a row whose caption is "OK" and
        /// yields that row's value column, trimmed. Null data or caption, or no match, gives an
        /// empty string. A column name that the table lacks makes the row indexer throw.
        /// </summary>
        public static string Translate(DataTable data, string caption, string fieldSearchName, string fieldValueName)
        {
            if (data == null || caption == null) return "";

            foreach (DataRow row in data.Rows)
            {
                if (row[fieldSearchName].ToString().Trim().Equals(caption.Trim(), StringComparison.OrdinalIgnoreCase))
                    return row[fieldValueName].ToString().Trim();
            }
            return "";
        }
    }
}
