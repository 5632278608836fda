namespace LorlaNor
{
    using System;
    using System.Windows.Controls;
    using System.Resources;
    using Infragistics.Documents.Excel;
    using SysLib;

    public class ReadNumber
    {
        #region ReadNumberSetting

        /// <summary>
        /// A struct-like field that the parameterless and string constructors assign member by
        /// member.
        /// </summary>
        public ReadNumberSetting Setting;

        #endregion

        #region Initialize
        public ReadNumber()
        {
            Setting.IsMultiplicationForHundred = true;
        }

        public ReadNumber(ReadNumberSetting ReadSetting)
        {
            Setting = ReadSetting;
        }
        public ReadNumber(String sBegin, String sPoint, String sEnd, String sEndPoint, int sRead, String sOnly)
        {
            Setting.BeginText = sBegin;
            Setting.PointText = sPoint;
            Setting.EndText = sEnd;
            Setting.EndPointText = sEndPoint;
            Setting.Read = sRead;
            Setting.Only = sOnly;
            Setting.IsMultiplicationForHundred = true;
        }
        public ReadNumber(String sBegin, String sPoint, String sEnd, String sEndPoint, int sRead, bool bDiv100, String sOnly)
        {
            Setting.BeginText = sBegin;
            Setting.PointText = sPoint;
            Setting.EndText = sEnd;
            Setting.EndPointText = sEndPoint;
            Setting.Read = sRead;
            Setting.Only = sOnly;
            Setting.IsMultiplicationForHundred = bDiv100;
        }
        #endregion

        #region Public method

        /// <summary>
        /// Đọc số
        /// </summary>
        /// <param name="nNumber">Giá trị double cần đọc</param>
        /// <returns>Kết quả đọc số dạng chuỗi</returns>
        public virtual String Read(double nNumber)
        {
            // Splits the value into a whole part and a decimal part read as digits. For example,
            // 12.05 gives 12 and 5, or 5 when Read is 1.
            return Read(GetInteger(nNumber), GetDecimal(nNumber));
        }

        /// <summary>
        /// Đọc số
        /// </summary>
        /// <param name="nIntger">Phần nguyên của số cần đọc</param>
        /// <param name="nDecimal">Phần thập phân của số cần đọc</param>
        /// <returns>Kết quả đọc số dạng chuỗi</returns>
        public virtual String Read(double nIntger, double nDecimal)
        {
            // Base reading is empty; subclasses supply the words.
            return "";
        }

        /// <summary>
        /// Phần nguyên hàn số thực
        /// </summary>
        /// <param name="nNum">Số thực</param>
        /// <returns>Phần nguyên</returns>
        public double GetInteger(double nNum)
        {
            // Truncates toward zero: -3.7 gives -3, because % keeps the sign of the dividend.
            return (nNum - nNum % 1);
        }

        /// <summary>
        /// Phần thập phân hàm số thực
        /// </summary>
        /// <param name="nNum">Số thực</param>
        /// <returns>Phần thập phân</returns>
        public double GetDecimal(double nNum)
        {
            // Uses the current culture's formatting; a comma separator is turned into a dot so the
            // search below works either way.
            String sNum = nNum.ToString();
            sNum = sNum.Replace(',', '.');
            int index = sNum.IndexOf(".");
            double nDeci;
            // Also returns 0 when the text starts with the separator.
            if (index <= 0)
                return 0;
            sNum = sNum.Substring(index + 1);
            // Strips trailing zeros. double.ToString seldom keeps them, but this guards the
            // padding step.
            while (sNum.EndsWith("0"))
                sNum = sNum.Substring(0, sNum.Length - 1); ;
            // With Read of 1, the fraction becomes exactly two digits, as in cents: ".5" becomes
            // 50 and ".123" becomes 12.
            if (Setting.Read == 1)
                sNum = sNum.PadRight(2, '0').Substring(0, 2);
            try
            {
                // An empty remainder, or exponent text such as "1E-05", fails to parse and is read
                // as 0.
                nDeci = double.Parse(sNum);
            }
            catch (Exception)
            {
                nDeci = 0;
            }
            return nDeci;
        }
        #endregion
    }
}
