namespace DalnoLio
{
    /// <summary>
    /// Values for ConfirmGridView.ButtonType (written from its caller, 135_SOImexInv FrmEdit; as
    /// JalroTra's ConfirmButtonType). 0, ConfirmGridView's default, shows OK and Cancel.
    /// </summary>
    public static class ButtonType
    {
        /// <summary>OK and Cancel.</summary>
        public const int OKCancel = 0;
    }
}
