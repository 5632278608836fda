/*
 * Keeps one year's header records (table dmpb) and their detail lines (table dmpb1) in a DataSet,
 * and the add and edit methods write to the database first and then copy the change into the
 * in-memory tables. Query fills Data from a stored procedure whose first result table is exposed
 * as Ph and second as Ct. Year must be set before Query and before any helper that numbers or
 * inserts rows, since it picks the data and is written into new keys. ValidStt, ValidTk, GetStt
 * and GetStt_rec supply checks and next numbers for new rows; UpdateEdit rewrites a header and
 * replaces all its lines; InsertCt appends generated lines, fed by GetDsVVF6 and DataF6.
 */
using System;

using System.Data;
using System.Data.SqlClient;


using System.Linq;


using System.Windows;





using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using System.Diagnostics;



namespace Gldmpb
{
    public class DataProvider
    {
        /// <summary>
        /// Holds the result of Query or whatever a caller assigns; Ph and Ct index tables 0 and 1
        /// directly and throw if it is null or has fewer tables, which IsValid tests for.
        /// </summary>
        DataSet data;
        /// <summary>
        /// Sent to the stored procedure, matched against the nam column, and embedded in generated
        /// stt_rec keys.
        /// </summary>
        int year;

        public System.Data.DataSet Data
        {
            get { return data; }
            set { data = value; }
        }

        public int Year
        {
            get { return year; }
            set { year = value; }
        }


        public void Query()
        {
            // Data is assigned before validity is tested, so an incomplete result still replaces
            // the previous one.
            SqlCommand cmd = new SqlCommand(Cmd.Store_proc);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = this.Year;

            Data = StartupBase.SysObj.ExcuteReader(cmd);
            if(!IsValid) 
                return;
        }

        /// <summary>
        /// Header table from the first result set; the UPDATE statements find a header by stt_rec,
        /// while nam and stt number it within a year.
        /// </summary>
        public System.Data.DataTable Ph
        {
            get { return Data.Tables[0]; }
        }

        /// <summary>
        /// Detail table from the second result set; a line belongs to a header through stt_rec and
        /// is numbered by the three-digit stt_rec0.
        /// </summary>
        public System.Data.DataTable Ct
        {
            get { return Data.Tables[1]; }
        }


        public bool IsValid
        {
            get
            {
                // Two tables are the minimum Ph and Ct need.
                return (Data != null && Data.Tables.Count > 1);
            }
        }
        
        
        /// <summary>
        /// Returns true when no Ph row has nam = Year and this stt, so the number is free: with stt
        /// 1 and 2 for the year, ValidStt(2) is false and ValidStt(3) is true. A primary key on
        /// (nam, stt) exists only for this lookup so Rows.Contains can search by it, and is removed
        /// so later row additions are not checked against it. Setting the key throws if Ph already
        /// holds duplicate pairs or nulls in those columns.
        /// </summary>
        public bool ValidStt(decimal stt)
        {
            Ph.PrimaryKey = new DataColumn[]{Ph.Columns["nam"], Ph.Columns["stt"]};
            bool valid = Ph.Rows.Contains(new object[]{Year, stt});
            Ph.PrimaryKey = null;
            
            return !valid;
        }


        /// <summary>
        /// Scans the records shown in the browse grid, not Ph, and returns false as soon as one has
        /// the same trimmed tk and ma_vv_me; the arguments are compared untrimmed and
        /// case-sensitive. An empty grid gives true.
        /// </summary>
        public bool ValidTk(string tk, string ma_vv_me)
        {
            
            bool valid = true;
            
            foreach (DataRecord r in StartUp.oBrowse.frmBrw.oBrowse.Records)
            {
                if (tk == r.Cells["tk"].Value.ToString().Trim() && ma_vv_me == r.Cells["ma_vv_me"].Value.ToString().Trim())
                    return false;
            }

            return valid;
        }

        /// <summary>
        /// Next stt for Year is the largest stt among Ph rows with nam = Year plus one, e.g. values
        /// 3 and 7 give 8. Compute yields DBNull when no row matches, giving 1. The unboxing cast
        /// needs the stt column to be typed decimal.
        /// </summary>
        public decimal GetStt()
        {
            object stt = Ph.Compute("MAX(stt)", String.Format("nam = {0}", Year));
            if (stt is System.DBNull || stt == null) return 1;
            else return (decimal)stt + 1;
        }

        /// <summary>
        /// Builds the next record key as "PB", the year in four digits and a five-digit counter,
        /// e.g. Year 2024 with counter 1 gives PB202400001. It reads the highest non-blank stt_rec
        /// for the year from dmpb directly rather than from Ph, so rows written since Query are
        /// counted. Descending string order matches numeric order only because the prefix and
        /// widths are fixed.
        /// </summary>
        public string GetStt_rec()
        {
            SqlCommand cmd = new SqlCommand(String.Format("SELECT TOP 1 stt_rec FROM dmpb WHERE nam = {0} AND RTRIM(stt_rec) != '' ORDER BY stt_rec DESC", Year));
            Debug.WriteLine(cmd.CommandText);
            DataSet data = StartupBase.SysObj.ExcuteReader(cmd);
            // No result, no table or no row for the year starts the counter at 1.
            if (data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
                return String.Format("PB{0:0000}{1:00000}", Year, 1);
            else
            {
                object obj = data.Tables[0].Rows[0][0];
                if (obj is System.DBNull) return String.Format("PB{0:0000}{1:00000}", Year, 1);
                int soch = 1;
                // Skipping the six-character "PB" plus year prefix leaves the counter: PB202400007
                // gives 7, which becomes PB202400008. Trailing padding is accepted by
                // int.TryParse; text that still does not parse starts again at 1.
                if (!int.TryParse(obj.ToString().Substring(6), out soch))
                    return String.Format("PB{0:0000}{1:00000}", Year, 1);
                else return String.Format("PB{0:0000}{1:00000}", Year, ++soch);
            }
        }

        /// <summary>
        /// Inserts rPh as a new header and each dCt row as its lines, then returns the Ph row
        /// copied from rPh. rPh gets its stt_rec here, overwriting any value it had, and dCt rows
        /// get the same key written into them. Rows are copied by ItemArray, so dCt and rPh must
        /// have the column order of Ct and Ph.
        /// </summary>
        public DataRow InsertNew(DataRow rPh, DataTable dCt)
        {
            rPh["stt_rec"] = GetStt_rec();

            // The creation columns date0, time0 and user_id0 reuse @Date, @Time and @User_id, so a
            // new row starts with creation and last-change stamps equal.
            string cmdtext = "INSERT INTO dmpb(nam, stt, stt_rec, ten_bt, tk, pb_vv_yn, ma_vv_me, ma_dvcs, [date], [time], [user_id], [date0], [time0], [user_id0]) VALUES(@Nam, @Stt, @Stt_rec, @Ten_bt, @Tk, @Pb_vv_yn, @Ma_vv_me, @Ma_dvcs, @Date, @Time, @User_id, @Date, @Time, @User_id)";
            SqlCommand cmd= new SqlCommand(cmdtext);
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = Year;
            cmd.Parameters.Add("@Stt", SqlDbType.Int).Value = rPh["stt"];
            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = rPh["stt_rec"];
            cmd.Parameters.Add("@Ten_bt", SqlDbType.NVarChar).Value = rPh["ten_bt"];
            cmd.Parameters.Add("@Tk", SqlDbType.Char).Value = rPh["tk"];
            cmd.Parameters.Add("@Pb_vv_yn", SqlDbType.Char).Value = rPh["pb_vv_yn"];
            cmd.Parameters.Add("@Ma_vv_me", SqlDbType.Char).Value = rPh["ma_vv_me"];
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.Char).Value = rPh["ma_dvcs"];
            cmd.Parameters.Add("@Date", SqlDbType.DateTime).Value = DateTime.Today.Date;
            // TimeOfDay.ToString() gives hh:mm:ss followed by fractions of a second; the first
            // eight characters keep hh:mm:ss, e.g. 14:05:09.1234567 becomes 14:05:09.
            cmd.Parameters.Add("@Time", SqlDbType.NVarChar).Value = DateTime.Now.TimeOfDay.ToString().Substring(0, 8); ;
            // The acting user comes from the first row of UserInfo.
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

            StartupBase.SysObj.ExcuteNonQuery(cmd);


            // A new Ph row is filled from rPh instead of adding rPh itself, since a DataRow can
            // belong to only one table; AcceptChanges marks it Unchanged so it is not a pending
            // addition.
            System.Data.DataRow ph = Ph.NewRow();
            ph.ItemArray = rPh.ItemArray;
            Ph.Rows.Add(ph);
            Ph.AcceptChanges();

            // One command declares every parameter once, and the loop only reassigns values before
            // each execution; the heso parameters are typed Decimal and all starting values are
            // replaced in the loop.
            cmdtext = "INSERT INTO dmpb1(stt_rec, stt_rec0, tk, ma_vv, ma_bpht, ma_px, ma_phi, tk_hs_no1, tk_hs_co1, tk_hs_no2, tk_hs_co2, tk_hs_no3, tk_hs_co3,  heso01, heso02, heso03, heso04, heso05, heso06, heso07, heso08, heso09, heso10, heso11, heso12)";
            cmdtext += " VALUES(@Stt_rec, @Stt_rec0, @Tk, @Ma_vv, @Ma_bpht, @Ma_px, @Ma_phi, @Tk_hs_no1, @Tk_hs_co1, @Tk_hs_no2, @Tk_hs_co2, @Tk_hs_no3, @Tk_hs_co3,  @heso01, @heso02, @heso03, @heso04, @heso05, @heso06, @heso07, @heso08, @heso09, @heso10, @heso11, @heso12)";
            cmd = new SqlCommand(cmdtext);
            cmd.Parameters.Add("@heso01", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso02", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso03", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso04", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso05", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso06", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso07", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso08", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso09", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso10", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso11", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso12", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Stt_rec0", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Tk", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Ma_bpht", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Ma_px", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Ma_phi", SqlDbType.NVarChar).Value = "";
                        
            cmd.Parameters.Add("@Tk_hs_no1", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_co1", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_no2", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_co2", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_no3", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_co3", SqlDbType.NVarChar).Value = "";

            // Lines are numbered from 001 in dCt order, so the 12th line is 012; with no dCt rows
            // only the header is written.
            int stt_rec0 = 0;
            foreach (DataRow rct in dCt.Rows)
            {
                cmd.Parameters["@Stt_rec"].Value = rPh["stt_rec"];
                cmd.Parameters["@Stt_rec0"].Value = String.Format("{0:000}", ++stt_rec0);
                cmd.Parameters["@Tk"].Value = rct["tk"];
                cmd.Parameters["@Ma_vv"].Value = rct["ma_vv"];
                cmd.Parameters["@Ma_bpht"].Value = rct["ma_bpht"];
                cmd.Parameters["@Ma_px"].Value = rct["ma_px"];
                cmd.Parameters["@Ma_phi"].Value = rct["ma_phi"];
                
                cmd.Parameters["@Tk_hs_no1"].Value = rct["tk_hs_no1"];
                cmd.Parameters["@Tk_hs_co1"].Value = rct["tk_hs_co1"];
                cmd.Parameters["@Tk_hs_no2"].Value = rct["tk_hs_no2"];
                cmd.Parameters["@Tk_hs_co2"].Value = rct["tk_hs_co2"];
                cmd.Parameters["@Tk_hs_no3"].Value = rct["tk_hs_no3"];
                cmd.Parameters["@Tk_hs_co3"].Value = rct["tk_hs_co3"];
                
                // DBNull or text that does not parse becomes 0.
                cmd.Parameters["@heso01"].Value = ParseDecimal(rct["heso01"], 0);
                cmd.Parameters["@heso02"].Value = ParseDecimal(rct["heso02"], 0);
                cmd.Parameters["@heso03"].Value = ParseDecimal(rct["heso03"], 0);
                cmd.Parameters["@heso04"].Value = ParseDecimal(rct["heso04"], 0);
                cmd.Parameters["@heso05"].Value = ParseDecimal(rct["heso05"], 0);
                cmd.Parameters["@heso06"].Value = ParseDecimal(rct["heso06"], 0);
                cmd.Parameters["@heso07"].Value = ParseDecimal(rct["heso07"], 0);
                cmd.Parameters["@heso08"].Value = ParseDecimal(rct["heso08"], 0);
                cmd.Parameters["@heso09"].Value = ParseDecimal(rct["heso09"], 0);
                cmd.Parameters["@heso10"].Value = ParseDecimal(rct["heso10"], 0);
                cmd.Parameters["@heso11"].Value = ParseDecimal(rct["heso11"], 0);
                cmd.Parameters["@heso12"].Value = ParseDecimal(rct["heso12"], 0);
                StartupBase.SysObj.ExcuteNonQuery(cmd);

                // Ct receives a copy of the values while rct stays in dCt; Ct is not accepted
                // here, so these rows remain marked Added.
                rct["stt_rec"] = rPh["stt_rec"]; 
                Ct.Rows.Add(rct.ItemArray);
            }

            return ph;
        }

        /// <summary>
        /// Rewrites the database header found by rPh's stt_rec and replaces all its lines with dCt
        /// renumbered from 001, in the database and in Ct. The key itself is not changed, and the
        /// Ph row is not updated here.
        /// </summary>
        public void UpdateEdit(DataRow rPh, DataTable dCt)
        {
            string stt_rec = rPh["stt_rec"].ToString();
            // One batch updates the header, leaving the creation stamps date0, time0 and user_id0
            // as they were, and deletes every dmpb1 line of the record; the lines are inserted
            // again one by one below.
            string cmdtext = "UPDATE dmpb SET stt = @Stt, ten_bt = @Ten_bt, tk = @Tk, pb_vv_yn = @Pb_vv_yn, ma_vv_me = @Ma_vv_me, ma_dvcs = @Ma_dvcs,[date] = @Date, [time] = @Time, [user_id] = @User_id WHERE stt_rec = @Stt_rec;\nDELETE dmpb1 WHERE stt_rec = @Stt_rec";
            SqlCommand cmd= new SqlCommand(cmdtext);
            cmd.Parameters.Add("@Stt", SqlDbType.Int).Value = rPh["stt"];
            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = rPh["stt_rec"];
            cmd.Parameters.Add("@Ten_bt", SqlDbType.NVarChar).Value = rPh["ten_bt"];
            cmd.Parameters.Add("@Tk", SqlDbType.Char).Value = rPh["tk"];
            cmd.Parameters.Add("@Pb_vv_yn", SqlDbType.Char).Value = rPh["pb_vv_yn"];
            // Ma_vv_me and Ma_dvcs still resolve because DataColumnCollection falls back to a
            // case-insensitive match when the name is unique.
            cmd.Parameters.Add("@Ma_vv_me", SqlDbType.Char).Value = rPh["Ma_vv_me"];
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.Char).Value = rPh["Ma_dvcs"];
            cmd.Parameters.Add("@Date", SqlDbType.DateTime).Value = DateTime.Today.Date;
            cmd.Parameters.Add("@Time", SqlDbType.NVarChar).Value = DateTime.Now.TimeOfDay.ToString().Substring(0, 8); ;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

            StartupBase.SysObj.ExcuteNonQuery(cmd);

            cmdtext = "INSERT INTO dmpb1(stt_rec, stt_rec0, tk, ma_vv, ma_bpht, ma_px, ma_phi, tk_hs_no1, tk_hs_co1, tk_hs_no2, tk_hs_co2, tk_hs_no3, tk_hs_co3,  heso01, heso02, heso03, heso04, heso05, heso06, heso07, heso08, heso09, heso10, heso11, heso12)";
            cmdtext += " VALUES(@Stt_rec, @Stt_rec0, @Tk, @Ma_vv, @Ma_bpht, @Ma_px, @Ma_phi, @Tk_hs_no1, @Tk_hs_co1, @Tk_hs_no2, @Tk_hs_co2, @Tk_hs_no3, @Tk_hs_co3,  @heso01, @heso02, @heso03, @heso04, @heso05, @heso06, @heso07, @heso08, @heso09, @heso10, @heso11, @heso12)";
            cmd = new SqlCommand(cmdtext);
            
            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Stt_rec0", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Tk", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Ma_bpht", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Ma_px", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Ma_phi", SqlDbType.NVarChar).Value = "";

            cmd.Parameters.Add("@Tk_hs_no1", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_co1", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_no2", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_co2", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_no3", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_co3", SqlDbType.NVarChar).Value = "";

            cmd.Parameters.Add("@heso01", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso02", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso03", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso04", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso05", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso06", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso07", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso08", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso09", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso10", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso11", SqlDbType.Decimal).Value = 0;
            cmd.Parameters.Add("@heso12", SqlDbType.Decimal).Value = 0;

            // Removes this record's old lines from Ct; i advances only when a row is kept, because
            // RemoveAt shifts the next row into position i. The match is on ToString() text, so
            // padding in stt_rec must be identical.
            for (int i = 0; i < Ct.Rows.Count; )
            {
                if (Ct.Rows[i]["stt_rec"].ToString() != stt_rec) { i++; continue; }
                Ct.Rows.RemoveAt(i);
            }
            
            int stt_rec0 = 0;
            foreach (DataRow rct in dCt.Rows)
            {
                cmd.Parameters["@Stt_rec"].Value = rPh["stt_rec"];
                cmd.Parameters["@Stt_rec0"].Value = String.Format("{0:000}", ++stt_rec0);
                cmd.Parameters["@Tk"].Value = rct["tk"];
                cmd.Parameters["@Ma_vv"].Value = rct["ma_vv"];
                cmd.Parameters["@Ma_bpht"].Value = rct["ma_bpht"];
                cmd.Parameters["@Ma_px"].Value = rct["ma_px"];
                cmd.Parameters["@Ma_phi"].Value = rct["ma_phi"];

                cmd.Parameters["@Tk_hs_no1"].Value = rct["tk_hs_no1"];
                cmd.Parameters["@Tk_hs_co1"].Value = rct["tk_hs_co1"];
                cmd.Parameters["@Tk_hs_no2"].Value = rct["tk_hs_no2"];
                cmd.Parameters["@Tk_hs_co2"].Value = rct["tk_hs_co2"];
                cmd.Parameters["@Tk_hs_no3"].Value = rct["tk_hs_no3"];
                cmd.Parameters["@Tk_hs_co3"].Value = rct["tk_hs_co3"];

                cmd.Parameters["@heso01"].Value = ParseDecimal(rct["heso01"], 0);
                cmd.Parameters["@heso02"].Value = ParseDecimal(rct["heso02"], 0);
                cmd.Parameters["@heso03"].Value = ParseDecimal(rct["heso03"], 0);
                cmd.Parameters["@heso04"].Value = ParseDecimal(rct["heso04"], 0);
                cmd.Parameters["@heso05"].Value = ParseDecimal(rct["heso05"], 0);
                cmd.Parameters["@heso06"].Value = ParseDecimal(rct["heso06"], 0);
                cmd.Parameters["@heso07"].Value = ParseDecimal(rct["heso07"], 0);
                cmd.Parameters["@heso08"].Value = ParseDecimal(rct["heso08"], 0);
                cmd.Parameters["@heso09"].Value = ParseDecimal(rct["heso09"], 0);
                cmd.Parameters["@heso10"].Value = ParseDecimal(rct["heso10"], 0);
                cmd.Parameters["@heso11"].Value = ParseDecimal(rct["heso11"], 0);
                cmd.Parameters["@heso12"].Value = ParseDecimal(rct["heso12"], 0);


                StartupBase.SysObj.ExcuteNonQuery(cmd);

                // rct gets the header key before its values are copied into Ct.
                rct["stt_rec"] = stt_rec;
                Ct.Rows.Add(rct.ItemArray);
            }
            // Accepting Ct commits the removals and new copies, along with any changes already
            // pending in Ct, so the table holds no pending changes afterwards.
            Ct.AcceptChanges();
        }

        /// <summary>
        /// Parses obj's text with the current culture; defaultvalue is parsed only when obj is
        /// null. For a non-null obj whose text does not parse, such as DBNull (empty text) or
        /// "abc", TryParse leaves d at 0.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal d = 0;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out d);
            return d;
        }

        /// <summary>
        /// Stores kieu_pb and tk on header stt_rec, then adds one line per dCt row, numbered after
        /// offset: offset 3 and two rows give 004 and 005. Only ma_vv and the tk_hs accounts vary
        /// in content, and no heso or ma_px values are inserted.
        /// </summary>
        public void InsertCt(string stt_rec, DataTable dCt, int offset, String kieu_pb, String tk, String ten_tk, String ten_tk2, DataTable dataF6)
        {
            string cmdtext = "UPDATE dmpb SET kieu_pb = @Kieu_pb, tk_tao_ds = @Tk_tao_ds WHERE stt_rec = @Stt_rec";
            SqlCommand cmd = new SqlCommand(cmdtext);
            cmd.Parameters.Add("@Tk_tao_ds", SqlDbType.NVarChar).Value = tk;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = stt_rec;
            cmd.Parameters.Add("@Kieu_pb", SqlDbType.NVarChar).Value = kieu_pb;

            StartupBase.SysObj.ExcuteNonQuery(cmd);

            cmdtext = "INSERT INTO dmpb1(stt_rec, stt_rec0, tk, ma_vv, ma_bpht, ma_phi, tk_hs_no1, tk_hs_co1, tk_hs_no2, tk_hs_co2, tk_hs_no3, tk_hs_co3 )";
            cmdtext += " VALUES(@Stt_rec, @Stt_rec0, @Tk, @Ma_vv, @Ma_bpht, @Ma_phi, @Tk_hs_no1, @Tk_hs_co1, @Tk_hs_no2, @Tk_hs_co2, @Tk_hs_no3, @Tk_hs_co3 )";
            cmd = new SqlCommand(cmdtext);
            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Stt_rec0", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Tk", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Ma_bpht", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Ma_phi", SqlDbType.NVarChar).Value = "";

            // dataF6 must have at least one row; its first row supplies all six tk_hs accounts for
            // every line.
            cmd.Parameters.Add("@Tk_hs_no1", SqlDbType.NVarChar).Value = dataF6.Rows[0]["tk_hs_no1"];
            cmd.Parameters.Add("@Tk_hs_co1", SqlDbType.NVarChar).Value = dataF6.Rows[0]["tk_hs_co1"];
            cmd.Parameters.Add("@Tk_hs_no2", SqlDbType.NVarChar).Value = dataF6.Rows[0]["tk_hs_no2"];
            cmd.Parameters.Add("@Tk_hs_co2", SqlDbType.NVarChar).Value = dataF6.Rows[0]["tk_hs_co2"];
            cmd.Parameters.Add("@Tk_hs_no3", SqlDbType.NVarChar).Value = dataF6.Rows[0]["tk_hs_no3"];
            cmd.Parameters.Add("@Tk_hs_co3", SqlDbType.NVarChar).Value = dataF6.Rows[0]["tk_hs_co3"];
            
            foreach (DataRow rct in dCt.Rows)
            {
                // Chained assignments give the parameter and the new Ct row the same value.
                DataRow row = Ct.NewRow();
                
                cmd.Parameters["@Stt_rec"].Value =
                    row["stt_rec"] = stt_rec;
                cmd.Parameters["@Stt_rec0"].Value =
                    row["stt_rec0"] = String.Format("{0:000}", ++offset);

                // With kieu_pb "1" every line takes the passed tk and account names and its ma_vv
                // from dCt; otherwise tk and names come from dCt and ma_vv is empty.
                if (kieu_pb == "1")
                {
                    cmd.Parameters["@Tk"].Value =
                        row["tk"] = tk;
                    cmd.Parameters["@Ma_vv"].Value =
                        row["ma_vv"] = rct["ma_vv"];
                    row["ten_tk"] = ten_tk;
                    row["ten_tk2"] = ten_tk2;
                }
                else
                {
                    cmd.Parameters["@Tk"].Value =
                        row["tk"] = rct["tk"];
                    cmd.Parameters["@Ma_vv"].Value =
                        row["ma_vv"] = "";
                    row["ten_tk"] = rct["ten_tk"];
                    row["ten_tk2"] = rct["ten_tk2"];
                }
                // The database gets empty strings here while the Ct row leaves ma_bpht and ma_phi
                // unset.
                cmd.Parameters["@Ma_bpht"].Value = "";
                cmd.Parameters["@Ma_phi"].Value = "";

                cmd.Parameters["@Tk_hs_no1"].Value = dataF6.Rows[0]["tk_hs_no1"];
                cmd.Parameters["@Tk_hs_co1"].Value = dataF6.Rows[0]["tk_hs_co1"];
                cmd.Parameters["@Tk_hs_no2"].Value = dataF6.Rows[0]["tk_hs_no2"];
                cmd.Parameters["@Tk_hs_co2"].Value = dataF6.Rows[0]["tk_hs_co2"];
                cmd.Parameters["@Tk_hs_no3"].Value = dataF6.Rows[0]["tk_hs_no3"];
                cmd.Parameters["@Tk_hs_co3"].Value = dataF6.Rows[0]["tk_hs_co3"];
                
                StartupBase.SysObj.ExcuteNonQuery(cmd);
                
                row["tk_hs_no1"] = dataF6.Rows[0]["tk_hs_no1"];
                row["tk_hs_co1"] = dataF6.Rows[0]["tk_hs_co1"];
                row["tk_hs_no2"] = dataF6.Rows[0]["tk_hs_no2"];
                row["tk_hs_co2"] = dataF6.Rows[0]["tk_hs_co2"];
                row["tk_hs_no3"] = dataF6.Rows[0]["tk_hs_no3"];
                row["tk_hs_co3"] = dataF6.Rows[0]["tk_hs_co3"];
                
                // Added rows stay in the Added state; Ct is not accepted here.
                Ct.Rows.Add(row);
            }
        }

        /// <summary>
        /// Runs the Gldmpb_F6 procedure, sending null arguments as empty strings, and returns a
        /// view over its first result table, or null when no table comes back. Being static, it
        /// does not use Year or Data.
        /// </summary>
        public static DataView GetDsVVF6(string stt_rec, string tk, string kieu)
        {
            SqlCommand cmd = new SqlCommand("EXEC Gldmpb_F6 @Stt_rec, @Tk, @Kieu");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.NVarChar).Value = stt_rec ?? "";
            cmd.Parameters.Add("@Tk", SqlDbType.NVarChar).Value = tk ?? "";
            cmd.Parameters.Add("@Kieu", SqlDbType.NVarChar).Value = kieu ?? "";
            Debug.WriteLine(cmd.CommandText);
            DataSet data = StartupBase.SysObj.ExcuteReader(cmd);
            if (data == null || data.Tables.Count == 0) return null;
            else return data.Tables[0].DefaultView;

        }

        /// <summary>
        /// Builds a fresh one-row table on each access, so edits to a returned table never reach
        /// the next caller. The row sets kieu_pb "1", tk empty and sua_ds "1", leaving the six
        /// tk_hs columns DBNull, which InsertCt copies into every line unless a caller fills them.
        /// </summary>
        public static DataTable DataF6
        {
            get
            {
                DataTable dataF6 = new DataTable();
                dataF6.Columns.Add("kieu_pb");
                dataF6.Columns.Add("tk");
                dataF6.Columns.Add("sua_ds");

                dataF6.Columns.Add("tk_hs_no1");
                dataF6.Columns.Add("tk_hs_co1");
                dataF6.Columns.Add("tk_hs_no2");
                dataF6.Columns.Add("tk_hs_co2");
                dataF6.Columns.Add("tk_hs_no3");
                dataF6.Columns.Add("tk_hs_co3");
                
                dataF6.Rows.Add(new Object[]{"1", "", "1"});

                return dataF6;
            }
        }
 
    }
}
