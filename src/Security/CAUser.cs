/*
 * Holds a user's license details and converts them to and from a key string. ToLicenseKey joins
 * name, mail, a fixed marker, the activation flag, the expiry date and the version with commas,
 * then DES-encrypts the result into Base64. FromLicenseKey decrypts and splits such a key, filling
 * the fields only when there are exactly six parts with the marker third. ValidKey records whether
 * the last FromLicenseKey call accepted its input.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace CleanupAssistantClasses.Security
{
    public class CAUser
    {
        private const string EncKey = "CHANGEIT";
        public bool ValidKey = false;
        public string UserName = "";
        public string UserMail = "";
        public string Version = "";
        /// <summary>
        /// Starts one day in the past, so a user that never loaded a key already has an expired
        /// date.
        /// </summary>
        public DateTime ValidUntil = DateTime.Now.AddDays(-1);
        public string Activated = "0";
        
        public CAUser()
        {
        }
        /// <summary>
        /// Same scheme as Functions.Encrypt, with this class's key string as both DES key and IV; a
        /// key must be made and read with the same string.
        /// </summary>
        private string Encrypt(string StringInput)
        {
            byte[] desKey = ASCIIEncoding.ASCII.GetBytes(CAUser.EncKey);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream encStream = new CryptoStream(ms, des.CreateEncryptor(desKey, desKey), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(encStream);
            sw.Write(StringInput);
            sw.Flush();
            encStream.FlushFinalBlock();
            sw.Flush();
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }
        private string Decrypt(string StringInput)
        {
            byte[] desKey = ASCIIEncoding.ASCII.GetBytes(CAUser.EncKey);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(StringInput));
            CryptoStream decStream = new CryptoStream(ms, des.CreateDecryptor(desKey, desKey), CryptoStreamMode.Read);
            StreamReader sw = new StreamReader(decStream);
            return sw.ReadToEnd();
        }

        public string ToLicenseKey()
        {
            string Source = "";
            // The 'u' date format contains no commas, so the date stays one field. A comma in
            // UserName, UserMail or Version adds fields, and FromLicenseKey then rejects the key.
            Source = this.UserName + "," + this.UserMail + ",102903," + this.Activated + "," + this.ValidUntil.ToString("u") + "," + this.Version;
            Source = this.Encrypt(Source);
            return Source;
        }

        /// <summary>
        /// An empty key returns with ValidKey false and the other fields untouched. Decrypt and
        /// parse failures are caught and also leave ValidKey false, but UserName, UserMail and
        /// Activated keep their new values if the date parse fails after them.
        /// </summary>
        public void FromLicenseKey(string Inkey)
        {
            this.ValidKey = false;
            if (Inkey.Length > 0)
            {
                try
                {
                    string Source = this.Decrypt(Inkey);
                    List<string> SplittedSource = new List<string>(Source.Split(','));
                    if (SplittedSource.Count == 6)
                    {
                        if (SplittedSource[2] == "102903")
                        {
                            this.UserName = SplittedSource[0];
                            this.UserMail = SplittedSource[1];
                            this.Activated = SplittedSource[3];
                            this.ValidUntil = Convert.ToDateTime(SplittedSource[4]);
                            this.Version = SplittedSource[5];
                            this.ValidKey = true;
                        }
                        else
                        {
                            this.ValidKey = false;
                        }
                    }
                    else
                    {
                        this.ValidKey = false;
                    }
                }
                catch (Exception)
                {
                    this.ValidKey = false;
                }
                
            }
        }

    }
}
