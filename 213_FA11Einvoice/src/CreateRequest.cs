/*
 * Sends one HTTP request with Basic authorization, returns the response body as text and records
 * the call in the request_sinvoice table. webRequest builds the request and writes a body only
 * when there is data. It then sets a process-wide certificate check, reads the response and passes
 * its own inputs plus the result to InsertLog. Base64Encode and Base64Decode convert between text
 * and UTF-8 Base64, the form a Basic Authorization header carries.
 */
using Newtonsoft.Json;
using JalroTra;
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Data.SqlClient;
using System.Data;

namespace FA11Einvoice
{
    public class CreateRequest
    {
        private static System.Net.Security.RemoteCertificateValidationCallback _defaultSSLValidator;
        public static string webRequest(string pzUrl,string pzData,string pzAuthorization, string pzMethod, string pzContentType)
        {
            HttpWebRequest httpWR = (HttpWebRequest)WebRequest.Create(pzUrl);
            httpWR.ContentType = pzContentType;
            httpWR.Method = pzMethod;
            // pzAuthorization is appended unchanged, so callers pass credentials that are already
            // encoded, for example Base64Encode("user:pass").
            httpWR.Headers.Add("Authorization", "Basic " + pzAuthorization);
            // An empty WebProxy with no address sends the request directly instead of through the
            // system default proxy.
            httpWR.Proxy = new WebProxy();

            // With null or empty data no request stream is opened, so no body is sent.
            if (!string.IsNullOrEmpty(pzData))
            {
                using (StreamWriter streamWriter = new StreamWriter(httpWR.GetRequestStream()))
                {
                    string strJson = pzData;

                    streamWriter.Write(strJson);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }

            InitiateSSLTrust();
            // GetResponse throws a WebException on an error status, so that call is not logged and
            // the exception reaches the caller.
            HttpWebResponse httpResponse = (HttpWebResponse)httpWR.GetResponse();
            string result = string.Empty;
            using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                result = streamReader.ReadToEnd();
            }

            InsertLog(pzUrl, pzData, pzAuthorization, pzMethod, pzContentType, result);

            return result;
        }

        public static void InsertLog(string pzUrl, string pzData, string pzAuthorization, string pzMethod, string pzContentType, string pzResult)
        {
            string strQuery = "INSERT INTO request_sinvoice(api_link,json,aut,method,content_type,result,date0,time0) " +
             "VALUES (@api_link,@json,@aut,@method,@content_type,@result,@date0,@time0)";

            var Cml = new SqlCommand(strQuery);
            Cml.Parameters.Add("@api_link", SqlDbType.NVarChar).Value = pzUrl;
            Cml.Parameters.Add("@json", SqlDbType.NVarChar).Value = pzData;
            // A non-empty credential is stored as "***", so the secret itself is not written to
            // the log; an empty value is stored as given.
            Cml.Parameters.Add("@aut", SqlDbType.NVarChar).Value = string.IsNullOrEmpty(pzAuthorization) ? pzAuthorization : "***";
            Cml.Parameters.Add("@method", SqlDbType.NVarChar).Value = pzMethod;
            Cml.Parameters.Add("@content_type", SqlDbType.NVarChar).Value = pzContentType;
            Cml.Parameters.Add("@result", SqlDbType.NVarChar).Value = pzResult;
            // The date column gets the calendar day at midnight, and the time of day goes into
            // time0 as 24-hour text such as 14:05:09.
            Cml.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
            Cml.Parameters.Add("@time0", SqlDbType.NVarChar).Value = DateTime.Now.ToString("HH:mm:ss");
            Sql.ExcuteNonQuery(Cml);
        }

        public static void InitiateSSLTrust()
        {
            try
            {
                // The callback is set on ServicePointManager, so it applies to every later HTTPS
                // request in the process; it accepts a certificate only when SslPolicyErrors is
                // None.
                ServicePointManager.ServerCertificateValidationCallback =
                    new System.Net.Security.RemoteCertificateValidationCallback(
                        delegate (object sender,
                            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                            System.Security.Cryptography.X509Certificates.X509Chain chain,
                            System.Net.Security.SslPolicyErrors sslPolicyErrors)
                        { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; }
                    );
            }
            catch (Exception ex)
            {
            }
        }

        public static string Base64Encode(string plainText)
        {
            // For example, "ab" becomes bytes 0x61 0x62 and then "YWI=".
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        public static string Base64Decode(string base64EncodedData)
        {
            // Input that is not valid Base64 makes FromBase64String throw a FormatException.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
