// Stand-in for Huxley's cryptography utilities: the key a user's my.VALNEVIK identity is encoded with (made from the
// company file's key and the user's name), the encoding itself (the text's UTF-8 bytes XORed with the key, in base 64),
// new random passwords, and the reading of a secure string.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace VALNEVIK.Huxley.Utilities.Cryptography
{
    public class DatabaseKeyProvider
    {
        private readonly byte[] _fileKeyData;

        public DatabaseKeyProvider(byte[] fileKeyData)
        {
            _fileKeyData = fileKeyData ?? new byte[0];
        }

        /// <summary>The key of the user's e-mail (my.VALNEVIK identity): a hash of the file key and the user name.</summary>
        public byte[] GetEmailValue(string userName)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(_fileKeyData.Concat(Encoding.UTF8.GetBytes((userName ?? string.Empty).ToLowerInvariant())).ToArray());
        }
    }

    public static class CryptographyHelper
    {
        public static string EncodeText(byte[] key, string text)
            => text == null ? null : Convert.ToBase64String(Xor(key, Encoding.UTF8.GetBytes(text)));

        public static string DecodeText(byte[] key, string encodedText)
            => encodedText == null ? null : Encoding.UTF8.GetString(Xor(key, Convert.FromBase64String(encodedText)));

        private static byte[] Xor(byte[] key, byte[] data)
            => data.Select((b, i) => key.Length == 0 ? b : (byte)(b ^ key[i % key.Length])).ToArray();
    }

    public class RandomPasswordGenerator
    {
        private const string Characters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789!#$%&*+-=?@";

        public SecureString GeneratePassword(int length)
        {
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            var password = new SecureString();
            foreach (var b in bytes)
                password.AppendChar(Characters[b % Characters.Length]);
            password.MakeReadOnly();
            return password;
        }
    }
}

namespace VALNEVIK.Huxley.Utilities
{
    public static class SecureStringExtensions
    {
        public static string ConvertToUnsecureString(this SecureString secureString)
        {
            if (secureString == null)
                return null;
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
