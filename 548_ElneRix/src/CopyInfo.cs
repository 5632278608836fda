/*
 * Holds the settings for one copy job: date range, unit code, sub-folder, output archive name and
 * which data groups to export. Exec.Copy reads these flags to choose what to export, and Save
 * writes them into the export folder.
 */
using System;
using System.IO;
using System.Data;

namespace ElneRix
{
    class CopyInfo
    {
        DateTime? ngay_ct1 = null;
        public DateTime? Ngay_ct1
        {
            get { return ngay_ct1; }
            set { ngay_ct1 = value; }
        }
        DateTime? ngay_ct2 = null;
        public DateTime? Ngay_ct2
        {
            get { return ngay_ct2; }
            set { ngay_ct2 = value; }
        }
        string fileName = null;
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        string nextPath = null;
        public string NextPath
        {
            get { return nextPath; }
            set { nextPath = value; }
        }

        bool isCopyDL;

        public bool IsCopyDL
        {
            get { return isCopyDL; }
            set { isCopyDL = value; }
        }

        bool isCopyDM;

        public bool IsCopyDM
        {
            get { return isCopyDM; }
            set { isCopyDM = value; }
        }

        bool isCopyDK;

        public bool IsCopyDK
        {
            get { return isCopyDK; }
            set { isCopyDK = value; }
        }
        string ma_Dvcs;

        public string Ma_Dvcs
        {
            get { return ma_Dvcs; }
            set { ma_Dvcs = value; }
        }

        string path;

        public string Path
        {
            get { return path; }
            set { path = value; }
        }
        /// <summary>
        /// Member-wise copy: a fresh instance carrying every property value, so one job's settings
        /// can be edited without touching another's.
        /// </summary>
        public CopyInfo Copy()
        {
            return new CopyInfo { Ngay_ct1 = Ngay_ct1, Ngay_ct2 = Ngay_ct2, FileName = FileName, NextPath = NextPath, IsCopyDK = IsCopyDK, IsCopyDM = IsCopyDM, IsCopyDL = IsCopyDL, Ma_Dvcs = Ma_Dvcs, Path = Path };
        }
        /// <summary>
        /// Writes a one-row "info" table with its schema to Info.xml inside the given folder.
        /// Exec.Copy calls this before any data is exported, so each job folder carries its own
        /// settings.
        /// </summary>
        public void Save(string path)
        {
            // The workstation id is read again from the database, so the saved "ws_id" is the
            // current option value rather than an earlier cached one.
            StartUp.Ws_Id = Exec.GetWs_id();
            DataTable data = new DataTable("info");
            data.Columns.Add("ngay_ct1", typeof(DateTime));
            data.Columns.Add("ngay_ct2", typeof(DateTime));
            data.Columns.Add("dk", typeof(bool));
            data.Columns.Add("dl", typeof(bool));
            data.Columns.Add("dm", typeof(bool));
            data.Columns.Add("ma_dvcs");
            data.Columns.Add("ws_id");
            data.Columns.Add("path");
            data.Columns.Add("nextpath");
            // Values must follow the column order above; the flags go in as dk, dl, dm, which is
            // not the order of the properties.
            data.Rows.Add(Ngay_ct1, Ngay_ct2, IsCopyDK, IsCopyDL, IsCopyDM, Ma_Dvcs, StartUp.Ws_Id, Path, NextPath);
            data.WriteXml(System.IO.Path.Combine(path,"Info.xml"),XmlWriteMode.WriteSchema);
        }
    }
}
