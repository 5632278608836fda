namespace JalroTra
{
    /// <summary>
    /// Values for ConfirmGridView.ButtonType.
    /// </summary>
    public static class ConfirmButtonType
    {
        /// <summary>A single Close button: the OK button is relabelled and Cancel is hidden.</summary>
        public const int Ok = 1;

        /// <summary>The confirmation of a delete: the OK button reads Delete and Cancel stays.</summary>
        public const int Delete = 2;

        /// <summary>The save of a copied record: the OK button reads Save and Cancel stays.</summary>
        public const int Save = 3;
    }
}
