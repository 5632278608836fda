namespace ARCTHD5
{
    // The customer tax-info dialog of the AR voucher family (405_ARCTHD4's KhInfoFrm); isError is
    // its refusal to save (IsAllowSave false), as this voucher's ShowFrmKHInfo reads it.
    public class FrmKHInfo : ARCTHD4.KhInfoFrm
    {
        public bool isError
        {
            get { return !IsAllowSave; }
        }
    }
}
