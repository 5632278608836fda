namespace ARCTHD5
{
    // The customer tax-info dialog of the AR voucher family (587_SOCTPN4's KhInfoFrm, linked into 405_ARCTHD4); isError is
    // its refusal to save (IsAllowSave false), as this voucher's ShowFrmKHInfo reads it.
    public class FrmKHInfo : SOCTPN4.KhInfoFrm
    {
        public bool isError
        {
            get { return !IsAllowSave; }
        }
    }
}
