/*
 * Computes the MD5 digest of a string's UTF-8 bytes and returns it as hex text.
 */
using System.Security.Cryptography;

namespace DallaRo.Network.Server.DataBase.Tools
{
    public class MD5Tool
    {
        public static string GetMD5(string str)
        {
            byte[] result = System.Text.Encoding.UTF8.GetBytes(str);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] output = md5.ComputeHash(result);
            // BitConverter yields uppercase pairs such as "0A-FF"; removing the dashes leaves 32
            // hex characters.
            return System.BitConverter.ToString(output).Replace("-", "");
        }
    }

}
