/*
 * Carries the parameters of a file request: invoice number, file type, issue date, reference
 * description and date, pattern and transaction id. All seven are string properties with no
 * validation, so an unset value stays null. When serialized with Newtonsoft.Json defaults, each
 * property name becomes its JSON key unchanged, so renaming a property changes the key that is
 * sent.
 */
namespace FA11Einvoice
{
    public class GetFileRequest
    {
        private string varinvoiceNo;
        private string varfileType;
        private string varstrIssueDate;
        private string varadditionalReferenceDesc;
        private string varadditionalReferenceDate;
        private string varpattern;
        private string vartransactionUuid;

        public string invoiceNo
        {
            get
            {
                return varinvoiceNo;
            }
            set
            {
                varinvoiceNo = value;
            }
        }

        public string fileType
        {
            get
            {
                return varfileType;
            }
            set
            {
                varfileType = value;
            }
        }

        /// <summary>
        /// The issue date is kept as text, so nothing here checks its format.
        /// </summary>
        public string strIssueDate
        {
            get
            {
                return varstrIssueDate;
            }
            set
            {
                varstrIssueDate = value;
            }
        }

        public string additionalReferenceDesc
        {
            get
            {
                return varadditionalReferenceDesc;
            }
            set
            {
                varadditionalReferenceDesc = value;
            }
        }

        /// <summary>
        /// The reference date is also plain text, with no parsing or range check.
        /// </summary>
        public string additionalReferenceDate
        {
            get
            {
                return varadditionalReferenceDate;
            }
            set
            {
                varadditionalReferenceDate = value;
            }
        }

        public string pattern
        {
            get
            {
                return varpattern;
            }
            set
            {
                varpattern = value;
            }
        }

        public string transactionUuid
        {
            get
            {
                return vartransactionUuid;
            }
            set
            {
                vartransactionUuid = value;
            }
        }
    }
}
