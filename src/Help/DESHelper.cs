/*
 * Encrypts a string with DES to Base64 text and decrypts such text back, using the shared static
 * key and IV for both directions. Before decoding, decryption maps the "_%_" and "-%-" markers
 * back to "/" and "+"; encryption never writes those markers.
 */
using System.Security.Cryptography;
using System.IO;

namespace FrameSDK.Help
{
    public static class DESHelper
    {
        /// <summary>
        /// Both directions read these public fields on every call, so text encrypted under one key
        /// and IV only decrypts while the same values are set.
        /// </summary>
        public static byte[] _KEY = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public static byte[] _IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static string DesEncrypt(string normalTxt)
        {
            using DESCryptoServiceProvider descsp = new DESCryptoServiceProvider();

            using MemoryStream mStream = new MemoryStream();
            using ICryptoTransform encryptor = descsp.CreateEncryptor(_KEY, _IV);
            using CryptoStream cStream = new CryptoStream(mStream, encryptor, CryptoStreamMode.Write);
            using StreamWriter sWriter = new StreamWriter(cStream);
            sWriter.Write(normalTxt);
            sWriter.Flush();
            // This writes the padded last block; without it the output would be missing its final
            // bytes.
            cStream.FlushFinalBlock();
            sWriter.Flush();
            // GetBuffer can be longer than the data written, so only Length bytes are encoded.
            return System.Convert.ToBase64String(mStream.GetBuffer(), 0, (int)mStream.Length);
        }

        public static string DesDecrypt(string securityTxt)
        {
            byte[] byteArray;
            try
            {
                securityTxt = securityTxt.Replace("_%_", "/");
                securityTxt = securityTxt.Replace("-%-", "+");
                byteArray = Convert.FromBase64String(securityTxt);
            }
            catch
            {
                // A null input (Replace throws) or malformed Base64 returns null, but errors
                // raised while decrypting below are not caught.
                return null;
            }

            using DESCryptoServiceProvider descsp = new DESCryptoServiceProvider();
            using MemoryStream mStream = new MemoryStream(byteArray);
            using ICryptoTransform decryptor = descsp.CreateDecryptor(_KEY, _IV);
            using CryptoStream cStream = new CryptoStream(mStream, decryptor, CryptoStreamMode.Read);
            using StreamReader sReader = new StreamReader(cStream);
            return sReader.ReadToEnd();
        }
    }
}
