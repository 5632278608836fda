namespace POCTPNB
{
    public partial class FrmPoctpnb : SmVcLib4.FormTrans
    {
    }
}
