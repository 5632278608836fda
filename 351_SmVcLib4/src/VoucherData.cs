/*
 * Keeps voucher fields as strings in a name-keyed dictionary and exposes a boolean flag over it,
 * raising PropertyChanged only when that flag's value actually changes. MactCheckCoPNC is
 * recomputed on every read from the shared StartupBase.Ma_ct and raises no notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DalnoLio;
using LandeVia;
namespace SmVcLib4
{
    public class VoucherData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region {Properties}
        /// <summary>
        /// Split once when the type loads, giving three codes; the match is exact and
        /// case-sensitive.
        /// </summary>
        static string[] LstMactCheckCoPNC = "PNA,PNB,PNG".Split(',');
        public bool MactCheckCoPNC
        {
            get
            {
                return LstMactCheckCoPNC.Any(x => x == StartupBase.Ma_ct);
            }
        }
        Dictionary<string, string> dic = new Dictionary<string, string>();
        #endregion
        /// <summary>
        /// Unknown or empty names read as "", and writes with an empty name are dropped.
        /// </summary>
        string this[string name]
        {
            get { return GetValue(name); }
            set { SetValue(name, value); }
        }
        private void Notify(string name)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        string GetValue(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "";
            string result = "";
            if (dic.TryGetValue(name, out result))
                return result;
            return "";
        }
        void SetValue(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
                return;
            if (dic.ContainsKey(name))
                dic[name] = value;
            else
                dic.Add(name, value);
        }
        #region {Entity}
        public VoucherData()
        {
        }
        #region DacoPNC
        public bool DacoPNC
        {
            // Anything other than "1", including a never-set key, reads as false.
            get { return this["M_DACO_PNC"] == "1"; }
            set
            {
                // The old value is read before the write, so setting true twice notifies once.
                bool OldValue = this["M_DACO_PNC"] == "1";
                this["M_DACO_PNC"] = value ? "1" : "0";
                if (OldValue != value)
                    Notify("DacoPNC");
            }
        }
        #endregion
        #endregion
    }
}
