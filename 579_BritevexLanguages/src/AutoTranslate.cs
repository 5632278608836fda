using System;
using System.Data;

namespace Britevex.Languages
{
    /// <summary>
    /// AutoTranslate
    /// Purpose: dịch ngôn ngữ tự động cho một phiên bản cũ đang chạy, khi cần tiếp tục update phiên bản có đa ngôn ngữ
    /// mà chưa tích hợp class LanguageProvider.
    /// </summary>
    public class AutoTranslate
    {
        /// <summary>
        /// Table searched by ToEnglish and ToVienamese. While it is null both return "".
        /// </summary>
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
        /// <summary>
        /// Falls back to "caption" while unset, and setting null restores that fallback. The two
        /// properties below do the same with "vcaption" and "ecaption".
        /// </summary>
        public string DefaultCaptionFieldName
        {
            get
            {
                if (_defFieldName == null)
                    return DEFAULT_CAPTION_FIELD_NAME;
                return _defFieldName;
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
                if (_vieFieldName == null)
                    return VIETNAMESE_FIELD_NAME;
                return _vieFieldName;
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
                if (_engFieldName == null)
                    return ENGLISH_FIELD_NAME;
                return _engFieldName;
            }
            set
            {
                _engFieldName = value;
            }
        }
        public string ToEnglish(string caption)
        {
            return Translate(Data, caption,
                DefaultCaptionFieldName, EnglishFieldName);
        }
        public string ToVienamese(string caption)
        {
            return Translate(Data, caption,
                DefaultCaptionFieldName, VietnamseFieldName);
        }
#region Static
        /// <summary>
        /// Dịch tự động từ một ngôn ngữ khác, đơn giản nhất.
        /// Giả sử data sẽ gồm 3 fields dạng:
        /// data("caption", "vcaption", "ecaption")
        /// caption là ngôn ngữ mặc định khi thiết kế GUI.
        /// vcaption là Vienamese.
        /// ecaption là English caption.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="caption"></param>
        /// <param name="fieldSearchName"></param>
        /// <param name="fieldValueName"></param>
        /// <returns></returns>
        public static string Translate(DataTable data, string caption,
            string fieldSearchName, string fieldValueName)
        {
            // A null table or caption, no matching row and a matched row with an empty translation
            // all give "". Callers cannot tell these apart.
            if (data == null || caption == null)
                return "";
            // Linear scan in which the first matching row wins. A column name the table lacks
            // throws ArgumentException from the DataRow indexer.
            foreach (DataRow r in data.Rows)
            {
                // Both sides are trimmed and compared case-insensitively, so " save" matches
                // "Save". DBNull cells become "" through ToString.
                if (r[fieldSearchName].ToString().Trim().Equals(caption.Trim(), 
                    StringComparison.OrdinalIgnoreCase))
                    return r[fieldValueName].ToString().Trim();
            }
            return "";
        }
#endregion
        public AutoTranslate()
        {
        }

        public AutoTranslate(DataTable data)
        {
            Data = data;
        }

        #region Variables
        public const string DEFAULT_CAPTION_FIELD_NAME = "caption";
        public const string VIETNAMESE_FIELD_NAME = "vcaption";
        public const string ENGLISH_FIELD_NAME = "ecaption";
        DataTable _data = null;
        String _defFieldName = null;
        string _vieFieldName = null;
        string _engFieldName = null;
        #endregion
    }
}
