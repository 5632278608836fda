/*
 * Edits one item-and-lot row, held as the window's DataContext, in Add, Copy, Edit or View mode.
 * On load, new and copied rows get id -1, and the item and lot names are filled from their
 * lookups. Each time the lot box gains focus, its search is filtered to the current item code. OK
 * checks that both codes are present, rejects a pair already held by another id, runs the
 * insert-or-update procedure and stores the id it returns.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using SmDefine;
using DalnoLio;

namespace Selmetra
{
    /// <summary>
    /// Interaction logic for newFormIN.xaml
    /// </summary>	
    public partial class newFormIn : FormList
    {
        /// <summary>
        /// Set once in the constructor; it drives the edit flag, cancel state, button layout and
        /// title.
        /// </summary>
        public SmDefine.ActionTask Mode { get; set; }
        private EditModeBindingObject FormInEditMode;

        /// <summary>
        /// The bound row, assigned in frm_Loaded; the handlers below rely on Loaded having run
        /// first.
        /// </summary>
        DataRowView r = null;

        public newFormIn(ActionTask mode)
        {
            InitializeComponent();
            Mode = mode;

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            FormInEditMode.IsEditMode = (Mode != ActionTask.View);
            // Editing modes stay cancelled until OK saves, so any other close counts as a cancel.
            IsCancel = (Mode != ActionTask.View);
            if (Mode == ActionTask.View) ConfirmGV.ButtonType = 1;
        }

        private void frm_Loaded(object sender, RoutedEventArgs e)
        {
            r = DataContext as DataRowView;
            switch (Mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    // -1 marks an unsaved row, so IsExist treats every stored record as another
                    // one and Save replaces the id. A copy is therefore saved as a new record.
                    r["id"] = -1;
                    Title = (IsVie ? "Them vat tu, lo" : "Add item, lot");
                    txtMa_vt.SetFocus();
                    break;

                case ActionTask.Edit:
                    Title = IsVie ? "Sua vat tu, lo" : "Edit item, lot";
                    txtMa_vt.SetFocus();
                    break;

                case ActionTask.View:
                    Title = IsVie ? "Xem vat tu, lo" : "View item, lot";
                    ConfirmGV.pnlButton.btnOk.Focus();
                    break;
            }

            txtMa_vt.SearchInit();
            // Both lookup handlers are called with null arguments after SearchInit, to fill the
            // labels and name columns from the initial codes.
            txtMa_vt_PreviewLostFocus(null, null);

            txtLot_nbr.SearchInit();
            txtLot_nbr_PreviewLostFocus(null, null);
        }



        /// <summary>
        /// Checks stop at the first failure, showing a message and moving focus; the database check
        /// runs last.
        /// </summary>
        private bool CheckValid()
        {
            if (txtMa_vt.Text.Trim() == "")
            {
                ExMessageBox.Show(300, "Chưa vào mã vật tư.", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtMa_vt.SetFocus(); return false;

            }

            if (txtLot_nbr.Text.Trim() == "")
            {
                ExMessageBox.Show(301, "Chưa vào mã lô.", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtLot_nbr.Focus(); return false;
            }

            if (IsExist())
            {
                ExMessageBox.Show(302, "Mã lô đã được khai báo.", MessageBoxButton.OK, MessageBoxImage.Asterisk); txtLot_nbr.Focus(); return false;
            }

            return true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // In View mode OK closes with DialogResult false and saves nothing.
            if (Mode == ActionTask.View) { IsCancel = false; DialogResult = false; return; }

            if (!CheckValid()) return;
            Save();
            IsCancel = false;
            DialogResult = true;
        }


        /// <summary>
        /// Values come from the row's columns. The returned scalar becomes the id, so a later save
        /// of a new row updates it.
        /// </summary>
        private void Save()
        {
            SqlCommand cmd = new SqlCommand("EXEC dbo.Selmetra_InInsertOrUpdate @Id, @Ma_vt, @Lot_nbr");

            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Sys.Data.ToInt(r["id"]);
            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = r["ma_vt"];
            cmd.Parameters.Add("@Lot_nbr", SqlDbType.VarChar).Value = r["lot_nbr"];

            object val = Sql.ExcuteScalar(cmd);
            r["id"] = Sys.Data.ToInt(val);
        }

        /// <summary>
        /// Only the item-and-lot pair counts: the same lot under another item is allowed. A null or
        /// blank result means no duplicate.
        /// </summary>
        private bool IsExist()
        {
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 lot_nbr FROM ctbocbhhvt WHERE id != @Id AND ma_vt = @Ma_vt AND lot_nbr = @Lot_nbr");

            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Sys.Data.ToInt(r["id"]);
            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = r["ma_vt"];
            cmd.Parameters.Add("@Lot_nbr", SqlDbType.VarChar).Value = r["lot_nbr"];

            object val = Sql.ExcuteScalar(cmd);
            if (val != null) return val.ToString().Trim() != "";
            return false;
        }

        void txtMa_vt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_vt.RowResult == null)
            {
                tblTen_vt.Text = "";
                r["ten_vt"] = "";
                r["ten_vt2"] = "";
            }
            else
            {
                tblTen_vt.Text = txtMa_vt.RowResult[IsVie ? "ten_vt" : "ten_vt2"].ToString();
                r["ten_vt"] = txtMa_vt.RowResult["ten_vt"];
                r["ten_vt2"] = txtMa_vt.RowResult["ten_vt2"];
            }
        }

        /// <summary>
        /// With no lot result, ngay_dh is set to DBNull and both names to empty strings. Otherwise
        /// ngay_dh takes the lookup's ngay_sd column.
        /// </summary>
        void txtLot_nbr_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtLot_nbr.RowResult == null)
            {
                tblTen_lot.Text = "";
                r["ngay_dh"] = System.DBNull.Value;
                r["ten_lot"] = "";
                r["ten_lot2"] = "";
            }
            else
            {
                tblTen_lot.Text = txtLot_nbr.RowResult[IsVie ? "ten_lot" : "ten_lot2"].ToString();
                r["ngay_dh"] = txtLot_nbr.RowResult["ngay_sd"];
                r["ten_lot"] = txtLot_nbr.RowResult["ten_lot"];
                r["ten_lot2"] = txtLot_nbr.RowResult["ten_lot2"];
            }
        }

        /// <summary>
        /// Rebuilt on every focus, so changing the item and then returning to the lot box narrows
        /// the search to the new item. Single quotes are doubled: item O'K gives the filter ma_vt =
        /// 'O''K'.
        /// </summary>
        void txtLot_nbr_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtLot_nbr.FilterAdd = "ma_vt = '" + txtMa_vt.Text.Trim().Replace("'", "''") + "'";
        }
    }
}
