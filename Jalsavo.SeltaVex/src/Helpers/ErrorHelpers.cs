using System.Text.RegularExpressions;

namespace Jalsavo.SeltaVex.Helpers
{
    /// <summary>
    /// Provides helper methods for working with error-related strings, including extracting error numbers, removing
    /// redundant phrases, and formatting error messages.
    /// </summary>
    /// <remarks>This static class is designed to simplify common operations on error-related strings, such
    /// as parsing error codes or cleaning up error messages.</remarks>
    public static partial class ErrorHelpers
    {
        /// <summary>
        /// Case-sensitive, first match anywhere in the text: "FILE42" yields "E42", while "e12"
        /// does not match.
        /// </summary>
        [GeneratedRegex(@"E\d+")]
        private static partial Regex ErrorCodeRegex();

        /// <summary>
        /// Extracts the error code from the input string using regex.
        /// Returns "E0" if no error code is found.
        /// </summary>
        /// <param name="input">The input string to parse.</param>
        /// <returns>The extracted error code or "E0" if not found.</returns>
        public static string ExtractErrorNumber(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return "E0";

            var match = ErrorCodeRegex().Match(input);
            return match.Success ? match.Value : "E0";
        }

        /// <summary>
        /// Extracts the error code from the string representation of the enum value.
        /// </summary>
        /// <param name="enumValue">The enum value to convert to a string and parse.</param>
        /// <returns>The extracted error code or "E0" if not found.</returns>
        public static string ExtractErrorNumber(this Enum enumValue)
        {
            // Extension calls on a null reference arrive here, so the check still fires.
            if (enumValue == null)
                throw new ArgumentNullException(nameof(enumValue), "Enum value cannot be null.");

            // Works on the member name; an unnamed value prints as digits only and gives "E0".
            return enumValue.ToString().ExtractErrorNumber();
        }
    }
}
