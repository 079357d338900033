using System.Security.Cryptography;
using System.Text;

namespace Jalsavo.SeltaVex.Helpers
{
    /// <summary>
    /// Provides helper methods for cryptographic operations.
    /// </summary>
    public static class CryptoHelper
    {
        /// <summary>
        /// Converts the specified input string to its SHA-256 hash representation.
        /// </summary>
        /// <remarks>This method computes the SHA-256 hash of the input string and returns it as a
        /// lowercase hexadecimal string. If the input string is empty, the method returns the SHA-256 hash of an empty
        /// string.</remarks>
        /// <param name="inputString">The string to be hashed. It must not be <see langword="null"/> or empty.</param>
        /// <returns>A lowercase hexadecimal string representing the SHA-256 hash of the input string.</returns>
        public static string ToSha256(this string inputString)
        {
            // UTF-8 bytes make the hash independent of platform encoding; a null input throws from
            // GetBytes.
            var hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(inputString));
            return ConvertBytesToHexString(hashBytes);
        }

        /// <summary>
        /// Converts a byte array to a hexadecimal string representation.
        /// </summary>
        /// <param name="bytes">The byte array to convert. Each byte is represented as two lowercase hexadecimal characters.</param>
        /// <returns>A string containing the hexadecimal representation of the input byte array. The string is empty if the
        /// input array is empty.</returns>
        private static string ConvertBytesToHexString(byte[] bytes)
        {
            // A 32-byte hash gives 64 lowercase hex characters; "x2" pads single digits, so 0x0a
            // becomes "0a".
            var sb = new StringBuilder();
            foreach (var b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

    }
}
