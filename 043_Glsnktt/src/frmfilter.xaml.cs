/*
 * Collects report filters (two document dates, an opening date, comma-separated account prefixes
 * and a unit code) and hands them to StartUp.CallReport once CheckValid passes. On load it fills
 * the fields from values held in StartUp. The txttk_no picker writes its result back to
 * StartUp.M_TK_NO, which the next load reads. GetCondition turns the prefixes and unit code into
 * an SQL fragment beginning with " and ". The tk_du browse dialog opens FrmEditTk_du on F3 or the
 * toolbar edit command and reloads its grid afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmReport;
using JalroTra;
using Ts = System.Threading.Tasks;
using System.Data.SqlClient;
using System.Windows.Threading;
using SmErrorLib;
using DsTk = GLSNKBH.DsTk;

namespace Glsnktt
{
    /// <summary>
    /// Interaction logic for frmfilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// Passed unchanged to CallReport; this class never changes it.
        /// </summary>
        public bool isFirstLoad = true;
         
        public FrmFilter()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Kept as a field because Sua reads its ActiveRecord when the browse dialog raises F3 or
        /// the edit command.
        /// </summary>
        private LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
        DsTk oDsTk_no = null;
        DsTk oDsTk_co = null;

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txttk_no.Text = StartUp.M_TK_NO;
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txttk_co.Text = StartUp.GetTk_du();
            // The opening date starts out equal to the start date.
            txtngay_ms.dValue = txtngay_ct1.dValue;
            txtngay_ct1.Focus();


        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
            {
                return;
            }
            else
            {
                // A non-numeric cbmau_bc value throws here, before the form is hidden.
                int iMauBC = Convert.ToInt16(cbmau_bc.Value.ToString());

                // Hide keeps the window instance and its field values rather than closing it.
                Hide();

                // An opening date later than the start date is pulled back to the start date
                // before the report runs.
                if (txtngay_ms.dValue > txtngay_ct1.dValue) txtngay_ms.dValue = txtngay_ct1.dValue;
                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, GetCondition(), txtMaDVCS.Text.Trim(), iMauBC, txtngay_ms.Value);
            }
        }

        public string GetCondition()
        {
            string f_strcondition = ConditionTk(txttk_no.Text, "tk");

            // Quotes are doubled, so A'B becomes A''B inside the literal, and the trailing %
            // matches codes that start with the text.
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                f_strcondition += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            return f_strcondition;
        }

        public string GetCondition2()
        {
            string f_strcondition = ConditionTk(txttk_no.Text, "tk_du");

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                f_strcondition += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            return f_strcondition;
        }

        /// <summary>
        /// Example: "111, 112" gives " and (tk like '111%' or tk like '112%')". Split always
        /// returns at least one element, so empty text gives " and (tk like '%')".
        /// </summary>
        private string ConditionTk(string strtk,string typetk)
        {
            string f_strcondition = "";
            string[] strMangChon = strtk.Split(',');
            if (strMangChon.Count() > 0)
            {
                f_strcondition = " and (";
                for (int i = 0; i < strMangChon.Count(); i++)
                {
                    if (i == 0)
                        f_strcondition = f_strcondition + typetk + " like '" + strMangChon[i].Trim().Replace("'", "''") + "%'";
                    else
                        f_strcondition = f_strcondition + " or " + typetk + " like '" + strMangChon[i].Trim().Replace("'", "''") + "%'";
                }
                f_strcondition += ")";
            }
            return f_strcondition;
        }

        /// <summary>
        /// Each check is guarded by result, so only the first failure is shown and focused.
        /// </summary>
        private bool CheckValid()
        {
            bool result = true;
            if (result && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(1840, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!"); result = false;
                txtngay_ct1.Focus();
            }

            if (result && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1845, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!"); result = false;
                txtngay_ct1.Focus(); txtngay_ct1.SelectAll();
            }

            if (result && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(1855, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!"); result = false;
                txtngay_ct2.Focus();
            }

            if (result && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1860, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!"); result = false;
                txtngay_ct2.Focus(); txtngay_ct2.SelectAll();
            }

            // The DateTime casts rely on the earlier checks having passed.
            if (result && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(1865, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!"); result = false;
                txtngay_ct1.Focus(); txtngay_ct1.SelectAll();
            }

            // The opening date is optional: an empty value passes, and only a non-empty invalid
            // one is rejected.
            if (result && txtngay_ms.Value != null && txtngay_ms.Value.ToString() != "" && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(1870, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!"); result = false;
                txtngay_ms.Focus(); txtngay_ms.SelectAll();
            }

            return result;
        }

        private void btndstk_du_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(StartupBase.SysObj, StartUp.TableTk_du);

                oBrowse.frmBrw.Title = StartUp.Title;
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);

                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);

                oBrowse.frmBrw.EscToClose = true;
                oBrowse.frmBrw.Width = 500;
                oBrowse.frmBrw.Height = 375;
                oBrowse.frmBrw.LanguageID = "GlsnkttViewtkdu";
                oBrowse.ShowDialog();
                // Reread after the dialog closes, because edits made through Sua may change what
                // GetTk_du returns.
                txttk_co.Text = StartUp.GetTk_du();
            }
            catch (Exception ex)
            {
                // Any exception from building or showing the browser is logged, and the filter
                // form stays open.
                ErrorLog.CatchMessage(ex);
            }
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        void Sua()
        {
            FrmEditTk_du frmEdit = new FrmEditTk_du();
            LorlaNor.SysFunc.LoadIcon(frmEdit);
            // The current row's stt cell becomes the edit key, converted to Int16.
            frmEdit.currSqlTableKey = Convert.ToInt16(oBrowse.ActiveRecord.Cells["stt"].Value);
            frmEdit.rowIndex = oBrowse.ActiveRecord.Index;
            frmEdit.ShowDialog();

            // Reloads the grid so edits made in the dialog show up.
            oBrowse.frmBrw.ReloadData();
        }

        void ToolBar_Cm_Sua()
        {
            Sua();
        }

        private void btndstk_no_Click(object sender, RoutedEventArgs e)
        {
            // A new DsTk is built on each click and seeded with the current text.
            oDsTk_no = new DsTk();
            oDsTk_no.strAccounts = txttk_no.Text.Trim();
            oDsTk_no.Closed += new EventHandler(oDsTk_no_Closed);

            oDsTk_no.ShowDialog();
        }

        void oDsTk_no_Closed(object sender, EventArgs e)
        {
            // Runs on every close of the dialog and copies strAccounts back both to the box and to
            // StartUp.
            txttk_no.Text = oDsTk_no.strAccounts;
            StartUp.M_TK_NO = oDsTk_no.strAccounts;
        }

        private void txtngay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the start date resets the opening date to it, overwriting any earlier entry.
            txtngay_ms.dValue = txtngay_ct1.dValue;
        }

        private void txtngay_ms_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtngay_ms.dValue > txtngay_ct1.dValue) txtngay_ms.dValue = txtngay_ct1.dValue;
        }

     
    }
}
