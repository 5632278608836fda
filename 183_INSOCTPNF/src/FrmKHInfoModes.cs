namespace INSOCTPNF
{
    /// <summary>
    /// The modes FrmKHInfo (frm_kh_info.xaml.cs) reads: Insert, its default, copies the invoice
    /// customer into the voucher's own fields on OK; View, the 1 that btnKH_Thue_Click sets, keeps
    /// the fields editable and copies nothing (as 532's FrmKHInfo reads ShowMode 1).
    /// </summary>
    public enum SMShowMode
    {
        Insert = 0,
        View = 1
    }

    /// <summary>
    /// The table of StartUpTrans.DsTrans that FrmKHInfo reads by name: sl80, the voucher header
    /// (table 0, as the voucher window reads it).
    /// </summary>
    public enum Tables
    {
        sl80 = 0
    }
}
