using System;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Classes
{
    /// <summary>
    /// Turns a password into the form in which model files store access keys and user passwords
    /// (HMAC-SHA256 of the password under the key, Base64), so that an entered password is
    /// checked by comparing the results.
    /// </summary>
    public static class PasswordEncryption
    {
        public static string EncryptPassword(string key, string password)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? string.Empty)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)));
        }
    }
}
