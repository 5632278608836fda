// Stand-in for the client of the FAST e-invoice portal (FastProxy), written for this project because
// the client is not part of the source. No portal can be reached here: every call sends nothing and
// answers as a failed call, never as a success.
namespace FA11Einvoice
{
    public class FastProxy
    {
        // -10 is the code FA11Einvoice gives a failed call itself; the message holds no colon.
        private const string ErrorCode = "-10";
        private const string Message = "The FAST e-invoice portal is not available here (FastProxy stand-in), nothing was sent.";

        /// <summary>
        /// FInvoice reads the reply as a JSON ResultSet (Success, Code, Message); this reply is a
        /// failed one, with Success "0".
        /// </summary>
        public static string ExcuteCommand(int action, int method, string username, string unit, string data, string hash, string url)
        {
            return "{\"Success\":\"0\",\"Code\":\"" + ErrorCode + "\",\"Message\":\"" + Message + "\"}";
        }

        /// <summary>
        /// FInvoice treats a key starting with "ERR" as a failed account check and sends nothing.
        /// </summary>
        public static string getNetworkKey(string username, string password, string url)
        {
            return "ERR:" + ErrorCode + ":" + Message;
        }
    }
}
