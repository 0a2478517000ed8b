using System;
using System.Security.Cryptography;
using System.Text;

namespace Admin.Shared.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// The SHA1 instance is shared by all calls, so concurrent calls to ComputeHash take turns
        /// with it.
        /// </summary>
        static readonly SHA1 Sha1 = SHA1.Create();
        public static string ComputeHash(this string self)
        {
            var inputBytes = Encoding.UTF8.GetBytes(self);
            byte[] hash;
            lock (Sha1)
            {
                hash = Sha1.ComputeHash(inputBytes);
            }
            // The result is uppercase hex pairs joined by dashes, 59 characters for a 20-byte SHA1
            // hash.
            return BitConverter.ToString(hash);
        }
    }
}
