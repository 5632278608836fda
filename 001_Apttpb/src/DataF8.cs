/*
 * Undoes one allocation between a header and a detail grid record. The static Delete is the only
 * entry point, since the constructor is private. It reads codes and amounts from the cells and
 * calls the fourth configured procedure. On a non-zero scalar result it restores the bound rows to
 * their unallocated state; otherwise it shows a message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using JalroTra;

namespace Apttpb
{
    class DataF8
    {
        private DataRecord Ph {get;set;}
        private DataRecord Ct {get;set;}
        private string        Stt_rec { get; set; }
        private string      Stt_rec_tt {get;set;}
        private decimal     Tien_con_pt {get;set;}
        private decimal     Tien_con_pt0 {get;set;}
        private decimal     Tien_dt {get;set;}
        private string        Ma_ct { get; set; }
        private string        Ma_nt { get; set; }
        private string        Tk {get;set;}
        
        private DataF8(){}

        public static void Delete(DataRecord recPh, DataRecord recCt)
        {
            var o = new DataF8() {Ph = recPh, Ct = recCt};
            o.Delete();
        }
        
        private void Delete()
        {
            // If either record is missing, the call does nothing.
            if (Ph == null || Ct == null)
                return;
            Load();
            // A null or DBNull result counts as 0, meaning nothing was deleted, and the rows are
            // left untouched.
            if (DeleteOnServer() == 0)
            {
                ExMessageBox.Show(-1295, StartupBase.SysObj, "Chưa phân bổ hoặc phân bổ đã bị xóa!",
                    "", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);
            }
            else
            {
                DeleteView();
            }
        }
        
        private  void Load()
        {
            Stt_rec     = Ph.Cells["stt_rec"].Value.ToString();
            Stt_rec_tt  = Ct.Cells["stt_rec"].Value.ToString();
            Ma_ct      = Ph.Cells["ma_ct"].Value.ToString();
            Ma_nt      = Ct.Cells["ma_nt"].Value.ToString();
            Tk       = Ph.Cells["tk_i"].Value.ToString();            
            Tien_con_pt0  = PhanBo.ToDec(Ct.Cells["tien_con_pt0"].Value);
            Tien_con_pt  = PhanBo.ToDec(Ct.Cells["tien_con_pt"].Value);
            Tien_dt  = PhanBo.ToDec(Ct.Cells["tien_dt"].Value);
        }
        
        private int DeleteOnServer()
        {
            SqlCommand cmd = new SqlCommand(StartUp.Procedure[3]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = Stt_rec;
            cmd.Parameters.Add("@Stt_rec_tt",SqlDbType.VarChar).Value = Stt_rec_tt;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
            var result = StartupBase.SysObj.ExcuteScalar(cmd);
            if (result == null || result is DBNull)
                return 0;
            // Any other result is unboxed directly as int.
            return (int) result;
        }
        
        private  void DeleteView()
        {
            var rowPh = Ph.DataItem as System.Data.DataRowView;
            var rowCt = Ct.DataItem as System.Data.DataRowView;
            // Restores the detail's remainder from tien_con_pt0 and clears the allocation mark and
            // audit stamps.
            rowCt["tien_con_pt"] = Tien_con_pt0;
            rowCt["tien_dt"] = 0;
            rowCt["tag"] = "";
            // da_pb is lowered before tien_chua_pb is recomputed from it: da_pb 350 and an
            // allocation of 150 give 200, so t_tien_nt 1000 leaves 800 unallocated.
            rowPh["da_pb"] =  PhanBo.ToDec(rowPh["da_pb"]) - Tien_dt;
            rowPh["tien_chua_pb"] = PhanBo.ToDec(rowPh["t_tien_nt"]) - PhanBo.ToDec(rowPh["da_pb"]);
            rowCt["date_pb"] = DBNull.Value;
            rowCt["time_pb"] = DBNull.Value;
            rowCt["user_id_pb"] = DBNull.Value;
            rowCt["user_name_pb"]= DBNull.Value;
        }

    }
}
