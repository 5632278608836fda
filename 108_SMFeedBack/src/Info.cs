/*
 * Holds the mail settings for sending feedback, filled once by the static constructor on first use
 * of any member. Defaults are set first. Then the web service's email list, unless it is "0", is
 * read as XML, and its first sender row and first receiver row replace the defaults. The host code
 * is chosen last from the sender's address.
 */
using System.Data;
using System.IO;

namespace SMFeedBack
{
    public class Info
    {
        public static  string fromAddress { get; set; }
        public static string fromName { get; set; }
        public static string fromPass { get; set; }
        public static string subject { get; set; }
        public static string toAddress { get; set; }
        public static int host { get; set; }
        static Info()
        {
            fromAddress = "feedback@mail.example";
            fromPass = "<SMTP_PASSWORD>";
            toAddress = "";
            host = 1;
            DataSet ds = new DataSet();
            string emails = StartUp.fastfb.getEmail(); //lay emails
            if (!emails.Equals("0"))
            {
                StringReader theReader = new StringReader(emails);
                ds.ReadXml(theReader);
                DataView dv = new DataView(ds.Tables[0]);//lọc tk gửi và tk nhận
                dv.RowFilter = "gui_nhan = 0";//gửi
                if (dv.Count > 0)
                {
                    fromAddress = dv[0]["email"].ToString().Trim();
                    fromPass = StartUp.Decrypt(dv[0]["password"].ToString());
                }
                dv.RowFilter = "gui_nhan = 1";//nhận
                if (dv.Count > 0)
                {
                    toAddress = dv[0]["email"].ToString().Trim();
                }
            }
            // For example, a sender ending in gmail.com gives 2, while the default sender matches
            // neither test, so host stays 1.
            if(fromAddress.Contains("company.example")) host = 1;
            else if (fromAddress.Contains("gmail.com")) host = 2;
        }
    }
}
