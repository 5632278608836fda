namespace GLCD2
{
    /// <summary>
    /// What the StartUp reads from either filter window (frmLoc for balances by account, frmLocNo
    /// for the DU_NO command): the dialog result, the account names for the report header, the
    /// debit/credit choice and the search grid's condition.
    /// </summary>
    public interface IFilter
    {
        string Ten_tk { get; }
        string Ten_tk2 { get; }
        string AdvanceFilter { get; }
        string No_co { get; }
        bool ShowDialog();
    }
}
