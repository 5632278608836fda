/*
 * Turns a number into Vietnamese or English words, taking currency texts from rows of a currency
 * table. DocSo.Read finds the row for a currency code, picks its texts, and builds a
 * VietnameseNumberReader or an EnglishNumberReader. It then capitalizes the first letter and may
 * drop commas, depending on a system option. Each reader inherits ReadNumber.Read(double), which
 * adds a sign word, splits the value into whole and fraction parts, and passes them to the
 * reader's own Read(double, double). That override normalizes the spacing of the texts held in
 * Setting, reads each part in groups of three digits, and places the begin, point, end, end-point
 * and only texts around them.
 */
using System;
using System.Linq;

namespace LorlaNor
{
    public class DocSo
    {
        /// <summary>
        /// lan "V" selects Vietnamese and every other value selects English. KindNT true uses the
        /// texts of the row for ma_nt itself. KindNT false uses the texts of the row named by that
        /// row's ma_nt0, while the end-point text and doc_vie or doc_eng still come from ma_nt's
        /// row. When no row matches ma_nt, the result is empty.
        /// </summary>
        public static string Read(string lan, System.Data.DataRowCollection nt_info, string ma_nt, double number, bool KindNT)
        {
            string sProcInfo = string.Empty;
            switch (lan)
            {
                case "V":
                    string ReadType = "";

                    // read_num_type is read only from the first row, and only when the column
                    // exists; it reaches the Vietnamese reader as ReadNumType.
                    if (nt_info.Count > 0 && nt_info[0].Table.Columns.Contains("read_num_type"))
                        ReadType = nt_info[0]["read_num_type"].ToString().Trim();

                    System.Data.DataRow row = null;
                    for (int i = 0; i < nt_info.Count; i++)
                    {
                        if (nt_info[i]["ma_nt"].ToString().Trim().Equals(ma_nt.Trim()))
                        {
                            row = nt_info[i];
                            break;
                        }
                    }
                    if (row != null)
                    {
                        string sBegin = "";
                        string sPoint = "";
                        string sEnd = "";
                        string sEndPoint = "";
                        string sOnly = "";
                        // doc_vie becomes Setting.Read. A value of 1 pads or cuts the fraction to
                        // two digits and puts the end text before it; any other value reads the
                        // fraction digits as found and puts the end text after them.
                        int sVie = 1;

                        if (KindNT)
                        {
                            sBegin = row["begin1"].ToString();
                            sPoint = row["point1"].ToString();
                            sEnd = row["end1"].ToString();
                            sEndPoint = row["endpoint1"].ToString();
                            sVie = System.Convert.ToInt16(row["doc_vie"]);
                            sOnly = row["only1"].ToString();
                        }
                        else
                        {
                            string ma_nt0 = row["ma_nt0"].ToString();
                            System.Data.DataRow row0 = null;
                            for (int i = 0; i < nt_info.Count; i++)
                            {
                                if (nt_info[i]["ma_nt"].ToString().Trim().Equals(ma_nt0.Trim()))
                                {
                                    row0 = nt_info[i];
                                    break;
                                }
                            }
                            // If ma_nt0 names no row, all texts stay empty and Setting.Read falls
                            // back to 1.
                            if (row0 != null)
                            {
                                sBegin = row0["begin1"].ToString();
                                sPoint = row0["point1"].ToString();
                                sEnd = row0["end1"].ToString();
                                sEndPoint = row["endpoint1"].ToString();
                                sVie = System.Convert.ToInt16(row["doc_vie"]);
                                sOnly = row0["only1"].ToString();
                            }
                        }

                        // For a zero amount in the base currency (ma_nt, untrimmed, equal to the
                        // row's trimmed ma_nt0), the begin, point and end-point texts are cleared
                        // and the row's own end text is used, so the reading is "Không" followed
                        // by that end text and the only text.
                        if (number == 0 && KindNT == false && ma_nt.ToString().Equals(row["ma_nt0"].ToString().Trim()))
                        {
                            sBegin = "";
                            sPoint = "";
                            sEnd = row["end1"].ToString();
                            sEndPoint = "";
                        }

                        VietnameseNumberReader Reader;

                        // A point text is passed only when the number has a fraction. For 12.5,
                        // 1250 % 100 is 50 and the point text is kept; for 12, 1200 % 100 is 0 and
                        // it is passed as empty.
                        if ((number * 100) % 100 != 0)
                            Reader = new VietnameseNumberReader(sBegin, sPoint, sEnd, sEndPoint, sVie, true, sOnly);
                        else
                            Reader = new VietnameseNumberReader(sBegin, "", sEnd, sEndPoint, sVie, true, sOnly);
                        
                        Reader.ReadNumType = ReadType;

                        SysLib.SysObject _Remote = null;
                        // InitClientRemoteObject fills _Remote through ref. M_READ_NUM_4 equal to
                        // "2" makes 4 read as tư after linh and after a tens word of twenty or
                        // more.
                        SysLib.RemotingClient.InitClientRemoteObject(ref _Remote);
                        if (_Remote.GetOption("M_READ_NUM_4") != null
                            && _Remote.GetOption("M_READ_NUM_4").ToString() == "2")
                        {
                            Reader.ReadFourAs = " tư";
                        }

                        sProcInfo = Reader.Read(number);
                    }
                    break;

                default:
                    // The English path ignores read_num_type and M_READ_NUM_4, and uses the
                    // columns ending in 2 and doc_eng just as the Vietnamese path uses those
                    // ending in 1 and doc_vie.
                    row = null;
                    for (int i = 0; i < nt_info.Count; i++)
                    {
                        if (nt_info[i]["ma_nt"].ToString().Trim().Equals(ma_nt.Trim()))
                        {
                            row = nt_info[i];
                            break;
                        }
                    }
                    if (row != null)
                    {
                        string sBegin = "";
                        string sPoint = "";
                        string sEnd = "";
                        string sEndPoint = "";
                        string sOnly = "";
                        int sEng = 1;

                        if (KindNT)
                        {
                            sBegin = row["begin2"].ToString();
                            sPoint = row["point2"].ToString();
                            sEnd = row["end2"].ToString();
                            sEndPoint = row["endpoint2"].ToString();
                            sEng = System.Convert.ToInt16(row["doc_eng"]);
                            sOnly = row["only2"].ToString();
                        }
                        else
                        {
                            string ma_nt0 = row["ma_nt0"].ToString();
                            System.Data.DataRow row0 = null;
                            for (int i = 0; i < nt_info.Count; i++)
                            {
                                if (nt_info[i]["ma_nt"].ToString().Trim().Equals(ma_nt0.Trim()))
                                {
                                    row0 = nt_info[i];
                                    break;
                                }
                            }
                            if (row0 != null)
                            {
                                sBegin = row0["begin2"].ToString();
                                sPoint = row0["point2"].ToString();
                                sEnd = row0["end2"].ToString();
                                sEndPoint = row["endpoint2"].ToString();
                                sEng = System.Convert.ToInt16(row["doc_eng"]);
                                sOnly = row0["only2"].ToString();
                            }
                        }

                        EnglishNumberReader Reader;
                        if ((number * 100) % 100 != 0)
                            Reader = new EnglishNumberReader(sBegin, sPoint, sEnd, sEndPoint, sEng, true, sOnly);
                        else
                            Reader = new EnglishNumberReader(sBegin, "", sEnd, sEndPoint, sEng, true, sOnly);

                        sProcInfo = Reader.Read(number);
                    }
                    break;
            }

            /// Kiem ky tu dau tien la Hoa
            if (!string.IsNullOrEmpty(sProcInfo))
            {
                string Ky_tu_dau = sProcInfo.Substring(0, 1);
                sProcInfo = Ky_tu_dau.Trim().ToUpper() + sProcInfo.Trim().Substring(1);
            }

            SysLib.SysObject _Remote = null;
            SysLib.RemotingClient.InitClientRemoteObject(ref _Remote);
            // When M_CHK_DAU_PHAY is "0", every comma is removed, including the separators the
            // Vietnamese reader puts between digit groups: "một nghìn, hai trăm" becomes "một
            // nghìn hai trăm".
            if (_Remote.GetOption("M_CHK_DAU_PHAY").ToString().Trim().Equals("0"))
                sProcInfo = sProcInfo.Replace(",", "");

            return sProcInfo;
        }

        /// <summary>
        /// Reads dollars and cents with a two-digit fraction: 12.5 gives "Twelve Dollar Fifty Cent"
        /// and 12 gives "Twelve Dollar Only". Neither capitalization nor the comma option is
        /// applied here.
        /// </summary>
        public static string ReadEng(double number)
        {
            EnglishNumberReader Reader;
            Reader = new EnglishNumberReader("", "", " Dollar ", "Cent", 1, true, " Only");
            return Reader.Read(number);
        }

        /// <summary>
        /// Uses the same point-text rule as Read, with every text and setting supplied by the
        /// caller and no capitalization or comma option.
        /// </summary>
        public static string ReadEng2(double number, string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, bool bDiv100, string sOnly)
        {
            EnglishNumberReader Reader;
            if ((number * 100) % 100 != 0)
                Reader = new EnglishNumberReader(sBegin, sPoint, sEnd, sEndPoint, sRead, bDiv100, sOnly);
            else
                Reader = new EnglishNumberReader(sBegin, "", sEnd, sEndPoint, sRead, bDiv100, sOnly);

            return Reader.Read(number);
        }
    }

    

    #region Đọc số

    /// <summary>
    /// Holds the settings used by both readers and the steps that do not depend on language: sign
    /// handling and splitting a value into whole and fraction parts.
    /// </summary>
    public class ReadNumber
    {
        /// <summary>
        /// Texts and switches used when reading; the readers' Read overrides rewrite its texts in
        /// place.
        /// </summary>
        public ReadNumberSetting Setting;

        public virtual string Read(Double nNumber)
        {
            string _ReadText = "";

            // A negative value gets "âm " in front, or "negative " for English readers; both parts
            // are then read from the absolute value.
            if (nNumber < 0)
            {
                _ReadText = "âm ";
                if (this is EnglishNumberReader)
                    _ReadText = "negative ";
            }
            double nNum = nNumber;
            nNum = Math.Abs(nNum);

            _ReadText += Read(GetInteger(nNum), GetDecimal(nNum));
            return _ReadText;
        }

        /// <summary>
        /// Each reader overrides this; the base returns empty text.
        /// </summary>
        public virtual string Read(Double nIntger, Double nDecimal)
        {
            return "";
        }

        /// <summary>
        /// Drops the fraction by subtracting the remainder of division by 1: 12.75 - 0.75 = 12.
        /// </summary>
        public double GetInteger(double nNum)
        {
            return (nNum - nNum % 1d);
        }

        /// <summary>
        /// Takes the fraction digits from the number's text form rather than by arithmetic, and
        /// returns them as a whole number.
        /// </summary>
        public double GetDecimal(double nNum)
        {
            string _SDouble = nNum.ToString();
            // double.ToString follows the current culture, which may use a comma as the decimal
            // separator; replacing it lets a single search for '.' cover both cases.
            _SDouble = _SDouble.Replace(',', '.');
            int _Index = _SDouble.IndexOf(".");
            if (_Index > 0)
            {
                _SDouble = _SDouble.Substring(_Index + 1);
                while (_SDouble.EndsWith("0"))
                {
                    _SDouble = _SDouble.Substring(0, _SDouble.Length - 1);
                }
                // With Setting.Read 1 the digits are padded or cut to exactly two: 12.5 gives 50,
                // and 12.756 gives 75 (cut, not rounded). Otherwise the leading zero is lost in
                // parsing, so 12.05 gives 5.
                if (Setting.Read == 1)
                    _SDouble = _SDouble.PadRight(2, '0').Substring(0, 2);
                try
                {
                    return double.Parse(_SDouble);
                }
                catch (Exception)
                {
                    // Digits that fail to parse count as no fraction.
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }


        public ReadNumber()
        {
            Setting.IsMultiplicationForHundred = true;
        }

        public ReadNumber(ReadNumberSetting ReadSetting)
        {
            Setting = ReadSetting;
        }

        public ReadNumber(string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, string sOnly)
        {
            Setting.BeginText = sBegin;
            Setting.PointText = sPoint;
            Setting.EndText = sEnd;
            Setting.EndPointText = sEndPoint;
            Setting.Read = sRead;
            Setting.Only = sOnly;
            Setting.IsMultiplicationForHundred = true;
        }

        /// <summary>
        /// Same as the six-argument constructor, except that bDiv100 sets
        /// IsMultiplicationForHundred instead of true.
        /// </summary>
        public ReadNumber(string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, bool bDiv100, string sOnly)
        {
            Setting.BeginText = sBegin;
            Setting.PointText = sPoint;
            Setting.EndText = sEnd;
            Setting.EndPointText = sEndPoint;
            Setting.Read = sRead;
            Setting.Only = sOnly;
            Setting.IsMultiplicationForHundred = bDiv100;
        }
    }

    /// <summary>
    /// Reads numbers in Vietnamese, three digits at a time, using linh before a unit when the tens
    /// digit is zero, and the forms mốt, lăm and tư after tens words.
    /// </summary>
    public class VietnameseNumberReader : ReadNumber
    {
        /// <summary>
        /// Every word starts with a space so pieces can be joined directly; entries 0 to 9 are
        /// looked up by digit.
        /// </summary>
        public string[] Digits = { " không", " một", " hai", " ba", " bốn", " năm", " sáu", " bảy", " tám", " chín", " mười", " mốt", " tư", " lăm" };

        /// <summary>
        /// ReadFourAs replaces the word for 4 after linh and after a tens word of twenty or more.
        /// ReadOddAs is the word put before a unit when the tens digit is zero. The constructors
        /// set them to bốn and linh.
        /// </summary>
        public string ReadFourAs { get; set; }
        public string ReadOddAs { get; set; }


        /// <summary>
        /// When this is "1", every group below the top one spells out its hundreds word even when
        /// its hundreds digit is zero; any other value does that only for the lowest group of a
        /// number with more than one group.
        /// </summary>
        public string ReadNumType { get; set; }

        public VietnameseNumberReader()
        {
            ReadFourAs = Digits[4];
            ReadOddAs = " linh";
            // Of the Vietnamese constructors, only this one sets a default point text, phẩy.
            Setting.PointText = " phẩy";
        }

        public VietnameseNumberReader(string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, string sOnly)
            : base(sBegin, sPoint, sEnd, sEndPoint, sRead, sOnly)
        {
            ReadFourAs = Digits[4];
            ReadOddAs = " linh";
        }

        public VietnameseNumberReader(string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, bool bDiv100, string sOnly)
            : base(sBegin, sPoint, sEnd, sEndPoint, sRead, bDiv100, sOnly)
        {
            ReadFourAs = Digits[4];
            ReadOddAs = " linh";
        }

        /// <summary>
        /// Index 1 is the units group and has no word; 2 to 5 give nghìn, triệu, tỷ and nghìn tỷ.
        /// Any other index gives no word, so groups above the fifth are read without a scale word.
        /// </summary>
        string Scale(int nIndex)
        {
            switch (nIndex)
            {
                case 0:
                    return ("");
                case 1:
                    return ("");
                case 2:
                    return (" nghìn");
                case 3:
                    return (" triệu");
                case 4:
                    return (" tỷ");
                case 5:
                    return (" nghìn tỷ");
                default:
                    return ("");
            }
        }

        /// <summary>
        /// First normalizes the texts in Setting in place: the begin text ends in one space, the
        /// others start with one, and a point text of "," gets none. The parts can then be joined
        /// with no extra spacing. Running this again on an already normalized Setting leaves it
        /// unchanged.
        /// </summary>
        public override string Read(double nIntger, double nDecimal)
        {
            string integerStr = string.Empty;
            string decimalStr = string.Empty;
            Setting.BeginText = Setting.BeginText.Trim() + " ";
            Setting.PointText = string.IsNullOrEmpty(Setting.PointText) ? "" : (Setting.PointText.Trim().Equals (",") ? "" : " ")+Setting.PointText.Trim();
            Setting.EndPointText = string.IsNullOrEmpty(Setting.EndPointText) ? "" : " " + Setting.EndPointText.Trim();
            Setting.EndText = string.IsNullOrEmpty(Setting.EndText) ? "" : " " + Setting.EndText.Trim();
            Setting.Only = string.IsNullOrEmpty(Setting.Only) ? "" : " " + Setting.Only.Trim();

            if (nIntger < 0)
            {
                nIntger = Math.Abs(nIntger);
            }
            integerStr += ReadNum(nIntger).Trim();
            // A zero fraction is not read at all, which also leaves out the point text.
            if (nDecimal > 0)
            {
                // With Setting.Read 0, trailing zeros of the fraction are dropped before reading,
                // so 50 becomes 5.
                if (Setting.Read == 0)
                {
                    string sDecimal = nDecimal.ToString().Trim();
                    bool bContinue = true;
                    while (sDecimal.Length > 0 && bContinue)
                    {
                        if (sDecimal[sDecimal.Length - 1].ToString() == "0")
                            sDecimal = sDecimal.Substring(0, sDecimal.Length - 1);
                        else
                            bContinue = false;
                    }

                    nDecimal = Convert.ToDouble(sDecimal);
                }
                decimalStr = ReadNum(nDecimal).Trim();
            }
            //// CO PHAN THAP PHAN
            if (Setting.Read == 1)
            {
                // Read 1 order is begin, whole part, end, point, fraction, end-point; the only
                // text is added only when there is no fraction.
                if (nDecimal > 0)
                    return (Setting.BeginText + integerStr + Setting.EndText + Setting.PointText + " " + decimalStr + Setting.EndPointText).Trim();
                else
                {
                    //THEM DORSAREL VAO CUOI CUA KET QUA
                    return (Setting.BeginText + integerStr + Setting.EndText + Setting.Only).Trim();
                }
            }
            else
            {
                // Other Read values put the end text after the fraction: with begin "", point phẩy
                // and end mét, 3.5 gives "ba phẩy năm mét". The only text again appears only
                // without a fraction.
                if (nDecimal > 0)
                {
                    decimalStr = Setting.PointText + " " + decimalStr + Setting.EndPointText;
                    return (Setting.BeginText + integerStr + decimalStr + Setting.EndText).Trim();
                }
                return (Setting.BeginText + integerStr + decimalStr + Setting.EndText + Setting.Only).Trim();
            }
        }


        /// <summary>
        /// Zero reads as Không. Otherwise groups of three are read from the lowest up, each one put
        /// in front, with a comma between two non-empty groups: 1234 gives "một nghìn, hai trăm ba
        /// mươi bốn".
        /// </summary>
        string ReadNum(double nNum)
        {
            if (nNum == 0)
                return ("Không");
            else
            {
                string sReturn = "";
                double nInt = nNum - nNum % 1;
                int nGroupIndex = 1;
                while (nInt > 0)
                {
                    // nNum < 1000 tells ReadGroup3Num that the whole number is a single group.
                    string Group3NumText = ReadGroup3Num(nInt, nGroupIndex, nNum < 1000);
                    if (nGroupIndex > 1 && !string.IsNullOrEmpty(sReturn.Trim()) && !string.IsNullOrEmpty(Group3NumText.Trim()))
                        sReturn = Group3NumText + "," + sReturn;
                    else
                        sReturn = Group3NumText + sReturn;
                    // This division is not integral: 1234 becomes 1.234, whose truncated
                    // remainder, 1, is the next group. The value keeps shrinking toward zero
                    // instead of reaching it, and each extra pass reads a group of 0, which yields
                    // empty text and adds no comma.
                    nInt = nInt / 1000;
                    nGroupIndex++;
                }
                return sReturn;
            }
        }

        /// <summary>
        /// Reads the lowest three digits of nNum after truncation, followed by the scale word for
        /// nGroupIndex; a group of 0 yields empty text, scale word included.
        /// </summary>
        string ReadGroup3Num(double nNum, int nGroupIndex, bool bIsOneGroupOnly)
        {
            int nGroup = (int)(nNum % 1000);
            int nhundreds = nGroup / 100;
            int ntens = (nGroup % 100) / 10;
            int nunits = nGroup % 10;
            string sReturn = "";
            if (nNum == 0)
                return "";
            else if (nhundreds == 0 && ntens == 0 && nunits == 0)
                return "";

            // ReadNumType = 1: Viết đúng theo ngôn ngữ Anh, Việt
            // 501 = Năm trăm linh một, 507 = Năm trăm linh bảy
            // Nếu không thì Viết theo kiểu truyền thống Việt Nam
            if (string.IsNullOrEmpty(ReadNumType) || ReadNumType != "1")
            {
                // In the traditional reading, a group holding only a unit is just that unit with
                // its scale when the group is not the lowest or is the only one, so 5 reads năm.
                // The lowest group of a longer number always gets its hundreds word, so 1003 reads
                // "một nghìn, không trăm linh ba".
                if (nhundreds == 0 && ntens == 0 && nunits != 0 && (nGroupIndex > 1 || bIsOneGroupOnly))
                    return Digits[nunits] + this.Scale(nGroupIndex);
                else if (nhundreds > 0 || !(!(nGroupIndex == 1 && nhundreds == 0) || bIsOneGroupOnly))
                    sReturn += Digits[nhundreds] + " trăm";
            }
            else
            {
                // Here nNum < 1000 marks the top group, the only one read without a zero hundreds
                // word. In this branch 2005000 reads "hai triệu, không trăm linh năm nghìn"; in
                // the traditional branch it reads "hai triệu, năm nghìn".
                if (nhundreds == 0 && ntens == 0 && nunits != 0 && nNum < 1000)
                    return Digits[nunits] + this.Scale(nGroupIndex);
                // 201 = Hai trăm linh một, 207 = Hai trăm linh bảy
                else if (nhundreds != 0 || ntens == 0 || !(nNum < 1000))
                    sReturn += sReturn + Digits[nhundreds] + " trăm";
            }


            // A zero tens digit with a unit reads ReadOddAs and then the unit, with ReadFourAs
            // standing in for 4: 105 reads "một trăm linh năm".
            if (ntens == 0)
            {
                if (nunits != 0)
                {
                    sReturn += ReadOddAs;/*"linh";*/
                    if (nunits == 4)
                        sReturn += ReadFourAs;/*"tư";*/
                    else
                        sReturn += Digits[nunits];
                }
            }
            else
            {
                // Ten to nineteen read mười, then lăm for 5 or the plain digit word otherwise, so
                // 14 stays "mười bốn" even when ReadFourAs is tư.
                if (ntens == 1)
                {
                    sReturn += " mười";
                    if (nunits == 5)
                        sReturn += " lăm";
                    else if (nunits > 0)
                        sReturn += Digits[nunits];
                }
                else
                {
                    // Twenty and up read the digit word and mươi, then lăm for 5, mốt for 1 and
                    // ReadFourAs for 4: 21 reads "hai mươi mốt".
                    sReturn += Digits[ntens] + " mươi";
                    if (nunits == 5)
                        sReturn += " lăm";
                    else if (nunits != 0)
                    {
                        if (nunits == 1)
                            sReturn += " mốt";
                        else
                        {
                            if (nunits == 4)
                                sReturn += ReadFourAs;
                            else
                                sReturn += Digits[nunits];
                        }
                    }
                }
            }

            return sReturn + this.Scale(nGroupIndex);
        }
    }


    /// <summary>
    /// Reads numbers in English words, three digits at a time, taking the words from fixed-width
    /// tables.
    /// </summary>
    public class EnglishNumberReader : ReadNumber
    {
        /// <summary>
        /// Each word sits in a 9-character cell, so the word for n starts at n * 9 and is trimmed
        /// when taken. cDigits covers 0 to 19, cTens covers tens starting at Ten, and cScale holds
        /// the group words, with a blank cell for the units group.
        /// </summary>
        public string cDigits = "Zero     One      Two      Three    Four     Five     Six      Seven    Eight    Nine     Ten      Eleven   Twelve   Thirteen Fourteen Fifteen  Sixteen  SeventeenEighteen NineTeen ";
        public string cTens = "Ten      Twenty   Thirty   Forty    Fifty    Sixty    Seventy  Eighty   Ninety   ";
        public string cScale = "         Thousand Million  Billion  Trillion *********";

        public EnglishNumberReader()
        {
            Setting.IsMultiplicationForHundred = true;
        }

        public EnglishNumberReader(string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, string sOnly)
            : base(sBegin, sPoint, sEnd, sEndPoint, sRead, sOnly)
        {
        }

        public EnglishNumberReader(string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, bool bDiv100, string sOnly)
            : base(sBegin, sPoint, sEnd, sEndPoint, sRead, bDiv100, sOnly)
        {
        }

        /// <summary>
        /// Normalizes Setting like the Vietnamese reader, except that here the end-point text loses
        /// its leading space when the point text is ","; the layout and the fraction rules match
        /// the Vietnamese reader.
        /// </summary>
        public override string Read(double nIntger, double nDecimal)
        {
            Setting.BeginText = Setting.BeginText.Trim() + " ";
            Setting.PointText = string.IsNullOrEmpty(Setting.PointText) ? "" : " " + Setting.PointText.Trim();
            Setting.EndPointText = string.IsNullOrEmpty(Setting.EndPointText) ? "" : (Setting.PointText.Trim().Equals(",") ? "" : " ")+Setting.EndPointText.Trim();
            Setting.EndText = string.IsNullOrEmpty(Setting.EndText) ? "" : " " + Setting.EndText.Trim();
            Setting.Only = string.IsNullOrEmpty(Setting.Only) ? "" : " " + Setting.Only.Trim();

            string readText = "";

            if (nIntger < 0)
            {
                nIntger = Math.Abs(nIntger);
            }
            readText += ReadNum(nIntger).Trim();

            string decimalText = string.Empty;

            if (nDecimal > 0)
            {
                // As in the Vietnamese reader, Read 0 drops the fraction's trailing zeros before
                // reading it.
                if (Setting.Read == 0)
                {
                    string sDecimal = nDecimal.ToString().Trim();
                    bool bContinue = true;
                    while (sDecimal.Length > 0 && bContinue)
                    {
                        if (sDecimal[sDecimal.Length - 1].ToString() == "0")
                            sDecimal = sDecimal.Substring(0, sDecimal.Length - 1);
                        else
                            bContinue = false;
                    }

                    nDecimal = Convert.ToDouble(sDecimal);
                }
                decimalText = ReadNum(nDecimal).Trim();
            }
            // With Read 1 the end text comes before the point and the fraction, giving a
            // dollars-and-cents order.
            if (Setting.Read == 1)
            {
                //// CO PHAN THAP PHAN
                if (nDecimal > 0)
                    return (Setting.BeginText + readText + Setting.EndText + Setting.PointText + " " + decimalText + Setting.EndPointText).Trim();
                else
                    //THEM DORSAREL VAO CUOI CUA KET QUA
                    return (Setting.BeginText + readText + Setting.EndText + Setting.Only).Trim();
            }
            else
            {
                // Other Read values put the end text last; the only text is added only when there
                // is no fraction.
                if (nDecimal > 0)
                {
                    decimalText = Setting.PointText + " " + decimalText + Setting.EndPointText;
                    return (Setting.BeginText + readText + decimalText + Setting.EndText).Trim();
                }

                return (Setting.BeginText + readText + decimalText + Setting.EndText + Setting.Only).Trim();
            }
        }

        /// <summary>
        /// Reads groups of three from the lowest up, putting each in front with its scale word:
        /// 1234 gives "One Thousand Two Hundred Thirty Four".
        /// </summary>
        string ReadNum(double nNum)
        {
            double Num = nNum;
            string Ret = "";
            string SubRet = "";
            int nDigit = 0;
            int iEnd = 0;

            while (Num > 0)
            {
                int nInt = (int)(Num % 1000);
                // Is0 is true when the group is non-zero. A zero group gets no scale word, so
                // 1000000 reads "One Million", not "One Million Thousand".
                bool Is0 = !(nInt == 0);
                int nHundreds, nTens;
                // The division is not integral, as in the Vietnamese reader, so the value shrinks
                // toward zero; the later zero groups leave Ret unchanged.
                Num = Num / 1000;
                nHundreds = nInt / 100;
                nInt = nInt % 100;
                SubRet = "";

                if (nHundreds > 0)
                    SubRet = cDigits.Substring(nHundreds * 9, 9).Trim() + " Hundred ";
                if (nInt != 0)
                {
                    if (nInt < 20)
                        SubRet += cDigits.Substring(nInt * 9, 9).Trim();
                    else
                    {
                        nDigit = nInt % 10;
                        // cTens starts at Ten, so tens digit t sits in cell t - 1: 34 takes cell
                        // 2, Thirty, and then Four.
                        nTens = nInt / 10 - 1;
                        SubRet += cTens.Substring(nTens * 9, 9).Trim();
                        if (nDigit > 0)
                            SubRet += " " + cDigits.Substring(nDigit * 9, 9);
                    }
                }
                // The lowest group sets Ret directly; higher groups are put in front of it.
                if (iEnd > 0)
                {
                    if (Is0)
                        Ret = (SubRet.Trim() + " " + cScale.Substring(iEnd * 9, 9).Trim() + " " + Ret).Trim();
                    else
                        Ret = (SubRet.Trim() + " " + Ret).Trim();
                }
                else
                    Ret = SubRet.Trim();
                iEnd++;
            }
            // Zero gives the untrimmed Zero cell; Read trims it.
            if (Ret.Equals(""))
                Ret = cDigits.Substring(0, 9);

            return Ret;
        }
    }
    #endregion
}
