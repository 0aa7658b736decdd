/*
 * Wraps platform cryptography for account secrets. A shared RandomNumberGenerator feeds 128 random
 * bytes into SHA-256 to make tokens and keys. Passwords get a plain SHA-256 digest in Base64. The
 * per-user hash signs concatenated values with HMAC-SHA256 under the user's key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ObdaLin.Base
{
    public static class SecurityEx
    {
        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        /// <summary>
        /// Metoda vygeneruje náhodný realativně bezpečný base 64 string.
        /// </summary>
        /// <returns>Náhodný base 64 string</returns>
        public static string GetRandomBase64String()
        {
            // Base64 of a 32-byte digest is always 44 characters, ending in one padding sign.
            return Convert.ToBase64String(SHA256.HashData(GetRandomBytes(128)));
        }
        internal static string GetPasswordHash(string password) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        internal static byte[] GetRandomShaHash() => SHA256.HashData(GetRandomBytes(128));
        private static byte[] GetRandomBytes(int count)
        {
            byte[] randbytes = new byte[count];
            random.GetBytes(randbytes);
            return randbytes;
        }
        /// <summary>
        /// Metoda vygeneruje hash pro Cyvitec daného uživatele.
        /// </summary>
        /// <param name="userPublicToken">public token uživatele</param>
        /// <param name="userShaKey">bajty unikátního hashkey</param>
        /// <returns>hash</returns>
        public static byte[] CyvitecHash(string userPublicToken, byte[] userShaKey, params object[] items)
        {
            StringBuilder sb = new StringBuilder();
            // Null items are skipped, so passing null gives the same hash as leaving the item out.
            foreach (object obj in items)
                if (obj != null)
                    sb.Append(obj.ToString());
            sb.Append(userPublicToken);
            // The current local date is part of the signed text, so identical inputs hash
            // differently on each new day.
            sb.Append(DateTime.Today.ToString("dd.MM.yyyy"));
            return HMACSHA256.HashData(userShaKey, Encoding.UTF8.GetBytes(sb.ToString()));
        }
    }
}
