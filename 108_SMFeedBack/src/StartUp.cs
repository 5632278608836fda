/*
 * Shows the feedback screen for the chosen menu id and owns the web-service client and password
 * decryption that Info uses. Run sets the namespace and calls Show. Show shuts the app down if the
 * command is unknown; otherwise it opens the feedback dialog modally and shuts down after it
 * closes. In both cases the shutdown is skipped when the process is named ZalnoVel.
 */
using JalroTra;
using System;
using System.Data;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using SysLib;
using LorlaNor;
namespace SMFeedBack
{
    public class StartUp : StartupBase
    {
        public override void Run()
        {
            Namespace = "SMFeedBack";
            
            Show(Menu_Id);
        }

        private void Show(string id)
        {
            DataRow oRow = SysFunc.GetCommandInfo(SysObj, id);
            if (oRow == null)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }
            frmFeedBack fb = new frmFeedBack();
            fb.ShowDialog();
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        #region Encrypt and Decrypt

        static string key = "<DECRYPTION_KEY>";
        public static MiteRix.UpdateLookup fastfb = new MiteRix.UpdateLookup();

        public static string Decrypt(string toDecrypt)
        {
            bool useHashing = true;
            byte[] keyArray;
            // Input must be Base64, or this throws FormatException before any decryption.
            byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                // useHashing is always true, so the key is the 16-byte MD5 digest of the UTF-8 key
                // string, used as a two-key TripleDES key.
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // Uses ECB mode with PKCS7 padding; a wrong key or corrupt data usually throws
            // CryptographicException here.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return UTF8Encoding.UTF8.GetString(resultArray);
        }

        #endregion
    }
}
