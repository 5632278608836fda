namespace SmTokenKey
{
    public class FASTEInvoiceSignToken
    {
        /// <summary>
        /// The name of the result table a provider call returns, which the signing side looks for
        /// (tbRes, the name the provider libraries such as BeldaNex give it).
        /// </summary>
        public static string tbNameRes = "tbRes";
    }
}
