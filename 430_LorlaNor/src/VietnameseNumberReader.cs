/*
 * Reads a number in Vietnamese words. ReadNumber.Read(double) splits the number into integer and
 * decimal parts, and the result is wrapped in the label texts held in Setting. ReadNum walks the
 * integer in three-digit groups from the lowest, ReadGroup3Num spells each group with its scale
 * word from Scale, and non-empty groups are joined with commas. ReadFourAs, ReadOddAs and
 * ReadNumType adjust how four, a missing tens digit and inner groups are read, and must be set
 * before Read.
 */
namespace LorlaNor
{
    using SysLib;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Resources;
    public class VietnameseNumberReader : ReadNumber
    {
        #region Ten property
        /// <summary>
        /// Chuỗi Chữ tư cần đọc
        /// </summary>
        public String ReadFourAs { get; set; }
        /// <summary>
        /// Chuỗi Chữ lẻ cần đọc
        /// </summary>
        public String ReadOddAs { get; set; }
        /// <summary>
        ///  Cách đọc số (Nếu = 1 thì đọc số như cách đọc số LC)
        /// </summary>
        public String ReadNumType { get; set; }
        #endregion

        #region Set value

        #region Arrays

        /// <summary>
        /// Dãy số chữ
        /// </summary>
        public String[] Digits = {" không", " một", " hai", " ba", " bốn", " năm", " sáu", 
                                     " bảy", " tám", " chín", " mười", " mốt",
                                      " tư", " lăm"};


        #endregion
        #endregion

        #region Initialize
        /// <summary>
        /// The parameterless constructor also sets the point label to " phẩy"; the other
        /// constructors take it from sPoint.
        /// </summary>
        public VietnameseNumberReader()
        {
            this.ReadFourAs = this.Digits[4];
            ReadOddAs = " linh";
            Setting.PointText = " phẩy";
        }
        public VietnameseNumberReader(String sBegin, String sPoint, String sEnd, String sEndPoint, int sRead, String sOnly)
            : base(sBegin, sPoint, sEnd, sEndPoint, sRead, sOnly)
        {
            this.ReadFourAs = this.Digits[4];
            ReadOddAs = " linh";
        }
        public VietnameseNumberReader(String sBegin, String sPoint, String sEnd, String sEndPoint, int sRead, bool bDiv100, String sOnly)
            : base(sBegin, sPoint, sEnd, sEndPoint, sRead, bDiv100, sOnly)
        {
            this.ReadFourAs = this.Digits[4];
            ReadOddAs = " linh";
        }
        #endregion

        #region Overrides

        #region Private

        /// <summary>
        /// Gives the scale word for a group counted from 1 at the units: 2 is nghìn, 3 triệu, 4 tỷ,
        /// 5 nghìn tỷ. Group 1 and any group past 5 get no word.
        /// </summary>
        private String Scale(int nIndex)
        {
            switch (nIndex)
            {
                case 0: return "";
                case 1: return "";
                case 2: return " nghìn";
                case 3: return " triệu";
                case 4: return " tỷ";
                case 5: return " nghìn tỷ";
                default:
                    return "";

            }
        }

        #endregion

        public override string Read(double nIntger, double nDecimal)
        {
            string sRead = string.Empty;
            string sReadPhanLe = string.Empty;

            // The labels are rewritten in place: each gets one leading space, BeginText gets one
            // trailing space, and a "," point label gets no space. Calling Read again on the same
            // instance therefore yields the same texts.
            Setting.BeginText = Setting.BeginText.Trim() + " ";
            Setting.PointText = string.IsNullOrEmpty(Setting.PointText) ? "" : (Setting.PointText.Trim().Equals(",") ? "" : " ") + Setting.PointText.Trim();
            Setting.EndPointText = string.IsNullOrEmpty(Setting.EndPointText) ? "" : " " + Setting.EndPointText.Trim();
            Setting.EndText = string.IsNullOrEmpty(Setting.EndText) ? "" : " " + Setting.EndText.Trim();
            Setting.Only = string.IsNullOrEmpty(Setting.Only) ? "" : " " + Setting.Only.Trim();

            // Negative integers are prefixed with "âm" and read as their absolute value.
            if (nIntger < 0)
            {
                sRead += "âm ";
                nIntger = Math.Abs(nIntger);
            }
            sRead += ReadNum(nIntger).Trim();

            if (nDecimal > 0)
            {
                // In mode 0, trailing zeros are cut from the decimal value, so 120 is read as 12.
                // In mode 1, GetDecimal has already supplied two digits, so 12.5 gives 50.
                if (Setting.Read == 0)
                {
                    string sTam = nDecimal.ToString().Trim();
                    bool bContinue = true;
                    while (sTam.Length > 0 && bContinue != false)
                    {
                        char ch = sTam[sTam.Length - 1];
                        if (ch.ToString() == "0")
                            sTam = sTam.Substring(0, sTam.Length - 1);
                        else
                            bContinue = false;
                    }
                    nDecimal = Convert.ToDouble(sTam);
                }
                sReadPhanLe = ReadNum(nDecimal).Trim();
            }

            // Mode 1 yields "[begin] integer [end] [point] decimal [endpoint]", while other modes
            // put the end label after the decimal part. Only is appended just when there is no
            // decimal part.
            if (Setting.Read == 1)
            {
                if (nDecimal > 0)
                    return (Setting.BeginText + sRead + Setting.EndText + Setting.PointText + " " + sReadPhanLe + Setting.EndPointText).Trim();
                else
                    return (Setting.BeginText + sRead + Setting.EndText + Setting.Only).Trim();
            }
            else
            {
                if (nDecimal > 0)
                {
                    sReadPhanLe = Setting.PointText + " " + sReadPhanLe + Setting.EndPointText;
                    return (Setting.BeginText + sRead + sReadPhanLe + Setting.EndText).Trim();
                }
                return (Setting.BeginText + sRead + sReadPhanLe + Setting.EndText + Setting.Only).Trim();
            }
        }

        String ReadNum(double nNum)
        {
            if (nNum == 0)
                return "Không";

            string sRead = "";
            // Each pass reads the lowest three digits that remain, then divides by 1000 without
            // rounding. The int cast in ReadGroup3Num drops the fraction: 1234 gives 234, then 1
            // with " nghìn", then only empty groups.
            double nPhanNguyen = nNum - nNum % 1;
            int nIndex = 1;
            while (nPhanNguyen > 0)
            {
                string temp = ReadGroup3Num(nPhanNguyen, nIndex, nNum < 1000);
                // A comma goes before the higher group only when both it and the text already
                // built are non-empty. For example, 1000005 gives "một triệu, không trăm linh
                // năm", and the empty middle group adds nothing.
                if (nIndex > 1 && !string.IsNullOrEmpty(sRead.Trim()) && !string.IsNullOrEmpty(temp.Trim()))
                    sRead = temp + "," + sRead;
                else
                    sRead = temp + sRead;
                nPhanNguyen = nPhanNguyen / 1000;
                nIndex++;
            }
            return sRead;
        }

        /// <summary>
        /// nTrieu holds the hundreds digit, nChuc the tens and nDonVi the units. bIsOneGroupOnly is
        /// true when the whole number is below 1000.
        /// </summary>
        String ReadGroup3Num(double nNum, int nGroupIndex, bool bIsOneGroupOnly)
        {
            int nTemp = (int)(nNum % 1000);
            int nTrieu = (int)(nTemp / 100);
            int nChuc = (int)((nTemp % 100) / 10);
            int nDonVi = (int)(nTemp % 10);

            String sRead = "";

            if (nNum == 0)
                return "";

            if (nTrieu == 0 && nChuc == 0 && nDonVi == 0)
                return "";

            // In the default mode, a group made of only a units digit is read bare when it is a
            // higher group or the only group: 5 gives "năm", and the top group of 1005 gives "một
            // nghìn". "không trăm" is added only to the lowest group of a larger number.
            if (string.IsNullOrEmpty(ReadNumType) || ReadNumType != "1")
            {
                if (nTrieu == 0 && nChuc == 0 && nDonVi != 0)
                {
                    if (nGroupIndex > 1 || bIsOneGroupOnly)
                    {
                        return (Digits[nDonVi] + Scale(nGroupIndex));
                    }
                }
                if (nTrieu > 0 || (nGroupIndex == 1 && nTrieu == 0 && !bIsOneGroupOnly))
                    sRead += Digits[nTrieu] + " trăm";
            }
            else
            {
                // With ReadNumType "1", inner groups also get "không trăm" whenever a higher group
                // exists. For example, 1050000 reads "một triệu, không trăm năm mươi nghìn"
                // instead of "một triệu, năm mươi nghìn".
                if (nTrieu == 0 && nChuc == 0 && nDonVi != 0 && nNum < 1000)
                {
                    return (Digits[nDonVi] + Scale(nGroupIndex));
                }
                if (nTrieu != 0 || nChuc == 0 || !(nNum < 1000))
                    sRead += sRead + Digits[nTrieu] + " trăm";
            }
            // When there is no tens digit, ReadOddAs comes before the units: 104 gives "một trăm
            // linh bốn", or "tư" at the end when ReadFourAs is set to it.
            if (nChuc == 0)
            {
                if (nDonVi != 0)
                {
                    sRead += this.ReadOddAs;
                    if (nDonVi == 4)
                        sRead += this.ReadFourAs;
                    else
                        sRead += Digits[nDonVi];
                }
            }
            else if (nChuc == 1)
            {
                // A tens digit of one is read "mười", and a units 5 after it is read "lăm", so 15
                // gives "mười lăm".
                sRead += " mười";
                if (nDonVi == 5)
                    sRead += " lăm";
                else if (nDonVi > 0)
                    sRead += Digits[nDonVi];
            }
            else
            {
                // From 20 upward, 21 reads "hai mươi mốt" and 25 reads "hai mươi lăm", while 24
                // uses ReadFourAs.
                sRead += Digits[nChuc] + " mươi";
                if (nDonVi == 5)
                    sRead += " lăm";
                else if (nDonVi != 0)
                {
                    if (nDonVi == 1)
                        sRead += " mốt";
                    else if (nDonVi == 4)
                        sRead += this.ReadFourAs;
                    else
                        sRead += Digits[nDonVi];
                }
            }
            return sRead + Scale(nGroupIndex);
        }
        #endregion
    }

}
