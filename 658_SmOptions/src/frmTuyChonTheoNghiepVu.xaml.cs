/*
 * Loads stored options through OptionManager when the window loads: the m_ma_nt0 code, two option
 * tables, and the m_ht_nt flag and caption. On OK, it checks the code in txtma_nt and saves it as
 * m_ma_nt0. It then writes each m_ht_nt detail setting, either the row's own value or the stored
 * default, and records the flag as 1 or 0 before closing. Cancel closes without saving. OK depends
 * on the tables filled in Loaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmReport;
using LorlaNor;

namespace SmOptions
{
	/// <summary>
	/// Interaction logic for frmTuyChonTheoNghiepVu.xaml
	/// </summary>
	public partial class frmTuyChonTheoNghiepVu : SmReport.FormFilter
	{
        /// <summary>
        /// Every option read and write in this form goes through this one manager, built on
        /// StartupBase.SysObj.
        /// </summary>
        OptionManager OptionMgr = new OptionManager(StartupBase.SysObj);
        System.Data.DataTable dtOption2 = new System.Data.DataTable();
        /// <summary>
        /// Starts empty, so until Loaded has filled it the Select calls in OK find no rows and
        /// nothing is written.
        /// </summary>
        System.Data.DataTable dtOption2ct= new System.Data.DataTable();
        
        public frmTuyChonTheoNghiepVu()
		{
			this.InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
		}

        /// <summary>
        /// Loaded sets this from the stored m_ht_nt value, and OK uses it to choose between detail
        /// values and their defaults.
        /// </summary>
        public bool m_ht_nt_IsChecked
        {
            get { return (bool)GetValue(m_ht_nt_IsCheckedProperty); }
            set { SetValue(m_ht_nt_IsCheckedProperty, value); }
        }
        public static readonly DependencyProperty m_ht_nt_IsCheckedProperty = 
            DependencyProperty.Register("m_ht_nt_IsChecked", typeof(bool), typeof(frmTuyChonTheoNghiepVu), new UIPropertyMetadata(false));
        
        public string m_ma_nt0
        {
            get { return (string)GetValue(m_ma_nt0Property); }
            set { SetValue(m_ma_nt0Property, value); }
        }
        public static readonly DependencyProperty m_ma_nt0Property =
            DependencyProperty.Register("m_ma_nt0", typeof(string), typeof(frmTuyChonTheoNghiepVu), new UIPropertyMetadata(null));
        
        public string m_ht_nt_caption
        {
            get { return (string)GetValue(m_ht_nt_captionProperty); }
            set { SetValue(m_ht_nt_captionProperty, value); }
        }
        public static readonly DependencyProperty m_ht_nt_captionProperty =
            DependencyProperty.Register("m_ht_nt_caption", typeof(string), typeof(frmTuyChonTheoNghiepVu), new UIPropertyMetadata(""));
        private bool CheckValid()
        {
            txtma_nt.SearchInit();
            // Empty text fails first; non-empty text that gives no RowResult fails next. Both
            // cases show a message, move focus back to txtma_nt and keep the window open.
            if (String.IsNullOrEmpty(txtma_nt.Text))
            {
                JalroTra.ExMessageBox.Show(500, StartupBase.SysObj, "Chưa vào mã ngoại tệ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nt.IsFocus = true;
                return false;
            }
            else if (txtma_nt.RowResult == null)
            {
                JalroTra.ExMessageBox.Show(505, StartupBase.SysObj, "Mã ngoại tệ không đúng!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nt.IsFocus = true;
                return false;
            }

            return true;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (this.CheckValid())
            {
                // CheckValid already rejected empty text, so this holds on every OK that reaches
                // it.
                if (!String.IsNullOrEmpty(txtma_nt.Text))
                {
                    OptionMgr.Update("m_ma_nt0", txtma_nt.Text);
                }

                if (this.m_ht_nt_IsChecked)
                {  
                    // Each detail row names a table and a column; checked copies the row's own
                    // value into that location.
                    foreach (System.Data.DataRow iRow in dtOption2ct.Select("name= 'm_ht_nt'"))          
                    {
                        OptionMgr.Update(iRow["table_name"].ToString(),iRow["ct_name"].ToString(), iRow["value"].ToString());                     
                    }
                    // Stored as 1 or 0 to match the "1" test in Loaded.
                    OptionMgr.UpdateOptions2("m_ht_nt", 1);
                }
                else
                {
                    foreach (System.Data.DataRow iRow in dtOption2ct.Select("name= 'm_ht_nt'"))
                    {
                        // Unchecked writes back the "default" value read for the same table and
                        // column.
                        OptionMgr.Update(iRow["table_name"].ToString(), iRow["ct_name"].ToString(), OptionMgr.GetValue(iRow["table_name"].ToString(), iRow["ct_name"].ToString(), "default").ToString());
                    }
                    OptionMgr.UpdateOptions2("m_ht_nt", 0);
                }
               
               this.Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void FrmTuyChonTheoNgiepVu_Loaded(object sender, RoutedEventArgs e)
        {
            m_ma_nt0 = OptionMgr.GetOptionValue("m_ma_nt0", "value").ToString();
            dtOption2 = OptionMgr.GetOption2Value();
            dtOption2ct = OptionMgr.GetOption2ctValue();
           
            // Indexing [0] throws if dtOption2 has no m_ht_nt row. Only the exact string "1"
            // counts as checked, so "0", "" or "true" give false.
            this.m_ht_nt_IsChecked = dtOption2.Select("name = 'm_ht_nt'")[0]["value"].ToString().Equals("1") ? true : false;
            // M_LAN "V" selects the descript column; any other language selects descript2.
            this.m_ht_nt_caption = dtOption2.Select("name = 'm_ht_nt'")[0][StartupBase.M_LAN.Equals("V")?"descript":"descript2"].ToString();
            
            txtma_nt.IsFocus = true;
            txtma_nt.SearchInit();
            // Called with null arguments to fill lblten_nt for the loaded code; the handler
            // ignores both.
            txtma_nt_PreviewLostFocus(null, null);
        }

        private void txtma_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // No match clears the label; otherwise the name column follows the same language rule
            // as the caption.
            lblten_nt.Text = txtma_nt.RowResult == null ? "" : txtma_nt.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_nt" : "ten_nt2"].ToString();
        
        }
    }
}
