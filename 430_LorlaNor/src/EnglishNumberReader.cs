/*
 * Spells a number out in English words. The integer part and the decimal part are each read as
 * whole numbers and joined with the begin, point, end and only texts held in the inherited
 * Setting. Read normalises the spacing of those texts, adds a negative prefix and calls ReadNum
 * for each part. ReadNum walks the value in groups of three digits, from lowest to highest, and
 * names each group from fixed-width word tables.
 */
using System;

namespace LorlaNor
{
    public class EnglishNumberReader : ReadNumber
    {
        /// <summary>
        /// Each word occupies a nine-character slot, so the word for n starts at n*9 and is trimmed
        /// after extraction; the slots cover 0 to 19.
        /// </summary>
        public string cDigits       = "Zero     One      Two      Three    Four     Five     Six      Seven    Eight    Nine     Ten      Eleven   Twelve   Thirteen Fourteen Fifteen  Sixteen  SeventeenEighteen NineTeen ";
        /// <summary>
        /// Slot k holds the word for (k+1)*10, so Twenty is slot 1.
        /// </summary>
        public string cTens         = "Ten      Twenty   Thirty   Forty    Fifty    Sixty    Seventy  Eighty   Ninety   ";
        /// <summary>
        /// Slot 0 is blank because the lowest group of three digits takes no scale word; slot n
        /// names the scale of the n-th group.
        /// </summary>
        public string cScale        = "         Thousand Million  Billion  Trillion *********";


        public EnglishNumberReader()
        {
            // Only the parameterless constructor turns on this flag; the other constructors leave
            // Setting to the base class.
            Setting.IsMultiplicationForHundred = true;
        }

        public EnglishNumberReader (string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, string sOnly)
            : base(sBegin, sPoint, sEnd, sEndPoint, sRead, sOnly)
        {     
        }

        public EnglishNumberReader (string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, bool bDiv100, string sOnly)
            : base(sBegin, sPoint, sEnd, sEndPoint, sRead, bDiv100, sOnly)
        {
        }

        public override string Read(double nIntger, double nDecimal)
        {
            // Each affix is rewritten to carry its own separating space, so the concatenations
            // below can join parts without adding spaces; empty affixes become empty strings.
            Setting.BeginText = Setting.BeginText.Trim() + " ";
            Setting.PointText = string.IsNullOrEmpty(Setting.PointText) ? "" : " " + Setting.PointText.Trim();
            // Must follow the PointText rewrite above; when the trimmed point text is a comma, the
            // end point text is attached with no space.
            Setting.EndPointText = string.IsNullOrEmpty(Setting.EndPointText) ? "" : (Setting.PointText.Trim().Equals(",") ? "" : " ") + Setting.EndPointText.Trim();
            Setting.EndText = string.IsNullOrEmpty(Setting.EndText) ? "" : " " + Setting.EndText.Trim();
            Setting.Only = string.IsNullOrEmpty(Setting.Only) ? "" : " " + Setting.Only.Trim();

            string cNum = "";
            if (nIntger < 0)
            {
                cNum += "negative ";
                nIntger = Math.Abs(nIntger);
            }

            cNum += ReadNum(nIntger).Trim();

            string cDec = string.Empty;
            // A decimal part of zero or less is not read at all.
            if (nDecimal > 0)
            {
                // In mode 0, trailing zeros are stripped from the decimal digits before reading,
                // e.g. a decimal part of 50 becomes "5" and is read as Five.
                if (Setting.Read == 0)
                {
                    string str = nDecimal.ToString().Trim();

                    bool b = true;
                    while (str.Length > 0 && b != false)
                    {
                        char c = str[str.Length - 1];
                        if (c.ToString() == "0")
                        {
                            str = str.Substring(0, str.Length - 1);
                        }
                        else
                        {
                            b = false;
                        }

                    }
                    nDecimal = Convert.ToDouble(str);
                }
                cDec = ReadNum(nDecimal).Trim();
            }

            // Mode 1 places EndText right after the integer words and before the decimal part;
            // other modes put EndText after the decimal part.
            if (Setting.Read == 1)
            {
                if (nDecimal > 0)
                {
                    return (Setting.BeginText + cNum + Setting.EndText + Setting.PointText + " " + cDec + Setting.EndPointText).Trim();
                }
                return (Setting.BeginText + cNum + Setting.EndText + Setting.Only).Trim();
            }
            else
            {
                if (nDecimal > 0)
                {
                    cDec = Setting.PointText + " " + cDec + Setting.EndPointText;
                    // With a decimal part present, the "only" suffix is dropped.
                    return (Setting.BeginText + cNum + cDec + Setting.EndText).Trim();
                }
                return (Setting.BeginText + cNum + cDec + Setting.EndText + Setting.Only).Trim();
            }
        }

        private string ReadNum(double nNum)
        {
            double nNumPart = nNum;
            string strNumInWord = "", strHundreds = "";
            int j, nNumInHundreds, nNumInTens, k, nNumPInHundreds;
            bool isPart;
            int nScaleNum = 0;
            // Example 1234: the first pass takes 234 as Two Hundred Thirty Four with no scale;
            // nNumPart becomes 1.234, and the second pass takes 1 as One with nScaleNum 1, giving
            // One Thousand Two Hundred Thirty Four.
            while (nNumPart > 0)
            {
                nNumInHundreds = (int)(nNumPart % 1000);
                isPart = !(nNumInHundreds == 0);
                // The division is floating point, so nNumPart keeps its fraction; the int cast at
                // the top of the next pass drops it when taking the next group.
                nNumPart = nNumPart / 1000;
                nNumPInHundreds = nNumInHundreds / 100; //so hang tram
                nNumInTens = nNumInHundreds % 100; // phan du so hang tram
                strHundreds = "";
                if (nNumPInHundreds > 0)
                {
                    strHundreds = cDigits.Substring(nNumPInHundreds * 9, 9).Trim() + " Hundred ";
                }
                if (nNumInTens != 0)
                {
                    if (nNumInTens < 20)
                    {
                        strHundreds += cDigits.Substring(nNumInTens * 9, 9).Trim();
                    }
                    else
                    {
                        j = nNumInTens % 10;
                        k = nNumInTens / 10 - 1;
                        strHundreds += cTens.Substring(k * 9, 9).Trim();
                        if (j > 0)
                        {
                            strHundreds = strHundreds + " " + cDigits.Substring(j * 9, 9);
                        }
                    }
                }

                // Higher groups that equal 000 add no scale word, so 1000000 reads One Million and
                // never names Thousand.
                if (nScaleNum > 0)
                {
                    if (isPart)
                    {
                        strNumInWord = (strHundreds.Trim() + " " + cScale.Substring(nScaleNum * 9, 9).Trim() + " " + strNumInWord).Trim();
                    }
                    else
                    {
                        strNumInWord = (strHundreds.Trim() + " " + strNumInWord).Trim();
                    }
                }
                else
                {
                    strNumInWord = strHundreds.Trim();
                }
                nScaleNum++;
            }

            // A value of zero never enters the loop, so it is read as Zero.
            if (strNumInWord.Equals(""))
            {
                strNumInWord = cDigits.Substring(0, 9);
            }

            return strNumInWord;
        }
    }
}
