/*
 * Wraps one notification row in the same way as the other row-backed wrappers. Name is the trimmed
 * stt_rec, NotifyDisplayText and Menu_id read their columns each time they are accessed, and
 * OnClick passes the object to NotifyHelper.CallMenu. IsNotify needs a row and a can_view value of
 * "OK".
 */
using System;
using System.Data;
using System.Windows;
using DalnoLio;
using System.Data.SqlClient;

namespace SmcbnvLib
{
    public sealed class Nhacdinhky : ICbnv
    {
        #region properties
        private DataRow Row { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// These explicit interface members are only reachable through ICbnv.
        /// </summary>
        bool ICbnv.IsCheck { get; set; }
        string ICbnv.Text { get; set; }
        public string NotifyDisplayText 
        {
            get
            {
                return this["noi_dung_nhac_viec"];
            }
        }
        public string Menu_id 
        {
            get
            {
                return this["menu_id"];
            }
        }
        private bool IsCanView => this["can_view"] == "OK";
        #endregion

        #region constructor
        public Nhacdinhky(DataRow r)
        {
            Row = r;
            Name = this["stt_rec"];
        }
        #endregion

        #region Helper
        public string this[string key] => GetValue(key);

        private string GetValue(string key)
        {
            try
            {
                // Any failure, including a missing column, returns an empty string.
                return Row[key].ToString().Trim();
            }
            catch (Exception)
            {
            }
            return "";
        }
        #endregion

         #region ICbnv

        public bool IsNotify
        {
            get
            {
                if (Row == null) return false;
                return this.IsCanView;
            }
        }
       
        public void OnClick(object sender, EventArgs e)
        {
            NotifyHelper.CallMenu(this);
        }
        #endregion
    }
}
