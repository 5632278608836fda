/*
 * Static helpers for period dates and for reading numbers aloud, in groups: NgayTC takes a year
 * and period or a date, DocSo reads a number for a language and currency, and ReadNumber with its
 * English and Vietnamese subclasses carries constructor hooks and read methods. Every method
 * returns null, so no reader setting reaches a read call and the order of calls does not matter.
 */
using System;
using System.Data;
using System.Windows;

namespace WeltaLor // SmLib
{
    #region ----- NGAYTC -----
    public class NgayTC
    {
        /// <summary>
        /// For any year and period the value is null, and EndOfPeriod behaves the same way.
        /// </summary>
        static public object StartOfPeriod(int year, int period) 
        { 
            return null; 
        }

        static public object EndOfPeriod(int year, int period) 
        { 
            return null; 
        }

        static public object GetStartDate(DateTime date) 
        { 
            return null; 
        }

        static public object GetYearOfDate(DateTime date) 
        { 
            return null; 
        }

        static public object GetPeriodOfDate(DateTime date) 
        { 
            return null; 
        }
    }
    #endregion-----------------------------
    #region ----- DOCSO -----
    public class DocSo
    {
        /// <summary>
        /// nt_info, ma_nt and KindNT are accepted but not read, so the result is null for every
        /// number.
        /// </summary>
        static public string Read(string lan, DataRowCollection nt_info, string ma_nt, double number, bool KindNT) 
        { 
            return null; 
        }

        static public string ReadEng(double number) 
        { 
            return null; 
        }

        /// <summary>
        /// Takes the seven reader settings that ReadNumberConstructor4 takes; the value returned is
        /// still null.
        /// </summary>
        static public string ReadEng2(double number,
                                           string sBegin,
                                           string sPoint,
                                           string sEnd,
                                           string sEndPoint,
                                           int sRead,
                                           bool bDiv100,
                                           string sOnly) 
        { 
            return null; 
        }
    }
    #endregion-----------------------
    #region ----- READNUMBER -----
    public class ReadNumber
    {
        static public string Read1(LorlaNor.ReadNumber rn, double nNumber) 
        { 
            return null; 
        }

        static public string Read2(LorlaNor.ReadNumber rn, double nIntger, double nDecimal) 
        { 
            return null; 
        }

        static public object GetInteger(LorlaNor.ReadNumber rn, double nNum) 
        { 
            return null; 
        }

        static public object GetDecimal(LorlaNor.ReadNumber rn, double nNum) 
        { 
            return null; 
        }

        static public object ReadNumberConstructor1(LorlaNor.ReadNumber rn) 
        { 
            return null; 
        }

        static public object ReadNumberConstructor2(LorlaNor.ReadNumber rn, LorlaNor.ReadNumberSetting ReadSetting) 
        { 
            return null; 
        }

        static public object ReadNumberConstructor3(LorlaNor.ReadNumber rn, string sBegin, string sPoint, string sEnd,string sEndPoint, int sRead, string sOnly) 
        { 
            return null; 
        }

        static public object ReadNumberConstructor4(LorlaNor.ReadNumber rn, string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, bool bDiv100, string sOnly) 
        { 
            return null; 
        }
    }
    #endregion--------------------------
    #region ----- ENGLISHNUMBERREADER -----
    /// <summary>
    /// Derives from ReadNumber, so ReadNumber's static methods can also be named through
    /// EnglishNumberReader.
    /// </summary>
    public class EnglishNumberReader : ReadNumber
    {
        static public object EnglishNumberReaderConstructor(LorlaNor.EnglishNumberReader enr) 
        { 
            return null; 
        }

        /// <summary>
        /// Overload resolution picks this version for seven settings and the next one when the bool
        /// bDiv100 is also passed.
        /// </summary>
        static public object EnglishNumberReaderConstructor(LorlaNor.EnglishNumberReader enr,
                                                string sBegin,
                                                string sPoint,
                                                string sEnd,
                                                string sEndPoint,
                                                int sRead,
                                                string sOnly) 
        { 
            return null; 
        }

        static public object EnglishNumberReaderConstructor(LorlaNor.EnglishNumberReader enr,
                                                string sBegin,
                                                string sPoint,
                                                string sEnd,
                                                string sEndPoint,
                                                int sRead,
                                                bool bDiv100,
                                                string sOnly) 
        { 
            return null; 
        }

        static public string Read(LorlaNor.EnglishNumberReader enr, double nIntger, double nDecimal) 
        { 
            return null; 
        }

        static public string ReadNum(LorlaNor.EnglishNumberReader enr, double nNum) 
        { 
            return null; 
        }
    }
    #endregion-------------------------------
    #region ----- VIETNAMESENUMBERREADER -----
    /// <summary>
    /// Also derives from ReadNumber; its constructor hooks are numbered, unlike the English class's
    /// overloads.
    /// </summary>
    public class VietnameseNumberReader : ReadNumber
    {
        static public object VietnameseNumberReaderConstructor1(LorlaNor.VietnameseNumberReader vnr) 
        { 
            return null; 
        }

        static public object VietnameseNumberReaderConstructor2(LorlaNor.VietnameseNumberReader vnr,
                                                string sBegin,
                                                string sPoint,
                                                string sEnd,
                                                string sEndPoint,
                                                int sRead,
                                                string sOnly) 
        { 
            return null; 
        }

        static public object VietnameseNumberReaderConstructor3(LorlaNor.VietnameseNumberReader vnr,
                                                string sBegin,
                                                string sPoint,
                                                string sEnd,
                                                string sEndPoint,
                                                int sRead,
                                                bool bDiv100,
                                                string sOnly) 
        { 
            return null; 
        }

        /// <summary>
        /// Returns null for any group index.
        /// </summary>
        static public string Scale(LorlaNor.VietnameseNumberReader vnr, int nIndex) 
        { 
            return null; 
        }

        static public string Read(LorlaNor.VietnameseNumberReader vnr, double nIntger, double nDecimal) 
        { 
            return null; 
        }

        static public string ReadNum(LorlaNor.VietnameseNumberReader vnr, double nNum) 
        { 
            return null; 
        }

        /// <summary>
        /// nGroupIndex and bIsOneGroupOnly are not read, so every group gives a null string.
        /// </summary>
        static public string ReadGroup3Num(LorlaNor.VietnameseNumberReader vnr, double nNum, int nGroupIndex, bool bIsOneGroupOnly) 
        { 
            return null; 
        }
    }
    #endregion----------------------------------
}
