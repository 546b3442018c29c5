using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace CALVATO.lib
{
    static class Util
    {
        /// <summary>
        /// One-way and deterministic: the lowercase hex MD5 of the UTF-8 bytes, so only this form
        /// is ever stored or compared.
        /// </summary>
        public static string EncryptPassword(string password)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Angle in degrees, 0..180, between vertex->a and vertex->b; a zero-length side gives 0.
        /// </summary>
        public static double Angle(Point vertex, Point a, Point b)
        {
            Vector va = a - vertex;
            Vector vb = b - vertex;
            if (va.Length == 0 || vb.Length == 0)
            {
                return 0;
            }
            double cos = (va.X * vb.X + va.Y * vb.Y) / (va.Length * vb.Length);
            cos = Math.Max(-1, Math.Min(1, cos));
            return Math.Acos(cos) * 180 / Math.PI;
        }
    }
}
