using System;
using System.Security.Cryptography;
using System.Text;

namespace FY
{
    public static class Utility
    {
        /// <summary>
        /// MD5 of the text's UTF-8 bytes, as lower-case hex.
        /// </summary>
        public static string GetMD5Hash(string pText)
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(pText ?? string.Empty));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// 取整數 (toward zero).
        /// </summary>
        public static int ToInt(double value)
        {
            return (int)value;
        }
    }
}
