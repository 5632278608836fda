// Stand-in: the client of the FAST e-invoice portal is not part of the source, so calls to the
// portal stop here.
using System;

namespace FA11Einvoice
{
    public class FastProxy
    {
        private const string Missing = "FA11Einvoice.FastProxy (the FAST portal client) is not part of the source.";

        public static string ExcuteCommand(int action, int method, string username, string unit, string data, string hash, string url)
        {
            throw new NotSupportedException(Missing);
        }

        public static string getNetworkKey(string username, string password, string url)
        {
            throw new NotSupportedException(Missing);
        }
    }
}
