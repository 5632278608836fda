using JalroTra;

namespace EVROTRO
{
    public partial class EVROTRO : StartupBase
    {
        /// <summary>
        /// The provider's error code of a refused release (EVROTRO.HDDT2.cs), tested against the
        /// error_list_fast and errCodeNotInList lists. Its own class stands in no part (the callers
        /// imported NumberConverter / Britevex.Windows.FrontOffice.Controls, which no part declares);
        /// written here as the twin CALMEVIA writes its error-code matchers (618 InvoiceIssuer.FilterTypes.cs):
        /// ordinal, case-sensitive comparison, no trimming.
        /// </summary>
        private sealed class ErrorCodeObject
        {
            public string error_code;

            public bool IsErrorCode(string x) => x == error_code;

            public bool IsExcludedCode(string x) => x == error_code;
        }
    }
}
