/*
 * Converts an amount into words in Vietnamese ("V") or English ("E"), using label texts and a read
 * mode taken from rows of a currency table matched on ma_nt. Read finds the currency's row and
 * takes its labels either from that row or from the row named by its ma_nt0 column. It then builds
 * a VietnameseNumberReader or EnglishNumberReader and upper-cases the first character of the
 * result. Options fetched through a remoting SysObject on every call change how four is read in
 * Vietnamese and decide whether commas are kept. ReadEng and ReadEng2 bypass the table and use
 * fixed or caller-supplied labels.
 */
namespace LorlaNor
{
    using SysLib;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Data;
    using System.Resources;
    public class DocSo
    {
        /// <summary>
        /// Returns an empty string when lan is neither "V" nor "E" or when no row's ma_nt matches.
        /// The match trims both sides but is case-sensitive.
        /// </summary>
        public static string Read(string lan, DataRowCollection nt_info,string ma_nt, double number, bool KindNT)
        {
            string m_return = string.Empty;
            switch (lan)
            {
                case "V":
                    {
                        // mami comes from the first row of the table, not from the matched row. It
                        // is empty when the table has no rows or no read_num_type column, and it
                        // becomes the reader's ReadNumType.
                        string mami = "";
                        if (nt_info.Count > 0)
                            if (nt_info[0].Table.Columns.Contains("read_num_type"))
                                mami = nt_info[0]["read_num_type"].ToString().Trim();
                        DataRow dr = null;
                        // The first row whose trimmed ma_nt equals the requested code wins; later
                        // duplicates are ignored.
                        for (int i = 0; i < nt_info.Count; i++)
                        {
                            if (nt_info[i]["ma_nt"].ToString().Trim().Equals(ma_nt.Trim()))
                            {
                                dr = nt_info[i];
                                break;
                            }
                        }
                        if (dr != null)
                        {
                            //{ Kindnt có nghĩa là x lấy thông tin theo ngoại tệ, n lấy thông tin theo VND
                            string m_begin = "";
                            string m_point = "";
                            string m_end = "";
                            string m_endpoint = "";
                            string m_only = "";
                            int m_read = 1;
                            // With KindNT, every label and the read mode come from the currency's
                            // own row. Otherwise the begin, point, end and only texts come from
                            // the ma_nt0 row, while endpoint1 and doc_vie still come from the
                            // currency's row.
                            if (KindNT)
                            {
                                m_begin = dr["begin1"].ToString();
                                m_point = dr["point1"].ToString();
                                m_end = dr["end1"].ToString();
                                m_endpoint = dr["endpoint1"].ToString();
                                m_read = Convert.ToInt16(dr["doc_vie"]);
                                m_only = dr["only1"].ToString();
                            }
                            else
                            {
                                string ma_nt0 = dr["ma_nt0"].ToString();

                                DataRow dr1 = null;
                                for (int i = 0; i < nt_info.Count; i++)
                                {
                                    if (nt_info[i]["ma_nt"].ToString().Trim().Equals(ma_nt0.Trim()))
                                    {
                                        dr1 = nt_info[i];
                                        break;
                                    }
                                }
                                // If no row matches ma_nt0, every label stays empty and m_read
                                // stays 1, so only the bare number words are produced.
                                if (dr1 != null)
                                {
                                    m_begin = dr1["begin1"].ToString();
                                    m_point = dr1["point1"].ToString();
                                    m_end = dr1["end1"].ToString();
                                    m_endpoint = dr["endpoint1"].ToString();
                                    m_read = Convert.ToInt16(dr["doc_vie"]);
                                    m_only = dr1["only1"].ToString();
                                }
                            }

                            // For a zero amount read with KindNT in the currency that is the row's
                            // own ma_nt0, the begin, point and endpoint labels are dropped and
                            // end1 is restored. Here ma_nt is compared untrimmed.
                            if (number == 0)
                            {
                                if (KindNT && ma_nt.ToString().Equals(dr["ma_nt0"].ToString().Trim()))
                                {
                                    m_begin = "";
                                    m_point = "";
                                    m_end = dr["end1"].ToString();
                                    m_endpoint = "";
                                }
                            }
                            VietnameseNumberReader vnr;
                            // The point label is passed only when number × 100 leaves a nonzero
                            // remainder modulo 100. For example, 12.5 gives 1250 % 100 = 50, so
                            // the point text is kept; 12.0 gives 0, so an empty string is passed
                            // instead.
                            if ((number * 100) % 100 != 0)
                                vnr = new VietnameseNumberReader(m_begin, m_point, m_end, m_endpoint, m_read, true, m_only);
                            else
                                vnr = new VietnameseNumberReader(m_begin, "", m_end, m_endpoint, m_read, true, m_only);

                            vnr.ReadNumType = mami;
                            SysObject obj = null;
                            // A fresh SysObject is obtained for the option lookup. When
                            // M_READ_NUM_4 is "2", a units four that follows "linh" or a tens
                            // digit of 2 or more is read as " tư".
                            RemotingClient.InitClientRemoteObject(ref obj);
                            if (obj.GetOption("M_READ_NUM_4") != null && obj.GetOption("M_READ_NUM_4").ToString() == "2")
                            {
                                vnr.ReadFourAs = " tư";
                            }

                            m_return = vnr.Read(number);
                        }
                    }
                    break;
                // The English branch mirrors the Vietnamese one using the
                // begin2/point2/end2/endpoint2/only2 columns and doc_eng. It has no zero-amount
                // case and sets no ReadNumType.
                case "E":
                    DataRow dr2 = null;
                    for (int i = 0; i < nt_info.Count; i++)
                    {
                        if (nt_info[i]["ma_nt"].ToString().Trim().Equals(ma_nt.Trim()))
                        {
                            dr2 = nt_info[i];
                            break;
                        }
                    }
                    if (dr2 != null)
                    {
                        //{ Kindnt có nghĩa là x lấy thông tin theo ngoại tệ, n lấy thông tin theo VND
                        string m_begin = "";
                        string m_point = "";
                        string m_end = "";
                        string m_endpoint = "";
                        string m_only = "";
                        int m_read = 1;
                        if (KindNT)
                        {
                            m_begin = dr2["begin2"].ToString();
                            m_point = dr2["point2"].ToString();
                            m_end = dr2["end2"].ToString();
                            m_endpoint = dr2["endpoint2"].ToString();
                            m_read = Convert.ToInt16(dr2["doc_eng"]);
                            m_only = dr2["only2"].ToString();
                        }
                        else
                        {
                            string ma_nt0 = dr2["ma_nt0"].ToString();

                            DataRow dr1 = null;
                            for (int i = 0; i < nt_info.Count; i++)
                            {
                                if (nt_info[i]["ma_nt"].ToString().Trim().Equals(ma_nt0.Trim()))
                                {
                                    dr1 = nt_info[i];
                                    break;
                                }
                            }
                            if (dr1 != null)
                            {
                                m_begin = dr1["begin2"].ToString();
                                m_point = dr1["point2"].ToString();
                                m_end = dr1["end2"].ToString();
                                m_endpoint = dr2["endpoint2"].ToString();
                                m_read = Convert.ToInt16(dr2["doc_eng"]);
                                m_only = dr1["only2"].ToString();
                            }
                        }

                        EnglishNumberReader enr;
                        if ((number * 100) % 100 != 0)
                            enr = new EnglishNumberReader(m_begin, m_point, m_end, m_endpoint, m_read, true, m_only);
                        else
                            enr = new EnglishNumberReader(m_begin, "", m_end, m_endpoint, m_read, true, m_only);

                        m_return = enr.Read(number);
                    }
                    break;
            }

            // An unknown language or an unmatched currency leaves m_return empty, and it is
            // returned as it is.
            if (string.IsNullOrEmpty(m_return))
                return m_return;
            // Upper-cases the first character of the reading, e.g. "một trăm" becomes "Một trăm".
            string m_begin0 = m_return.Substring(0, 1);
            m_return = m_begin0.Trim().ToUpper() + m_return.Trim().Substring(1);
            SysObject obj0 = null;
            RemotingClient.InitClientRemoteObject(ref obj0);
            // When M_CHK_DAU_PHAY is "0", every comma is removed, including those
            // VietnameseNumberReader puts between digit groups: "một nghìn, hai trăm" becomes "một
            // nghìn hai trăm".
            if ((obj0.GetOption("M_CHK_DAU_PHAY")).ToString().Trim().Equals("0"))
            {
                m_return = m_return.Replace(",", "");
            }
            return m_return;
        }

        /// <summary>
        /// Reads in English with the fixed labels " Dollar ", "Cent" and " Only" and read mode 1.
        /// Unlike Read and ReadEng2, it passes an empty point label even for whole amounts.
        /// </summary>
        public static string ReadEng(double number)
        {
            string m_toienglish;

            EnglishNumberReader enr = new EnglishNumberReader("", "", " Dollar ", "Cent", 1, true, " Only");
            m_toienglish = enr.Read(number);
            return m_toienglish;
        }

        /// <summary>
        /// Applies the same cents check as Read: 7.25 gives 725 % 100 = 25, so sPoint is kept; 7
        /// gives 0, so an empty point label is used.
        /// </summary>
        public static string ReadEng2(double number, string sBegin, string sPoint, string sEnd, string sEndPoint, int sRead, bool bDiv100, string sOnly)
        {
            EnglishNumberReader enr;
            if ((number * 100) % 100 != 0)
                enr = new EnglishNumberReader(sBegin, sPoint, sEnd, sEndPoint, sRead, bDiv100, sOnly);
            else
                enr = new EnglishNumberReader(sBegin, "", sEnd, sEndPoint, sRead, bDiv100, sOnly);
            return enr.Read(number);
        }
    }
}
