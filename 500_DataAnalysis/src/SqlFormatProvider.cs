/*
 * Renders SQL text into a WPF RichTextBox as coloured runs. Format cuts the text into lines and
 * passes each to AddText, which splits a line on SqlKeyWord's delimiter characters. AddText
 * colours each word by the first category it matches and re-emits the delimiter that followed it.
 * The mode returned for one line is passed into the next, so an unclosed quoted literal keeps its
 * string colour across lines. A "--" met at a word boundary colours the rest of that line as a
 * comment.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DataAnalysis
{
    public static class SqlFormatProvider
    {
        /// <summary>
        /// AddText returns one of these values, and Format feeds it back in for the next line.
        /// </summary>
        private const int NORMAL_MODE = 0;
        private const int CONSTANT_MODE = 1;

        public static void Format(RichTextBox rich, string text)
        {
            Paragraph paragraph = new Paragraph();
            // Splitting drops the '\n' characters themselves. With CRLF input, the '\r' stays at
            // the end of each line and is emitted as a plain delimiter run.
            string[] sentences = text.Split("\n".ToCharArray());

            int mode = 0;

            for (int i = 0; i < sentences.Length; i++)
                mode = AddText(paragraph, sentences[i], SqlKeyWord.KeywordSpliter.ToArray(), mode);


            // The whole document is replaced by the single new paragraph on every call.
            rich.Document.Blocks.Clear();
            rich.Document.Blocks.Add(paragraph);
            // The page width is fixed at 1000 units, so wrapping follows that width rather than
            // the control's.
            rich.Document.PageWidth = 1000;
        }

        private static int AddText(Paragraph paragraph, string text, char[] spliter, int mode)
        {
            // pos holds the index in text of the delimiter after the current word, so pos + 1 is
            // where the next word starts. For "select a, b": "select" moves pos to 6 (a space),
            // "a" to 8 (the comma), the empty word to 9 (a space), and "b" to 11, which is past
            // the end.
            int pos = -1;
            int commnetedIndex = text.IndexOf(" --");
            // Adjacent delimiters produce empty words. Each one still advances pos by 1 and emits
            // its delimiter, which keeps pos aligned with text.
            string[] words = text.Split(spliter);


            for (int i = 0; i < words.Length; i++)
            {
                // A literal starts at a word beginning with ' or N' (in any case), or carries on
                // from a previous line that left it open.
                if (mode == CONSTANT_MODE || words[i].StartsWith("'") || words[i].ToUpper().StartsWith("N'"))
                {
                    mode = CONSTANT_MODE;
                    for (int j = i; j < words.Length; j++)
                    {
                        string keyword = words[j];
                        // Each word in the literal is followed by its delimiter in string colour,
                        // so spaces and commas inside the quotes keep that colour.
                        pos += words[j].Length + 1;
                        paragraph.Inlines.Add(GetFormatText(words[j], STRING_COLOR));

                        if (text.Length > pos)
                            paragraph.Inlines.Add(GetFormatText(text[pos].ToString(), STRING_COLOR));

                        // A word ending in ' closes the literal. "'abc'" opens and closes on one
                        // word, while "'a b'" closes at "b'".
                        if (words[j].EndsWith("'"))
                        {
                            mode = NORMAL_MODE;
                            // Setting i to the closing word lets the outer loop's increment resume
                            // normal classification at the next word.
                            i = j;
                            break;
                        }
                    }

                    // With no closing quote on this line, CONSTANT_MODE is returned so the next
                    // line starts inside the literal.
                    if (mode == NORMAL_MODE)
                        continue;
                    else return mode;
                }
                else
                {
                    // This is checked before advancing, at the start of each word. For "x --note",
                    // the second word starts at index 2, where "--note" begins, so the whole
                    // remainder is emitted in comment colour.
                    if (pos + 1 < text.Length && text.Substring(pos + 1).StartsWith("--"))
                    {
                        paragraph.Inlines.Add(GetFormatText(text.Substring(pos + 1), COMMON_COLOR));
                        return NORMAL_MODE;
                    }

                    pos += words[i].Length + 1;

                    // Order decides the colour. "and", "or", "like", "all" and "in" are operators,
                    // so they are grey, and only words matched as keywords are upper-cased.
                    if (words[i].StartsWith("@"))
                        paragraph.Inlines.Add(GetFormatText(words[i], PARAMETER_COLOR));
                    else if (SqlKeyWord.IsOperator(words[i]))
                        paragraph.Inlines.Add(GetFormatText(words[i], OPERATOR_COLOR));
                    else if (SqlKeyWord.IsSqlFunctionName(words[i]))
                        paragraph.Inlines.Add(GetFormatText(words[i], FUNCTION_COLOR));
                    else if (SqlKeyWord.IsSqlKeyWord(words[i]))
                        paragraph.Inlines.Add(GetFormatText(words[i].ToUpper(), KEYWORD_COLOR));
                    else if (SqlKeyWord.IsSqlSystemProcedureName(words[i]))
                        paragraph.Inlines.Add(GetFormatText(words[i], SYSTEM_PROCEDURE_COLOR));
                    else paragraph.Inlines.Add(GetFormatText(words[i], NORMAL_COLOR));

                    // The last word of a line has no following character, so nothing is emitted
                    // after it.
                    if (text.Length > pos)
                        AddSpliter(paragraph, text[pos].ToString());
                }
            }

            // 0 equals NORMAL_MODE, so a line that ends outside a literal resets the mode.
            return 0;
        }

        private static void AddSpliter(Paragraph paragraph, string spliter)
        {
            // Delimiters that are also operators, such as "=" or "(", are grey, while spaces,
            // commas, dots and tabs are black.
            if (SqlKeyWord.IsOperator(spliter))
                paragraph.Inlines.Add(GetFormatText(spliter, OPERATOR_COLOR));
            else paragraph.Inlines.Add(GetFormatText(spliter, NORMAL_COLOR));
        }

        private static Run GetFormatText(string text, Color textColor)
        {
            Run run = new Run(text);
            // Each run gets its own brush from the category colour.
            run.Foreground = new SolidColorBrush(textColor);

            return run;
        }

        private static Color KEYWORD_COLOR = Colors.Blue;
        private static Color COMMON_COLOR = Colors.Green;
        private static Color OPERATOR_COLOR = Colors.Gray;
        private static Color PARAMETER_COLOR = Colors.Olive;
        private static Color FUNCTION_COLOR = Colors.Fuchsia;
        private static Color NORMAL_COLOR = Colors.Black;
        private static Color STRING_COLOR = Colors.Red;
        private static Color SYSTEM_PROCEDURE_COLOR = Colors.Maroon;

        /// <summary>
        /// Holds the word lists in static arrays filled by the static constructor. The public
        /// setters let callers replace any list. Lookups are linear scans that compare upper-cased
        /// strings, so matching ignores case.
        /// </summary>
        internal static class SqlKeyWord
        {
            static SqlKeyWord()
            {
                _keyWords = new string[] {
                    "Select", "From", "Where","Group", "Having", "Order","by", "Over",
                    "Create", "Into", "Insert", "Alter", "Delete", "Update","Union",
                    "Cursor","Open", "Fetch", "Next","Close", "Deallocate",
                    "Table", "View", "Proc", "Procedure", "Function", 
                    "Begin", "End", "As", "For", "With", "declare","Set","Return","Returns",
                    
                    //type
                    "Bigint", "Binary", "Bit", "Char",
                    "datetime", "decimal", "float", "image",
                    "int", "money", "nchar", "ntext",
                    "nvarchar", "numeric", "real", "smalldatetime",
                    "smallint", "smallmoney", "sysname", "Text",
                    "timestamp", "tinyint", "varbinary", "varchar","uniqueidentifier",
                    
                    //other
                    "Exec", "Execute", "Print","If","Then","Else","CASE","When","While"
                };

                _functionNames = new string[]
                {
                    "Sum","Max","Min","Count","AVG","Row_number","Round","Object_Name","Object_Id","ident_current",
                    "Str","lower" ,"Upper" ,"Left" ,"Right" ,"Ltrim","Rtrim" ,"SubString" ,"Len","replace" ,
                    "Replicate" ,"Space"  ,"Ascii","CharIndex","Difference","Stuff","Unicode",
                    "Reverse",
                    
                    //convest function
                    "Cast","Convert",                    
                    "Getdate","Sysdatetime"
                };

                // '-' is included so "--" splits into empty words, which lets AddText catch a
                // comment at a word boundary. '.' splits "dbo.Table" into two separately coloured
                // words.
                _keywordSpliter = " ,.()\n\r\t=+-*/<>!";

                _operator = new string[]
                {
                    "+","-","*","/","=","<",">","(",")","!","and","or","like", "all", "In"
                };
            }

            private static string[] _keyWords;

            public static string[] KeyWords
            {
                get { return SqlKeyWord._keyWords; }
                set { SqlKeyWord._keyWords = value; }
            }

            public static string[] _functionNames;

            public static string[] FunctionNames
            {
                get { return SqlKeyWord._functionNames; }
                set { SqlKeyWord._functionNames = value; }
            }

            public static string _keywordSpliter;

            public static string KeywordSpliter
            {
                get { return SqlKeyWord._keywordSpliter; }
                set { SqlKeyWord._keywordSpliter = value; }
            }

            public static string[] _operator;

            public static string[] Operators
            {
                get { return SqlKeyWord._operator; }
                set { SqlKeyWord._operator = value; }
            }

            public static bool IsSqlKeyWord(string keyWord)
            {
                for (int i = 0; i < KeyWords.Length; i++)
                {
                    // Both sides are upper-cased, so "select" matches "Select".
                    if (KeyWords[i].ToUpper().Equals(keyWord.ToUpper()))
                        return true;
                }

                return false;
            }

            public static bool IsSqlFunctionName(string word)
            {
                for (int i = 0; i < FunctionNames.Length; i++)
                {

                    if (FunctionNames[i].ToUpper().Equals(word.ToUpper()))
                        return true;
                }

                return false;
            }

            public static bool IsSqlSystemProcedureName(string word)
            {
                // Only the prefix is checked, so "sp_help" or "XP_cmd" is coloured as a system
                // procedure.
                return word.ToUpper().StartsWith("SP_") || word.ToUpper().StartsWith("XP_");
            }

            public static bool IsOperator(string word)
            {
                for (int i = 0; i < Operators.Length; i++)
                {

                    if (Operators[i].ToUpper().Equals(word.ToUpper()))
                        return true;
                }

                return false;
            }

            public static bool IsSqlKeywordSpliter(string word)
            {
                var spliters = _keywordSpliter.ToCharArray();

                for (int i = 0; i < spliters.Length; i++)
                    if (spliters[i].Equals(word)) return true;

                return false;
            }
        }
    }
}
