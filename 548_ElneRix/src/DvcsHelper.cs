/*
 * Lets the user pick one or more unit codes from the dmdvcs table in a modal browse grid and
 * returns them as a comma-separated string. GetDvcs loads every code with a tag column, pre-ticks
 * the codes already in the input list, shows the grid, then rebuilds the list from the ticked rows
 * in code order. The two key handlers on the grid window toggle ticks, close the window, or tick
 * and clear all rows through SelectAll. The browse field and the isKeyDown flag are shared between
 * GetDvcs and these handlers.
 */
using System;
using System.Linq;
using Inf = Infragistics.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using System.Windows;
using System.Windows.Input;

namespace ElneRix
{
    class DvcsHelper
    {
        LorlaNor.SM.FormBrowse.FormBrowse browse;
        /// <summary>
        /// Set on any key press inside the browse window, so the key-up handler ignores a release
        /// whose press this window never saw.
        /// </summary>
        bool isKeyDown = false;
        public string GetDvcs(string ma_dvcs)
        {
            SqlCommand cmd = new SqlCommand("SELECT CAST(0 AS BIT) as tag, ma_dvcs, ten_dvcs, ten_dvcs2 FROM dmdvcs ORDER BY ma_dvcs");
            DataSet dset = StartupBase.SysObj.ExcuteReader(cmd);
            // When the query returns no table, the caller's list comes back unchanged.
            if (dset == null || dset.Tables.Count == 0) return ma_dvcs;
            string MsgCodeDisplay = StartUp.drCommandInfo["vbrowse1"].ToString();
            if (StartupBase.M_LAN != "V") MsgCodeDisplay = StartUp.drCommandInfo["ebrowse1"].ToString();

            // Pieces of the input are matched as they are, without trimming, against trimmed
            // codes; for example, "A,B" ticks rows A and B.
            string[] comma = ma_dvcs.Split(',');
            foreach (DataRow dr in dset.Tables[0].Rows)
            {
                dr["tag"] = comma.Contains(dr["ma_dvcs"].ToString().Trim());
            }
            browse = new FormBrowse(StartupBase.SysObj, dset.Tables[0].DefaultView, MsgCodeDisplay);
            browse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            browse.frmBrw.PreviewKeyUp += new KeyEventHandler(frmBrw_PreviewKeyUp);
            browse.frmBrw.Title = "Chon ma don vi co so";
            if(StartupBase.M_LAN != "V") browse.frmBrw.Title = "Select unit code";
            
            
            browse.frmBrw.LanguageID = "ElneRix_1";
          
            
            browse.ShowDialog();

            // The result follows table order, not input order: input "B,A" with nothing changed
            // returns "A,B", and no ticked rows give an empty string. Ticks made before the window
            // is closed with Escape are kept too.
            ma_dvcs = "";
            foreach (DataRow dr in dset.Tables[0].Rows)
            {
                if((bool)dr["tag"]) ma_dvcs = ma_dvcs+","+ dr["ma_dvcs"].ToString().Trim();
            }
            if (ma_dvcs != "") ma_dvcs = ma_dvcs.Substring(1);
            return ma_dvcs;
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            isKeyDown = true;
        }

        void frmBrw_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (!isKeyDown) return;
            isKeyDown = false;
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                Infragistics.Windows.DataPresenter.DataRecord dr;
                switch (e.Key)
                {
                    case Key.Space:
                        if (browse.ActiveRecord == null) return;
                        dr = browse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                        if (dr == null) return;
                        // Space flips the tick of the current row only; Enter does the same and
                        // then closes the window.
                        dr.Cells["tag"].Value = !(bool) dr.Cells["tag"].Value;
                        break;

                    case Key.Escape:
                        browse.frmBrw.Close();
                        break;

                    case Key.Enter:
                        if (browse.ActiveRecord == null) return;
                        dr = browse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                        if (dr == null) return;
                        dr.Cells["tag"].Value = !(bool)dr.Cells["tag"].Value;
                        browse.frmBrw.Close();
                        break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A:
                        SelectAll(true);
                        break;

                    case Key.U:
                        SelectAll(false);
                        break;
                }
            }
        }
        /// <summary>
        /// Sets the tag on every grid record; GetDvcs builds its result from the tag column of the
        /// bound rows after the dialog closes.
        /// </summary>
        void SelectAll(bool value)
        {
            foreach (Infragistics.Windows.DataPresenter.Record r in browse.DataGrid.Records) {
                Infragistics.Windows.DataPresenter.DataRecord dr = r as Infragistics.Windows.DataPresenter.DataRecord;
                dr.Cells["tag"].Value = value;
            }
        }

    }
}
