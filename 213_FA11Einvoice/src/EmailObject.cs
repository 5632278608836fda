/*
 * Holds a supplier tax code and lstTransactionUuid, both as single strings. Each is a plain
 * property over a private field, with no checks and no defaults, so an unset value stays null.
 */
namespace FA11Einvoice
{
    public class EmailObject
    {
        private string varsupplierTaxCode;
        private string varlstTransactionUuid;

        public string supplierTaxCode
        {
            get
            {
                return varsupplierTaxCode;
            }
            set
            {
                varsupplierTaxCode = value;
            }
        }

        public string lstTransactionUuid
        {
            get
            {
                return varlstTransactionUuid;
            }
            set
            {
                varlstTransactionUuid = value;
            }
        }
    }
}
