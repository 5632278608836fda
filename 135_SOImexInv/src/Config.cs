using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using static DalnoLio.Sys;

namespace SOImexInv {
    /// <summary>
    /// Config
    /// </summary>
    internal class Config
    {
        /// <summary>
        /// Hệ thống Option M_HDDV_CHK_ADRR
        /// </summary>
        private static string M_HDDV_CHK_ADRR;
        private static readonly Dictionary<string, string> diclang;
        static Config()
        {
          Config.M_HDDV_CHK_ADRR = Sys.Option["M_HDDV_CHK_ADRR"].ToString().Trim();
          Config.diclang = new Dictionary<string, string>();
          Config.LoadLan();
        }
        /// <summary>
        /// M_HDDV_CHK_ADRR
        /// </summary>
        internal static bool IsChkAdrr
        {
            get
            {
                return Config.M_HDDV_CHK_ADRR != "0";
            }
        }
        private static void LoadLan()
        {
            if (StartupBase.IsVie)
                return;
            Config.diclang.Add("mnuLogin", "Login system");
            Config.diclang.Add("mnuLayDL", "Get data");
            Config.diclang.Add("mnuUpload", "Get from xml");
            Config.diclang.Add("mnuUpdateVC", "Update voucher infomation");
            Config.diclang.Add("mnuUpdateCust", "Update customer information");
            Config.diclang.Add("mnuupdateItem", "Update item information");
            Config.diclang.Add("mnuHDA", "Create sales invoice");
            Config.diclang.Add("mnuHD1", "Create service invoice");
            Config.diclang.Add("mnuHDAn", "Create sales invoices in bulk");
            Config.diclang.Add("mnuHD1n", "Create service invoices in bulk");
            Config.diclang.Add("mnuHD3", "Create sales invoices adjustment to reduction");
            Config.diclang.Add("mnuHD8", "Create sales invoices adjustment to increase");
            Config.diclang.Add("mnuHD4", "Create service invoices adjustment to reduction");
            Config.diclang.Add("mnuHDR", "Create service invoices adjustment to increase");
            Config.diclang.Add("mnuPN4", "Create sales return (seller issues invoice)");
            Config.diclang.Add("mnuHD5", "Create service return (seller issues invoice)");
        }
        internal static string GetLan(string name, string vie)
        {
            if (string.IsNullOrEmpty(name))
                return vie;
            string str = "";
            if (!Config.diclang.TryGetValue(name, out str))
                return vie;
            return str;
        }
    }
}
