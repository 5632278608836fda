/*
 * Acts as a remoting lease sponsor that keeps renewing its leases, and also loads setting lines
 * from an embedded text resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Runtime.Remoting.Lifetime;
using App;

namespace SysLib
{
    public class MyClientSponsor : System.MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor
    {
        DateTime dtmLastTime;

        public MyClientSponsor()
        {
            dtmLastTime = DateTime.Now;
        }

        /// <summary>
        /// Each renewal request records the current time and extends the lease by another twenty
        /// minutes.
        /// </summary>
        public TimeSpan Renewal(ILease lease)
        {
            dtmLastTime = DateTime.Now;
            return TimeSpan.FromMinutes(20);
        }

        internal static string[] LoadSettingLines()
        {
            // Splits only on '\n', so a CRLF resource leaves a trailing '\r' on each line.
            List<string> lines = EmbeddedResourceReader.ReadEmbeddedText(StringTable.ReadString(792)).Split(new char[] { '\n' }).ToList();
            // On the 31st the day string is "31", so each '-' in the appended value becomes '3'.
            if (DateTime.Now.Day == 31)
                lines.Add(MachineInfo.c24ce759bf1eaf53259751f9c9accb0ea().ToString().Replace('-', DateTime.Now.Day.ToString()[0]));
            return lines.ToArray();
        }
    }
}
